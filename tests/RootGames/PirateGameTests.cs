/*
 * Builds the pirate game's 3D scene in code and plays one level to a win or a loss. The scene has
 * the cannon with its named parts, effects, shooter and firing rope to the avatar's hand, the
 * captain's hot-air balloon with a parachuting pilot, two barrels, a controller, and a lighting
 * setup called Dusk. The theory traces one wrong and one right answer by hand, then lets
 * `PlayLevel` finish the level. A `SceneEndedEvent` handler captures whether the captain fell,
 * whether the cannon broke and whether the rope let go.
 */
using System.Linq;
using QuateVia.avatar;
using QuateVia.avatar.items;
using QuateVia.ingame;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using static QuateVia.Tests.RootGameScenes;

namespace QuateVia.Tests
{
    public class PirateGameTests : GameRun
    {
        static ParticleSystem Effect(GameObject parent, string name) => Part(parent, name, typeof(ParticleSystem)).GetComponent<ParticleSystem>();

        static readonly Color Dusk = new Color(0.9f, 0.6f, 0.5f);

        // The captain's hot-air balloon as the scene holds it: the balloon, its text and its exploder.
        static HotAirBalloon Balloon(GameObject balloon)
        {
            balloon.AddComponent<BoxCollider>().size = new Vector3(3, 3, 3);
            GameObject envelope = Part(balloon, "Balloon", typeof(MeshRenderer));
            Part(balloon, "Text", typeof(MeshRenderer), typeof(TextMeshPro));
            var exploder = Part(balloon, "Exploder").AddComponent<BalloonExploder>();
            exploder.balloonRenderer = envelope.GetComponent<MeshRenderer>();
            exploder.explosionEffectPrefab = Resources.Load<ParticleSystem>("ingame/balloongame/Explosion");
            var hotAirBalloon = balloon.AddComponent<HotAirBalloon>();
            hotAirBalloon.exploder = exploder;
            // Both sound fields share one array holding the placeholder clip.
            hotAirBalloon.impactSounds = hotAirBalloon.yarrSounds = new[] { Sound };
            return hotAirBalloon;
        }

        // The cannon's named parts, its effects and shooter, the rope from the cannon to the avatar's hand.
        static Cannon Cannon(Transform avatar)
        {
            GameObject cannon = new GameObject("Cannon", typeof(Animation));
            cannon.transform.position = new Vector3(0, -5, 8);
            // The tube sits under Carriage, and the shooter and the two firing effects sit under
            // the tube.
            GameObject tube = Part(Part(cannon, "Carriage"), "Cannon Tube");
            Effect(tube, "Smoke Ring Effect");
            Effect(tube, "Fire Effect");
            Shooter shooter = Part(tube, "Shooter").AddComponent<Shooter>();
            shooter.projectile = Resources.Load<GameObject>("ingame/pirategame/CannonBall");
            // This sets the private flight time of the shooter's projectile to 0.4.
            Serialized(shooter, "projectileFlightDuration", 0.4f);
            Part(cannon, "Right Wheel");
            Part(cannon, "Left Wheel");
            Effect(Effect(cannon, "Drag Effect Tail").gameObject, "Drag Dust Cloud");
            Effect(cannon, "Drag Effect Right Wheel");
            Effect(cannon, "Drag Effect Left Wheel");
            Effect(cannon, "Dust Puff Effect");

            GameObject rope = new GameObject("Rope");
            rope.SetActive(false);
            var firingRope = rope.AddComponent<CannonFiringRope>();
            firingRope.avatar = avatar;
            Serialized(firingRope, "cannonJointToRope", rope.AddComponent<CharacterJoint>());
            Serialized(firingRope, "ropeJointToAvatar", Part(rope, "AvatarEnd", typeof(CharacterJoint)).GetComponent<CharacterJoint>());
            Serialized(firingRope, "ropePlayerJoint", Part(rope, "HandEnd", typeof(Rigidbody)).GetComponent<Rigidbody>());
            rope.SetActive(true);

            var c = cannon.AddComponent<Cannon>();
            c.rope = firingRope;
            c.firingFailParticleEffect = Effect(cannon, "Fail Effect");
            c.firingSound = c.firingFailAudioClip = Sound;
            var breaking = cannon.AddComponent<CannonBreaking>();
            breaking.rope = firingRope;
            // This effect is checked when the scene ends, to tell whether the cannon broke.
            breaking.particleEffect = Effect(cannon, "Breaking Effect");
            return c;
        }

        static PirateGame PirateScene()
        {
            PirateGame game = null;
            var camera = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>(); // the terrain camera, looking at the sky
            Transform avatar = new GameObject("Avatar").transform;
            Part(avatar.gameObject, "Model", typeof(Animator));
            Part(avatar.gameObject, "RightHand");
            GameObject captain = new GameObject("PirateCaptain");
            captain.transform.position = new Vector3(0, 8, 40);
            Part(captain, "Pirate", typeof(Animator));
            PlayerAvatar pilot = Avatar(captain.transform); // the captain bails out with his parachute
            var parachute = pilot.gameObject.AddComponent<Parachute>();
            parachute.avatar = pilot;
            parachute.parachuteItem = Resources.Load<WearableItem>("ingame/pirategame/Parachute");
            // Two barrels stand at x = -6 and x = 6, at the cannon's height and depth (y -5, z 8).
            foreach (float x in new[] { -6f, 6f })
            {
                GameObject barrel = new GameObject("Barrel", typeof(Animation));
                barrel.transform.position = new Vector3(x, -5, 8);
                Part(barrel, "Spark Effect", typeof(ParticleSystem));
                // The fuse animation is a clip named "Fuse" of length 1.
                barrel.GetComponent<Animation>().clip = new AnimationClip { name = "Fuse", length = 1 };
                barrel.AddComponent<Barrel>();
            }

            var controller = new GameObject("GameController") { tag = "GameController" };
            controller.SetActive(false);
            controller.AddComponent<PirateGameTrialBehaviour>();
            controller.AddComponent<PirateGameItemBehaviour>();
            var factory = controller.AddComponent<PirateGameItemFactory>();
            game = controller.AddComponent<PirateGame>();
            // The factory needs the game, the camera and a cloud level at depth 30.
            factory.module = game;
            factory.terrainCamera = camera;
            factory.cloudLevel = new GameObject("CloudLevel").transform;
            factory.cloudLevel.position = new Vector3(0, 0, 30);
            Serialized(factory, "itemPrefab", Resources.Load<PirateTrialObject>("ingame/pirategame/HotAirBalloon"));
            game.avatar = avatar;
            game.pirateCaptain = Balloon(captain);
            game.cannon = Cannon(avatar);
            game.rope = game.cannon.rope;
            game.accordionSound = game.fuseBurningSound = Sound;
            game.tauntSounds = game.disappointmentSounds = new[] { Sound };
            // This names the Boat background scene, which receives a ScenePositions object when it
            // loads additively.
            WithBackgroundScene(game, BackgroundScene.Boat);
            controller.SetActive(true);
            new GameObject("Lighting").AddComponent<LightmapManager>().lightingSetups.Add(new LightmapManager.LightingSetup { name = "Dusk", globalTint = Dusk });
            return game;
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void LevelEndsInTheCaptainsFallOrTheCannonsBreaking(bool win)
        {
            ChooseNewPlayer();
            PirateGame game = null;
            var errors = new LoggedErrors();
            StartLevel(Level("Games:PirateGame"), scene => game = PirateScene());
            BaseTrialBehaviour trials = null;
            // `game?.` is needed because the scene builder has not necessarily run yet, and
            // `trials` is captured inside the condition.
            Assert.True(RunUntil(() => (trials = game?.trialBehaviour) != null && trials.trialState == BaseTrialBehaviour.TrialState.Active
                && !game.levelAnimPlaying && trials.GetTargetAnswerObject().gameObject.IsClickable()));

            // a wrong balloon: the cannon fails, and the pirate's arrow flies along its trajectory into the target area
            Click(trials.GetTargetAnswerObject(false).gameObject);
            Assert.True(RunUntil(() => game.cannon.firingFailParticleEffect.isPlaying));
            Arrow arrow = null;
            Assert.True(RunUntil(() => (arrow = Object.FindObjectOfType<Arrow>()) != null));
            float startHeight = arrow.transform.position.y;
            Assert.True(RunUntil(() => !arrow.IsFlying));
            // The arrow must land within 1.5 of the cannon's position (0, -5, 8).
            Assert.True(Vector3.Distance(new Vector3(0, -5, 8), arrow.transform.position) < 1.5f);

            // the right one: the cannon ball flies toward it and blows it up, and it drops
            HotAirBalloon target = trials.GetTargetAnswerObject().GetComponent<HotAirBalloon>();
            // The right balloon is clicked only once the failed shot's animation has ended.
            Assert.True(RunUntil(() => !game.levelAnimPlaying));
            Click(target.gameObject);
            BaseProjectile ball = null;
            Assert.True(RunUntil(() => (ball = Object.FindObjectOfType<ExplodingProjectile>()) != null));
            // A dot product above 0.9 means the ball's forward points within about 26 degrees of
            // the direction to the target.
            Assert.True(Vector3.Dot(ball.transform.forward, (target.transform.position - ball.transform.position).normalized) > 0.9f);
            Assert.True(RunUntil(() => target.isHit));
            Assert.False(target.exploder.balloonRenderer.enabled);
            Assert.True(target.IsDropping);
            Assert.Equal(Dusk, target.ParticleTintColor); // the scene's lighting tints the burst

            // the rest of the level: all right to win, three more wrong to lose; the ending as the game leaves the level
            CannonBreaking breaking = game.cannon.GetComponent<CannonBreaking>();
            Parachute parachute = game.pirateCaptain.GetComponentInChildren<Parachute>();
            bool captainHit = false, cannonBroken = false, ropeLetGo = false;
            Game.Instance.SceneEndedEvent += () =>
            {
                // This counts as a hit only if the captain is hit and the parachute has left the
                // captain's hierarchy.
                captainHit = game.pirateCaptain.isHit && parachute.transform.parent == null;
                cannonBroken = breaking.particleEffect.isPlaying;
                ropeLetGo = game.rope.transform.Find("AvatarEnd").GetComponent<CharacterJoint>() == null;
            };
            // The indexes are `PlayLevel`'s own trial numbers, so 0 is the trial after the one
            // answered above. The losing run ends with 2 correct and the winning run with 5.
            PlayLevel(game, win ? new int[0] : new[] { 0, 1, 2 });
            Assert.Equal(win ? 5 : 2, game.correctTrialsInLevel);
            Assert.Equal(win, captainHit);
            Assert.Equal(!win, cannonBroken);
            Assert.True(ropeLetGo);
            errors.Dispose();
            Assert.Empty(errors);
        }
    }
}
