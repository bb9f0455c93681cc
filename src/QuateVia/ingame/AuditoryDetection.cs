/*
 * Game module for a two-choice auditory detection task built on two trial objects. Start connects
 * both objects to the shared click handler and plays level instructions before the first trial.
 * GenerateTrial binds each trial's two items to the objects in order. HideTrialItemsAfterDelay
 * keeps the target visible when requested and fades the others. Replay requests are counted
 * against the level's allowed replays and rerun the trial behaviour's sound playback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.levels;
using QuateVia.sound;
using UnityEngine;
using Quatevia.levels;

namespace QuateVia.ingame
{

/// <summary>
/// Auditory detection main module.
/// </summary>
public class AuditoryDetection : BaseTrialGame
{
    [Header("AuditoryDetection")]
    public AuditoryDetectionTrialObject item1;

    public AuditoryDetectionTrialObject item2;

    public override GameLevel GetLevelForTesting()
    {
        GameLevel level = new GameLevel("AuditoryDetectionTest");
        level.settings.trialSettings.soundFolder = GameSettings.DefaultSoundFolder;
        ApplyFeedbackTestSettings(level);
        return level;
    }

    protected override void Start()
    {
        base.Start();
        UseTemplateBackground();
        item1.gameObject.AddEventListener(new GameEventListener<MouseClickedEvent>(itemBehaviour.ItemClicked));
        item2.gameObject.AddEventListener(new GameEventListener<MouseClickedEvent>(itemBehaviour.ItemClicked));
        PlayLevelInstructionsAndStartTrial(1f);
    }

    internal override IEnumerator HideTrialItemsAfterDelay(bool showCorrect, float delay)
    {
        float removeTime = delay;
        if (trialResult != TrialResult.CorrectOnFirst)
        {
            // A trial not answered correctly on the first try waits twice as long: a delay of 1 s
            // becomes 2 s.
            removeTime *= 2;
        }
        BaseTrialObject[] trialObjects = new BaseTrialObject[]{item1, item2};
        // Walks item2 first, then item1; inactive and post-view objects are left as they are.
        for (int i = trialObjects.Length - 1; i >= 0; i--)
        {
            GameObject o = trialObjects[i].gameObject;
            if (!o.activeSelf)
            {
                continue;
            }
            // Dont make post-view items fade
            if (trialObjects[i].Item != null &&
                trialObjects[i].Item.itemType == ItemType.POSTVIEW)
            {
                continue;
            }
            // Make item unclickable
            o.SetClickable(false);
            // With showCorrect set, the target is reset only after the full delay so it stays
            // visible; every other object goes to FadeAndResetTrialItem at once.
            if (showCorrect && trialObjects[i].Item.isTarget)
            {
                // Only reset the correct item
                ResetTrialItemAfterDelay(o, removeTime);
            }
            else
            {
                // Make item more transparent and after that reset it
                FadeAndResetTrialItem(o, false, 0.6f, 0);
            }
        }
        // The caller waits the full removeTime whichever objects were handled.
        yield return new WaitForSeconds(removeTime);
    }

    protected internal override void ReplayStimuliInternal()
    {
        if (activeTrial != null)
        {
            AuditoryDetectionTrialBehaviour tb = trialBehaviour as AuditoryDetectionTrialBehaviour;
            // Reruns PlayTrial, so both items' sounds play again in order.
            StartCoroutine(tb.PlayTrial());
        }
    }

    protected internal override void ReplayStimuli()
    {
        // Don't allow to replay if there are instructions or sound effects
        // in the queue
        if (activeTrial != null && !trialSoundEngine.HasQueuedSounds())
        {
            // Once the count reaches allowedSoundReplays, further requests are ignored: with a
            // limit of 2, the third request returns here.
            if (replayedStimuliWithRightButtonCount >= adaptation.levelSettings.trialSettings.allowedSoundReplays)
            {
                return;
            }
            ReplayStimuliInternal();
            replayedStimuliWithRightButtonCount++;
        }
    }

    protected internal override List<TrialItem> GenerateTrial()
    {
        BaseTrialObject[] trialObjects = new BaseTrialObject[]{item1, item2};
        // Exactly two items are required, one per trial object; any other count throws.
        if (activeTrial.Items.Count != trialObjects.Length)
        {
            throw new Exception("AuditoryDetection.GenerateTrial function expects only " + trialObjects.Length + " items per trial.");
        }
        for (int t = 0; t < trialObjects.Length; t++)
        {
            BaseTrialObject o = trialObjects[t];
            o.ResetTrialObject();
            // Items are bound by index: Items[0] to item1 and Items[1] to item2.
            o.Item = activeTrial.Items[t];
            o.ItemState = BaseTrialObject.TrialItemState.ACTIVE;
            trialItemFactory.SetTrialItemParent(o.transform, true, true);
        }
        return activeTrial.Items;
    }
}
}
