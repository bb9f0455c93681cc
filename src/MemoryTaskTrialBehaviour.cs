/*
 * Controls one trial of the colour memory task. At start it resets the shared click order and
 * locks every item while the trial instruction plays, then unlocks the items and the flower
 * button. MemoryTaskColours reads IsPlayingInstruction to ignore flower clicks during the
 * instruction. EndTrial locks the flower button again before the base handling runs.
 */
using System.Collections;
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.sound;
using UnityEngine;

public class MemoryTaskTrialBehaviour : BaseTrialBehaviour {
    QuateVia.ingame.MemoryTaskColours module;

    public bool IsPlayingInstruction {
        get; private set;
    }
    protected override void Awake() {
        IsPlayingInstruction = false;
        base.Awake();

        module = baseModule as QuateVia.ingame.MemoryTaskColours;
    }

    /// <summary>
    /// When the base lookup finds nothing, falls back to the first active trial object, but only if
    /// it is still ACTIVE. Returns null otherwise, or when there is no item factory.
    /// </summary>
    public override BaseTrialObject GetTargetAnswerObject(bool target) {
        if (baseModule.trialItemFactory != null) {

            var firstTarget = base.GetTargetAnswerObject(target);
            if (firstTarget != null) {
                return firstTarget;
            }
            else {
                if (baseModule.trialItemFactory.activeTrialObjects.Count > 0) {
                    var fallback = baseModule.trialItemFactory.activeTrialObjects[0];
                    if (fallback.ItemState == BaseTrialObject.TrialItemState.ACTIVE) {
                        return fallback;
                    }
                }
            }
        }
        return null;
    }

    void SetItemsState(BaseTrialObject.TrialItemState newState) {

        for (var i = 0; i < baseModule.trialItemFactory.activeTrialObjects.Count; i++) {
            baseModule.trialItemFactory.activeTrialObjects[i].ItemState = newState;
        }
    }

    protected internal override void EndTrial() {
        module.flowerButton.SetClickable(false);
        base.EndTrial();
    }

    protected internal override IEnumerator StartTrialRoutine(float startDelay = 0) {
        TrialItemWithOrder.globalOrder = 0;
        yield return StartCoroutine(base.StartTrialRoutine(startDelay));

        // The base routine can end the level or leave no trial; in that case nothing is locked.
        if (baseModule.levelEnded || baseModule.activeTrial == null)
            yield break;

        SetItemsState(BaseTrialObject.TrialItemState.DISABLED);
        IsPlayingInstruction = true;

        // Without instructions the wait below is skipped. Otherwise it polls once per frame until
        // the handler reports that the instruction finished.
        bool playingSounds = baseModule.activeTrial.HasInstructions();

        SoundListener instructionPlayedHandler = (sound) => {
            playingSounds = false;
        };

        baseModule.PlayTrialInstruction(0f, instructionPlayedHandler);
        while (playingSounds) {
            yield return null;
        }
        IsPlayingInstruction = false;
        SetItemsState(BaseTrialObject.TrialItemState.ACTIVE);
        module.flowerButton.SetClickable(true);
    }
}
