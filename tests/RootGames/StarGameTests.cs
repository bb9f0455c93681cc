/*
 * Builds the star game's scene in code and plays one level of it with a returning player. It
 * checks how the star pattern resumes from saved progress, switches when the debug key is pressed,
 * and carries progress over to the next pattern. StarScene keeps the controller inactive until the
 * item behaviour, the item factory and the StarGame, with its sputnik and avatar references, are
 * all in place. The level test then drives simulated input and the frame loop and checks the
 * pattern, the sputnik and the progress saved for the player.
 */
using System.Collections.Generic;
using System.Linq;
using QuateVia.avatar;
using QuateVia.ingame;
using QuateVia.player;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace QuateVia.Tests
{
    public class StarGameTests : GameRun
    {
        // What the star game's scene holds: the star pattern with its pattern data and the shipped shooting star, the
        // sputnik, the avatar at the telescope, the game and its item factory.
        internal static StarGame StarScene()
        {
            // With an orthographic size of 1 the view is two units high, which is where the
            // sputnik's viewport position is read.
            SceneObjects.MainCamera().orthographicSize = 1;
            SceneObject<StarPattern>("StarPattern", p =>
            {
                // The order of the pattern files is Kite then Dipper.
                p.starPatterns = new List<TextAsset> { Resources.Load<TextAsset>("StarPatterns/Kite"), Resources.Load<TextAsset>("StarPatterns/Dipper") };
                p.shootingStarPrefab = Resources.Load<GameObject>("ingame/stargame/ShootingStar");
                p.starLineCamera = Camera.main;
            });
            var sputnik = new GameObject("Sputnik", typeof(MeshRenderer), typeof(BoxCollider2D));
            RootGameScenes.Part(sputnik, "Strobe Light", typeof(ParticleSystem));
            RootGameScenes.Part(sputnik, "Explosion Particle", typeof(ParticleSystem));
            PlayerAvatar avatar = RootGameScenes.Avatar();
            var controller = new GameObject("GameController") { tag = "GameController" };
            // Inactive until every reference is set, so StarGame's start-up code sees the sputnik
            // and the avatar.
            controller.SetActive(false);
            controller.AddComponent<StarGameItemBehaviour>();
            RootGameScenes.ItemFactory(controller);
            StarGame game = controller.AddComponent<StarGame>();
            game.sputnik = sputnik.AddComponent<Sputnik>();
            game.sputnik.explosionSound = RootGameScenes.Sound;
            game.avatar = avatar.gameObject.AddComponent<StarGameAvatar>();
            game.avatar.telescopeEnd = RootGameScenes.Part(avatar.gameObject, "TelescopeEnd").transform;
            controller.SetActive(true);
            return game;
        }

        [Fact]
        public void StarsFillThePatternThroughALevel()
        {
            var player = ChooseNewPlayer();
            var errors = new LoggedErrors();
            // a returning player: two stars of the dipper are in the sky
            player.progress.SetSetting(ProgressID.starGamePatterId, "Dipper", DataChangeImportance.Normal);
            player.progress.SetSetting(ProgressID.starGameProgress, 2, DataChangeImportance.Normal);
            StarGame game = null;
            StarPattern pattern = null;
            bool linesShown = false;
            StartLevel(Level("Games:StarGame"), scene => game = StarScene());
            // Waits until the scene is built and the first trial is active.
            Assert.True(RunUntil(() => game != null && game.trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Active));
            pattern = GameObject.Find("StarPattern").GetComponent<StarPattern>();
            Assert.Equal(("Dipper", 2), (pattern.PatternId, pattern.Progress));
            // the debug key (AltGr+H) brings the kite but one star
            SceneObject<DebugStarPattern>("DebugStarPattern", d =>
            {
                Serialized(d, "pattern", pattern);
                Serialized(d, "patternFile", Resources.Load<TextAsset>("StarPatterns/Kite"));
            });
            // AltGr is held across the H tap and two frames, so the debug command sees the
            // combination.
            SimulatedInput.PressKey(KeyCode.AltGr);
            SimulatedInput.TapKey(KeyCode.H);
            PlayerLoop.Run(2);
            SimulatedInput.ReleaseKey(KeyCode.AltGr);
            // The kite comes with progress 3 and one star left, so a single right answer completes
            // it.
            Assert.Equal(("Kite", 3, 1), (pattern.PatternId, pattern.Progress, pattern.StarsLeft));
            // the sputnik flies over once; a click blows it up
            Assert.True(RunUntil(() => game.sputnik.Enabled && Camera.main.WorldToViewportPoint(game.sputnik.transform.position).x > 0.2f, 1500));
            Click(game.sputnik.gameObject);
            Assert.True(RunUntil(() => game.sputnik.IsExploding, 10));
            // the first right answer completes the kite: its lines show, its stars explode, and the dipper comes
            game.trialBehaviour.trialEvents.TrialFinishedEvent += () => linesShown |= GameObject.Find("StarLine") != null;
            RootGameScenes.PlayLevel(game, 1);
            Assert.True(linesShown);
            Assert.Equal("Dipper", player.progress.GetSetting(ProgressID.starGamePatterId, ""));
            // After the kite, the dipper comes back with progress 4 rather than the 2 it started
            // with, and three stars left.
            Assert.Equal(4, player.progress.GetSetting(ProgressID.starGameProgress, 0));
            Assert.Equal(3, pattern.StarsLeft);

            // Stops collecting errors before the empty check.
            errors.Dispose();
            Assert.Empty(errors);
        }
    }
}
