/*
 * Manages the sentence area where words are dropped. It caches the WordPosition holders under
 * sentenceLayout and finds which holder is free or lies under a screen point. It also reads the
 * placed words back as '|'-joined strings. Drag ends (EndCloneDrag) and clicks (ToggleObject) move
 * words between the item area and the holders by assigning WordPosition.CurrentText, then raise
 * sentenceUpdatedEvent. RemoveIncorrect is a coroutine that marks words that differ from the
 * model, waits, and frees their holders. ShowThoughtBubbles and HideSpeechBubbles animate the
 * bubbles and the layout in and out.
 */
using QuateVia.ingame.spellOrde;
using Prime31.GoKitLite;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace QuateVia.ingame.sentenceforming
{
    public class SentencePanel : MonoBehaviour
    {
        [SerializeField]
        private Camera guiCam;

        [SerializeField]
        private GameObject[] thoughtBubbles;

        [SerializeField]
        private GameObject speechBubbleArrow;

        //The holders that are in order (could be replaced on scripting)
        public FlowLayoutGroup sentenceLayout;       //Layout group which sentences are added

        public RectTransform itemsHolder;
        /// <summary>
        /// Set by SetupWordHolders and null before that call. PosOnHolder and GetFirstFreePos
        /// expect it to be set.
        /// </summary>
        public WordPosition[] wordHolders { get; private set; }
        public DraggableClone cloneObj;
        RectTransform rectTrans;

        [SerializeField]
        private AudioSource whooshSource;
        [SerializeField]
        private Color wrongColor = Color.red;
        internal bool rightToLeft;

        public UnityEvent sentenceUpdatedEvent;

        void Awake()
        {
            rectTrans = (RectTransform)transform;
        }

        private void Start()
        {
            // rightToLeft is written by SentenceForming.Awake, so it is read here in Start rather
            // than in Awake.
            if (rightToLeft)
            {
                sentenceLayout.childAlignment = TextAnchor.MiddleRight;
                sentenceLayout.rightToLeft = true;
            }
        }

        public void SetupWordHolders()
        {
            // The array follows the layout's child order, so index i is the i-th slot of the
            // sentence.
            wordHolders = sentenceLayout.GetComponentsInChildren<WordPosition>();
        }

        public WordPosition PosOnHolder(Vector2 pos)
        {
            foreach (WordPosition wp in wordHolders)
            {
                // Returns the first holder that is not Predetermined and whose rectangle contains
                // the screen point, tested through guiCam. Preview slots never receive drops.
                if (wp.status != WordPosition.WordPositionStatus.Predetermined && RectTransformUtility.RectangleContainsScreenPoint(wp.transform as RectTransform, pos, guiCam))
                {
                    return wp;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns -1 when holders are not set up or none is Free. SentenceTrialBehaviour compares
        /// this index with an item's originalIndex.
        /// </summary>
        public int GetFirstFreePosIndex()
        {
            if (wordHolders != null)
            {
                for (int i = 0; i < wordHolders.Length; i++)
                {
                    WordPosition pos = wordHolders[i];
                    if (pos.status == WordPosition.WordPositionStatus.Free)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        public WordPosition GetFirstFreePos()
        {
            for (int i = 0; i < wordHolders.Length; i++)
            {
                WordPosition pos = wordHolders[i];
                if (pos.status == WordPosition.WordPositionStatus.Free)
                {
                    return pos;
                }
            }
            return null;
        }

        /// <summary>
        /// True only when holders exist and none is Free, so Used and Predetermined both count as
        /// filled.
        /// </summary>
        public bool SentenceReady()
        {
            if (wordHolders == null || wordHolders.Length <= 0)
            {
                return false;
            }
            foreach (WordPosition pos in wordHolders)
            {
                if (pos.status == WordPosition.WordPositionStatus.Free)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Builds one field per layout child from loggingName, separated by '|'. A child with no
        /// word gives an empty field, e.g. 'a||c' when the middle slot is empty.
        /// </summary>
        internal string GetCurrentLoggingSentence()
        {
            Transform trans = sentenceLayout.transform;
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < trans.childCount; i++)
            {
                Transform childTrans = trans.GetChild(i);
                SentenceTrialObject trialObject = childTrans.GetComponentInChildren<SentenceTrialObject>();
                string name;
                if (trialObject != null)
                {
                    name = trialObject.Item.loggingName;
                }
                else
                {
                    name = string.Empty;
                }
                if (sb.Length > 0)
                {
                    sb.Append("|");
                }
                sb.Append(name);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Walks the layout the same way as the logging version but uses PlainText. allTargets
        /// becomes false when any child has no word.
        /// </summary>
        internal string GetCurrentSentence(out bool allTargets)
        {
            Transform trans = sentenceLayout.transform;
            StringBuilder sb = new StringBuilder();

            allTargets = true;

            for (int i = 0; i < trans.childCount; i++)
            {
                Transform childTrans = trans.GetChild(i);
                SentenceTrialObject trialObject = childTrans.GetComponentInChildren<SentenceTrialObject>();
                string name;
                if (trialObject != null)
                {
                    name = trialObject.Item.PlainText;
                }
                else
                {
                    allTargets = false;
                    name = string.Empty;
                }

                if (sb.Length > 0)
                {
                    sb.Append("|");
                }
                sb.Append(name);
            }
            return sb.ToString();
        }

        /// <summary>
        /// The model must split into exactly one part per layout child, otherwise
        /// InvalidOperationException is thrown. Part i is compared ordinally and case-sensitively
        /// with the word in child i.
        /// </summary>
        internal IEnumerator RemoveIncorrect(string modelSentence, DefaultDelegate completeListener)
        {
            Transform trans = sentenceLayout.transform;
            string[] modelParts = modelSentence.Split(new char[] { '|' });
            int count = trans.childCount;
            if (modelParts.Length != count)
            {
                throw new InvalidOperationException("Model word count does not match transform child count");
            }

            for (int i = count - 1; i >= 0; i--)
            {
                Transform childTrans = trans.GetChild(i);
                SentenceTrialObject trialObject = childTrans.GetComponentInChildren<SentenceTrialObject>();
                if (trialObject != null)
                {
                    if (!trialObject.Item.PlainText.Equals(modelParts[i]))
                    {
                        // During the pause, wrong words take wrongColor as their disabled colour.
                        SetDisabledColor(trialObject.draggableText, wrongColor);
                    }
                }
            }

            // Keeps the marking visible for one second before any word is removed.
            yield return new WaitForSeconds(1);

            // Wrong words get white back as their disabled colour and are returned by clearing
            // their holder. Empty holders are cleared too so they report Free. Matching words stay
            // in place.
            for (int i = trans.childCount - 1; i >= 0; i--)
            {
                Transform childTrans = trans.GetChild(i);
                WordPosition wordPos = childTrans.GetComponent<WordPosition>();
                SentenceTrialObject trialObject = childTrans.GetComponentInChildren<SentenceTrialObject>();
                if (trialObject != null)
                {
                    if (!trialObject.Item.PlainText.Equals(modelParts[i]))
                    {
                        SetDisabledColor(trialObject.draggableText, Color.white);
                        wordPos.CurrentText = null;
                    }
                }
                else
                {
                    wordPos.CurrentText = null;
                }
            }
            // Called only after every holder has been updated. ApplySentence uses this to
            // re-enable clicks.
            completeListener();
        }

        private void SetDisabledColor(DraggableText draggableText, Color color)
        {
            ColorBlock colors = draggableText.colors;
            colors.disabledColor = color;
            draggableText.colors = colors;
        }

        internal void ShowClone(SentenceTrialObject trialObject, PointerEventData eventData)
        {
            cloneObj.gameObject.SetActive(true);
            cloneObj.SetOriginalObject(trialObject, eventData);
        }

        internal void EndCloneDrag(Vector2 position)
        {
            SentenceTrialObject cloneOriginal = cloneObj.originalObject;
            WordPosition newHolder = cloneObj.newHolder;
            // Dropped on a holder: the word moves there. If the word came from another holder, the
            // word it displaces swaps into that origin holder; otherwise the displaced word is
            // sent back.
            if (newHolder != null)
            {
                SentenceTrialObject newHolderText = newHolder.CurrentText;
                WordPosition originalHolder = cloneOriginal.draggableText.Holder;
                if (originalHolder != null)
                {
                    // The origin holder is emptied first, which detaches the dragged word and
                    // leaves the holder free to take the displaced word.
                    originalHolder.CurrentText = null;
                }

                newHolder.CurrentText = null;

                if (newHolderText != null && originalHolder != null)
                {
                    originalHolder.CurrentText = newHolderText;
                }
                newHolder.CurrentText = cloneOriginal;
                whooshSource.Play();
            }
            else
            {
                // Dropped elsewhere inside the panel: an unplaced word goes to the first free
                // holder, and a word that is already placed stays where it is.
                if (RectTransformUtility.RectangleContainsScreenPoint(rectTrans, position, guiCam))
                {
                    if (cloneOriginal.draggableText.Holder == null)
                    {
                        WordPosition newPos = GetFirstFreePos();
                        if (newPos == null)
                        {
                            // With no free holder, the clone is hidden and listeners are notified
                            // without moving the word.
                            Debug.LogWarning("No free positions!");
                            cloneObj.gameObject.SetActive(false);
                            SentenceUpdated();
                            return;
                        }
                        newPos.CurrentText = cloneOriginal;
                        cloneOriginal.draggableText.SetNormalColorAlpha(0);
                        whooshSource.Play();
                    }
                }
                else
                {
                    // Dropped outside the panel: a placed word is taken off its holder and
                    // returns.
                    WordPosition originalHolder = cloneOriginal.draggableText.Holder;
                    if (originalHolder != null)
                    {
                        originalHolder.CurrentText = null;
                        whooshSource.Play();
                    }
                }
            }
            cloneObj.gameObject.SetActive(false);
            SentenceUpdated();
        }

        /// <summary>
        /// Click handling: an unplaced word fills the first free holder, and a placed word leaves
        /// its holder. If no holder is free, nothing changes and no update event is raised.
        /// </summary>
        internal void ToggleObject(SentenceTrialObject trialObject)
        {
            if (!trialObject.draggableText.InPlace)
            {
                WordPosition newPos = GetFirstFreePos();
                if (newPos == null)
                {
                    Debug.LogWarning("No free positions!");
                    return;
                }
                newPos.CurrentText = trialObject;
            }
            else if (trialObject.draggableText.Holder != null)
            {
                trialObject.draggableText.Holder.CurrentText = null;
            }
            SentenceUpdated();
        }

        private void SentenceUpdated()
        {
            if (sentenceUpdatedEvent != null)
            {
                sentenceUpdatedEvent.Invoke();
            }
        }

        public void ShowThoughtBubbles(UnityAction onCompleteCall)
        {
            speechBubbleArrow.SetActive(false);

            // Bubbles start 0.25 s apart and each fades in over 0.5 s. With three bubbles they
            // start at 0, 0.25 and 0.5 s, and entryDelay ends at 0.75 s.
            float entryTime = 0.25f;
            float bubbleFadeInTime = 0.5f;
            float entryDelay = 0f;
            for (int i = 0; i < thoughtBubbles.Length; i++)
            {
                GameObject bubble = thoughtBubbles[i];
                bubble.SetActive(true);

                Image image = bubble.GetComponent<Image>();
                image.color = new Color(1, 1, 1, 0);
                GoKitLite.instance.GraphicColorTo(image, bubbleFadeInTime, Color.white).setDelay(entryDelay).setEaseFunction(GoKitLiteEasing.Linear.EaseNone);

                entryDelay += entryTime;
            }

            // UIFade gets the fade time, a 0 to 1 range, the accumulated entryDelay and
            // onCompleteCall. GenerateTrial relies on that callback to end the entry animation.
            sentenceLayout.gameObject.SetActive(true);
            ((RectTransform)sentenceLayout.transform).UIFade(bubbleFadeInTime, 0, 1, entryDelay, onCompleteCall);
        }

        /// <summary>
        /// Hides every thought bubble and the sentence layout. It is called when a correct sentence
        /// ends the trial.
        /// </summary>
        public void HideSpeechBubbles()
        {
            for (int i = 0; i < thoughtBubbles.Length; i++)
            {
                thoughtBubbles[i].SetActive(false);
            }
            sentenceLayout.gameObject.SetActive(false);
        }
    }
}
