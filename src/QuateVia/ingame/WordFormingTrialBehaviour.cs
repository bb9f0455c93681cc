using System.Collections;
using UnityEngine;
using QuateVia.ingame;

namespace QuateVia.ingame
{
    /// <summary>
    /// Behaviour script for Base writing Trial.
    /// That is generic for any base writing type game, extending BaseTrialBehaviour script. 
    /// Implements GetTargetAnswerObject() and GetWispTarget() functions specifically for WordFormingItem.
    /// </summary>
    public class WordFormingTrialBehaviour : BaseTrialBehaviour
    {
        /// <summary>
        /// One instance is shared by all calls and all instances.
        /// </summary>
        private static WaitForSeconds waitFor = new WaitForSeconds(1.5f);

        protected override IEnumerator PlayTrialEndAnimationRoutine()
        {
            BaseWritingGame game = (BaseWritingGame)baseModule;
            // The 1.5 s pause happens only when there is no correct instruction; otherwise slots
            // are cleared at once.
            if (game.correctInstruction == null)
                yield return waitFor;

            ((ItemFactory)baseModule.trialItemFactory).ResetActiveTrialItems();

            for (int i = 0; i < game.answerSlots.Count; i++)
            {
                GameObject go = game.answerSlots[i];
                go.SetActive(false);
            }
            game.answerSlots.Clear();
        }
        public override BaseTrialObject GetTargetAnswerObject(bool target=true)
        {
            return ((BaseWritingGame)baseModule).GetTargetAnswerObject(target);
        }
        public override WispTarget GetWispTarget()
        {
            BaseTrialObject obj = GetTargetAnswerObject();
            // Null when there is no target answer object; the wisp then stays where it is unless
            // it has an override.
            if (obj != null)
                return obj.GetComponentInChildren<WispTarget>();
            return null;
        }

    }
}
