/*
 * Plays scenery components through the frame loop and checks what each does on its own: the quiz
 * audience, the reward diamond, the avatar size card with its cancel button, cars, a shadow,
 * moving and animated things, a fish school and background effects. Each part is built in code,
 * often kept inactive while its fields are set, and PlayerLoop then advances frames or seconds
 * before the asserts. The second test also collects logged errors over its whole run and ends by
 * asserting that none were logged.
 */
using System.Linq;
using QuateVia.avatar;
using QuateVia.levelselector.map;
using QuateVia.player;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using static QuateVia.Tests.RootGameScenes;

namespace QuateVia.Tests
{
    public class SceneryTests : GameRun
    {
        /// <summary>
        /// Makes a one-second mono clip (44100 samples at 44100 Hz); the audience assert reads back
        /// the name given here.
        /// </summary>
        static AudioClip Clip(string name) => AudioClip.Create(name, 44100, 1, 44100, false);

        // The quiz audience's reactions, the digging game's reward diamond, and the map's button that cancels the
        // avatar size card.
        [Fact]
        public void AudienceDiamondAndAvatarSizeCancel()
        {
            // Gives the size card and the cancel button a selected player's progress to work on;
            // the test ends by checking that the cancel leaves no scaler entry in it.
            Player player = SelectPlayer(RegisterLocalPlayer("Aino"));

            // the audience answers on a free source, the clips of each kind in turn; when none is free, on the one
            // that has played longest
            GameObject audience = new GameObject("Audience", typeof(AudioSource), typeof(AudioSource));
            // The object has exactly two AudioSources, so the third reaction below must replace a
            // clip that is still playing.
            var reactions = audience.AddComponent<AudienceReactions>();
            reactions.oohs = new[] { Clip("ooh") };
            reactions.gasps = new[] { Clip("gasp1"), Clip("gasp2") };
            reactions.React(true);
            PlayerLoop.Run(2);
            reactions.React(false);
            PlayerLoop.Run(1);
            reactions.React(false);
            // Trace: React(true) plays "ooh" on source 0; two frames later "gasp1" goes to the
            // free source 1; a frame later neither source is free, so "gasp2" replaces "ooh" on
            // source 0, which has played longest.
            Assert.Equal(new[] { "gasp2", "gasp1" }, audience.GetComponents<AudioSource>().Select(s => s.clip.name));

            // the diamond takes a random bright hue; its highlights grow back, and it sparkles in its colour
            GameObject diamondObject = new GameObject("Diamond");
            // Kept inactive until the gem, highlight and sparkles are assigned, so the component's
            // start-up code on activation finds them.
            diamondObject.SetActive(false);
            var diamond = diamondObject.AddComponent<Diamond>();
            diamond.diamond = Part(diamondObject, "Gem", typeof(MeshRenderer));
            diamond.highlights = new[] { Part(diamondObject, "Glow", typeof(SpriteRenderer)).transform };
            ParticleSystem sparkles = Part(diamondObject, "Sparkles", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
            diamondObject.SetActive(true);
            // The gem's colour is chosen at activation and is the reference for the highlight and
            // the sparkles below.
            Color gem = diamond.diamond.GetComponent<Renderer>().material.color;
            Diamond.ColorToHSV(gem, out float hue, out float saturation, out float value);
            // Saturation above 0.9 with full value is what makes the random hue bright.
            Assert.True(saturation > 0.9f && value == 1f);
            Assert.Equal(gem, diamond.highlights[0].GetComponent<SpriteRenderer>().color);
            // The highlights start at zero scale, so the growth below is visible as a change.
            Assert.Equal(Vector3.zero, diamond.highlights[0].localScale);
            diamond.GrowHighlights(0.5f);
            // Runs past one second so the growth has settled before the exact scale is compared.
            PlayerLoop.RunSeconds(1.1f);
            Assert.Equal(Vector3.one, diamond.highlights[0].localScale);
            Assert.True(sparkles.isPlaying);
            Assert.Equal(gem, sparkles.startColor);

            // a size card makes the avatar big; the button shows which effect it cancels, and cancels it
            GameObject avatar = Object.Instantiate(Resources.Load<GameObject>("avatar/Avatar"));
            avatar.tag = "Player";
            var scaler = new GameObject("ScalerCard").AddComponent<AvatarScalerCardBehaviour>();
            scaler.targetBodyPart = AvatarBodyPart.Body;
            scaler.transitionDuration = 0.1f;
            // One frame lets the card set itself up before it is used.
            PlayerLoop.Run(1);
            // Use returns true when the card takes effect; with a transition of 0.1 s, the half
            // second run below is enough for the body to reach double size.
            Assert.True(scaler.GetComponent<Card>().Use());
            PlayerLoop.RunSeconds(0.5f);
            Assert.Equal(new Vector3(2, 2, 2), avatar.transform.localScale);
            // The setup callback adds the cancel component, its icon and both sprites before the
            // button first runs.
            Button button = SceneObject<Button>("RevertAvatarScale", b =>
            {
                var revert = b.gameObject.AddComponent<RevertAvatarScale>();
                revert.buttonIcon = SceneObjects.Add<Image>(b.gameObject, "Icon");
                revert.giantAvatarSprite = Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero);
                revert.tinyHeadSprite = Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero);
                // A persistent listener, as a saved scene would hold it, so the simulated UI click
                // below reaches CancelAvatarScaler.
                UnityEventTools.AddPersistentListener(b.onClick, revert.CancelAvatarScaler);
            });
            RevertAvatarScale revertButton = button.GetComponent<RevertAvatarScale>();
            // Body part and target scale choose the icon: a body grown to 2 gives the giant avatar
            // sprite, and a head shrunk to 0.5 gives the tiny head sprite.
            revertButton.SelectScalerSprite(AvatarBodyPart.Body, new Vector3(2, 2, 2));
            Assert.Same(revertButton.giantAvatarSprite, revertButton.buttonIcon.sprite);
            revertButton.SelectScalerSprite(AvatarBodyPart.Head, new Vector3(0.5f, 0.5f, 0.5f));
            Assert.Same(revertButton.tinyHeadSprite, revertButton.buttonIcon.sprite);
            // ClickUI returns true when the click reaches the button.
            Assert.True(SimulatedInput.ClickUI(button.gameObject));
            PlayerLoop.Run(1);
            // Cancelling removes the timed scaler, puts the avatar back at unit scale and drops
            // its progress entry, all within one frame.
            Assert.Null(Object.FindObjectOfType<TimedAvatarScaler>());
            Assert.Equal(Vector3.one, avatar.transform.localScale);
            Assert.False(player.progress.Contains(ProgressID.avatarScalerData));
        }

        // The scenes' decoration and ambient motion, each as a scene holds it, running in the frame loop.
        [Fact]
        public void SceneryMovesOnItsOwn()
        {
            // Collects errors logged from here until Dispose at the end of the test.
            var errors = new LoggedErrors();
            Camera camera = SceneObjects.MainCamera();
            // With an orthographic size of 1 the view is two world units high, so the positions
            // used below stay near the screen.
            camera.orthographicSize = 1;

            // a car drives to its waypoints and back (looping), another stops at its last one; a click blows one up
            CarNavigation Car(bool loop)
            {
                GameObject car = new GameObject("Car", typeof(MeshRenderer), typeof(BoxCollider), typeof(AudioSource));
                car.GetComponent<AudioSource>().clip = Clip("boom");
                car.GetComponent<AudioSource>().enabled = false;
                car.AddComponent<CarColor>();
                CarNavigation navigation = car.AddComponent<CarNavigation>();
                // Two waypoints one unit apart, the first one unit from the start; at speed 2 each
                // leg takes half a second, so three seconds is ample for the non-looping car to
                // stop at its last point within the 0.25 tolerance below.
                navigation.NavigationPoints = new[] { new CarNavigationPoint { position = new Vector3(1, 0, 0) }, new CarNavigationPoint { position = new Vector3(1, 0, 1) } };
                navigation.Loop = loop;
                navigation.Speed = 2;
                navigation.Drive();
                return navigation;
            }
            CarNavigation looping = Car(true), once = Car(false);
            PlayerLoop.RunSeconds(3);
            Assert.Equal(CarNavigation.MovingDirection.Backward, looping.Direction);
            Assert.False(once.Navigating);
            Assert.True((once.transform.position - new Vector3(1, 0, 1)).magnitude <= 0.25f);
            // CarColor gives the body one of these seven colours.
            Assert.Contains(once.GetComponent<Renderer>().materials[0].color, new[] { Color.red, Color.green, Color.blue, Color.cyan, Color.gray, Color.magenta, Color.yellow });
            // The explosion starts inactive and the headlight active, so the asserts after the
            // click can see both switch.
            CarExplosion explosion = once.gameObject.AddComponent<CarExplosion>();
            explosion.explosion = new GameObject("Explosion");
            explosion.explosion.SetActive(false);
            explosion.headLight = new GameObject("HeadLight");
            // One frame lets CarExplosion start before the click.
            PlayerLoop.Run(1);
            GameRun.Click(once.gameObject);
            Assert.True(RunUntil(() => explosion.explosion.activeSelf, 5));
            Assert.False(explosion.headLight.activeSelf);
            // Unity's overloaded equality reports a destroyed object as null, so this waits up to
            // 120 frames for the car to be destroyed.
            Assert.True(RunUntil(() => once == null, 120));

            // a shadow keeps under its object and fades as the object rises
            Transform jumper = new GameObject("Jumper").transform;
            // The jumper is half a unit up, which sets both the shadow's x and its fade.
            jumper.position = new Vector3(0.5f, 0.5f, 0);
            var shadow = new GameObject("Shadow", typeof(SpriteRenderer)).AddComponent<DropShadow>();
            shadow.target = jumper;
            PlayerLoop.Run(2);
            Assert.Equal(0.5f, shadow.transform.position.x);
            // At height 0.5 the alpha is 1 - 0.5 × fadeAmount, compared to three decimal places.
            Assert.Equal(1f - 0.5f * shadow.fadeAmount, shadow.GetComponent<SpriteRenderer>().color.a, 3);

            // moving things: lerped, drifting, scrolled, kept upright, pinned to the screen's edge, hovering, a texture
            // scrolled up
            var mover = new GameObject("Mover").AddComponent<Movement>();
            // Lerps to (1, 1, 0) with 0.5 as the argument, well within the one second run before
            // the exact position check.
            mover.Lerp(new Vector3(1, 1, 0), 0.5f);
            var drifter = new GameObject("Drifter").AddComponent<RectTransMove>();
            // One unit per second along x, so after one second x has grown by 1 (checked to one
            // decimal place).
            drifter.moveSpeed = new Vector3(1, 0, 0);
            var scroller = new GameObject("Parallax").AddComponent<ParallaxScroller>();
            scroller.items = new System.Collections.Generic.List<ParallaxScroller.ScrollingItem>();
            Transform hill = new GameObject("Hill").transform;
            // The hill's path runs from (0, 0, 0) to (4, 2, 0); a progression of 0.5 puts it
            // halfway, at (2, 1, 0).
            scroller.AddItem(hill, Vector3.zero, new Vector3(4, 2, 0));
            // One frame lets the scroller start before the progression is set.
            PlayerLoop.Run(1);
            scroller.ProgressionTo(0.5f, 0.2f, Prime31.GoKitLite.GoKitLiteEasing.Linear.EaseNone);
            GameObject upright = Part(new GameObject("Rolling"), "Sign", typeof(StayUpright));
            // The parent is tilted 45°, yet the sign's up must stay world up.
            upright.transform.parent.Rotate(0, 0, 45);
            var wall = new GameObject("Wall").AddComponent<WallPositioner>();
            wall._camera = camera;
            // Viewport x = 1, y = 0.5 is the middle of the screen's right edge; the assert
            // compares x with that viewport point at depth 10.
            wall.x = 1;
            wall.y = 0.5f;
            wall.target = jumper;
            var wisp = Part(new GameObject("Wisp"), "Star").AddComponent<WispStar>();
            GameObject blocks = new GameObject("Blocks", typeof(MeshRenderer));
            blocks.GetComponent<MeshRenderer>().material = new Material(Shader.Find("Standard"));
            // One frame after the call the texture offset is near 1, and one second later it is
            // back at 0.
            blocks.AddComponent<ScriptBGBlocks>().MoveTextureUp(0.5f);
            PlayerLoop.Run(1);
            // Read before the one-second run, so it captures the offset near the start of the
            // scroll.
            Assert.True(blocks.GetComponent<Renderer>().material.mainTextureOffset.y > 0.9f);
            // Taken here so the drift is measured over exactly the one-second run.
            float drifterStart = drifter.transform.position.x;
            PlayerLoop.RunSeconds(1);
            Assert.Equal(new Vector3(1, 1, 0), mover.transform.position);
            Assert.Equal(drifterStart + 1, drifter.transform.position.x, 1);
            Assert.Equal(new Vector3(2, 1, 0), hill.position);
            Assert.Equal(Vector3.up, upright.transform.up);
            Assert.Equal(camera.ViewportToWorldPoint(new Vector3(1, 0.5f, 10)).x, wall.transform.position.x, 3);
            // Half again the hover distance allows some overshoot while the star hovers.
            Assert.True(wisp.transform.localPosition.magnitude <= wisp.hoverMaxDistance * 1.5f);
            Assert.Equal(0f, blocks.GetComponent<Renderer>().material.mainTextureOffset.y); // scrolled up from 1

            // a fish of a school swims about, near its school
            var school = new GameObject("School").AddComponent<FishSchool2>();
            GameObject fish = Part(school.gameObject, "Fish");
            // Kept inactive until its graphics child is assigned, so FishAI sees it at start-up.
            fish.SetActive(false);
            var fishAI = fish.AddComponent<FishAI>();
            fishAI.myGraphics = Part(fish, "Graphics", typeof(SpriteRenderer)).transform;
            fish.SetActive(true);
            PlayerLoop.Run(1);
            Vector3 fishStart = fish.transform.position;
            PlayerLoop.RunSeconds(1);
            Assert.NotEqual(fishStart, fish.transform.position);
            // The fish must stay within three units of its school.
            Assert.True((fish.transform.position - school.transform.position).magnitude < 3);

            // animated things: a horse keeps its animations going, a one-shot effect goes when its animation ends,
            // an editor-only model goes at once, a dissolving sticker dissolves, the water's texture flows
            var horse = new GameObject("Horse", typeof(Animation));
            // A one-second clip, so it is still playing after 1.1 s only if the horse keeps its
            // animations going.
            horse.GetComponent<Animation>().AddClip(new AnimationClip { name = "Walk", length = 1 }, "Walk");
            horse.AddComponent<HorseAnimations>().animationsToPlay = new[] { "Walk" };
            GameObject oneShot = new GameObject("Puff");
            oneShot.SetActive(false);
            // A half-second clip, so the puff should be destroyed well before the 1.1 s check
            // below.
            oneShot.AddComponent<Animation>().clip = new AnimationClip { name = "Puff", length = 0.5f };
            oneShot.AddComponent<DestroyAfterAnimationEnds>();
            oneShot.SetActive(true);
            GameObject editorModel = new GameObject("EditorModel", typeof(EditorModelDisable));
            GameObject sticker = new GameObject("Sticker");
            sticker.SetActive(false);
            Dissolve dissolve = sticker.AddComponent<Dissolve>();
            // Sets the component's meshRenderer field by name before activation, as the scene
            // would hold it.
            Serialized(dissolve, "meshRenderer", sticker.AddComponent<MeshRenderer>());
            sticker.SetActive(true);
            dissolve.dissolving = true;
            GameObject water = new GameObject("Water");
            // One vertex with a UV starting at (0, 0); after 1.1 s its x must be past 1.
            water.AddComponent<MeshFilter>().mesh = new Mesh { vertices = new Vector3[1], uv = new Vector2[1] };
            water.AddComponent<MovingWater>();
            PlayerLoop.RunSeconds(1.1f);
            Assert.True(horse.GetComponent<Animation>().isPlaying);
            Assert.True(oneShot == null && editorModel == null);
            Assert.False(dissolve.dissolving);
            Assert.True(water.GetComponent<MeshFilter>().mesh.uv[0].x > 1);

            // background: dust and mist scattered on the background layer, a flare seen facing the camera, the blur
            // passes switched on for a good quality
            GameObject dust = new GameObject("Dust", typeof(SpriteRenderer));
            dust.SetActive(false);
            dust.AddComponent<Dust>().dustSprites = new[] { Art };
            dust.SetActive(true);
            GameObject mist = new GameObject("Mist");
            mist.SetActive(false);
            mist.AddComponent<Mist>().mistMaterials = new[] { new Material(Shader.Find("Sprites/Default")) };
            mist.SetActive(true);
            GameObject flare = new GameObject("Flare", typeof(SpriteRenderer), typeof(FlareSprite));
            // Pointing forward opposite the camera's forward turns the flare towards the camera,
            // so its sprite is shown.
            flare.transform.forward = -camera.transform.forward;
            GameObject blurCamera = new GameObject("BlurCamera");
            blurCamera.SetActive(false);
            // No Camera is added to this object here, so the Camera read below comes with
            // EnableBlur.
            var blur = blurCamera.AddComponent<EnableBlur>();
            blur.firstPass = new GameObject("FirstPass");
            blur.finalPass = new GameObject("FinalPass");
            // When the object is active, this render texture becomes the camera's target;
            // deactivating it clears the target to null.
            blur.backgroundRT = new RenderTexture(64, 64, 0);
            blurCamera.SetActive(true);
            PlayerLoop.Run(2);
            Assert.Same(Art, dust.GetComponent<SpriteRenderer>().sprite);
            // The dust and mist both sit at z = Background × 0.01.
            Assert.Equal(new[] { (float)ObjectLayer.Background * 0.01f, (float)ObjectLayer.Background * 0.01f }, new[] { dust.transform.position.z, mist.transform.position.z }); // layers lie a hundredth apart
            Assert.True(flare.GetComponent<SpriteRenderer>().enabled);
            Assert.Same(blur.backgroundRT, blurCamera.GetComponent<Camera>().targetTexture);
            blurCamera.SetActive(false);
            Assert.Null(blurCamera.GetComponent<Camera>().targetTexture);
            // Dispose stops collecting before the empty check.
            errors.Dispose();
            Assert.Empty(errors);
        }
    }
}
