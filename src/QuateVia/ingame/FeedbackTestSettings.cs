/*
 * Maps a test mode chosen in the Inspector onto three feedback parameters of a level's module
 * settings. The three parameters are how a wrong answer is handled, how a correct one is shown,
 * and whether the sound replays after a mistake. ApplySettings writes them through AddModuleParam
 * on the level it is given, so the level's settings must already exist when it is called.
 */
using UnityEngine;


using QuateVia.levels;
using QuateVia.adaptation;

namespace QuateVia.ingame {
    public class FeedbackTestSettings : MonoBehaviour {

        /// <summary>
        /// Each mode pairs a wrong-answer behaviour with a repeat flag: the "Repeat" suffix sets
        /// RepeatSoundAfterWrong true and "NoRepeat" sets it false. Correct-answer feedback is
        /// ShowCorrect in every mode except NoFeedback.
        /// </summary>
        public enum TestLevel {
            NoFeedback,
            ShowCorrectRepeat,
            ForceCorrectRepeat,
            ShowCorrectNoRepeat,
            ForceCorrectNoRepeat,
            AllCorrectRepeat,
            AllCorrectNoRepeat
        }
        /// <summary>
        /// Used when the component is added without an Inspector change: ForceCorrect on wrong
        /// answers, with the sound repeated.
        /// </summary>
        public TestLevel testLevel = TestLevel.ForceCorrectRepeat;

        /// <summary>
        /// Changes level.settings.moduleSettings in place and reads nothing back. A testLevel value
        /// outside the listed names matches no case and leaves the settings untouched.
        /// </summary>
        internal void ApplySettings(GameLevel level) {
            Debug.Log("*** Using test feedback settings:" + testLevel);
            switch (testLevel) {
                // The only mode that also turns off correct-answer feedback; a wrong trial ends
                // with EndNoFeedback.
                case TestLevel.NoFeedback:
                    level.settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndNoFeedback);
                    level.settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedBack, TrialCorrectFeedback.NoFeedback);
                    level.settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, false);
                    break;
                case TestLevel.ShowCorrectRepeat:
                    level.settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndShowCorrect);
                    level.settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedBack, TrialCorrectFeedback.ShowCorrect);
                    level.settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, true);
                    break;
                case TestLevel.ShowCorrectNoRepeat:
                    level.settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndShowCorrect);
                    level.settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedBack, TrialCorrectFeedback.ShowCorrect);
                    level.settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, false);
                    break;
                case TestLevel.ForceCorrectRepeat:
                    level.settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.ForceCorrect);
                    level.settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedBack, TrialCorrectFeedback.ShowCorrect);
                    level.settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, true);
                    break;
                case TestLevel.ForceCorrectNoRepeat:
                    level.settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.ForceCorrect);
                    level.settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedBack, TrialCorrectFeedback.ShowCorrect);
                    level.settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, false);
                    break;
                // The two AllCorrect modes differ from the ForceCorrect pair only in passing
                // DisableAnswer as the wrong-answer behaviour.
                case TestLevel.AllCorrectRepeat:
                    level.settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.DisableAnswer);
                    level.settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedBack, TrialCorrectFeedback.ShowCorrect);
                    level.settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, true);
                    break;
                case TestLevel.AllCorrectNoRepeat:
                    level.settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.DisableAnswer);
                    level.settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedBack, TrialCorrectFeedback.ShowCorrect);
                    level.settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, false);

                    break;
            }
        }
    }
}
