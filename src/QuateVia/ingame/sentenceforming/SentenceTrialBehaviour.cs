/*
 * Adapts the base trial behaviour to sentence building. Each time a trial becomes active, it has
 * SentenceForming cache the holders. It picks a hint answer by sentence position, and at trial end
 * it returns items and holders to their pools.
 */
using QuateVia.ingame.sentenceforming;
using System.Collections;
using UnityEngine;

namespace QuateVia.ingame.sentenceforming
{
    public class SentenceTrialBehaviour : BaseTrialBehaviour
    {
        [SerializeField]
        [Header("SentenceTrialBehaviour")]
        private SentencePanel sentencePanel;

        protected override void Start()
        {
            base.Start();

            // Runs on every TrialActiveEvent so the cached holder array matches the current
            // trial's holders.
            trialEvents.TrialActiveEvent += delegate {
                ((SentenceForming)baseModule).SetupWordHolders();
            };
        }

        /// <summary>
        /// Returns the target whose originalIndex equals the first free holder index, which is the
        /// next missing word. It returns null when target is false or no holder is free.
        /// </summary>
        public override BaseTrialObject GetTargetAnswerObject(bool target, bool testClickability)
        {
            int targetIndex = sentencePanel.GetFirstFreePosIndex();
            if (targetIndex >= 0)
            {
                for (int i = 0; i < baseModule.trialItemFactory.activeTrialObjects.Count; i++)
                {
                    SentenceTrialObject obj = (SentenceTrialObject)baseModule.trialItemFactory.activeTrialObjects[i];
                    if (target)
                    {
                        if (obj.Item.isTarget && obj.Item.originalIndex == targetIndex) // a distractor has no place in the sentence
                        {
                            return obj;
                        }
                    }
                }
            }
            return null;
        }

        protected override IEnumerator PlayTrialEndAnimationRoutine()
        {
            // Items are reset before holders, then one frame is yielded.
            baseModule.trialItemFactory.ResetTrialItems();
            ((SentenceItemFactory)baseModule.trialItemFactory).ResetWordHolders();
            yield return null;
        }
    }
}
