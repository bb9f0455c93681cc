using QuateVia.levels;
using QuateVia.player;
using QuateVia.Protobuf.Logging;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.ingame
{
    /// <summary>
    /// Handles guessing the number of trials the player must go through and keeping track of the trials
    /// </summary>
    public class TrialCountBehaviour : BaseBehaviour
    {
        /// <summary>
        /// Above zero, adaptation owns the count and every guess field below stays unused.
        /// </summary>
        int initialTrialCount;

        int trialsPlayed = 0;

        int guessedTrialCount;

        float expectedAverageTrialActiveTime;

        bool TrialCountDebug = false;

        /// <summary>
        /// One per trial not correct on first try, and only when only correct trials end the level.
        /// </summary>
        int extraTrials = 0;

        private const int trialsNeededForCalculation = 40;

        /// <summary>
        /// Recorded times at or below this, or at or above the module's maximum trial time, are
        /// dropped as outliers.
        /// </summary>
        private const float minimumPossibleTrialTime = 0.4f;
        private const float minimumGuessedTrialTime = 2f;

        const int polynomialDegree = 1;

        float averageWrongAnswerPercentage = 0f; //Used to adjust guessed trial counts only
        float averageWrongAnswerTime = 0f; //Same

        public void Initialize()
        {
            initialTrialCount = baseModule.adaptation.GetTrialsLeft(true);

            // Zero or less means adaptation has no fixed count, so one is guessed from a time
            // budget and past answer speed.
            if (initialTrialCount <= 0)
            {
                // If it's possible to end level with correct trials only, calculating the amount should be no more than a rough guess
                
                // Ignore previous trial count, calculate based on time limit only

                float guessTime = baseModule.currentLevel.settings.passSettings.desiredContentTime;

                if (guessTime <= 0)
                {
                    guessTime = baseModule.currentLevel.settings.passSettings.levelTimeOut;
                }

                if (guessTime <= 0)
                {
                    // Use a ridiculaously long exposure time as default if no explicit level time has been set
                    guessTime = 60;
                }

                // Also sets averageWrongAnswerPercentage and averageWrongAnswerTime, which the
                // check below reads, so it must run first.
                float answersPerSecond = CalculateAnswersPerSecond(baseModule.currentLevel.FullName, 3);

                if(answersPerSecond > 0)
                {
                    expectedAverageTrialActiveTime = 1/answersPerSecond;
                }

                if (baseModule.currentLevel.settings.adaptationSettings.CountOnlyCorrectTrialsForLevelEnding && averageWrongAnswerPercentage > 0) //Could be 0 if player gets all answers right, or if no data for the given exposure time
                {
                    // Example: 60 s at 0.25 answers/s gives 15 trials of 4 s (60 s); 20% wrong at
                    // 5 s each adds 15 s, so 75 s, scale 0.8, and 12 trials.
                    int triaslNeededForCalculation = (int)(guessTime * answersPerSecond);

                    float guessedLevelPlayTime = triaslNeededForCalculation * expectedAverageTrialActiveTime +
                                                    triaslNeededForCalculation * averageWrongAnswerPercentage * averageWrongAnswerTime;
                    float lengthScale = guessTime / guessedLevelPlayTime;

                    guessedTrialCount = (int)(triaslNeededForCalculation * lengthScale);
                }
                else
                {
                    guessedTrialCount = (int)(guessTime * answersPerSecond);
                }

                // Add one trial just in case player gets something wrong at the last moment - there shouldn't be too many extra trials since
                // most of the time the end condition is undefined (already when player has gotten 25 correct in a row on first try)
                guessedTrialCount++;

                // Clamp the trial count. First go based on content time -> no fewer trials than if the player would always be given minimumGuessedTrialTime
                guessedTrialCount = Math.Max(Mathf.CeilToInt(guessTime / MaximumGuessedTrialTime(baseModule.currentLevel)), guessedTrialCount);
                guessedTrialCount = Math.Min(Mathf.FloorToInt(guessTime / minimumGuessedTrialTime), guessedTrialCount);

                //Second step - clamp it to the maximum possible level count.
                if(baseModule.currentLevel.settings.adaptationSettings.maximumTrialCount > 0)
                {
                    guessedTrialCount = Math.Min(guessedTrialCount, baseModule.currentLevel.settings.adaptationSettings.maximumTrialCount); //Think long and hard about the children here
                }

                if (TrialCountDebug) Debug.Log("Expecting " + answersPerSecond + " answers per second. In " + guessTime + " seconds that means " + guessedTrialCount + " trials.");
            }
        }

        /// <summary>
        /// Fits a line to the player's most recent trial times from levels with the same game
        /// module and content type. It predicts the next trial time and returns its reciprocal.
        /// </summary>
        float CalculateAnswersPerSecond(string levelName, int numberOfLevelsToUse)
        {
            var levels = GameLevels.Instance;

            GameLevel level = levels.GetLevel(levelName, false);

            // 6 seconds per answer when the level can't be resolved.
            if (level == null || level.settings == null)
            {
                //Old workaround, doesn't seem correct either - could just give a default exposure time instead
                return 1.0f / 6.0f;
            }

            List<ProtoMiniLog> miniLogsList = PlayerHandler.CurrentPlayer.MiniLogs.miniLogs;
            List<ProtoMiniLogTrial> trialList = new List<ProtoMiniLogTrial>(trialsNeededForCalculation);

            int wrongAnswerCount = 0;
            float wrongAnswerTime = 0;

            float maximumTrialTime = MaximumGuessedTrialTime(baseModule.currentLevel);

            // Use mini logs in reverse order to easily choose the most recent trials
            for (int m = miniLogsList.Count - 1; m >= 0; m--)
            {
                ProtoMiniLog miniLog = miniLogsList[m];
                GameLevel recordedLevel = levels.GetLevel(miniLog.levelName, true);

                if (recordedLevel == null)
                {
                    // Unable to find level
                    continue;
                }

                if (recordedLevel.settings.moduleSettings.gameModule != level.settings.moduleSettings.gameModule || 
                    recordedLevel.settings.analysisSettings.contentType != level.settings.analysisSettings.contentType)
                {
                    continue; //Reading Fluency and Writing have very say exposure times, so only match the same game module - also really bad trials get lower exposure time, so should discard trivially short/long trials
                }

				// Newest trials first, matching the outer loop.
				for (int j = miniLog.trials.Count - 1; j >= 0; j--)
                {
                    ProtoMiniLogTrial trial = miniLog.trials[j];

                    if(trial.trialTime <= minimumPossibleTrialTime || trial.trialTime >= maximumTrialTime)
                    {
                        continue;
                    }

                    if (!trial.answerWasCorrect)
                    {
                        wrongAnswerCount++;
                        wrongAnswerTime += trial.trialTime;
                    }

                    trialList.Add(trial);

                    // The check is ">", so up to trialsNeededForCalculation + 1 trials are kept.
                    if (trialList.Count > trialsNeededForCalculation)
                    {
                        break;
                    }
                }

                if (trialList.Count > trialsNeededForCalculation)
                {
                    break;
                }
            }

            if (trialList.Count == 0)
            {
                // Use "dummy" trials with default times if there is no actual record available
                ProtoMiniLogTrial dummyTrial = new ProtoMiniLogTrial();
                dummyTrial.trialTime = FindDefaultExposureTime(level);
                trialList.Add(dummyTrial);
            }

            // Ensure there are at least three items - use the last one if not
            int lastIndex = trialList.Count - 1;

            while (trialList.Count < 3)
            {
                trialList.Add(trialList[lastIndex]);
            }

            // Reverse the order to be used with the curve fitting formula
            trialList.Reverse();

            List<CurveFunctions.PointF> points = new List<CurveFunctions.PointF>();

            // Find lowest and highest times
            float lowestTime = trialList[0].trialTime;
            float highestTime = trialList[0].trialTime;

            for (int i = 0; i < trialList.Count; i++)
            {
                ProtoMiniLogTrial trial = trialList[i];
                points.Add(new CurveFunctions.PointF(i, trial.trialTime));

                if (trial.trialTime < lowestTime)
                {
                    lowestTime = trial.trialTime;
                }

                if (trial.trialTime > highestTime)
                {
                    highestTime = trial.trialTime;
                }
            }

            // Find best fit curve and guess the time
            List<double> curve = CurveFunctions.FindPolynomialLeastSquaresFit(points, polynomialDegree);
            // Evaluated at x = Count, one step past the newest point, giving the predicted time of
            // the next trial.
            float guessedTime = (float)CurveFunctions.F(curve, trialList.Count);
		
            if (TrialCountDebug)
            {
                float sumTimes = 0;
    
                for (int i = 0; i < trialList.Count; i++)
                {
                    ProtoMiniLogTrial trial = trialList[i];
                    sumTimes += trial.trialTime;
                    Debug.Log("Trial " + i + " time " + trial.trialTime);
                }

                Debug.Log("Average trial time = " + sumTimes / trialList.Count);
                Debug.Log("Polynomial guess = " + guessedTime);
                Debug.Log("Best recorded answer so far = " + lowestTime + " from " + trialList.Count + " trials");
            }

            // Quick fix to make sure the guessed time doesn't exceed our absolute maximum of recorded data, and
            // doesn't go below 90% of the record time
            guessedTime = Math.Min(highestTime, Math.Max(lowestTime * 0.9f, guessedTime));

            if (TrialCountDebug) Debug.Log("Fixed guess = " + guessedTime);

            float guessedAnswersPerSecond = 1.0f / guessedTime;

            if (TrialCountDebug) Debug.Log("Guessed exposure time: " + guessedTime + " Answers per second: " + guessedAnswersPerSecond);

            // Padded copies and the dummy trial count in the denominator.
            averageWrongAnswerPercentage = (float)wrongAnswerCount / trialList.Count;
            averageWrongAnswerTime = wrongAnswerTime / wrongAnswerCount;

            return guessedAnswersPerSecond;
        }

        /// <summary>
        /// Seconds per trial assumed when the player has no usable record.
        /// </summary>
        float FindDefaultExposureTime(GameLevel currentLevel)
        {
            if(currentLevel.moduleSettings.gameModule == IngameModule.BaseWritingGame)
            {
                return 20;
            }
            if(currentLevel.analysisSettings.contentType == adaptation.ContentType.Words ||
                currentLevel.analysisSettings.contentType == adaptation.ContentType.Sentences)
            {
                return 12;
            }

            return 6; //Same for more types of isolated exposure
        }

        /// <summary>
        /// Upper cutoff for recorded trial times. It also sets the lower bound on the guessed
        /// count.
        /// </summary>
        float MaximumGuessedTrialTime(GameLevel currentLevel)
        {
            if (currentLevel.moduleSettings.gameModule == IngameModule.BaseWritingGame)
            {
                return 30;
            }
            if (currentLevel.analysisSettings.contentType == adaptation.ContentType.Words ||
                currentLevel.analysisSettings.contentType == adaptation.ContentType.Sentences)
            {
                return 20;
            }

            return 10; //Same for more types of isolated exposure
        }

        internal int GetTrialsLeft(bool includePracticeTrials = true)
        {
            int leftCount = 0;

            if (initialTrialCount > 0)
            {
                leftCount = baseModule.adaptation.GetTrialsLeft(includePracticeTrials);
            }
            else
            {
                leftCount = guessedTrialCount + extraTrials - trialsPlayed;
            }

            return leftCount;
        }

        internal void EndTrial(TrialResult result)
        {
            // Each trial not correct on first try extends the guessed total by one, so the level
            // still ends after the guessed number of correct answers.
            if (baseModule.currentLevel.settings.adaptationSettings.CountOnlyCorrectTrialsForLevelEnding && result != TrialResult.CorrectOnFirst)
            {
                extraTrials++;
            }
            trialsPlayed++;

            if (TrialCountDebug) Debug.Log("Trials left: " + GetTrialsLeft());
        }

        internal float GetExpectedAverageTrialSelectableTime()
        {
            // Zero means not yet computed; Initialize only sets it on the guessing path.
            if (expectedAverageTrialActiveTime == 0)
            {
                float answersPerSecond = CalculateAnswersPerSecond(baseModule.currentLevel.FullName, 3);

                if (answersPerSecond > 0)
                {
                    expectedAverageTrialActiveTime = 1 / answersPerSecond;
                }
            }

            return expectedAverageTrialActiveTime;
        }
    }
}
