/// <summary>
/// Skip trial after a timeout or with a skip button.
/// </summary>

using QuateVia.ingame;
using QuateVia.game;
using UnityEngine;

[RequireComponent(typeof(BaseTrialBehaviour))]
public class TrialSkipBehaviour : MonoBehaviour
{
    /// <summary>
    /// Seconds after which Update skips the trial automatically; 0 or less disables the automatic
    /// skip.
    /// </summary>
    float trialTimeOut = 0;
    float skipButtonTime = 0; // if <=0 then disabled
    /// <summary>
    /// Game time since the trial became active, summed from Time.deltaTime, so it does not advance
    /// while timeScale is 0.
    /// </summary>
    float trialTimer = 0;

    GameObject skipButton;

    BaseTrialBehaviour trialBehaviour;
    protected BaseTrialGame baseModule;

    /// <summary>
    /// Must be called before Start, because Start creates the skip button only if skipButtonTime is
    /// already positive.
    /// </summary>
    public void Init(float trialTimeOut, float skipButtonTime)
    {
        this.trialTimeOut = trialTimeOut;
        this.skipButtonTime = skipButtonTime;
    }

    void Start()
    {
        // The component stays disabled, so Update does not run, until the first TrialActive event.
        enabled = false;

        baseModule = GetComponent<BaseTrialGame>();
        trialBehaviour = GetComponent<BaseTrialBehaviour>();

        if (skipButtonTime > 0)
        {
            skipButton = Instantiate(Resources.Load("SkipArrow/SkipButton")) as GameObject;
            skipButton.SetLogicalPosition(0, .73f);
            // Clicking hides the button before skipping, so it cannot be pressed twice in one
            // trial.
            skipButton.AddEventListener<MouseClickedEvent>(e =>
            {
                skipButton.SetActive(false);
                SkipTrial();
            });

            skipButton.SetActive(false);
        }

        trialBehaviour.trialEvents.TrialActiveEvent += TrialStarted;
        trialBehaviour.trialEvents.TrialFinishedEvent += TrialEnded;
    }

    public void TrialStarted()
    {
        ResetBehaviour();
        enabled = true;
    }

    public void TrialEnded()
    {
        enabled = false;
    }

	public virtual void SkipTrial()
	{
		var trial = baseModule.activeTrial;
		if (trial == null)
		{
			return;
		}

        baseModule.trialBehaviour.SetTrialItemsClickable(false);

        if (baseModule.trialBehaviour.feedback.repeatSoundAfterWrong)
        {
            baseModule.PlayTrialInstruction(0);
        }

		// Setting Skipped also stops Update's timer, which requires an Undetermined result, so the
		// automatic skip cannot fire again.
		baseModule.trialResult = TrialResult.Skipped;

		for (int i = baseModule.trialItemFactory.activeTrialObjects.Count - 1; i >= 0; i--)
		{
            var trialItem = baseModule.trialItemFactory.activeTrialObjects[i];
            var trialObject = trialItem.gameObject;

            if (!trialObject.activeSelf)
            {
                continue;
            }

            // Targets are disabled when there is no wrong-answer feedback, reset after one second
            // unless the feedback is ForceCorrect, and left as they are under ForceCorrect. Active
            // non-targets are disabled after 0.6.
            if (trialItem.Item.isTarget)
            {
                if (!baseModule.trialBehaviour.feedback.HasWrongTrialFeedback)
                {
                    baseModule.itemBehaviour.DisableTrialItem(trialItem, .6f);
                }
                else if (baseModule.trialBehaviour.feedback.wrong != TrialWrongFeedback.ForceCorrect)
                {
                    baseModule.ResetTrialItemAfterDelay(trialObject, 1f);
                }
            }
            else
            {
                baseModule.itemBehaviour.DisableTrialItem(trialItem, .6f);
            }
		}

        trialBehaviour.EndTrial();
	}

    private void ResetBehaviour()
    {
        trialTimer = 0;
        if (skipButton != null)
        {
            skipButton.SetActive(false);
        }
    }

    void Update()
    {
        if (baseModule.activeTrial != null && baseModule.trialResult == TrialResult.Undetermined)
        {
            trialTimer += Time.deltaTime;

            if (trialTimeOut > 0 && trialTimer > trialTimeOut)
            {
                SkipTrial();
            }

            // The activeSelf check means the button is shown and the skip sound queued only once
            // per trial; ResetBehaviour hides the button again when the next trial starts.
            if (skipButtonTime > 0 && skipButton != null && trialTimer > skipButtonTime && !skipButton.activeSelf)
            {
                skipButton.SetActive(true);
                AudioClip skipSound = QuateVia.game.SoundInstructor.CreateInstructionClip(QuateVia.game.InstructionSound.skipWithArrow);
                if (skipSound != null)
                {
                    baseModule.trialSoundEngine.QueueSound(skipSound);
                }
            }
        }
    }
}
