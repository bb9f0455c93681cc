/*
 * Shows one trial in detail: its try number, the target item and, for a wrong answer, what was
 * chosen, with a pointer moved under whichever label marks the selected answer.
 */
using QuateVia.Protobuf.Logging;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.statistics
{
    public class ItemStatsTooltip : MonoBehaviour
    {
        public TextMeshProUGUI targetItem;
        public TextMeshProUGUI wrongAnswer;
        public TextMeshProUGUI tryNum;
        public Image selectionPointer;
        public Color correctSelectionColor = Color.green;
        public Color wrongSelectionColor = Color.red;
        public Color targetColor = Color.yellow;
     
        public void SetTrial(ProtoMiniLogTrial trial, int tryNumber)
        {
            tryNum.text = "T" + tryNumber;
            targetItem.gameObject.SetActive(true);
            targetItem.text = trial.target;
            if (trial.answerWasCorrect)
            {
                wrongAnswer.gameObject.SetActive(false);
                selectionPointer.gameObject.SetActive(true);
                targetItem.color = correctSelectionColor;
                selectionPointer.color = correctSelectionColor;
                // With worldPositionStays false the pointer keeps its local offset, so it sits in
                // the same place relative to its new parent.
                selectionPointer.transform.SetParent(targetItem.transform, false);
            }
            else
            {
                targetItem.color = targetColor;
                wrongAnswer.gameObject.SetActive(true);
                selectionPointer.gameObject.SetActive(true);
                // An empty or missing answer shows N/A so the wrong-answer label is never blank.
                wrongAnswer.text = string.IsNullOrEmpty(trial.answer) ? "N/A" : trial.answer;
                wrongAnswer.color = wrongSelectionColor;
                selectionPointer.color = wrongSelectionColor;
                selectionPointer.transform.SetParent(wrongAnswer.transform, false);
            }
        }
    }    
}
