/*
 * Turns content into a fixed queue of demo trials, each showing a word's joined form as a model
 * item followed by its parts. SetupAdaptation creates the queue, so it must run before SetContent
 * fills it. GetNextTrialInternal keeps returning the head of the queue, and TrialFinished removes
 * it only on a first-try correct answer, so wrong or canceled results repeat the same word.
 * GetTrialsLeft is the remaining queue length.
 */
using System;
using System.Collections.Generic;
using QuateVia.ingame;
using UnityEngine;
using QuateVia.adaptation.dimension;

namespace QuateVia.adaptation {
    public class JoinDemoAdaptation : AdaptationBase {
        #region Fields

        // Demo trial list
        private List<Trial> demoTrials;
        #endregion

        public JoinDemoAdaptation()
            : base() { }

        public override void SetupAdaptation() {
            this.demoTrials = new List<Trial>();
        }

        public override int GetTrialsLeft(bool includePracticeTrials = true) {
            return this.demoTrials.Count;
        }

        /// <summary>
        /// Returns the head without removing it; null signals that the queue is empty.
        /// </summary>
        public override Trial GetNextTrialInternal() {
            if(this.demoTrials.Count <= 0) {
                return null;
            }

            Trial trial = demoTrials[0];
            return trial;
        }

        // Content: words separated by spaces (and demo elements by '|'), each joined from its parts ("ka-la") or
        // letters; an element may start with its instruction sounds, "$sound1,sound2,word word".
        public override void SetContent(IList<string> content) {
            string soundFolder = levelSettings.trialSettings.soundFolder;
            foreach(string line in content) {
                foreach(string element in line.Split('|')) {
                    string words = element.Trim();
                    List<QuateVia.sound.RandomSound> instructions = new List<QuateVia.sound.RandomSound>();
                    if(words.StartsWith("$")) {
                        // Sound names run up to the last comma; for example, "$a,b,ka-la mu" gives
                        // the sounds "a" and "b" and the words "ka-la mu". Names not found in the
                        // sound folder are skipped.
                        int end = words.LastIndexOf(',');
                        foreach(string soundName in words.Substring(1, end - 1).Split(',')) {
                            QuateVia.sound.RandomSound sound = TrialItem.FindItemSound(soundName.Trim(), soundFolder);
                            if(sound != null) {
                                instructions.Add(sound);
                            }
                        }
                        words = words.Substring(end + 1);
                    }
                    foreach(string word in words.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)) {
                        Trial trial = new Trial();
                        trial.AddSoundInstruction(instructions);
                        // The list is cleared after the first word is built, so later words of the
                        // same element get an empty instruction list.
                        instructions.Clear();

                        string modelText = word.Replace("-", String.Empty);
                        TrialItem model = new TrialItem(modelText, modelText);
                        model.itemType = ItemType.MODEL;
                        model.isTarget = true;
                        model.SoundFolder = soundFolder;
                        model.InitItemSound(true);
                        trial.AddItem(model);

                        // Hyphens give the parts; otherwise each character is one part. For
                        // example, "ka-la" yields the model "kala" with parts "ka" and "la", while
                        // "sun" yields "s", "u" and "n".
                        string[] parts = word.Contains("-") ? word.Split('-') : null;
                        int partCount = parts != null ? parts.Length : modelText.Length;
                        for(int i = 0; i < partCount; i++) {
                            string part = parts != null ? parts[i] : modelText.Substring(i, 1);
                            TrialItem partItem = new TrialItem(part, part);
                            partItem.SoundFolder = soundFolder;
                            partItem.InitItemSound(true);
                            trial.AddItem(partItem);
                        }
                        trial.ItemCase = GetItemCase();
                        demoTrials.Add(trial);
                    }
                }
            }
        }

        public override void TrialFinished(TrialResult trialResult, int answerClickedTimes) {
            // Remove trial from the list if correct answer was picked
            if(trialResult == QuateVia.ingame.TrialResult.CorrectOnFirst) {
                demoTrials.RemoveAt(0);
            }
        }
    }
}
