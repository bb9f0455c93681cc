/*
 * Trial flow for auditory detection. After the base start routine, and unless the level has ended,
 * PlayTrial locks both objects, waits for the trial sound engine to go idle, plays item1's sound
 * and then item2's, and unlocks them. When the adaptation asks for test sounds, each item instead
 * plays a fixed clip chosen by whether it is the target. With full logging, sound start and end
 * are recorded, as is the stimulus level when a trial becomes active.
 */
using System.Collections;
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.game.Logging;
using UnityEngine;
using QuateVia.levels;
using Quatevia.levels;

namespace QuateVia.ingame
{

public class AuditoryDetectionTrialBehaviour : BaseTrialBehaviour
{
    private AuditoryDetection module;
    [SerializeField]
    private AudioClip correctInstructionTestSound;
    [SerializeField]
    private AudioClip wrongInstructionTestSound;

    protected override void Awake()
    {
        base.Awake();
        this.module = this.baseModule as AuditoryDetection;
    }

    // trialEvents is created when the game wakes (BaseTrialGame.InitLevel), which may be after this behaviour wakes
    protected override void Start()
    {
        base.Start();
        if (GameSettings.CheckLoggingLevel(LoggingLevel.FullLogs))
        {
            // Subscribed once at start, so the logging level at that moment decides whether
            // stimulus levels are logged.
            trialEvents.TrialActiveEvent += LogAdditionalTrialInfo;
        }
    }

    void LogAdditionalTrialInfo()
    {
        int stimulusLevel = ((AuditoryDetectionAdaptation) module.adaptation).stimulusLevel;
        GameLogger.instance.LogTrialParameters(new LogEventParameter("stimulusLevel", stimulusLevel.ToString()));
    }

    public override BaseTrialObject GetTargetAnswerObject(bool target)
    {
        // Once the trial has a result, no object is offered; otherwise the first object whose
        // target flag equals target is returned, checking item1 before item2.
        if (module.trialResult != TrialResult.Undetermined)
        {
            return null;
        }
        if (module.item1.Item != null && module.item1.Item.isTarget == target)
        {
            return module.item1;
        }
        else if (module.item2.Item != null && module.item2.Item.isTarget == target)
        {
            return module.item2;
        }
        return null;
    }

    internal protected override IEnumerator StartTrialRoutine(float startDelay = 0)
    {
        yield return StartCoroutine(base.StartTrialRoutine(startDelay));
        // Skips sound playback when the level ended during the base routine.
        if (!module.levelEnded)
        {
            yield return StartCoroutine(PlayTrial());
        }
    }

    public IEnumerator PlayTrial()
    {
        bool useTestSounds = false;
        if (module.adaptation is AuditoryDetectionAdaptation)
        {
            useTestSounds = ((AuditoryDetectionAdaptation) module.adaptation).UseTestSounds;
        }
        // Both objects stay unclickable until both sounds finish, so no answer can arrive during
        // playback.
        module.item1.gameObject.SetClickable(false);
        module.item2.gameObject.SetClickable(false);

        // Waits out any sound already playing on the trial engine, so the items are heard only
        // after it.
        while (baseModule.trialSoundEngine.IsPlaying())
        {
            yield return null;
        }
        if (GameSettings.CheckLoggingLevel(LoggingLevel.FullLogs))
        {
            GameLogger.instance.LogTrialEvent(GameLogEventType.TrialSoundStart);
        }
        if (useTestSounds)
        {
            // Each PlayInstruction is awaited, so item2 starts only after item1's finished
            // callback.
            yield return StartCoroutine(module.item1.PlayInstruction(baseModule.trialSoundEngine, module.item1.Item.isTarget ? correctInstructionTestSound : wrongInstructionTestSound));
            yield return StartCoroutine(module.item2.PlayInstruction(baseModule.trialSoundEngine, module.item2.Item.isTarget ? correctInstructionTestSound : wrongInstructionTestSound));
        }
        else
        {
            yield return StartCoroutine(module.item1.PlayInstruction(baseModule.trialSoundEngine));
            yield return StartCoroutine(module.item2.PlayInstruction(baseModule.trialSoundEngine));
        }
        if (GameSettings.CheckLoggingLevel(LoggingLevel.FullLogs))
        {
            GameLogger.instance.LogTrialEvent(GameLogEventType.TrialSoundEnd);
        }
        module.item1.gameObject.SetClickable(true);
        module.item2.gameObject.SetClickable(true);
    }
}
}
