using QuateVia.player;
using UnityEngine;

namespace QuateVia.ingame
{
    /// <summary>
    /// Handles the "adaptive reading speed" - value 0-1 that slowly goes up when player gets trials correct on first try, and down on other cases - and determines the reading speed of the player based on a bezier curve.
    /// </summary>
    public class ReadingSpeedAjuster
    {
        ScriptableCurve scriptableCurve;

		public float fixedValue = -1;
        float minimumTrialLength = 0.5f;
        Vector3 minMaxCPM = new Vector2(200, 1200);
        Vector2 minMaxWordOverhead = new Vector2(0.1f, 0.0f);

        const float defaultSpeedValue = 0.35f;

        public ReadingSpeedAjuster()
        {
            scriptableCurve = Resources.Load<ScriptableCurve>("Curves/ReadingSpeedCurve");
        }

        public void UpdateValue(TrialResult result)
        {
            // A non-negative fixedValue overrides the adaptive setting, so the stored value is
            // left untouched.
            if (fixedValue >= 0) return;

            var cur = PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.AdaptiveReadingSpeed, defaultSpeedValue);

            // The steps are asymmetric: from the default 0.35, a first-try correct result gives
            // 0.375 and anything else gives 0.30.
            if (result == TrialResult.CorrectOnFirst)
            {
                cur += 0.025f;
            }
            else
            {
                cur -= 0.05f; //QuateVia-intervention's negatively weighted, so that increasing difficulty when wrong is faster than decreasing it when user gets it correct on first
            }

            // Keeps the stored value within 0..1.
            cur = Mathf.Clamp(cur, 0.0f, 1.0f);

            PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.AdaptiveReadingSpeed, cur, DataChangeImportance.Normal);
        }

		public float GetValue(System.Collections.Generic.List<BaseTrialObject> trialItems) {
			int cc = 0, wc = 0;
			for (int i = 0; i < trialItems.Count; i++) {

				// Regenerates textInfo so the character and word counts reflect the current text
				// rather than a stale layout.
				trialItems[i].text.ForceMeshUpdate();

				TMPro.TMP_TextInfo ti = trialItems[i].text.textInfo;

				cc += ti.characterCount;
				wc += ti.wordCount;
			}
			return GetValue(cc, wc);
		}

		//Used in questions
		public float GetRawSpeedValue(int characterCount, int wordCount)
		{
			if (fixedValue >= 0)
				return fixedValue;

			return PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.AdaptiveReadingSpeed, defaultSpeedValue);
		}

		public float GetValue(int characterCount, int wordCount)
        {
			var val = fixedValue;
			if (val < 0)
				val = PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.AdaptiveReadingSpeed, defaultSpeedValue);

			var curvePoint = scriptableCurve.curve.Evaluate(val);

            // Example: a curvePoint of 0.5 gives 700 CPM, so 140 characters take 140 * 60 / 700 =
            // 12 s.
            float cpmCombined = Mathf.Lerp(this.minMaxCPM.x, this.minMaxCPM.y, curvePoint);

            //seconds
            float resultTime = characterCount * (60.0f / cpmCombined);

            // Overhead shrinks from 0.1 s to 0 per word as curvePoint rises; at 0.5, 20 words add
            // 1 s.
            float wordOverhead = Mathf.Lerp(minMaxWordOverhead.x, minMaxWordOverhead.y, curvePoint);
            resultTime += wordCount * wordOverhead;

            if(resultTime <= minimumTrialLength) //Trials can't be super short, otherwise a 2-word trial would be super quick
            {
                resultTime = minimumTrialLength;
            }
            
            Debug.Log("CPM: " + cpmCombined + " * " + characterCount + ", word overhead: " + wordOverhead + " * " + wordCount + ", result time: " + resultTime);
            return resultTime;
        }
    }
}
