/*
 * Drives the trial flow for the colour memory task. After the base start routine, all items stay
 * disabled and IsPlayingInstruction stays true while the trial instruction plays; then the items
 * and the flower button are enabled. Ending a trial makes the flower unclickable before the base
 * end runs. Target lookup falls back to the first remaining object when the base finds none.
 */
using System.Collections;
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.sound;

namespace QuateVia.ingame.memorytaskcolours
{
    public class MemoryTaskTrialBehaviour : BaseTrialBehaviour
    {
        private MemoryTaskColours module;

        public bool IsPlayingInstruction { get; private set; }

        protected override void Awake()
        {
            IsPlayingInstruction = false;
            base.Awake();

            module = baseModule as MemoryTaskColours;
        }

        /// <summary>
        /// The base lookup is tried first. The fallback returns activeTrialObjects[0] only if that
        /// object is ACTIVE, so while the instruction plays and all items are DISABLED, the result
        /// is null.
        /// </summary>
        public override BaseTrialObject GetTargetAnswerObject(bool target = true)
        {
            if (baseModule.trialItemFactory != null)
            {
                BaseTrialObject tempObject = base.GetTargetAnswerObject(target);
                if (tempObject != null)
                {
                    return tempObject;
                }

                // Find the first item that is not clicked yet
                if (baseModule.trialItemFactory.activeTrialObjects.Count > 0)
                {
                    BaseTrialObject firstItem = baseModule.trialItemFactory.activeTrialObjects[0];
                    if (firstItem.ItemState == BaseTrialObject.TrialItemState.ACTIVE)
                    {
                        return firstItem;
                    }
                }
            }
            return null;
        }

        private void SetItemsState(BaseTrialObject.TrialItemState newState)
        {
            for (int i = 0; i < baseModule.trialItemFactory.activeTrialObjects.Count; i++)
            {
                baseModule.trialItemFactory.activeTrialObjects[i].ItemState = newState;
            }
        }

        protected internal override void EndTrial()
        {
            module.flowerButton.SetClickable(false);
            base.EndTrial();
        }

        protected internal override IEnumerator StartTrialRoutine(float startDelay = 0)
        {
            // Reset before each trial because the item behaviour increments this counter on every
            // click.
            TrialItemWithOrder.globalOrder = 0;
            yield return StartCoroutine(base.StartTrialRoutine(startDelay));

            if (baseModule.levelEnded || baseModule.activeTrial == null)
            {
                yield break;
            }

            SetItemsState(BaseTrialObject.TrialItemState.DISABLED);
            IsPlayingInstruction = true;

            // With no instructions, playingSounds starts false, so the wait loop is skipped even
            // though PlayTrialInstruction is still called.
            bool playingSounds = baseModule.activeTrial.HasInstructions();

            SoundListener instructionPlayedHandler = new SoundListener(sound =>
            {
                playingSounds = false;
            });

            baseModule.PlayTrialInstruction(soundListener : instructionPlayedHandler);

            while (playingSounds)
            {
                yield return null;
            }

            IsPlayingInstruction = false;
            SetItemsState(BaseTrialObject.TrialItemState.ACTIVE);
            module.flowerButton.SetClickable(true);
        }
    }
}
