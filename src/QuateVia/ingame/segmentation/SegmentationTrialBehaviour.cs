/*
 * At the end of a trial, shows the spaced sentence with smoke puffs, then waits on the task's
 * HideTrialItemsAfterDelay, which holds until the continue button is pressed.
 */
using System.Collections;
using Prime31.GoKitLite;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ingame.segmentation {
	public class SegmentationTrialBehaviour : TextClickingTrialBehaviour {
	    protected override IEnumerator PlayTrialEndAnimationRoutine() {
	        //Show smoke puffs
	        (baseModule as SegmentationTask).ShowSmokePuffs();

	        // Correct-trial feedback applies only to CorrectOnFirst; any other result uses the
	        // wrong-trial flag.
	        bool showCorrect = baseModule.trialResult == TrialResult.CorrectOnFirst ? feedback.HasCorrectTrialFeedback : feedback.HasWrongTrialFeedback;
	        yield return StartCoroutine(baseModule.HideTrialItemsAfterDelay(showCorrect, 0.66f));
	    }
    }
}
