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

        public override Trial GetNextTrialInternal() {
            if(this.demoTrials.Count <= 0) {
                return null;
            }

            Trial trial = demoTrials[0];
            return trial;
        }

        public override void TrialFinished(TrialResult trialResult, int answerClickedTimes) {
            // Remove trial from the list if correct answer was picked
            if(trialResult == QuateVia.ingame.TrialResult.CorrectOnFirst) {
                demoTrials.RemoveAt(0);
            }
        }
    }
}
