/*
 * Extends the base trial start with a sound playback step. Once the base routine has started an
 * active trial, items are made unclickable while PlayTrial plays the model and item sounds. They
 * are made clickable again only if the trial is still active afterwards. While sounds play,
 * PlayTrial can pause the module's timeout timer and log the start and end of the trial sounds. It
 * can also highlight each item as its sound plays, depending on the module's settings.
 */
using System.Collections;
using System.Collections.Generic;
using QuateVia.game;
using QuateVia.game.Logging;
using Quatevia.levels;
using UnityEngine;

namespace QuateVia.ingame
{
    /// <summary>
    /// Plays a phonology test trial: the model sound, then the sound of each item in turn, highlighting the item heard.
    /// The items can be chosen once the trial has been heard.
    /// </summary>
    public class PhonologyTestTrialBehaviour : BaseTrialBehaviour
    {
        internal protected override IEnumerator StartTrialRoutine(float startDelay = 0)
        {
            yield return StartCoroutine(base.StartTrialRoutine(startDelay));
            // Stops here if the base routine ended the level or left the trial in a state other
            // than Active; the items then keep whatever clickability they had.
            if (baseModule.levelEnded || trialState != TrialState.Active)
            {
                yield break;
            }

            SetTrialItemsClickable(false);
            yield return StartCoroutine(PlayTrial());
            // The trial can end while the sounds play, for example on timeout, so the items are
            // only re-enabled if it is still Active.
            if (trialState == TrialState.Active)
            {
                SetTrialItemsClickable(true);
            }
        }

        public IEnumerator PlayTrial()
        {
            PhonologyTest module = (PhonologyTest)baseModule;
            // Items are highlighted only when the module turns this on and either no stimuli have
            // been replayed by button clicks yet or replays are also to be highlighted.
            bool highlight = module.HighlightItemDuringInstruction
                && (module.ReplayedStimuliCountWithButtonClicks == 0 || module.HighlightReplayedStimuli);

            // Pauses the timeout timer for the whole playback; it is released again at the end of
            // this routine.
            if (module.StopHourglassDuringInstruction)
            {
                module.pauseTimeOutTimer = true;
            }
            if (GameSettings.CheckLoggingLevel(LoggingLevel.FullLogs))
            {
                GameLogger.instance.LogTrialEvent(GameLogEventType.TrialSoundStart);
            }

            if (module.HasModel)
            {
                yield return StartCoroutine(module.PlayModelSound());
                yield return new WaitForSeconds(module.timeBetweenItemSounds);
            }

            // The loop works on a copy, so changes to activeTrialObjects during the waits below
            // cannot break the enumeration.
            List<BaseTrialObject> objects = new List<BaseTrialObject>(module.trialItemFactory.activeTrialObjects);
            foreach (BaseTrialObject trialObject in objects)
            {
                // Skips entries that are null, that have no item, or whose item has no sound;
                // these get no highlight and no pause.
                if (trialObject == null || trialObject.Item == null || !trialObject.Item.HasItemSound)
                {
                    continue;
                }
                if (highlight)
                {
                    module.HighlightPoint(trialObject.gameObject, false, false);
                }
                yield return StartCoroutine(module.PlaySounds(trialObject.Item.ItemSounds));
                // The pause also follows the last item, so the trial becomes clickable only after
                // one more timeBetweenItemSounds interval.
                yield return new WaitForSeconds(module.timeBetweenItemSounds);
            }

            if (GameSettings.CheckLoggingLevel(LoggingLevel.FullLogs))
            {
                GameLogger.instance.LogTrialEvent(GameLogEventType.TrialSoundEnd);
            }
            if (module.StopHourglassDuringInstruction)
            {
                module.pauseTimeOutTimer = false;
            }
        }
    }
}
