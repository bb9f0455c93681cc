/*
 * Plays one quiz level. The scene callback builds the controller's whole stage: a two-column
 * answer grid on a canvas fed by the UI item factory, a title, and an intro camera path whose end
 * event calls the controller. It also adds extra cameras with an audience path, hidden end credits
 * and fade, the host, three audio sources, the audience and a Player-tagged avatar. The test waits
 * for the intro to finish, then plays six trials by UI clicks, with a wrong answer first on odd
 * ones. It checks the answer colours and the audience shot, and finally the end credits.
 */
using System.Linq;
using QuateVia.ingame;
using QuateVia.ingame.quizgame;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace QuateVia.Tests
{
    public class QuizGameTests : TrialGameRun
    {
        /// <summary>
        /// The GameObject constructor adds T, so the object holds that component from the start.
        /// </summary>
        static GameObject Holding<T>(string name) where T : Component => new GameObject(name, typeof(T));

        // The quiz show: the level starts when the intro camera path ends; the answers fill a grid, a wrong one turns
        // red and the player is made to pick the right one, which turns green; the audience reacts and the cameras
        // cut to it at the trial's end; the end credits roll at the end.
        [Fact]
        public void TheQuizStartsWhenTheCameraPathEnds()
        {
            QuizGame game = null;
            CameraPathAnimator intro = null;
            Start("Quiz:QuizGame", scene => game = Controller<QuizGame>(g =>
            {
                GameObject canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
                g.grid = SceneObjects.Add<GridLayoutGroup>(canvas, "Grid");
                // Answers lay out two to a row in 300 by 100 cells.
                g.grid.constraintCount = 2;
                g.grid.cellSize = new Vector2(300f, 100f);
                var answers = g.GetComponent<UIItemFactory>();
                Serialized(answers, "itemsGroup", g.grid.gameObject.AddComponent<CanvasGroup>());
                Serialized(answers, "activeTrialItemsHolder", g.grid.transform);
                Serialized(answers, "itemPrefab", Resources.Load<UITrialObject>("ingame/quizgame/QuizAnswer"));
                g.titleText = new GameObject("Title").AddComponent<TextMeshPro>();
                intro = GameRun.SceneObject<CameraPathAnimator>("IntroCameraPath", a => a.pathTime = 2f);
                // At percent 1, the path's end, the event calls CameraPathFinished on the
                // controller; that call is what lets the level begin.
                intro.GetComponent<CameraPath>().eventList.AddEvent(new CameraPathEvent { percent = 1f, target = g.gameObject, methodName = "CameraPathFinished" });
                g.zoomCameraPath = intro;
                g.extraCameras = GameRun.SceneObject<ExtraCameras>("ExtraCameras", c =>
                {
                    c.gameObject.AddComponent<Animator>();
                    c.playerCamera = Holding<Camera>("PlayerCamera");
                    c.hostCamera = Holding<Camera>("HostCamera");
                    c.audienceCamera = Holding<Camera>("AudienceCamera");
                    c.audienceCameraPath = GameRun.SceneObject<CameraPathAnimator>("AudiencePath", a => a.playOnStart = false);
                });
                // The credits and the fade start inactive; the credits are then awaited as turned
                // on at the level's end.
                g.endCredits = Holding<RectTransform>("EndCredits");
                g.endCredits.SetActive(false);
                g.endCreditsText = SceneObjects.Add<TextMeshProUGUI>(g.endCredits, "Text");
                g.endCreditsRadial = SceneObjects.Child(g.endCredits, "Radial").transform;
                g.fadeToBlack = Holding<RectTransform>("FadeToBlack");
                g.fadeToBlack.SetActive(false);
                g.quizHost = new GameObject("Host");
                SceneObjects.Child(g.quizHost, "Model").AddComponent<Animator>();
                g.titleMusic = g.gameObject.AddComponent<AudioSource>();
                g.correctClap = g.gameObject.AddComponent<AudioSource>();
                g.wrongClap = g.gameObject.AddComponent<AudioSource>();
                // One AudienceReactions object is shared by the controller and its item behaviour.
                g.audience = g.GetComponent<QuizGameItemBehaviour>().audience = GameRun.SceneObject<AudienceReactions>("Audience", a =>
                {
                    a.gameObject.AddComponent<AudioSource>();
                    a.gameObject.AddComponent<AudioSource>();
                    a.mixer = new AudioMixer();
                    // Gasps and oohs share one array holding a 0.1 second clip.
                    a.gasps = a.oohs = new[] { AudioClip.Create("ooh", 4410, 1, 44100, false) };
                });
                Object.Instantiate(Resources.Load<GameObject>("avatar/Avatar")).tag = "Player";
            }, typeof(UIItemFactory), typeof(QuizGameItemBehaviour), typeof(QuizGameTrialBehaviour)));

            // Waits for whichever comes first, a trial or the intro stopping; the null check after
            // it shows that the intro ended first.
            Assert.True(RunUntil(() => game.activeTrial != null || !intro.isPlaying));
            Assert.Null(game.activeTrial); // nothing before the camera path's end
            for (int trial = 0; trial < 6; trial++)
            {
                NextTrial(game);
                Assert.False(game.extraCameras.audienceCamera.activeSelf);
                var right = (UITrialObject)game.trialBehaviour.GetTargetAnswerObject();
                if (trial % 2 == 1)
                {
                    var wrong = (UITrialObject)game.trialBehaviour.GetTargetAnswerObject(false);
                    // ClickUI returns whether the click landed; the wrong answer must be red at
                    // once, while the right one is awaited until it is interactable again.
                    Assert.True(SimulatedInput.ClickUI(wrong.gameObject));
                    Assert.Equal(Color.red, wrong.GetComponent<Image>().color);
                    Assert.True(RunUntil(() => right.selectable.IsInteractable()), "the right answer is not offered");
                }
                Assert.True(SimulatedInput.ClickUI(right.gameObject));
                Assert.Equal(Color.green, right.GetComponent<Image>().color);
                // The audience camera is off at each trial's start and must come on by the trial's
                // end.
                Assert.True(RunUntil(() => game.extraCameras.audienceCamera.activeSelf), "no audience shot at the trial's end");
            }
            Assert.True(RunUntil(() => game.endCredits.activeSelf), "no end credits");
            AssertLevelPlayed(game, "Quiz:QuizGame", 3, 3);
        }
    }
}
