using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.game;
using UnityEngine;

namespace QuateVia.ingame.memorytaskcolours
{
    public class MemoryTaskItemBehaviour : BaseItemBehaviour
    {
        public List<string> SelectionOrder { get; set; }

        protected override void Awake()
        {
            base.Awake();
            // 6 is only the starting capacity. The list grows with further picks.
            SelectionOrder = new List<string>(6);
        }

        protected internal override void CorrectItemClicked(GameObject gameItem)
        {
            base.CorrectItemClicked(gameItem);
            // A correct item fades out once the base handling has run.
            baseModule.FadeAndResetTrialItem(gameItem, false, fadeTime : 0.6f);
        }

		internal override void ItemClicked(BaseEvent e)
		{
            // record every item the player selected in order
            BaseTrialObject trialObject = e.sender.GetComponent<BaseTrialObject>();
            // The pick is recorded before the base handling, which may end the trial.
            SelectionOrder.Add(trialObject.Item.loggingName);

			// do everything as usual
            base.ItemClicked(e);

            // since user can select multiple items at the same time
            // we have to increment trial item order here
            TrialItemWithOrder.globalOrder++;

            // update trial state after clicking an item
            baseModule.UpdateTrialInfo();

            // The wisp is restarted only while a target answer object remains.
            if (baseModule.WispInstance != null)
            {
                var targetObj = baseModule.trialBehaviour.GetTargetAnswerObject();
                if (targetObj != null && targetObj.Item.isTarget)
                {
                    baseModule.WispInstance.TrialStarted();
                }
            }
		}

		/// <summary>
		/// Every selection raises the item-selected event, whether or not the answer was correct.
		/// </summary>
		protected override void NotifySelection(BaseTrialObject trialObject, bool answerWasCorrect)
		{
            itemEvents.InvokeItemSelectedEvent(trialObject);
		}

        public override bool HasMoreCorrectAnswers()
        {
            // Any item still on screen counts, whether or not it is a target.
            return baseModule.trialItemFactory.activeTrialObjects.Count > 0;
        }

		protected override void HandleWrongAnswer(GameObject clickedObject)
		{
            // Wrong item clicked
            BaseTrialObject touchedObject = clickedObject.GetComponent<BaseTrialObject>();
            if (touchedObject != null)
            {
                DisableTrialItem(touchedObject, 0.6f);
            }

            // Check whether it was the last item and the trial has ended with mistake. If yes - proceed to next trial

            if (!HasMoreCorrectAnswers())
            {
                // A wrong pick on the last remaining item ends the trial.
                baseModule.trialBehaviour.EndTrial();
            }
		}
    }
}
