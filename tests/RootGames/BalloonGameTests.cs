/*
 * Builds the balloon game's 2D scene in code and plays it. The scene has a camera, walls, a
 * background, the avatar hanging from a hinge under balloons, and a controller carrying the trial
 * and item behaviours, a sprite factory, the intro cinematic and the aiding bird. The theory runs
 * the classic and continuous levels. It first goes through the intro, then traces one right answer
 * by hand. `PlayLevel` plays the rest, and a `SceneEndedEvent` handler captures the ending state
 * at the moment the scene ends. The fact tests `CharacterHanger`'s springs and `BalloonExploder`'s
 * effect pool on bare objects, without a level.
 */
using System.Linq;
using QuateVia.avatar;
using QuateVia.ingame;
using QuateVia.ingame.balloongame;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using static QuateVia.Tests.RootGameScenes;

namespace QuateVia.Tests
{
    public class BalloonGameTests : GameRun
    {
        static BalloonGame BalloonScene()
        {
            Camera camera = SceneObjects.MainCamera();
            camera.orthographicSize = 1;
            new GameObject("Walls").AddComponent<RelativePositioner>();
            new GameObject("Background", typeof(SpriteRenderer)) { tag = "TAG_BACKGROUNDIMAGE" }.AddComponent<ModuleBackground>();
            PlayerAvatar avatar = Avatar();
            avatar.gameObject.AddComponent<Animator>();
            GameObject hanger = new GameObject("CharacterHanger", typeof(HingeJoint2D));
            hanger.transform.position = new Vector3(0, -0.3f, 0);
            avatar.transform.SetParent(hanger.transform, false);
            GameObject anchor = Part(avatar.gameObject, "CharacterRopeHanger");
            anchor.AddComponent<CharacterHangerHinge>().enabled = false;

            var controller = new GameObject("GameController") { tag = "GameController" };
            controller.SetActive(false);
            controller.AddComponent<AudioSource>();
            controller.AddComponent<BalloonGameTrialBehaviour>();
            controller.AddComponent<BalloonGameItemBehaviour>();
            // The factory comes with placeholder sprites, and its private `itemPrefab` is set to
            // the shipped balloon prefab.
            SpriteItemFactory factory = RootGameScenes.ItemFactory(controller);
            Serialized(factory, "itemPrefab", Resources.Load<BalloonTrialObject>("ingame/balloongame/Balloon"));
            BalloonGame game = controller.AddComponent<BalloonGame>();
            BalloonGameCinematic cinematic = controller.AddComponent<BalloonGameCinematic>();
            // The intro uses three timed steps of 0.5 each.
            cinematic.startCinematicTimes = new[] { 0.5f, 0.5f, 0.5f };
            cinematic.birdPrefab = Resources.Load<BirdScript>("ingame/balloongame/Bird");
            cinematic.scream = cinematic.endCheer = Sound;
            Serialized(game, "cinematic", cinematic);
            game.characterAnchor = anchor;
            game.characterHanger = hanger;
            game.groundLevelTarget = new GameObject("Ground");
            game.groundLevelTarget.transform.position = new Vector3(0, -0.9f, 0);
            game.explosionPrefab = Resources.Load<GameObject>("ingame/balloongame/Explosion");
            game.aidingBird = Object.Instantiate(cinematic.birdPrefab); // the scene's aiding bird, an instance of the bird prefab
            game.balloonPop = game.boingSound = Sound;
            controller.SetActive(true);
            return game;
        }

        // Classic: each right answer pops a balloon and the avatar sinks toward the ground; continuous: a new balloon
        // comes for each popped one. The intro shows the bird (the continuous run skips it); at the end a flock of birds
        // pops the balloons left, and the avatar drops to the ground.
        [Theory]
        [InlineData("Games:BalloonGame")]
        [InlineData("Games:BalloonGameContinuous")]
        public void BalloonsPopToTheLevelsEnd(string level)
        {
            // The level name decides the mode: "Games:BalloonGameContinuous" gives true and
            // "Games:BalloonGame" gives false.
            bool continuous = level.EndsWith("Continuous");
            ChooseNewPlayer();
            BalloonGame game = null;
            var errors = new LoggedErrors();
            StartLevel(Level(level), scene => game = BalloonScene());
            GameObject skip = null;
            // `skip` is assigned inside the condition, so the button is captured as soon as it
            // exists.
            Assert.True(RunUntil(() => (skip = GameObject.Find("SkipButton_old(Clone)")) != null));
            BalloonGameCinematic cinematic = game.GetComponent<BalloonGameCinematic>();
            if (continuous)
            {
                Click(skip);
                // In the continuous run the skip click must stop the cinematic within the limit of
                // 3 passed to `RunUntil`.
                Assert.True(RunUntil(() => !cinematic.Playing, 3));
            }
            else
            {
                Assert.True(RunUntil(() => game.aidingBird.transform.Find("Text").gameObject.activeSelf)); // the bird's scream
                Assert.True(RunUntil(() => !cinematic.Playing));
                // Unity's `==` counts a destroyed object as null, so this checks that the skip
                // button went away when the intro ended on its own.
                Assert.True(skip == null);
            }
            Assert.True(game.aidingBird.Flying);
            // These are baselines taken before the first answer, for the balloon count and for the
            // height the avatar sinks from.
            int balloons = game.balloons.Count;
            float hangerStart = game.characterHanger.transform.position.y;

            // a right answer: the bird dashes at the balloon, which pops
            Assert.True(RunUntil(() => game.trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Active && !game.levelAnimPlaying));
            GameObject first = game.trialBehaviour.GetTargetAnswerObject().gameObject;
            RootGameScenes.Click(first);
            Assert.True(RunUntil(() => game.aidingBird.Dashing));
            // The popped balloon's object is destroyed, which makes `first` compare equal to null.
            Assert.True(RunUntil(() => first == null));
            // A classic level with six balloons drops to five, while the continuous level replaces
            // the popped balloon and keeps its count.
            Assert.Equal(continuous ? balloons : balloons - 1, game.balloons.Count);
            // Each remaining balloon's line must end at the avatar's rope anchor.
            Assert.All(game.balloons, b => Assert.Equal(game.characterAnchor.transform.position, b.GetComponentInChildren<SpriteLineRenderer>().endPoint));

            int flock = 0;
            bool hangerOnGround = false;
            // The handler is subscribed before `PlayLevel` and records the state the moment the
            // scene ends, and the assertions read those captured values afterwards.
            Game.Instance.SceneEndedEvent += () =>
            {
                // The aiding bird is itself a `BirdScript` instance, so subtracting one leaves
                // only the ending flock.
                flock = Object.FindObjectsOfType<BirdScript>().Length - 1;
                // A hanger whose `HingeJoint2D` is gone has been let go.
                hangerOnGround = game.characterHanger.GetComponent<HingeJoint2D>() == null;
            };
            // `PlayLevel` counts trials from its own start, so trial 0 here is the level's second
            // trial, answered wrong first and then right.
            PlayLevel(game, 0);
            // In the continuous run, every balloon still up at the end is popped by one bird of
            // the flock.
            Assert.Equal(continuous ? balloons : 0, flock); // the classic level's six answers pop its six balloons
            Assert.Empty(game.balloons);
            Assert.True(hangerOnGround);
            Assert.True(game.characterHanger.transform.position.y < hangerStart || continuous);
            errors.Dispose();
            Assert.Empty(errors);
        }

        // The avatar hangs from every balloon on springs, let go one by one; a popped balloon bursts in a darker tint
        // of its colour from a pool of four effects, used in turn.
        [Fact]
        public void AvatarHangsFromTheBalloonsThatPop()
        {
            var errors = new LoggedErrors();
            // Five balloons are placed at x = -2 to 2, at height 2, each with a body, a collider
            // and a coloured mesh child.
            GameObject[] balloons = Enumerable.Range(0, 5).Select(i =>
            {
                GameObject balloon = new GameObject("Balloon" + i, typeof(Rigidbody2D), typeof(CircleCollider2D)) { tag = "TAG_INGAME" };
                balloon.transform.position = new Vector3(i - 2, 2, 0);
                Part(balloon, "Mesh", typeof(MeshFilter), typeof(MeshRenderer), typeof(RandomMeshColor)).GetComponent<MeshFilter>().mesh = new Mesh();
                return balloon;
            }).ToArray();
            GameObject character = new GameObject("Character");
            var hanger = character.AddComponent<CharacterHanger>();
            SpringJoint2D[] joints = character.GetComponents<SpringJoint2D>();
            Assert.Equal(balloons.Select(b => b.GetComponent<Rigidbody2D>()), joints.Select(j => j.connectedBody));
            hanger.RemoveBalloon(balloons[0]);
            // One frame runs before the count is taken, and the springs must drop from 5 to 4.
            PlayerLoop.Run(1);
            Assert.Equal(4, character.GetComponents<SpringJoint2D>().Length);

            ParticleSystem effectPrefab = Resources.Load<ParticleSystem>("ingame/balloongame/Explosion");
            var effects = balloons.Select(balloon =>
            {
                var exploder = Part(balloon, "Exploder").AddComponent<BalloonExploder>();
                exploder.balloonRenderer = balloon.GetComponentInChildren<MeshRenderer>();
                exploder.explosionEffectPrefab = effectPrefab;
                // A frame passes between adding the exploder and calling `Explode`, so the
                // exploder has woken first.
                PlayerLoop.Run(1);
                exploder.Explode(Color.white);
                Assert.False(exploder.balloonRenderer.enabled);
                Color32 color = balloon.GetComponentInChildren<RandomMeshColor>().color32;
                // `Single` requires exactly one playing effect at this exploder's position.
                ParticleSystem effect = Object.FindObjectsOfType<ParticleSystem>().Single(p => p.isPlaying && p.transform.position == exploder.transform.position);
                // The burst is the balloon's colour at 75%. For example, a colour of (200, 100,
                // 40) gives (0.588, 0.294, 0.118).
                Assert.Equal(new Color(color.r / 255f * 0.75f, color.g / 255f * 0.75f, color.b / 255f * 0.75f), effect.startColor);
                return effect;
            }).ToList();
            // Five explosions share four effects, so the fifth reuses the first, and exactly four
            // distinct effects are seen.
            Assert.Same(effects[0], effects[4]);
            Assert.Equal(4, effects.Distinct().Count());
            errors.Dispose();
            Assert.Empty(errors);
        }
    }
}
