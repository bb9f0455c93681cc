/*
 * Plays one digging level through the trial-game harness. The scene callback builds the controller
 * with its item factory, item behaviour and cinematic, then wires the blocks, the avatar with its
 * tools, the sounds and the digger from resources. Six trials follow, and the odd ones start with
 * a wrong tap. Each trial must end with the block grid centred on the target's coordinate. After
 * that the test checks the worn tools, the closing diamond and the level's result.
 */
using QuateVia.avatar;
using QuateVia.ingame;
using QuateVia.ingame.digging;
using UnityEngine;
using Xunit;

namespace QuateVia.Tests
{
    public class DiggingGameTests : TrialGameRun
    {
        static T SceneObjectOf<T>(string name, Transform parent = null) where T : Component =>
            GameRun.SceneObject<T>(name, null, parent);

        // The items lie on blocks around the digger; the avatar digs its way to the block picked, a wrong one is a rock
        // it hits first; at the level's end it digs down to a diamond.
        [Fact]
        public void TheAvatarDigsToTheBlocksPicked()
        {
            // Set inside the scene callback, so it stays null until Start has run that callback.
            DiggingGame game = null;
            Start("Games:DiggingGame", scene => game = Controller<DiggingGame>(g =>
            {
                Camera.main.gameObject.AddComponent<CameraShake>();
                g.blocks = Object.Instantiate(Resources.Load<Blocks>("ingame/digging/Blocks"));
                // Made with its last argument false and turned on only further down, once the
                // avatar beneath it has its tools listed.
                Transform digging = GameRun.SceneObject<Transform>("Digging", null, null, false);
                PlayerAvatar avatar = Object.Instantiate(Resources.Load<PlayerAvatar>("avatar/Avatar"), digging);
                avatar.itemsToWear.Add(Resources.Load<GameObject>("ingame/digging/Pick"));
                avatar.itemsToWear.Add(Resources.Load<GameObject>("ingame/digging/Shovel"));
                digging.gameObject.SetActive(true); // the avatar wakes wearing the tools
                g.avatarScript = avatar.gameObject.AddComponent<DiggingGameAvatar>();
                Serialized(g.avatarScript, "rockHitParticles", SceneObjectOf<ParticleSystem>("RockHit"));
                Serialized(g.avatarScript, "rockDestroyParticles", SceneObjectOf<ParticleSystem>("RockDestroy"));
                // 4410 samples at 44100 Hz in one channel make a 0.1 second clip, and every sound
                // field below gets this same clip.
                AudioClip clip = AudioClip.Create("dig", 4410, 1, 44100, false);
                g.sounds = SceneObjectOf<DiggingGameSounds>("Sounds");
                foreach (string sound in new[] { "shovelClong", "diamondFound" }) Serialized(g.sounds, sound, clip);
                foreach (string sounds in new[] { "digSounds", "footStepSounds" }) Serialized(g.sounds, sounds, new[] { clip });
                g.digger = SceneObjectOf<BlockDigger>("Digger");
                Serialized(g.digger, "ground", g.blocks);
                Serialized(g.digger, "avatar", g.avatarScript);
                Serialized(g.digger, "sounds", g.sounds);
                // The camera and the avatar are the objects handed to the digger to move.
                Serialized(g.digger, "movableObjects", new[] { Camera.main.transform, avatar.transform });
                Serialized(g.digger, "backgroundObjects", new[] { new GameObject("Surface") });
                // The cinematic is one of the components listed in the Controller call; its
                // diamond grows to twice its scale over one second.
                DiggingGameCinematic cinematic = g.GetComponent<DiggingGameCinematic>();
                cinematic.diamondPrefab = Resources.Load<GameObject>("ingame/digging/Diamond");
                cinematic.diamondEndScale = 2f;
                cinematic.diamondEndGrowthTime = 1f;
                Serialized(g.GetComponent<SimpleItemFactory>(), "itemPrefab", Resources.Load<BlockTrialObject>("ingame/digging/BlockItem"));
            }, typeof(SimpleItemFactory), typeof(DiggingGameItemBehaviour), typeof(DiggingGameCinematic)));

            // Zero-based trials 1, 3 and 5 tap a wrong block first; trials 0, 2 and 4 go straight
            // to the target.
            for (int trial = 0; trial < 6; trial++)
            {
                NextTrial(game);
                if (trial % 2 == 1)
                {
                    Tap(game.trialBehaviour.GetTargetAnswerObject(false).gameObject);
                    // A rock counts as hit when a RockBlock sits in any of the three neighbours
                    // checked: one row on, or one column to either side of the centre.
                    Assert.True(RunUntil(() => game.blocks.GetBlock<RockBlock>(game.blocks.Center.row + 1, game.blocks.Center.column) != null
                        || game.blocks.GetBlock<RockBlock>(game.blocks.Center.row, game.blocks.Center.column - 1) != null
                        || game.blocks.GetBlock<RockBlock>(game.blocks.Center.row, game.blocks.Center.column + 1) != null), "no rock hit");
                }
                BlockTrialObject target = Target<BlockTrialObject>(game);
                // The coordinate is read before the tap and then compared with blocks.Center each
                // frame until they match.
                BlockGrid.Coordinate block = target.Block.Coordinate;
                Tap(target.gameObject);
                Assert.True(RunUntil(() => game.blocks.Center.Equals(block)), "the avatar does not dig to the block");
            }
            foreach (string tool in new[] { "Pick(Clone)", "Shovel(Clone)" })
                Assert.NotNull(game.avatarScript.transform.FindTransformInChildren(tool)); // both still worn, each in a hand of its own
            Assert.True(RunUntil(() => Object.FindObjectOfType<Diamond>() != null), "no diamond at the end");
            AssertLevelPlayed(game, "Games:DiggingGame", 3, 3);
        }
    }
}
