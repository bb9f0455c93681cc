/*
 * Handles clicks in the flow game. It exposes the clicked object while the base handling runs, so
 * FlowGame.FadeAndResetTrialItem can single it out. It also plays the avatar reaction, and for a
 * target it raises levelProgress and sets the camera speed to three times its default.
 */
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.ingame.flowgame;
using UnityEngine;

namespace QuateVia.ingame
{
    public class FlowItemBehaviour : BaseItemBehaviour
    {
        public BaseTrialObject CurrentlyClickedObject { get; private set; }
        private FlowGame flowGameModule;

        protected override void Awake()
        {
            base.Awake();
            flowGameModule = baseModule as FlowGame;
        }

        internal override void ItemClicked(BaseEvent e)
        {
            var trialObject = e.sender.GetComponent<BaseTrialObject>();
            CurrentlyClickedObject = trialObject;

            base.ItemClicked(e);

            // A wrong answer still counts as correct for the avatar reaction when wrong-trial
            // feedback is off.
            var isFinalCorrectAnswer = trialObject.Item.isTarget || !baseModule.trialBehaviour.feedback.HasWrongTrialFeedback;
            flowGameModule.PlayAvatarReaction(isFinalCorrectAnswer);

            if (trialObject.Item.isTarget)
            {
                flowGameModule.levelProgress++;
                flowGameModule.cameraSpeed = FlowGame.DEFAULT_CAMERA_SPEED * 3f;
            }
            CurrentlyClickedObject = null;
        }

        protected override void MarkSelectedItem(BaseTrialObject trialObject)
        {
            base.MarkSelectedItem(trialObject);
            DisableTrialItem(trialObject, 0.6f, 0);
        }
    }
}
