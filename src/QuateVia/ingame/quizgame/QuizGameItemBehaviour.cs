/*
 * Adds quiz-specific feedback to item clicks: answer images are tinted, the audience reacts, and a
 * disabled item leaves the active-object list at once. Each override adds its step before or after
 * the base behaviour.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

namespace QuateVia.ingame.quizgame
{
    public class QuizGameItemBehaviour : BaseItemBehaviour
    {
        public AudienceReactions audience;
        public Color correctColor = Color.green;
        public Color wrongColor = Color.red;

        protected internal override void CorrectItemClicked(GameObject gameItem)
        {
            base.CorrectItemClicked(gameItem);
            audience.React(baseModule.trialBehaviour.feedback.HasCorrectTrialFeedback);
        }

        protected override IEnumerator EnableItemsAfterDelay(float delay)
        {
            // trialAnimPlaying stays set for the whole base enable-after-delay routine and is
            // cleared once that routine finishes.
            baseModule.trialBehaviour.trialAnimPlaying = true;
            yield return StartCoroutine(base.EnableItemsAfterDelay(delay));
            baseModule.trialBehaviour.trialAnimPlaying = false;
        }

        protected internal override void WrongItemClicked(GameObject gameItem)
        {
            // Tints the wrongly chosen item before the base handling runs, but only when
            // wrong-answer feedback is on.
            if (baseModule.trialBehaviour.feedback.HasWrongTrialFeedback)
            {
                Image image = gameItem.GetComponent<Image>();
                image.color = wrongColor;
            }

            base.WrongItemClicked(gameItem);
            audience.React(baseModule.trialBehaviour.feedback.HasWrongTrialFeedback);
        }

        protected override void MarkSelectedItem(BaseTrialObject trialObject)
        {
            if (trialObject != null && trialObject.Item != null)
            {
                Image image = trialObject.GetComponent<Image>();
                // Target items turn correctColor and all others wrongColor; objects without an
                // item are left as they are.
                image.color = trialObject.Item.isTarget ? correctColor : wrongColor;
            }
        }

        protected internal override void DisableTrialItem(BaseTrialObject itemObject, float fadeTime, float delay)
        {
            baseModule.trialItemFactory.activeTrialObjects.Remove(itemObject); //removing objects on click to take part in resizing immediately
            base.DisableTrialItem(itemObject, fadeTime, delay);
        }
    }
}
