/*
 * A single slot in the sentence that holds at most one word. Assigning CurrentText releases the
 * previous word and reparents the new one. It also switches the slot between Free and Used, hiding
 * or showing the placeholder image. SetPotential highlights the slot and any word in it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ingame.sentenceforming
{
    public class WordPosition : MonoBehaviour
    {
        /// <summary>
        /// Predetermined marks preview slots. The setter never writes it; it only sets Free or
        /// Used, so callers set Predetermined afterwards.
        /// </summary>
        public enum WordPositionStatus { Free, Used, Predetermined };
        public WordPositionStatus status;
        public Color highlightColor = Color.white;
        Color normalColor = Color.gray;

        [SerializeField]
        Image tempHolderImage;

        private SentenceTrialObject _currentText;    //Text that is over the holder
        public SentenceTrialObject CurrentText
        {
            get
            {
                return _currentText;
            }
            set
            {
                // The previous word is detached and sent back to its start before a new one is
                // accepted.
                if (_currentText != null)
                {
                    _currentText.draggableText.Holder = null;
                    _currentText.draggableText.ResetPos();
                    _currentText = null;
                }

                if (value != null)
                {
                    // The word becomes a child of the slot so that the layout positions it.
                    value.transform.SetParent(transform);

                    status = WordPositionStatus.Used;
                    tempHolderImage.gameObject.SetActive(false);
                    value.draggableText.Holder = this;
                    value.draggableText.InPlace = true;

                    _currentText = value;
                }
                else
                {
                    status = WordPositionStatus.Free;
                    tempHolderImage.gameObject.SetActive(true);
                }
            }
        }

        void Awake()
        {
            // The placeholder's editor colour replaces the gray default, and SetPotential(false)
            // restores it.
            normalColor = tempHolderImage.color;
        }

        //Highlight or un highlight boxes
        public void SetPotential(bool value)
        {
            // True shows highlightColor and highlights the held word; false restores both.
            if (value)
            {
                tempHolderImage.color = highlightColor;
                if (_currentText != null)
                {
                    _currentText.draggableText.Highlight = true;
                }
            }
            else
            {
                tempHolderImage.color = normalColor;
                if (_currentText != null)
                {
                    _currentText.draggableText.Highlight = false;
                }
            }
        }
    }
}
