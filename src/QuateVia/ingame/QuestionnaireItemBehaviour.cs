/*
 * Makes answer buttons leave immediately: a wrongly clicked or selected button is faded and reset
 * with zero time and delay. At the trial end, after the base correct-answer display, the routine
 * waits an extra 2 seconds when the feedback is EndShowCorrect.
 */
using System.Collections;
using System.Collections.Generic;
using QuateVia.ingame;
using UnityEngine;

namespace QuateVia.ingame
{
    public class QuestionnaireItemBehaviour : BaseItemBehaviour
    {
        private QuestionnaireGame _module;
        public QuestionnaireGame Module
        {
            get
            {
                if (_module == null)
                {
                    _module = baseModule as QuestionnaireGame;
                }
                return _module;
            }
        }

        /// <summary>
        /// The fadeTime and delay arguments are ignored; both steps use zero.
        /// </summary>
        protected internal override void DisableTrialItem(BaseTrialObject itemObject, float fadeTime = 0.6f, float delay = 0f)
        {
            // Mark item disabled if still there but clicked wrong
            base.DisableTrialItem(itemObject, 0f, 0f);

            // Move to item factory
            baseModule.FadeAndResetTrialItem(itemObject.gameObject, false, 0f, 0f);
        }

        protected override void MarkSelectedItem(BaseTrialObject trialObject)
        {
            // The base marking is not called; the selected button is removed at once.
            baseModule.FadeAndResetTrialItem(trialObject.gameObject, false, 0f, 0f);
        }

        protected override IEnumerator ShowCorrectAnswersAndEndTrial()
        {
            yield return StartCoroutine(base.ShowCorrectAnswersAndEndTrial());

            if (baseModule.trialBehaviour.feedback.wrong == TrialWrongFeedback.EndShowCorrect)
            {
                yield return new WaitForSeconds(2);
            }

            // The flag is cleared only after the optional 2-second wait, so anything waiting on it
            // also waits through that pause.
            baseModule.trialBehaviour.trialAnimPlaying = false;
        }
    }
}
