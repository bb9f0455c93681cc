/*
 * Builds a UI scene for a true/false questionnaire with a question text and two answer buttons,
 * and plays the "Tests:FluencyTest" level. The first trial is answered right and the second wrong;
 * after the wrong answer, only the right answer object may remain active. At the end, the test
 * checks that the question text is a single space, that no errors were logged and that exactly one
 * trial counted as correct.
 */
using System.Linq;
using QuateVia.ingame;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace QuateVia.Tests
{
    public class QuestionnaireGameTests : GameRun
    {
        // A true/false answer button of the scene, with its text.
        static GameObject AnswerButton(string name, Transform canvas)
        {
            GameObject button = RootGameScenes.AnswerButton(canvas, name).gameObject;
            button.AddComponent<TrialQuestionnaireObject>().text = SceneObjects.Add<TextMeshProUGUI>(button, "Text");
            button.SetActive(true);
            return button;
        }

        [Fact]
        public void TrueFalseQuizPlaysToItsEnd()
        {
            ChooseNewPlayer();
            QuestionnaireGame game = null;
            using (var errors = new LoggedErrors())
            {
                StartLevel(Level("Tests:FluencyTest"), scene =>
                {
                    SceneObjects.MainCamera();
                    var canvas = new GameObject("Canvas", typeof(RectTransform)).AddComponent<Canvas>().transform;
                    var controller = new GameObject("GameController") { tag = "GameController" };
                    controller.SetActive(false);
                    controller.AddComponent<QuestionnaireTrialBehaviour>();
                    controller.AddComponent<QuestionnaireItemBehaviour>();
                    controller.AddComponent<DummyItemFactory>();
                    game = controller.AddComponent<QuestionnaireGame>();
                    game.question = SceneObjects.Child(canvas.gameObject, "Question");
                    Serialized(game, "questionText", SceneObjects.Add<TextMeshProUGUI>(game.question, "QuestionText"));
                    game.trueButton = AnswerButton("TrueButton", canvas);
                    game.falseButton = AnswerButton("FalseButton", canvas);
                    controller.SetActive(true);
                });
                // a right answer, then a wrong one: the right answer stays in place while the rest fade out
                foreach (bool right in new[] { true, false })
                {
                    Assert.True(RunUntil(() => game != null && game.trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Active && game.trueButton.IsClickable()));
                    // The right answer object is taken before the click so it can be compared
                    // after a wrong answer.
                    BaseTrialObject target = game.trialBehaviour.GetTargetAnswerObject(true);
                    // `right` selects either the right answer object or a wrong one.
                    Assert.True(SimulatedInput.ClickUI(game.trialBehaviour.GetTargetAnswerObject(right).gameObject));
                    Assert.True(RunUntil(() => game.trialBehaviour.trialState != BaseTrialBehaviour.TrialState.Active));
                    if (!right)
                        Assert.Equal(new[] { target }, game.trialItemFactory.activeTrialObjects);
                }
                Assert.True(RunUntil(() => game.levelEnded));
                // When the level ends, the question text is left as a single space.
                Assert.Equal(" ", game.QuestionText);
                Assert.Empty(errors);
            }
            Assert.Equal(1, game.correctTrialsInLevel);
        }
    }
}
