/*
 * Runs a trial in which the player marks words in a sentence: words carrying a '*' in the item's
 * rich text are the correct ones, and the star is hidden from the displayed text.
 * SectionPickHandler delivers clicks as screen positions. Each click toggles a word's colour and a
 * cross image sized to the word, and ApplySentence checks the selection. A correct selection ends
 * the trial. HideTrialItemsAfterDelay then shows the sentence with the marked words removed and
 * waits for ContinueFinishingTrial. GetRobotClickPosition and GetWispTarget read the same state to
 * point at the next useful click.
 */
using QuateVia.adaptation;
using QuateVia.ingame.sentenceforming;
using QuateVia.levels;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ingame.sectionpicking
{
    public class SectionPicking : BaseTrialGame, ITextClickingModule
    {
        [Header("SectionPicking")]
        public TextMeshProUGUI trialText;

        /// <summary>
        /// TextMeshPro word indices currently marked, in click order; a word appears at most once
        /// because clicking it again removes it.
        /// </summary>
        private List<int> selectedIndices;
        /// <summary>
        /// Cross image per marked word index; the wrong-answer path and HideTrialItemsAfterDelay
        /// return them to the pool and clear the map.
        /// </summary>
        private Dictionary<int, GameObject> crossImages;
        /// <summary>
        /// Positions of the starred words in the model text split on spaces; they are compared with
        /// the word indices from clicks.
        /// </summary>
        private List<int> correctIndices;
        private Color defaultColor;

        public Color highlightColor = Color.blue;
        public Color selectedColor = Color.gray;

        public Image wordCrossPrefab;
        public Canvas levelCanvas;
        public Button applyButton;
        public ParticleSystem highlightParticles;
        [SerializeField]
        ParticleSystem smoke;
        [SerializeField]
        Button continueFinishingButton;
        [SerializeField]
        SectionPickHandler sectionPickHandler;

        /// <summary>
        /// Item rich text with the stars kept, so it still records which words are the targets.
        /// </summary>
        string modelText;
        Camera guiCam;
        WispTarget wispTarget;

        protected override void Awake()
        {
            base.Awake();
            trialBehaviour.defaultTrialDelay = .5f;
            guiCam = Game.GetGUICamera();
            // Stores the text's starting colour before any word is recoloured, so unmarking can
            // restore it.
            defaultColor = trialText.color;
            selectedIndices = new List<int>();
            correctIndices = new List<int>();
            crossImages = new Dictionary<int, GameObject>();
        }

        /// <summary>
        /// Recolours one word by writing the four vertex colours of each visible character's quad
        /// in the text mesh; characters without a visible quad are skipped. The change shows only
        /// after trialText.UpdateVertexData, which the callers run after their edits.
        /// </summary>
        void SetWordColor(int wordIndex, Color color)
        {
            TMP_TextInfo textInfo = trialText.textInfo;
            TMP_WordInfo wordInfo = textInfo.wordInfo[wordIndex];
            Color32[] newColors;
            for (int i = wordInfo.firstCharacterIndex; i <= wordInfo.lastCharacterIndex; i++)
            {
                TMP_CharacterInfo cInfo = textInfo.characterInfo[i];
                if (!cInfo.isVisible)
                    continue;

                newColors = textInfo.meshInfo[cInfo.materialReferenceIndex].colors32;
                newColors[cInfo.vertexIndex + 0] = color;
                newColors[cInfo.vertexIndex + 1] = color;
                newColors[cInfo.vertexIndex + 2] = color;
                newColors[cInfo.vertexIndex + 3] = color;
            }
        }

        public override GameLevel GetLevelForTesting()
        {
            GameLevel level = new GameLevel("SectionPicking");
            level.contentRawData.Add("Mark the third* word!");
            level.contentRawData.Add("Mark all the words*, that are before punctuation marks*.");
            ApplyFeedbackTestSettings(level);
            return level;
        }

        protected internal override List<TrialItem> GenerateTrial()
        {
            // Turns the canvas, the apply button and the click handler back on; earlier trial
            // endings turned them off.
            levelCanvas.gameObject.SetActive(true);
            applyButton.gameObject.SetActive(true);
            sectionPickHandler.enabled = true;

            correctIndices.Clear();

            List<TrialItem> items = activeTrial.Items;
            // Only the first item is used. Example: "Mark the third* word!" splits into Mark, the,
            // third*, word!, so correctIndices becomes [2] and the text shown is "Mark the third
            // word!".
            modelText = items[0].RichText;
            string[] words = modelText.Split(' ');
            for (int i = 0; i < words.Length; i++)
            {
                string word = words[i];
                if (word.Contains("*"))
                {
                    correctIndices.Add(i);
                }
            }

            trialText.text = modelText.Replace("*", string.Empty);
            // Rebuilds the mesh now so textInfo holds word, line and character data before clicks,
            // colouring or robot positions read it.
            trialText.ForceMeshUpdate();

            return items;
        }

        public void OnClick(Vector2 screenPosition)
        {
            // Takes the word nearest the touch as seen by the GUI camera. Clicking a marked word
            // unmarks it; clicking any other word marks it.
            int wordIndex = TMP_TextUtilities.FindNearestWord(trialText, screenPosition, guiCam);
            if (selectedIndices.Contains(wordIndex))
            {
                selectedIndices.Remove(wordIndex);
                SetWordColor(wordIndex, defaultColor);
                // Unmarking restores the default colour and returns the word's cross to the pool.
                ObjectPool.Recycle(crossImages[wordIndex]);
                crossImages.Remove(wordIndex);
            }
            else
            {
                selectedIndices.Add(wordIndex);

                SetWordColor(wordIndex, selectedColor);

                Image newCross = ObjectPool.Spawn(wordCrossPrefab);
                newCross.transform.SetParent(levelCanvas.transform, false);
                crossImages[wordIndex] = newCross.gameObject;

                TMP_TextInfo textInfo = trialText.textInfo;
                TMP_WordInfo wordInfo = textInfo.wordInfo[wordIndex];

                TMP_LineInfo lineInfo = new TMP_LineInfo();

                // Finds the line whose character range holds the whole word, which gives the cross
                // its vertical extent. If no line matches, the last line read is used.
                for (int i = 0; i < textInfo.lineCount; i++)
                {
                    lineInfo = textInfo.lineInfo[i];
                    if (lineInfo.firstCharacterIndex <= wordInfo.firstCharacterIndex &&
                        lineInfo.lastCharacterIndex >= wordInfo.lastCharacterIndex)
                        break;
                }

                float maxHeight = lineInfo.ascender;
                float minHeight = lineInfo.descender;
                // Corners of the word box in world space: the left edge of its first character at
                // the line's descender, and the right edge of its last character at the ascender.
                Vector3 pos1 = trialText.transform.TransformPoint(new Vector3(textInfo.characterInfo[wordInfo.firstCharacterIndex].bottomLeft.x, minHeight, 0));
                Vector3 pos2 = trialText.transform.TransformPoint(new Vector3(textInfo.characterInfo[wordInfo.lastCharacterIndex].topRight.x, maxHeight, 0));
                Vector3 center = (pos1 + pos2) / 2;
                newCross.transform.position = center;

                RectTransform canvasTransform = levelCanvas.transform as RectTransform;
                // Both corners go to viewport coordinates and then to canvas units measured from
                // the canvas centre, p = v * size - size / 2. On a 1920 by 1080 canvas, corners at
                // viewport (0.25, 0.5) and (0.5, 0.6) give (-480, 0) and (0, 108), so the cross is
                // 480 by 108.
                Vector2 v1 = guiCam.WorldToViewportPoint(pos1);
                Vector2 p1 = new Vector2((v1.x * canvasTransform.sizeDelta.x) - canvasTransform.sizeDelta.x * 0.5f, 
                    v1.y * canvasTransform.sizeDelta.y - canvasTransform.sizeDelta.y * 0.5f);

                Vector2 v2 = guiCam.WorldToViewportPoint(pos2);
                Vector2 p2 = new Vector2((v2.x * canvasTransform.sizeDelta.x) - canvasTransform.sizeDelta.x * 0.5f,
                    v2.y * canvasTransform.sizeDelta.y - canvasTransform.sizeDelta.y * 0.5f);

                newCross.rectTransform.sizeDelta = new Vector2(p2.x - p1.x, p2.y - p1.y);
            }

            // Apply is clickable only while at least one word is marked.
            applyButton.interactable = selectedIndices.Count > 0;

            // Pushes the vertex colours written by SetWordColor to the rendered mesh.
            trialText.UpdateVertexData();

            UpdateWisp();
        }

        public void ApplySentence()
        {
            applyButton.interactable = false;

            StringBuilder answerSentence = new StringBuilder();
            TMP_TextInfo textInfo = trialText.textInfo;
            // A word can be selected only once. So equal counts, plus every selected word being a
            // target, mean the selection matches the target set exactly.
            bool wordsIsCorrect = selectedIndices.Count == correctIndices.Count;
            foreach (int wordIndex in selectedIndices)
            {
                if (answerSentence.Length > 0)
                {
                    // The submitted answer lists the selected words in click order, separated by
                    // '|'.
                    answerSentence.Append('|');
                }
                answerSentence.Append(textInfo.wordInfo[wordIndex].GetWord());

                if (!correctIndices.Contains(wordIndex))
                    wordsIsCorrect = false;
            }

            // A correct selection keeps its crosses so HideTrialItemsAfterDelay can turn them into
            // smoke; each word gets a correct highlight.
            if (wordsIsCorrect)
            {
                foreach (int wordIndex in selectedIndices)
                {
                    Vector3 textPos = GetWordWorldCenter(wordIndex);
                    Highlight(textPos, true);
                }
                UpdateTrialResult(true);
                ((SentenceItemBehaviour)itemBehaviour).SentenceFormed(answerSentence.ToString(), true);
            }
            else
            {
                // On a wrong answer each selected word flashes green or red, depending on whether
                // it was a target. It is then unmarked and its cross pooled, so the player starts
                // again with nothing marked.
                foreach (int wordIndex in selectedIndices)
                {
                    Vector3 textPos = GetWordWorldCenter(wordIndex);
                    if (correctIndices.Contains(wordIndex))
                    {
                        Highlight(textPos, true);
                    }
                    else
                    {
                        Highlight(textPos, false);
                    }
                    SetWordColor(wordIndex, defaultColor);

                    ObjectPool.Recycle(crossImages[wordIndex]);
                }

                UpdateTrialResult(false);
                ((SentenceItemBehaviour)itemBehaviour).SentenceFormed(answerSentence.ToString(), false);
                trialText.UpdateVertexData();
                crossImages.Clear();
            }

            selectedIndices.Clear();

            // After a correct answer the stored targets are cleared and clicks are switched off
            // before the trial ends.
            if (wordsIsCorrect)
            {
                correctIndices.Clear();
                sectionPickHandler.enabled = false;
                trialBehaviour.EndTrial();
            }
        }

        internal override IEnumerator HideTrialItemsAfterDelay(bool showCorrect = true, float delay = .66f)
        {
            // Hides apply, then after 0.7 seconds replaces each remaining cross with a smoke puff.
            applyButton.gameObject.SetActive(false);
            yield return new WaitForSeconds(.7f);

            foreach (var image in crossImages.Values)
            {
                var emitParams = new ParticleSystem.EmitParams();
                emitParams.position = image.transform.position;
                smoke.Emit(emitParams, 1);
                ObjectPool.Recycle(image);
            }
            crossImages.Clear();

            yield return new WaitForSeconds(.5f);

            // Rebuilds the sentence without the starred words. A starred word ending in ',', '.',
            // '!' or '?' leaves that mark, appended with no space. Example: "Mark all the words*,
            // that are before punctuation marks*." becomes "Mark all the, that are before
            // punctuation.".
            var correctSentence = new StringBuilder();
            var trialWords = modelText.Split(' ');
            foreach (var word in trialWords)
            {
                bool removed = word.Contains("*");
                if (removed)
                {
                    bool punctuation = word.EndsWith(",") || word.EndsWith(".") || word.EndsWith("!") || word.EndsWith("?");
                    if (punctuation)
                    {
                        correctSentence.Append(word.Substring(word.Length - 1));
                    }
                    continue;
                }

                if (correctSentence.Length > 0)
                {
                    correctSentence.Append(" ");
                }
                correctSentence.Append(word);
            }

            trialText.SetText(correctSentence);

            continueFinishingButton.gameObject.SetActive(true);
            continueFinishingButton.interactable = true;

            // The coroutine then waits one frame at a time until ContinueFinishingTrial clears
            // levelAnimPlaying.
            levelAnimPlaying = true;

            while (levelAnimPlaying)
            {
                yield return null;
            }
        }

        /// <summary>
        /// Hides the continue button and the level canvas, and releases the wait in
        /// HideTrialItemsAfterDelay.
        /// </summary>
        public void ContinueFinishingTrial()
        {
            continueFinishingButton.gameObject.SetActive(false);
            levelAnimPlaying = false;

            levelCanvas.gameObject.SetActive(false);
        }

        /// <summary>
        /// Returns the world-space centre of a word's box, built with the same line search and
        /// corners as the cross placement in OnClick.
        /// </summary>
        Vector3 GetWordWorldCenter(int wordIndex)
        {
            TMP_TextInfo textInfo = trialText.textInfo;
            TMP_WordInfo wordInfo = textInfo.wordInfo[wordIndex];
            TMP_LineInfo lineInfo = new TMP_LineInfo();
            for (int i = 0; i < textInfo.lineCount; i++)
            {
                lineInfo = textInfo.lineInfo[i];
                if (lineInfo.firstCharacterIndex <= wordInfo.firstCharacterIndex &&
                    lineInfo.lastCharacterIndex >= wordInfo.lastCharacterIndex)
                    break;
            }

            float maxHeight = lineInfo.ascender;
            float minHeight = lineInfo.descender;
            Vector3 pos1 = trialText.transform.TransformPoint(new Vector3(textInfo.characterInfo[wordInfo.firstCharacterIndex].bottomLeft.x, minHeight, 0));
            Vector3 pos2 = trialText.transform.TransformPoint(new Vector3(textInfo.characterInfo[wordInfo.lastCharacterIndex].topRight.x, maxHeight, 0));
            Vector3 center = (pos1 + pos2) / 2;
            return center;
        }

        /// <summary>
        /// Emits two particles at the same spot: a full-size one, green for correct and red
        /// otherwise, and a white one on top at a third of the start size.
        /// </summary>
        void Highlight(Vector3 position, bool correct)
        {
            var emitParams = new ParticleSystem.EmitParams();
            emitParams.position = position;
            emitParams.startColor = correct ? Color.green : Color.red;
            highlightParticles.Emit(emitParams, 1);
            emitParams.startColor = Color.white;
            emitParams.startSize = highlightParticles.startSize * 0.33f;
            highlightParticles.Emit(emitParams, 1);
        }

        protected override void RecordItemMistake()
        {
            // Practice trials record no mistake on their first try, and nothing is recorded when
            // trialResultBefore is already Wrong.
            if (activeTrial.practiceTrial && activeTrial.tryCount <= 1)
                return;

            if (trialResultBefore == TrialResult.Wrong)
                return;

            int mistakes;
            // Counts mistakes per model text. A missing key leaves mistakes at 0, so the first
            // mistake stores 1.
            itemMistakes.TryGetValue(modelText, out mistakes);
            itemMistakes[modelText] = ++mistakes;
        }

        protected override string GetTrialInfoString()
        {
            var str = new StringBuilder();
            // Lists the target words one per line. It returns an empty string when the text has no
            // words or characters yet, or when there are no targets.
            if (trialText.textInfo.wordCount > 0 && correctIndices.Count > 0 && trialText.textInfo.characterCount > 0)
            {
                for (int i = 0; i < correctIndices.Count; i++)
                {
                    TMP_WordInfo wordInfo = trialText.textInfo.wordInfo[correctIndices[i]];
                    if (str.Length > 0)
                    {
                        str.Append('\n');
                    }
                    str.Append(wordInfo.GetWord());
                }
            }
            return str.ToString();
        }

        /// <summary>
        /// Gives the next click that moves the selection toward the answer while clicks are
        /// enabled. It first picks a marked non-target word, clicked at its cross, then a target
        /// not yet marked, clicked at its word centre. It returns false when clicks are off or the
        /// marked set already equals the targets.
        /// </summary>
        public bool GetRobotClickPosition(out GameObject clickable, out Vector3 clickPos)
        {
            if (sectionPickHandler.enabled)
            {
                foreach (var pair in crossImages)
                {
                    if (!correctIndices.Contains(pair.Key))
                    {
                        clickable = trialText.gameObject;
                        clickPos = guiCam.WorldToScreenPoint(pair.Value.transform.position);
                        return true;
                    }
                }

                for (int i = 0; i < correctIndices.Count; i++)
                {
                    int wordIndex = correctIndices[i];
                    if (!crossImages.ContainsKey(wordIndex))
                    {
                        var worldPosition = GetWordWorldCenter(wordIndex);
                        var guiScreenPosition = guiCam.WorldToScreenPoint(worldPosition);

                        //Clicking here actually takes a touch point
                        clickable = trialText.gameObject;
                        clickPos = guiScreenPosition;
                        return true;
                    }
                }
            }
            
            clickable = null;
            clickPos = Vector3.zero;
            return false;
        }

        /// <summary>
        /// Creates the target object on first use. It follows the next robot click while one
        /// exists, and otherwise sits on the apply button.
        /// </summary>
        public WispTarget GetWispTarget()
        {
            if (wispTarget == null)
            {
                var wispTargetObj = new GameObject("WispTarget");
                wispTarget = wispTargetObj.AddComponent<WispTarget>();
            }

            GameObject clickableInput;
            Vector3 inputPosition;
            if (sectionPickHandler.enabled && GetRobotClickPosition(out clickableInput, out inputPosition))
            {
                wispTarget.transform.position = guiCam.ScreenToWorldPoint(inputPosition);
                return wispTarget;
            }

            wispTarget.transform.position = applyButton.transform.position;
            return wispTarget;
        }
    }
}
