using QuateVia.avatar;
using QuateVia.ingame;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using UnityEditor.Events;
using Xunit;

namespace QuateVia.Tests
{
    // What the scenes of the root-folder games hold in common, as the tests build them.
    static class RootGameScenes
    {
        // A child object with the given components (added once it is in place, so that they wake as the parent does).
        public static GameObject Part(GameObject parent, string name, params System.Type[] components)
        {
            GameObject part = new GameObject(name);
            // With worldPositionStays false, the part sits at its parent's origin in the parent's
            // frame.
            part.transform.SetParent(parent.transform, false);
            foreach (System.Type type in components) part.AddComponent(type);
            return part;
        }

        // An answer button of a UI scene: its click goes to the item's dispatcher (the scene's wiring). It is inactive,
        // so that the caller sets its item's fields before it wakes.
        public static Button AnswerButton(Transform canvas, string name)
        {
            GameObject button = SceneObjects.Child(canvas.gameObject, name);
            button.SetActive(false);
            Button b = button.AddComponent<Button>();
            b.targetGraphic = button.AddComponent<Image>();
            // A persistent listener is part of the button's serialized onClick, as the scene's own
            // wiring would be.
            UnityEventTools.AddPersistentListener(b.onClick, button.AddComponent<EventDispatcher>().NotifyMouseClicked);
            return b;
        }

        // The player's avatar as the game scenes hold it (an instance of the shipped avatar prefab, tagged Player), its model animated.
        public static PlayerAvatar Avatar(Transform holder = null)
        {
            PlayerAvatar avatar = Object.Instantiate(Resources.Load<PlayerAvatar>("avatar/Avatar"), holder);
            avatar.tag = "Player";
            avatar.ModelInstance.AddComponent<Animator>();
            return avatar;
        }

        // Plays the level to its end with clicks on its world items: each trial answered right, but the trials whose
        // number is in wrongTrials first with a wrong item (then the right one, where the trial goes on); then waits
        // for the level's ending animations to end.
        public static void PlayLevel(BaseTrialGame game, params int[] wrongTrials)
        {
            BaseTrialBehaviour trials = game.trialBehaviour;
            bool Active() => trials.trialState == BaseTrialBehaviour.TrialState.Active;
            // The target takes a click only in an active trial, with no level animation playing
            // and a target present.
            bool TargetClickable() => Active() && !game.levelAnimPlaying && trials.GetTargetAnswerObject() != null && trials.GetTargetAnswerObject().gameObject.IsClickable();
            // There is no bound on the loop: it ends only on levelEnded, and a trial that never
            // takes a click fails the RunUntil assert.
            for (int trial = 0; ; trial++)
            {
                Assert.True(GameRun.RunUntil(() => game.levelEnded || TargetClickable()), "trial " + trial + " takes no click");
                if (game.levelEnded) break;
                if (System.Array.IndexOf(wrongTrials, trial) >= 0)
                {
                    Click(trials.GetTargetAnswerObject(false).gameObject);
                    // Waits until the wrong answer has registered, and then either the trial has
                    // ended or the target takes clicks again.
                    Assert.True(GameRun.RunUntil(() => game.trialResult == TrialResult.Wrong && (!Active() || TargetClickable())));
                }
                // A wrong answer may end the trial, so the right item is clicked only while the
                // trial is still active.
                if (Active()) Click(trials.GetTargetAnswerObject().gameObject);
                Assert.True(GameRun.RunUntil(() => game.levelEnded || !Active()));
            }
            // the level's ending animations, then the reward starts (the game stops updating)
            Assert.True(GameRun.RunUntil(() => !game.enabled), "the level does not end");
        }

        // The scene's sprite item factory, with its item sprites.
        public static SpriteItemFactory ItemFactory(GameObject controller)
        {
            var factory = controller.AddComponent<SpriteItemFactory>();
            // All three states share the one placeholder sprite.
            factory.baseSprite = factory.correctSprite = factory.wrongSprite = Art;
            return factory;
        }

        // A click on a 2D item where no other clickable item lies over it (the stand-in does not push overlapping
        // bodies apart, as physics would).
        public static void Click(GameObject item)
        {
            Collider2D collider = item.GetComponent<Collider2D>();
            var others = Object.FindObjectsOfType<Collider2D>().Where(c => c != collider && c.enabled && c.gameObject.IsClickable()).ToList();
            // Without a collider the extents are zero, so every offset gives the item's centre.
            Vector3 extents = collider == null ? Vector3.zero : collider.bounds.extents;
            foreach (Vector2 offset in new[] { Vector2.zero, Vector2.left, Vector2.right, Vector2.up, Vector2.down })
            {
                // Each point is 0.7 of the extents from the centre, which keeps it inside the
                // bounds. With extents (1, 0.5) and offset left, the point is 0.7 to the left.
                Vector3 point = item.transform.position + Vector3.Scale(offset * 0.7f, extents);
                if (collider == null || !others.Any(c => c.OverlapPoint(point)))
                {
                    SimulatedInput.ClickMouse(Camera.main.WorldToScreenPoint(point));
                    return;
                }
            }
            // Every tried point is covered by another item, so the click goes through
            // GameRun.Click.
            GameRun.Click(item);
        }

        // Missing art is a blank placeholder.
        public static Sprite Art => Resources.Load<Sprite>("graphics/ItemBase");
        public static AudioClip Sound => Resources.Load<AudioClip>("sound/effects/effect");

        // A game whose scene names a background scene (the scene's flag): when that scene loads additively, it holds
        // one camera and avatar placement.
        public static void WithBackgroundScene(BaseTrialGame game, BackgroundScene background)
        {
            GameRun.Serialized(game, "backgroundScenes", background);
            // ScenePositions is added only when that scene loads.
            GameRun.WhenSceneLoads(background.ToString(), scene => new GameObject("ScenePositions").AddComponent<ScenePositions>());
        }
    }
}
