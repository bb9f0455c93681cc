/*
 * Builds listening trials in which one item plays a sound file at the current stimulus level and
 * another plays the level-zero file, with an optional unclickable-by-default model item placed
 * between them. SetupAdaptation reads the trial count and sound options from the level settings
 * before any trial is requested. Each GetNextTrialInternal call builds one trial and advances
 * trialCounter. GetTrialAdaptationParams feeds the result of a non-practice trial into a PsiModel,
 * moves stimulusLevel to the model's suggested level and returns threshold and confidence values
 * for logging. Without that call after each trial, stimulusLevel keeps its last value.
 */
using UnityEngine;
using QuateVia;
using QuateVia.adaptation;
using QuateVia.ingame;

using QuateVia.levels;
using System.Collections;
using System.Collections.Generic;
using QuateVia.game.Logging;


public class AuditoryDetectionAdaptation : AdaptationBase
{
    public enum AdaptationParams
    {
            [QuateVia.Template(typeof(string))]
        sound,

            [QuateVia.Template(typeof(bool))]
        useaxb,

            [QuateVia.Template(typeof(bool))]
        useTestSounds
    }
 
    /// <summary>
    /// Created in the constructor over 101 candidate levels. It is updated and queried only in
    /// GetTrialAdaptationParams.
    /// </summary>
    private PsiModel adaptationModel;

    private int trialCounter;
    private int maxTrials;

    private string wavFileNameBody;
    private bool useaxb;
    private bool useTestSounds;

    /// <summary>
    /// Starts at 100. The first five trials use fixed values; after that, the value comes from the
    /// latest model update.
    /// </summary>
    public int stimulusLevel
    {
        get;
        private set;
    }

    public bool UseTestSounds {
        get {
            return useTestSounds;
        }
    }

    public AuditoryDetectionAdaptation()
    {
            trialCounter = 0;
            stimulusLevel = 100;

            // Candidate stimulus levels given to the model: xvals[i] = i, so 0, 1, …, 100.
            double[] xvals = new double[101];
            for (int i = 0; i < xvals.Length; i++)
            {
                xvals[i] = i;
            }

            adaptationModel = new PsiModel(xvals, 1, 100, 100, 1,100, 20, .5, .05);
        }
    

    public override Trial GetNextTrialInternal()
    {
        // maxTrials is set in SetupAdaptation. Returning null ends the sequence; with a trial
        // count of 0, the very first call already returns null.
        if (trialCounter >= maxTrials)
        {
            return null;
        }

        //first two trials definite
        if (trialCounter <= 1)
        {
            stimulusLevel = 100;
        }
        else if (trialCounter==2)
        {
            stimulusLevel = 90;
        }
        else if (trialCounter == 3)
        {
            stimulusLevel = 75;
        }
        else if (trialCounter == 4)
        {
            stimulusLevel = 50;
        }


        TrialItem modelItem = null;
        if (useaxb)
        {
            modelItem = new TrialItem("model", null, null);
            modelItem.canClick = true;
            modelItem.itemType = ItemType.MODEL;
        }


        TrialItem item0 = new TrialItem("correct", null, null);
        // With useTestSounds set, neither the folder nor the preset name is assigned and
        // InitItemSound is not called.
        if (!useTestSounds)
        {

            item0.SoundFolder = wavFileNameBody;
            // Formats the level to three digits, so level 75 selects "wav075" and level 100
            // selects "wav100".
            item0.presetSoundName = "wav" + stimulusLevel.ToString("D3");
            item0.InitItemSound(true);
        }
        item0.isTarget = true;
        TrialItem item1 = new TrialItem("wrong", null, null);
        
        if (!useTestSounds)
        {
            item1.SoundFolder = wavFileNameBody;
            // The non-target always uses the level-zero file "wav000", whatever the current level.
            item1.presetSoundName = "wav000";
            item1.InitItemSound(true);
        }
        
        Debug.Log("trial " + trialCounter + " stimulus level " + stimulusLevel + ", item0 has sound: " + item0.HasItemSound);
        Trial trial = new Trial();

        // A coin flip puts the target first or last. When useaxb is set, the model item always
        // sits in the middle, giving target-model-other or other-model-target.
        if (RandRange.RandBool())
        {
            trial.AddItem(item0);
            if (useaxb)
            {
                trial.AddItem(modelItem);
            }
            trial.AddItem(item1);
        }
        else
        {
            trial.AddItem(item1);
            if (useaxb)
            {
                trial.AddItem(modelItem);
            }
            trial.AddItem(item0);
        }

        // Incremented only after a trial is built. The null return above leaves the counter at
        // maxTrials, so GetTrialsLeft then reports 0.
        trialCounter++;
        return trial;
    }

    public override int GetTrialsLeft(bool includePracticeTrials = true)
    {
            return maxTrials - trialCounter;

    }

    public override void SetContent(IList<string> content)
    {

    }

    public override void TrialFinished(TrialResult trialResult, int answerClickedTimes)
    {

    }

    public override void SetupAdaptation()
    {
            maxTrials = levelSettings.adaptationSettings.trialCount;
            // Each read falls back to the field's current value as its default. The constructor
            // leaves these fields unset, so the defaults are null and false.
            wavFileNameBody = levelSettings.adaptationSettings.GetAdaptationParam<string>(AdaptationParams.sound, wavFileNameBody);
            useaxb = levelSettings.adaptationSettings.GetAdaptationParam<bool>(AdaptationParams.useaxb, useaxb);
            useTestSounds = levelSettings.adaptationSettings.GetAdaptationParam<bool>(AdaptationParams.useTestSounds, useTestSounds);
    }

    public List<LogEventParameter> GetTrialAdaptationParams(TrialResult trialResult)
    {
        // activeTrial.practiceTrial is set by the base GetNextTrial. Practice trials leave the
        // model and stimulusLevel untouched, and the method returns null for them.
        if (!activeTrial.practiceTrial)
        {
            // Only a correct answer on the first attempt counts as a hit (1). Every other result,
            // including a later correct answer, is recorded as a miss (0).
            if (trialResult == TrialResult.CorrectOnFirst)
            {
                adaptationModel.update(stimulusLevel, 1);
            }
            else
            {
                adaptationModel.update(stimulusLevel, 0);
            }
            // The cast truncates toward zero, so a suggested 62.7 becomes level 62.
            stimulusLevel = (int)adaptationModel.getBestX();
            // confint[0] and confint[1] are logged below as the lower and upper bounds.
            double[] confint = adaptationModel.confInterval(0, .95);

            List<LogEventParameter> returned = new List<LogEventParameter>();

            returned.Add(new LogEventParameter("threshold", adaptationModel.mean(0) + ""));

            returned.Add(new LogEventParameter("confidenceFrom", confint[0] + ""));

            returned.Add(new LogEventParameter("confidenceTo", confint[1] + ""));


            return returned;
        }


        return null;
    }


}
