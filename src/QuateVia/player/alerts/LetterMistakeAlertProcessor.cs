/*
 * Scans a player's mini-log trials to find letter pairs the player confuses and turns the worst
 * ones into alerts. Begin resets one performance record per configured letter, in uppercase and in
 * lowercase. Each trial is then counted against the letter that matches its target in each case,
 * and End builds one alert per case from pairs whose error share passes a threshold. The Temp
 * dictionaries share performance objects with the main ones, so dropping a letter from Temp stops
 * its counting but keeps its totals for the alert step.
 */
using System;
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.Protobuf.Logging;
using UnityEngine;
using LetterPerformance = LearnedLettersScreen.LetterPerformance;

namespace QuateVia.player.alerts
{
    public class LetterMistakeAlertProcessor : IProcessPlayerData
    {       
        public const string ALERT_LETTER_MISTAKES_UPPERCASE = "letterMistakes";
        public const string ALERT_LETTER_MISTAKES_LOWERCASE = "letterMistakesLower";

        private readonly Dictionary<string, LetterPerformance> letterPerfUpperCase;
        private readonly Dictionary<string, LetterPerformance> letterPerfLowerCase;

        /// <summary>
        /// The temp will be the upper/lower which still have valid values to be used for alerts, otherwise the value does not matter anymore. Done to reuse proto logs when processing both upper and lower
        /// </summary>
        private readonly Dictionary<string, LetterPerformance> letterPerfUpperCaseTemp;
        private readonly Dictionary<string, LetterPerformance> letterPerfLowerCaseTemp;

        /// <summary>
        /// Built once from the constructor's letters with invariant casing, so the keys do not
        /// depend on the device culture.
        /// </summary>
        private string[] lettersUpper;
        private string[] lettersLower;

        public LetterMistakeAlertProcessor(string[] letters)
        {
            letterPerfUpperCase = new Dictionary<string, LetterPerformance>();
            letterPerfLowerCase = new Dictionary<string, LetterPerformance>();
            letterPerfUpperCaseTemp = new Dictionary<string, LetterPerformance>();
            letterPerfLowerCaseTemp = new Dictionary<string, LetterPerformance>();

            lettersUpper = new string[letters.Length];
            lettersLower = new string[letters.Length];
            for (int i = 0; i < letters.Length; i++)
            {
                lettersUpper[i] = letters[i].ToUpperInvariant();
                lettersLower[i] = letters[i].ToLowerInvariant();
            }
        }

        public void OnPlayerDataProcessBegin(Player player)
        {
            letterPerfUpperCase.Clear();
            letterPerfLowerCase.Clear();
            letterPerfUpperCaseTemp.Clear();
            letterPerfLowerCaseTemp.Clear();

            foreach (var letter in lettersUpper)
            {
                var lp = new LetterPerformance();
                // The same object goes into both dictionaries, so counts made through Temp show up
                // in the main dictionary.
                letterPerfUpperCase[letter] = lp;
                letterPerfUpperCaseTemp[letter] = lp;
            }

            foreach (var letter in lettersLower)
            {
                var lp = new LetterPerformance();
                letterPerfLowerCase[letter] = lp;
                letterPerfLowerCaseTemp[letter] = lp;
            }
        }

        public bool OnPlayerDataProcessTrial(Player player, ProtoMiniLogTrial trial)
        {
            // Trials with no answer are skipped and return true, just as when letters still accept
            // trials.
            if (trial.answer == null)
            {
                return true;
            }

            if (letterPerfUpperCaseTemp.Count > 0)
            {
                ProcessTrial(ItemCase.UPPERCASE, letterPerfUpperCaseTemp, trial);
            }
            if (letterPerfLowerCaseTemp.Count > 0)
            {
                ProcessTrial(ItemCase.LOWERCASE, letterPerfLowerCaseTemp, trial);
            }
            // Returns false once every letter of both cases has been dropped from Temp.
            return letterPerfUpperCaseTemp.Count > 0 || letterPerfLowerCaseTemp.Count > 0;
        }


        void ProcessTrial(ItemCase upperCase, Dictionary<string, LetterPerformance> letterPerf, ProtoMiniLogTrial trial)
        {
            var target = trial.target;

            LetterPerformance ltarget;
            // The target is matched as a whole, case-sensitive string: an uppercase target counts
            // only in the uppercase dictionary, and a joined value like "b|d" only matches a key
            // equal to it.
            if (letterPerf.TryGetValue(target, out ltarget))
            {
                // Once a letter's trialCount exceeds 50, its next matching trial removes it from
                // Temp instead of being counted; its totals stay in the main dictionary.
                if (ltarget.trialCount > 50)
                {
                    letterPerf.Remove(target);
                    return;
                }

                if (trial.answerWasCorrect)
                {
                    ltarget.AddCorrect();
                }
                else if (target != trial.answer)
                {
                    // A wrong answer equal to the target records no confusion, but the trial is
                    // still counted.
                    ltarget.AddInCorrect(trial.answer);
                }
                ltarget.trialCount++;
            }
        }

        public void OnPlayerDataProcessEnd(Player player)
        {
            // Lowercase and uppercase alerts are rebuilt separately, each under its own ID.
            HandleAlerts(player, ItemCase.LOWERCASE, ALERT_LETTER_MISTAKES_LOWERCASE);
            HandleAlerts(player, ItemCase.UPPERCASE, ALERT_LETTER_MISTAKES_UPPERCASE);
        }

        private class LetterMistake
        {
            public string letter;
            public string mistake;
            public float severity;

            public LetterMistake(string letter, string mistake, float severity)
            {
                this.letter = letter;
                this.mistake = mistake;
                this.severity = severity;
            }
        }

        private List<LetterMistake> GetLetterMistakes(ItemCase letterCase) {
            var mistakes = new List<LetterMistake>();
            var data = (letterCase == ItemCase.LOWERCASE) ? letterPerfLowerCase : letterPerfUpperCase;

            foreach (var p in data)
            {
                foreach (var q in data)
                {
                    // Each key has its own performance object, so this skips pairing a letter with
                    // itself.
                    if (p.Value == q.Value)
                    {
                        continue;
                    }

                    string letterA = p.Key;
                    string letterB = q.Key;
                    // A pair already added in the other order is skipped.
                    if(mistakes.Exists(m => (m.letter.Equals(letterA) && m.mistake.Equals(letterB)) || (m.letter.Equals(letterB) && m.mistake.Equals(letterA))))
                    {
                        continue;
                    }

                    // p1 is the share of p's trials answered with q, and p2 is the reverse.
                    float p1 = GetPerformance(data, p.Key, q.Key);
                    float p2 = GetPerformance(data, q.Key, p.Key);

                    // Severity scales the larger share so that 10% errors give 1.0, and the
                    // threshold of 0.5 means more than 5%; for example, 3 answers of D out of 20
                    // trials on B give 0.15 and a severity of 1.5.
                    float severity = Mathf.Max(p1, p2) / 0.1f;

                    if (severity > 0.5f)
                    {
                        LetterMistake lm;
                        //Sorted for comparison between different users
                        if (string.CompareOrdinal(letterA, letterB) <= 0)
                        {
                            lm = new LetterMistake(letterA, letterB, severity);
                        }
                        else
                        {
                            lm = new LetterMistake(letterB, letterA, severity);
                        }
                        
                        mistakes.Add(lm);
                    }
                }
            }

            // Sorts by descending severity, so the worst pair comes first.
            mistakes.Sort((a, b) => -a.severity.CompareTo(b.severity));
            return mistakes;
        }


        private void HandleAlerts(Player player, ItemCase letterCase, string alertID)
        {
            // The old alert is removed first, so a case with no mistakes left ends up with no
            // alert.
            player.Alerts.RemoveAlert(alertID);

            var alertMistakes = GetLetterMistakes(letterCase);
            if (alertMistakes.Count <= 0)
            {
                return;
            }

            var alert = new DetailedAlert();
            alert.AlertLevel = PlayerAlertLevel.MediumAlert;

            var info = new System.Text.StringBuilder();
            // At most five pairs are listed, such as "(B,D)   (M,N)", with three spaces between
            // pairs.
            int max = Mathf.Min(5, alertMistakes.Count);
            for(int i = 0; i < max; i++) {
                var alertMessage = alertMistakes[i];

                info.Append('(');
                info.Append(alertMessage.letter);
                info.Append(',');
                info.Append(alertMessage.mistake);
                info.Append(')');

                if(i < max - 1) {
                    info.Append("   ");
                }
            }

            alert.AdditionalInfo = info.ToString();
            player.Alerts.SetAlert(alertID, alert);
        }

        private float GetPerformance(Dictionary<string, LetterPerformance> letterPerformance, string target, string distractor) {
            LetterPerformance lp = null;
            letterPerformance.TryGetValue(target, out lp);

            if (lp != null) {
                int err = 0;
                if (lp.wrongAnswers.TryGetValue(distractor, out err)) {
                    // Errors with this distractor divided by all correct and wrong trials recorded
                    // for the target.
                    return (float)(err) / (float)(lp.wrongCount + lp.correctCount);
                }
            }

            // Returns 0 when the target has no record or was never answered with the distractor.
            return 0.0f;
        }
    }

}
