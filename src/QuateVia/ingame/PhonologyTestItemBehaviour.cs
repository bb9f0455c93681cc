/*
 * After any item click, lets the base class handle it and then plays the feedback sounds for that
 * result, followed by the tutorial sounds, through the PhonologyTest module, optionally pausing
 * the timeout timer first.
 */
using System.Collections;
using UnityEngine;

namespace QuateVia.ingame
{
    public class PhonologyTestItemBehaviour : BaseItemBehaviour
    {
        private PhonologyTest module;

        // Use this for initialization
        void Start()
        {
            module = baseModule as PhonologyTest;
        }

        protected internal override void CorrectItemClicked(GameObject gameItem)
        {
            base.CorrectItemClicked(gameItem);
            StartCoroutine(PlayTrialEnd(true));
        }

        protected internal override void WrongItemClicked(GameObject gameItem)
        {
            base.WrongItemClicked(gameItem);
            StartCoroutine(PlayTrialEnd(false));
        }

        /// <summary>
        /// The feedback coroutine finishes before the tutorial sounds start; this coroutine sets
        /// pauseTimeOutTimer but does not reset it.
        /// </summary>
        IEnumerator PlayTrialEnd(bool correct)
        {
            // pause timeout timer if specified so
            if (module.StopHourglassDuringInstruction)
            {
                module.pauseTimeOutTimer = true;
            }

            if (correct)
                yield return StartCoroutine(module.PlayFeedbackCorrectSounds());
            else
                yield return StartCoroutine(module.PlayFeedbackWrongSounds());

            yield return StartCoroutine(module.PlayTutorialSounds());
        }
    }
}
