/*
 * Handles clicks on memory task items. A correct item fades out, a wrong one is disabled, and the
 * trial ends once no active item is left. Each click also advances the shared order counter, which
 * the trial start resets to zero.
 */
using QuateVia.adaptation;
using QuateVia.game;
using UnityEngine;

namespace QuateVia.ingame {
    public class MemoryTaskItemBehaviour : BaseItemBehaviour {

        protected internal override void CorrectItemClicked(UnityEngine.GameObject gameItem) {
            base.CorrectItemClicked(gameItem);

            baseModule.FadeAndResetTrialItem(gameItem, false, 0.6f, 0f);
        }

        internal override void ItemClicked(BaseEvent e) {
            base.ItemClicked(e);
            TrialItemWithOrder.globalOrder++;
            baseModule.UpdateTrialInfo();

            // When a wisp is present and the target lookup still yields a target item, the wisp is
            // told the trial has started.
            if (baseModule.WispInstance != null) {
                var targetItem = baseModule.trialBehaviour.GetTargetAnswerObject(true);
                if (targetItem.Item.isTarget) {
                    baseModule.WispInstance.TrialStarted();
                }
            }
        }

        public override bool HasMoreCorrectAnswers() {
            // Counts every active object, whether it is a target or not.
            return baseModule.trialItemFactory.activeTrialObjects.Count > 0;
        }

        protected override void HandleWrongAnswer(GameObject clickedObject) {
            //First disable this item
            var trialObj = clickedObject.GetComponent<BaseTrialObject>();
            if (trialObj != null) {
                DisableTrialItem(trialObj, 0.6f, 0f);
            }

            if (HasMoreCorrectAnswers() == false) {
                baseModule.trialBehaviour.EndTrial();
            }
        }
    }
}
