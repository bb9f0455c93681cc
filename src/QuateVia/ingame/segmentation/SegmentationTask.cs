/*
 * Runs the segmentation trial, in which a sentence is shown with its spaces removed and the player
 * puts pins back where the spaces were. GenerateTrial stores the original sentence, displays the
 * spaceless version and records the index of each space as an answer. HandlePinPosition maps a
 * pointer position to a gap for Pin and WordClickListener, and the shared pins list holds whatever
 * is placed. ApplyPins grades the pins, sends wrong ones back and, when all are right, reports
 * success and ends the trial. Two index spaces meet here: pinIndex counts displayed characters,
 * and originalIndex counts characters of the spaced sentence.
 */
using QuateVia.levels;
using UnityEngine;
using UnityEngine.Assertions;
using TMPro;
using UnityEngine.UI;

using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;

namespace QuateVia.ingame.segmentation {
    public class SegmentationTask : BaseTrialGame, ITextClickingModule {
        #region COMPONENTS
        [Header("SegmentationTask")]
        public TextMeshProUGUI trialText;
        public WordClickListener wordClickListener;
        public Button applyButton;

        public ParticleSystem highlightParticles;
        public ParticleSystem smokeParticles;

        public Transform pinContainer;

        public Canvas levelCanvas;

        [SerializeField]
        private Button continueFinishingButton;
        #endregion

        /// <summary>
        /// The sentence as given, spaces included; ShowSmokePuffs shows it again at the end, and
        /// the index conversion helpers walk it.
        /// </summary>
        private string originalStr;
        private string withoutSpaces;
        /// <summary>
        /// Index in originalStr of every space, filled by GenerateTrial; a pin is right when its
        /// originalIndex is in this list. For "One space!" the list is {3}.
        /// </summary>
        private List<int> correctIndices = new List<int>();
        /// <summary>
        /// Pins currently placed in the text, added and removed by Pin and WordClickListener. Awake
        /// creates the list, so nothing may use it before then.
        /// </summary>
        public List<Pin> pins {
            get; private set;
        }

        private Camera guiCam;
        private WispTarget wispTarget;

        /// <summary>
        /// A level with three sample sentences, one spanning two lines, for running the task
        /// without real content.
        /// </summary>
        public override GameLevel GetLevelForTesting() {
            GameLevel testLevel = new QuateVia.levels.GameLevel("SegmentationTask");

            testLevel.contentRawData.Add("One space!");
            testLevel.contentRawData.Add("Mark the spaces with the pins!");
            testLevel.contentRawData.Add("Just a sentence\non two lines.");

            ApplyFeedbackTestSettings(testLevel);

            return testLevel;
        }

        protected override void Awake() {
            base.Awake();
            guiCam = Game.GetGUICamera();
            pins = new List<Pin>();
        }

        /// <summary>
        /// Grades the placed pins. The sentence is built after sorting but before wrong pins are
        /// removed, so it reflects the attempt as made. A wrong count alone fails the trial without
        /// sending any pin back, while each wrong pin also flashes red and returns. With "One
        /// space!", a single pin at originalIndex 3 passes, and one at 4 fails.
        /// </summary>
        public void ApplyPins() {
            //Pins order correctly
            pins.Sort();
            //Put together a sentence
            string sentence = GetFormedSentence();
            //If pin count matches with correct one
            bool allRightSoFar = pins.Count == correctIndices.Count;
            //Check that every pin is on the correct index
            for (int i = pins.Count - 1; i >= 0; i--) {
                // Walking from the end keeps the remaining indices valid as pins are removed.
                Pin pin = pins[i];
                if (!correctIndices.Contains(pin.originalIndex)) {
                    allRightSoFar = false;
                    Highlight(pin.transform.position, false);
                    pins.Remove(pin);
                    pin.BackToContainer();
                }
            }

            //Everything is correct, proceed level / start animations
            if (allRightSoFar) {
                // On success the pins are destroyed at once, without the flight back that
                // BackToContainer plays.
                for (int i = pins.Count - 1; i >= 0; i--) {
                    Pin pin = pins[i];
                    Destroy(pin.gameObject);
                }
                pins.Clear();

                UpdateTrialResult(true);

                (itemBehaviour as QuateVia.ingame.sentenceforming.SentenceItemBehaviour).SentenceFormed(sentence, true);
                // With the listener off, clicks on the text no longer place pins, and
                // GetRobotClickPosition reports nothing to click.
                wordClickListener.enabled = false;

                trialBehaviour.EndTrial();
            } else {
                UpdateTrialResult(false);
                (itemBehaviour as QuateVia.ingame.sentenceforming.SentenceItemBehaviour).SentenceFormed(sentence, false);
            }
        }

        /// <summary>
        /// Reinserts a space at each pin's pinIndex, working from the highest index down so that no
        /// insertion shifts one still to come. This needs the ascending sort ApplyPins does first.
        /// For "Onespace!" with a pin at 3, the result is "One space!".
        /// </summary>
        private string GetFormedSentence() {
            StringBuilder sb = new StringBuilder();
            sb.Append(trialText.text);
            for(int i = pins.Count - 1; i >= 0; i--) {
                Pin pin = pins[i];
                sb.Insert(pin.pinIndex, ' ');
            }

            return sb.ToString();
        }

        /// <summary>
        /// Puts the spaced sentence back on screen and emits one smoke particle per character,
        /// spaces included. Each particle sits at its character's horizontal centre and its line's
        /// vertical centre.
        /// </summary>
        internal void ShowSmokePuffs() {
            trialText.text = originalStr;
            // Rebuilding now makes textInfo describe the restored string within this same call.
            trialText.ForceMeshUpdate();

            TMP_TextInfo textInfo = trialText.textInfo;

            for (int i = 0; i < textInfo.lineCount; i++) {
                TMP_LineInfo lineInfo = textInfo.lineInfo[i];

                float max = lineInfo.ascender;
                float min = lineInfo.descender;
                Vector3 lineMin = trialText.transform.TransformPoint(new Vector3(textInfo.characterInfo[lineInfo.firstCharacterIndex].bottomLeft.x,
                    min, 0));
                Vector3 lineMax = trialText.transform.TransformPoint(new Vector3(textInfo.characterInfo[lineInfo.lastCharacterIndex].topRight.x,
                    max, 0));
                // The line corners feed only this vertical centre, taken from the line's ascender
                // and descender in world space.
                float centerY = (lineMin.y + lineMax.y) * 0.5f;

                for (int j = lineInfo.firstCharacterIndex; j <= lineInfo.lastCharacterIndex; j++) {
                    TMP_CharacterInfo characterInfo = textInfo.characterInfo[j];

                    Vector3 bl = trialText.transform.TransformPoint(characterInfo.bottomLeft);
                    Vector3 br = trialText.transform.TransformPoint(characterInfo.bottomRight);
                    Vector3 center = (bl + br) * 0.5f;
                    center.y = centerY;

                    SmokePuff(center);
                }
            }
        }

        /// <summary>
        /// Emits two particles at one spot: a green or red one at default size, then a white one a
        /// third as large. The parameters are reused, so only colour and size change between them.
        /// </summary>
        private void Highlight(Vector3 position, bool correct) {
            ParticleSystem.EmitParams betterHighlight;
            betterHighlight = new ParticleSystem.EmitParams();
            betterHighlight.position = position;
            betterHighlight.startColor = correct ? Color.green : Color.red;
            highlightParticles.Emit(betterHighlight, 1);
            betterHighlight.startColor = Color.white;
            betterHighlight.startSize = highlightParticles.startSize * 0.33f;
            highlightParticles.Emit(betterHighlight, 1);
        }

        private void SmokePuff(Vector3 position) {
            ParticleSystem.EmitParams smoke;
            smoke = new ParticleSystem.EmitParams();
            smoke.position = position;
            smokeParticles.Emit(smoke, 1);
        }

        #region TEXT-RELATED
        /// <summary>
        /// Maps a world position to a gap in the displayed text. It looks for a line whose
        /// world-space extents contain the point. It then scans that line left to right for the
        /// first counted character whose centre lies right of the point, and the gap is just before
        /// that character. Counted characters are letters, digits, and any '.' or ',' that is not
        /// among the line's last two characters. When no line gives a free gap, it returns false
        /// with -1 indices and a zero position.
        /// </summary>
        public bool HandlePinPosition(Vector3 worldPosition, int currentIndex, out int newPinIndex, out int originalIndex, out Vector3 pinPosition) {
            //Text must contain characters
            if (trialText.textInfo.characterCount > 0) {
                //Find the line we are on
                for (int j = 0; j < trialText.textInfo.lineCount; j++) {
                    var lineInfo = trialText.textInfo.lineInfo[j];
                    // Line extents are local to the text object, so they are transformed before
                    // being compared with the world position.
                    Vector3 lineExtentsMin = trialText.transform.TransformPoint(lineInfo.lineExtents.min);
                    Vector3 lineExtentsMax = trialText.transform.TransformPoint(lineInfo.lineExtents.max);

                    //worldPosition must be within line bounds
                    if (worldPosition.x < lineExtentsMin.x || worldPosition.x > lineExtentsMax.x ||
                        worldPosition.y < lineExtentsMin.y || worldPosition.y > lineExtentsMax.y) {
                        continue;
                    }

                    //Find the character just before the pin
                    //Also find the character after that
                    Vector3 charAfterBR = Vector3.zero;
                    Vector3 charBeforeBL = Vector3.zero;
                    int charBefore = -1;

                    // charAfterBR ends up at the bottom-right corner of the latest counted
                    // character left of the point that is followed by a letter or digit; it
                    // becomes the left side of the pin's position.
                    for (int i = lineInfo.firstCharacterIndex; i <= lineInfo.lastCharacterIndex; i++) {
                        var characterInfo = trialText.textInfo.characterInfo[i];

                        if ((!Char.IsLetterOrDigit(characterInfo.character)) &&
                            !((characterInfo.character == '.' || characterInfo.character == ',') && i < lineInfo.lastCharacterIndex - 1)) {
                            continue;
                        }

                        var bl = trialText.transform.TransformPoint(characterInfo.vertex_BL.position);
                        var br = trialText.transform.TransformPoint(characterInfo.vertex_BR.position);
                        Vector3 center = (bl + br) * 0.5f;

                        if (worldPosition.x >= center.x) {
                            //If next character is also letterOrDigit?
                            if (i < lineInfo.lastCharacterIndex) {
                                var characterInfo2 = trialText.textInfo.characterInfo[i + 1];
                                if (Char.IsLetterOrDigit(characterInfo2.character)) {
                                    charAfterBR = br;
                                }
                            }
                        } else {
                            // The gap is accepted only if this character is a letter or digit, is
                            // neither the line's first character nor the text's last, and follows
                            // a letter, digit, '.' or ','. For "Onespace!" with the point between
                            // 'e' and 's', the scan stops at 's' (index 3), which follows 'e', so
                            // charBefore is 3.
                            if (Char.IsLetterOrDigit(characterInfo.character) && i > lineInfo.firstCharacterIndex &&
                                i < trialText.textInfo.characterCount - 1) {
                                var characterInfo2 = trialText.textInfo.characterInfo[i - 1];
                                if (Char.IsLetterOrDigit(characterInfo2.character) || characterInfo2.character == '.' || characterInfo2.character == ',') {
                                    charBeforeBL = bl;
                                    charBefore = i;
                                }
                            }

                            // The scan stops at the first character right of the point whether or
                            // not it made a gap. A point past every character leaves charBefore at
                            // -1, and the next line is tried.
                            break;
                        }
                    }

                    //Within bounds?
                    if (charBefore >= 0 && !IndexReserved(currentIndex, charBefore)) {
                        //Calculate position and index for pin
                        Vector3 pos = (charAfterBR + charBeforeBL) * 0.5f;
                        // The pin sits horizontally midway between the two corners and vertically
                        // at the line's centre. newPinIndex is the insertion index in the
                        // displayed text, so 3 means a space before 's'.
                        pos.y = (lineExtentsMin.y + lineExtentsMax.y) * 0.5f;
                        newPinIndex = charBefore;
                        originalIndex = GetOriginalIndex(newPinIndex);
                        pinPosition = pos;

                        return true;
                    }
                }
            }

            newPinIndex = -1;
            originalIndex = -1;
            pinPosition = Vector3.zero;
            return false;
        }

        /// <summary>
        /// True when a placed pin already holds newPinIndex, unless that index equals
        /// currentPinIndex, which lets a dragged pin keep its own gap. Only the first pin found at
        /// that index is checked, and callers without a placed pin pass -1 so that any holder
        /// blocks the gap.
        /// </summary>
        private bool IndexReserved(int currentPinIndex, int newPinIndex) {
            for (int i = 0; i < pins.Count; i++) {
                var pin = pins[i];
                var pIndex = pin.pinIndex;
                if (pIndex == newPinIndex) {
                    if (pIndex == currentPinIndex) {
                        return false;
                    }

                    return true;
                }
            }

            return false;
        }

        protected override void Update() {
            base.Update();
            if (!Game.Paused) {
                // The apply button is usable only while at least one pin is placed; while paused
                // it keeps its last state.
                applyButton.interactable = pins.Count > 0;
            }
        }

        /// <summary>
        /// Converts a displayed index to an index in originalStr. It walks originalStr and advances
        /// a cursor into the displayed text whenever the characters match, which skips the removed
        /// spaces. It returns i + 1 once the cursor reaches pinIndex. For "One space!" and pinIndex
        /// 3, the cursor reaches 3 at 'e' (i = 2), giving 3, the space's own index.
        /// </summary>
        private int GetOriginalIndex(int pinIndex) {
            int index = 0;
            for (int i = 0; i < originalStr.Length; i++) {
                char c = originalStr[i];
                char c2 = trialText.text[index];
                if (c2 == c) {
                    index++;
                }
                if (index == pinIndex) {
                    return i + 1;
                }
            }

            Assert.IsTrue(false, "Pin index not found!");
            return -1;
        }

        /// <summary>
        /// The inverse of GetOriginalIndex: it counts the displayed characters matched up to and
        /// including originalIndex. For "One space!" and originalIndex 3, the space does not match
        /// 's', so the count stays 3, which is that gap's pinIndex.
        /// </summary>
        private int GetCurrentIndex(int originalIndex) {
            int index = 0;
            for (int i = 0; i < originalStr.Length; i++) {
                char c = originalStr[i];
                char c2 = trialText.text[index];
                if (c2 == c) {
                    index++;
                }
                if (i == originalIndex) {
                    return index;
                }
            }

            Assert.IsTrue(false, "Pin index not found!");
            return -1;
        }

        #endregion


        #region BASE-TRIAL

        /// <summary>
        /// Sets up a trial from its first item only. It clears old pins and answers, stores the
        /// sentence, shows it without spaces and records where the spaces were, yet still returns
        /// every item.
        /// </summary>
        protected internal override List<QuateVia.adaptation.TrialItem> GenerateTrial() {
            levelCanvas.gameObject.SetActive(true);
            //Destroy pins if any
            for (int i = pins.Count - 1; i >= 0; i--) {
                Destroy(pins[i].gameObject);
            }
            pins.Clear();

            //Remove preexisting indices
            correctIndices.Clear();

            //Get new words
            List<QuateVia.adaptation.TrialItem> items = activeTrial.Items;

            //Show the sentence
            string longText = items[0].RichText;
            //HACK: JSON cannot parse a newline from text input.
            longText = longText.Replace("\\n", "\n");
            originalStr = longText;
            // Only ' ' is removed, so a newline stays in the displayed text and is never an
            // answer.
            withoutSpaces = longText.Replace(" ", string.Empty);
            trialText.text = withoutSpaces;
            // Rebuilding now makes textInfo valid for HandlePinPosition and GetRobotClickPosition
            // before the next frame renders.
            trialText.ForceMeshUpdate();

            for (int i = 0; i < originalStr.Length; i++) {
                char c = originalStr[i];
                if (c == ' ') {
                    correctIndices.Add(i);
                }
            }

            //Enable word clicking
            wordClickListener.enabled = true;

            //Show apply button
            applyButton.gameObject.SetActive(true);

            return items;
        }

        /// <summary>
        /// Ignores both arguments: it swaps the apply button for the continue button, then yields
        /// each frame until ContinueFinishingTrial clears levelAnimPlaying.
        /// </summary>
        internal override IEnumerator HideTrialItemsAfterDelay(bool showCorrect, float delay) {
            applyButton.gameObject.SetActive(false);
            continueFinishingButton.gameObject.SetActive(true);
            continueFinishingButton.interactable = true;

            levelAnimPlaying = true;
            while (levelAnimPlaying) {
                yield return null;
            }
        }

        public void ContinueFinishingTrial() {
            continueFinishingButton.gameObject.SetActive(false);
            levelAnimPlaying = false;
            // Hides the whole level canvas; GenerateTrial shows it again for the next trial.
            levelCanvas.gameObject.SetActive(false);
        }
        #endregion

        #region ROBOT
        /// <summary>
        /// Picks the next click that moves the trial toward a right answer, for the test robot and
        /// the wisp hint. A placed pin at a wrong index comes first, since clicking it sends it
        /// back. Otherwise, the first space without a pin gets a click on the text object, midway
        /// between the characters on either side of that gap. It returns false when the listener is
        /// off or every space already has a pin.
        /// </summary>
        public bool GetRobotClickPosition(out GameObject clickable, out Vector3 clickPos) {
            if (wordClickListener.enabled) {
                for (int j = 0; j < pins.Count; j++) {
                    Pin pin = pins[j];
                    if (!correctIndices.Contains(pin.originalIndex)) {
                        clickable = pin.gameObject;
                        clickPos = guiCam.WorldToScreenPoint(pin.transform.position);
                        return true;
                    }
                }

                //Only found correct pins --> Find the empty spot and add corresponding pin
                for (int i = 0; i < correctIndices.Count; i++) {
                    int originalIndex = correctIndices[i];
                    bool found = false;
                    for (int j = 0; j < pins.Count; j++) {
                        Pin pin = pins[j];
                        if (pin.originalIndex == originalIndex) {
                            found = true;
                            break;
                        }
                    }

                    if (found) {
                        continue;
                    }

                    //Still haven't found pin for originalIndex
                    int index = GetCurrentIndex(originalIndex);
                    // GetCurrentIndex gives the displayed index of the character just after the
                    // gap, so the characters at index - 1 and index flank it.
                    TMP_CharacterInfo charBefore = trialText.textInfo.characterInfo[index - 1];
                    TMP_CharacterInfo charAfter = trialText.textInfo.characterInfo[index];

                    Vector3 worldPos_br = trialText.transform.TransformPoint(charBefore.vertex_BR.position);
                    Vector3 worldPos_tl = trialText.transform.TransformPoint(charAfter.vertex_TL.position);
                    // Midway between the left character's bottom-right and the right character's
                    // top-left lands near the gap's vertical middle.
                    Vector3 pinPos = (worldPos_br + worldPos_tl) * 0.5f;

                    Vector3 screenPos = guiCam.WorldToScreenPoint(pinPos);
                    UnityEngine.Debug.Log(pinPos);
                    clickable = trialText.gameObject;
                    clickPos = screenPos;

                    return true;
                }
            }

            clickPos = Vector3.zero;
            clickable = null;
            return false;
        }

        /// <summary>
        /// Moves one lazily created WispTarget, reused on later calls, to the robot's next click
        /// converted back to world space. When there is nothing left to click, it goes to the apply
        /// button instead.
        /// </summary>
        public WispTarget GetWispTarget() {
            UnityEngine.Debug.Log("GetWispTarget");
            if (wispTarget == null) {
                GameObject wispHolder = new GameObject("WispTarget");
                wispTarget = wispHolder.AddComponent<WispTarget>();
            }

            GameObject testClickable;
            Vector3 clickPos;
            if ((wordClickListener.enabled && GetRobotClickPosition(out testClickable, out clickPos))) {
                wispTarget.transform.position = guiCam.ScreenToWorldPoint(clickPos);
            } else {
                wispTarget.transform.position = applyButton.transform.position;
            }

            return wispTarget;
        }

        #endregion
    }
}
