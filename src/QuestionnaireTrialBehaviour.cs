/*
 * Controls the questionnaire's two answer buttons at the end of each trial and, when the module
 * asks for it, pauses the time-out timer between trials. EndTrial moves the buttons to the
 * factory's inactive parent. After a wrong answer with EndShowCorrect feedback, though, the
 * correct button stays in place and levelAnimPlaying is held true briefly.
 * PlayTrialEndAnimationRoutine waits for that flag, then fades and resets both buttons and clears
 * the question.
 */
using System.Collections;
using System.Collections.Generic;
using QuateVia.ingame;
using QuateVia.ingame.quizgame;
using UnityEngine;

public class QuestionnaireTrialBehaviour : BaseTrialBehaviour
{
    private QuestionnaireGame _module;

    private TrialQuestionnaireObject[] buttons;

    public bool AreItemsClickable
    {
        get
        {
            // Returns true only when every button is clickable; with no buttons it also returns
            // true.
            foreach (TrialQuestionnaireObject obj in buttons)
            {
                if (!obj.gameObject.IsClickable())
                {
                    return false;
                }
            }
            return true;
        }
        private set
        {
            foreach (TrialQuestionnaireObject obj in buttons)
            {
                obj.gameObject.SetClickable(value);
            }
        }
    }

    public QuestionnaireGame Module
    {
        get
        {
            if (_module == null)
            {
                _module = (QuestionnaireGame)baseModule;
            }
            return _module;
        }
    }


    protected override void Awake()
    {
        base.Awake();
        
        // The button references come from the module, so Module must resolve during Awake.
        buttons = new TrialQuestionnaireObject[]
        {
            Module.trueButton.GetComponent<TrialQuestionnaireObject>(),
            Module.falseButton.GetComponent<TrialQuestionnaireObject>(),
        };
    }

    // trialEvents is created when the game wakes (BaseTrialGame.InitLevel), which may be after this behaviour wakes
    protected override void Start()
    {
        base.Start();
        trialEvents.TrialEndingEvent += HandleTrialEndingEvent;
        trialEvents.TrialActiveEvent += HandleTrialStartedEvent;
    }

    /// <summary>
    /// The timer runs only while a trial is active, and only when the module parameter enables
    /// this.
    /// </summary>
    private void HandleTrialStartedEvent()
    {
        if (Module.PauseTimeOutTimerWhenTrialIsNotActive)
        {
            baseModule.pauseTimeOutTimer = false;
        }
    }

    private void HandleTrialEndingEvent()
    {
        if (Module.PauseTimeOutTimerWhenTrialIsNotActive)
        {
            baseModule.pauseTimeOutTimer = true;
        }
    }

	protected internal override void EndTrial()
	{
        // This local copy shadows the field, so removals do not affect the stored array.
        List<BaseTrialObject> buttons = new List<BaseTrialObject>(this.buttons);
        // For example, on a wrong answer with EndShowCorrect feedback, the target button is
        // dropped from the list so it is not reparented. levelAnimPlaying then stays true until
        // the event scheduled with delay 1 clears it.
        if (feedback.wrong == TrialWrongFeedback.EndShowCorrect && Module.trialResult == TrialResult.Wrong)
        {
            // Keep the correct answer in place.
            for(int i = buttons.Count - 1; i >= 0; i --)
            {
                if (buttons[i].Item != null && buttons[i].Item.isTarget)
                {
                    buttons.RemoveAt(i);
                }
            }
            Module.levelAnimPlaying = true;
            EventScheduler.Instance.ScheduleEvent(delegate { Module.levelAnimPlaying = false; }, delay: 1);
        }
        foreach (BaseTrialObject obj in buttons)
        {
            baseModule.trialItemFactory.SetTrialItemParent(obj.transform, activeParent: false);
        }
		base.EndTrial();
	}

	protected override IEnumerator PlayTrialEndAnimationRoutine()
    {
        while (Module.levelAnimPlaying)
        {
            yield return null;
        }
        List<BaseTrialObject> trialObjects = new List<BaseTrialObject>(buttons);
        foreach (BaseTrialObject trialObject in trialObjects)
        {
            float delay = 0;
            // The target waits 1 before fading whenever the feedback is EndShowCorrect, whatever
            // the trial result.
            if (trialObject.Item != null && trialObject.Item.isTarget && feedback.wrong == TrialWrongFeedback.EndShowCorrect)
            {
                delay = 1;
            }
            baseModule.trialItemFactory.SetTrialItemParent(trialObject.transform, activeParent: false);
            baseModule.FadeAndResetTrialItem(trialObject.gameObject, false, 0f, delay);
        }

        // Setting null makes the text a single space through the QuestionText setter.
        Module.QuestionText = null;
        yield return StartCoroutine(base.PlayTrialEndAnimationRoutine());
    }
}
