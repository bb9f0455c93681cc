/*
 * Builds a grid of letter tiles that shows how well the current player knows each letter and which
 * letters they confuse. Show reads the player's mini logs and tallies answers per letter into
 * LetterPerformance records through ComputeLetterPerformance and AnalyzeLogs. It then rebuilds the
 * tiles and lays them out to fill LettersList. Letters in the static newLetters play a delayed
 * learned effect while buttons stay disabled; other letters are marked known or graded as
 * problematic. Clicking a tile highlights it and sets every other tile's distractor strength from
 * the confusion rates recorded between the two, and ChangeCase flips the static case setting and
 * rebuilds everything.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using QuateVia.ingame;
using QuateVia.adaptation;
using QuateVia.Protobuf.Logging;
using QuateVia.Protobuf.Analysis;
using QuateVia.Modules;

public class LearnedLettersScreen : GameModule {
    /// <summary>
    /// Knowledge value at or above which a letter that is not new is shown as known.
    /// </summary>
    public const float LETTER_KNOWN_THRESHOLD = 4.0f;
    /// <summary>
    /// Floor for the worst wrong-answer rate, and also the scale for distractor strength and the
    /// trial-count weighting.
    /// </summary>
    public const float WORST_PERFORMANCE = .1f;
    public GameObject letterPrefab;
    public GameObject learnedLetterEffectPrefab;
    public GameObject LettersList;
    /// <summary>
    /// Static, so it outlives instances; cleared at the end of each Show and replaced on destroy.
    /// </summary>
    public static List<string> newLetters = new List<string>();
    /// <summary>
    /// Static case choice that persists across screen instances; Start keeps it only while the
    /// player's own case is Both.
    /// </summary>
    public static QuateVia.adaptation.ItemCase letterCaseSetting = QuateVia.adaptation.ItemCase.Unknown;
    public GameObject backgroundButton;
    public Canvas letterCanvas;
    LearnedLetter highlighted;
    List<GameObject> letters = new List<GameObject>();
    private Dictionary<string, LetterPerformance> letterPerformance;
    private bool testMode = false;

    /// <summary>
    /// Clears any highlight first, then flips the case: Lowercase becomes Uppercase and any other
    /// value becomes Lowercase. Show then rebuilds all tiles in the new case.
    /// </summary>
    public void ChangeCase() {
        BackgroundClicked();
        if (letterCaseSetting == ItemCase.Lowercase) {
            letterCaseSetting = ItemCase.Uppercase;
        } else {
            letterCaseSetting = ItemCase.Lowercase;
        }
        Show();
    }

    private void Start() {
        // A previous choice survives only if one exists and the player's case is Both; otherwise
        // the player's case is adopted.
        if (letterCaseSetting == ItemCase.Unknown || QuateVia.player.PlayerHandler.CurrentPlayer.progress.GetLetterCase() != QuateVia.adaptation.ItemCase.Both) {
            letterCaseSetting = QuateVia.player.PlayerHandler.CurrentPlayer.progress.GetLetterCase();
        }
        // Both has no single display form here, so it falls back to uppercase.
        if (letterCaseSetting == QuateVia.adaptation.ItemCase.Both) {
            letterCaseSetting = ItemCase.Uppercase;
        }
        Show();
    }

    private void Show() {
        if (testMode) {
            newLetters.Add(HandleLetterCase("s"));
            newLetters.Add(HandleLetterCase("k"));
        }
        if (testMode) {
            UnityEngine.Random.seed = 4123123;
        }
        // The local array letters shadows the field of the same name; this.letters holds the tile
        // objects.
        List<ProtoMiniLog> logs = QuateVia.player.PlayerHandler.CurrentPlayer.MiniLogs.miniLogs;
        string[] letters = QuateVia.game.GameSettings.LetterScreenLetters;
        // Each entry of the returned array is replaced by its case-adjusted form, and these
        // strings become the dictionary keys used below.
        for (int i = 0; i < letters.Length; i++) {
            letters[i] = HandleLetterCase(letters[i]);
        }
        ComputeLetterPerformance(logs, letters);
        float worstPerformance = WORST_PERFORMANCE;
        // Highest wrong-answer ratio across letters, never below 0.1. A letter with zero trials
        // gives 0/0 = NaN, which fails the comparison and is skipped.
        foreach (KeyValuePair<string, LetterPerformance> entry in letterPerformance) {
            float performance = entry.Value.wrongCount / (float) entry.Value.trialCount;
            if (performance > worstPerformance) {
                worstPerformance = performance;
            }
        }
        //Remove old letters
        for (int i = LettersList.transform.childCount - 1; i >= 0; i--) {
            GameObject.Destroy(LettersList.transform.GetChild(i).gameObject);
        }
        int newLetterCounter = 1;
        bool hadNewLetter = false;
        this.letters.Clear();
        foreach (string letter in letters) {
            // Every displayed letter has an entry, because ComputeLetterPerformance seeds one for
            // each letter.
            LetterPerformance performance = this.letterPerformance[letter];
            float knowledge;
            // Knowledge is read for the displayed case; for any other setting the larger value of
            // both cases is used.
            if (letterCaseSetting == ItemCase.Uppercase) {
                knowledge = PlayerKnowledge.GetItemKnowledge(letter.ToUpperInvariant());
            } else if (letterCaseSetting == ItemCase.Lowercase) {
                knowledge = PlayerKnowledge.GetItemKnowledge(letter.ToLowerInvariant());
            } else {
                knowledge = Mathf.Max(PlayerKnowledge.GetItemKnowledge(letter.ToLowerInvariant()), PlayerKnowledge.GetItemKnowledge(letter.ToUpperInvariant()));
            }
            if (testMode) {
                knowledge = UnityEngine.Random.Range(0, 10);
            }
            GameObject obj = Instantiate(letterPrefab);
            var text = obj.GetComponentInChildren<TMPro.TextMeshProUGUI>();
            text.text = letter;
            LearnedLetter l = obj.GetComponent<LearnedLetter>();
            l.init(letter, "sound/kirjainaanet", this);
            l.ResumeDistractor();
            // New letters take priority over the known check, and each starts its effect one
            // second after the previous one (1 s, 2 s, ...).
            if (newLetters.Contains(letter)) {
                hadNewLetter = true;
                StartCoroutine(learnedLetterEffect(obj, newLetterCounter));
                newLetterCounter++;
            } else if (knowledge >= LETTER_KNOWN_THRESHOLD) {
                l.MarkAsKnown(true);
            } else {
                // Problem strength scales the letter's wrong rate by the worst rate and weights it
                // by trial count, saturating at 10 trials. Example: 2 wrong out of 5 with a worst
                // rate of 0.5 gives a rate of 0.4 and a modifier of min(1, 0.5) = 0.5, so the
                // result is 0.5 * 0.4 / 0.5 = 0.4.
                float knownValue = 0f;
                if (performance.trialCount > 0 && worstPerformance > WORST_PERFORMANCE/2) {
                    float performanceValue = performance.wrongCount / (float) performance.trialCount;
                    float trialCountModifier = Mathf.Min(1, performance.trialCount * WORST_PERFORMANCE);
                    knownValue = (trialCountModifier * (performanceValue / worstPerformance));
                }
                l.MarkAsProblematic(knownValue);
                l.MarkAsKnown(false);
                
            }
            obj.transform.SetParent(LettersList.transform, false);
            this.letters.Add(obj);
        }
        UnityEngine.RectTransform rect = LettersList.GetComponent<UnityEngine.RectTransform>();
        float width = rect.rect.width;
        float height = rect.rect.height;
        // Picks columns and rows whose ratio matches the panel: columns ≈ sqrt(n·w/h) and rows ≈
        // n/columns. Whichever value is nearer its ceiling is rounded up, and the other is
        // recomputed from it. Example: 26 letters in an 800×400 panel give 7.21 columns and 3.61
        // rows; rows are nearer their ceiling (0.39 vs 0.79), so the grid is 4 rows and ceil(6.5)
        // = 7 columns.
        float squareCoeff = Mathf.Sqrt(letters.Length / (width * height));
        float variableWidth = squareCoeff * width;
        float variableHeight = letters.Length / variableWidth;
        if (Mathf.Abs(Mathf.CeilToInt(variableWidth)-variableWidth) < Mathf.Abs(Mathf.CeilToInt(variableHeight)-variableHeight)) {
            variableWidth = Mathf.CeilToInt(variableWidth);
            variableHeight = Mathf.CeilToInt(letters.Length / variableWidth);
        } else {
            variableHeight = Mathf.CeilToInt(variableHeight);
            variableWidth = Mathf.CeilToInt(letters.Length / variableHeight);
        }
        int currentX = 0, currentY = 0;
        float sectionWidth = width / variableWidth;
        float sectionHeight = height / variableHeight;
        foreach (GameObject thisLetter in this.letters) {
            RectTransform rt = thisLetter.GetComponent<RectTransform>();
            rt.localScale = new Vector3(1, 1, 1);
            // Tiles fill left to right and top to bottom, centred in their cells; x counts from
            // the rect's left edge and y counts down from its top.
            rt.localPosition = new Vector3(rect.rect.position.x + (currentX + 0.5f) * sectionWidth, rect.rect.yMax - (currentY + 0.5f) * sectionHeight, 0);
            // Scales each tile to 90% of the smaller cell-to-tile ratio so it fits in both
            // directions.
            float coeff = 0.9f * Mathf.Min(sectionHeight / rt.rect.height, sectionWidth / rt.rect.width);
            rt.localScale = new Vector3(coeff, coeff, coeff);
            currentX++;
            if (currentX >= variableWidth) {
                currentY++;
                currentX = 0;
            }
        }
        // Buttons stay disabled for newLetterCounter seconds, one second after the last effect
        // starts. With two new letters, the effects start at 1 s and 2 s and the buttons re-enable
        // at 3 s.
        if (hadNewLetter) {
            EnableButtons(false);
            StartCoroutine(EnableButtons((float)newLetterCounter));
        }
        // Cleared so the effect plays only once for each set of new letters.
        newLetters.Clear();
    }

    private void ComputeLetterPerformance(List<ProtoMiniLog> logs, string[] letters) {
        // Both dictionaries share the same LetterPerformance objects. AnalyzeLogs removes
        // saturated letters only from the temporary one, so letterPerformance keeps every letter
        // with its counts.
        letterPerformance = new Dictionary<string, LetterPerformance>();
        Dictionary<string, LetterPerformance> letterPerformanceTemp = new Dictionary<string, LetterPerformance>();
        foreach (string letter in letters) {
            var perf = new LetterPerformance();
            letterPerformance[letter] = perf;
            letterPerformanceTemp[letter] = perf;
        }
        AnalyzeLogs(logs, letterPerformanceTemp);
    }
    private string HandleLetterCase(string letter)
    {
        if (letterCaseSetting == ItemCase.Lowercase) {
            return letter.ToLowerInvariant();
        } else if (letterCaseSetting == ItemCase.Uppercase || letterCaseSetting == ItemCase.Both) {
            return letter.ToUpperInvariant();
        } else {
            return letter;
        }
    }
    private string FilterLetterCase(string letter)
    {
        if (letterCaseSetting == ItemCase.Lowercase || letterCaseSetting == ItemCase.Uppercase) {
            return letter;
        }
        return letter.ToUpperInvariant();
    }
    private void AnalyzeLogs(List<ProtoMiniLog> logs, Dictionary<string, LetterPerformance> letterPerformanceTemp) {
        foreach (ProtoMiniLog log in logs) {
            List<ProtoMiniLogTrial> trials = log.trials;
            // Walks each log's trials from the end of the list; trials without an answer are
            // skipped.
            for (int i = trials.Count-1; i >= 0; i--) {
                var trial = trials[i];
                if (trial.answer != null) {
                    // Only trials whose target, after FilterLetterCase, exactly matches a
                    // displayed key are counted.
                    string targetLetter = FilterLetterCase(trial.target);
                    LetterPerformance performance;
                    if (letterPerformanceTemp.TryGetValue(targetLetter, out performance)) {
                        // Once a letter has more than 50 trials it is dropped at its next
                        // occurrence, so counts stop at 51; scanning ends when no letter is left.
                        if (performance.trialCount > 50) {
                            letterPerformanceTemp.Remove(targetLetter);
                            if (letterPerformanceTemp.Count == 0) {
                                return;
                            }
                            continue;
                        }
                        if (trial.answerWasCorrect) {
                            performance.AddCorrect();
                        } else {
                            // An incorrect trial whose answer equals the target records no wrong
                            // answer but still counts as a trial.
                            if (targetLetter != trial.answer) {
                                performance.AddInCorrect(FilterLetterCase(trial.answer));
                            }
                        }
                        performance.trialCount++;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Toggles every tile button and the background button together.
    /// </summary>
    private void EnableButtons(bool value) {
        foreach (GameObject thisLetter in letters) {
            thisLetter.GetComponent<Button>().enabled = value;
        }
        backgroundButton.GetComponent<Button>().enabled = value;
    }

    public IEnumerator EnableButtons(float waitTime) {
        yield return new WaitForSeconds(waitTime);
        EnableButtons(true);
    }
    /// <summary>
    /// Per-letter tallies; wrongAnswers maps each mistaken answer to how often it was given.
    /// </summary>
    public class LetterPerformance
    {
        public int trialCount;
        public int correctCount;
        public int wrongCount;
        public Dictionary<string, int> wrongAnswers = new Dictionary<string, int>();

        internal void AddCorrect()
        {
            correctCount++;
        }

        internal void AddInCorrect(string mistakenAnswer)
        {
            wrongCount++;
            int len = 0;
            // TryGetValue leaves len at 0 for a new answer, so the first mistake stores 1.
            wrongAnswers.TryGetValue(mistakenAnswer, out len);
            len++;
            wrongAnswers[mistakenAnswer] = len;
        }
    }

    /// <summary>
    /// Shows the tile as unknown, waits, adds the effect as a child, then marks the tile known 0.3
    /// s later. The null checks end the coroutine if the tile was destroyed in the meantime, for
    /// example by a rebuild.
    /// </summary>
    public IEnumerator learnedLetterEffect(GameObject letterObject, float waitTime) {
        LearnedLetter l = letterObject.GetComponent<LearnedLetter>();
        l.MarkAsKnown(false);
        yield return new WaitForSeconds(waitTime);
        if (letterObject == null) {
            yield break;
        }
        GameObject effect = Instantiate(learnedLetterEffectPrefab);
        effect.transform.SetParent(letterObject.transform, false);
        yield return new WaitForSeconds(0.3f);
        if (letterObject == null) {
            yield break;
        }
        l.MarkAsKnown(true);
    }
    
    public void OnDestroy() {
        // Resets the static list so stale new letters do not play on a later instance.
        newLetters = new List<string>();
    }

    /// <summary>
    /// Hands control to the game's next module and reports success.
    /// </summary>
    public override bool ExitModule() {
        GameHandler.Instance.StartNextModule();
        return true;
    }
    public void BackgroundClicked() {
        // Clears the highlight and returns every tile to its default distractor state.
        if (highlighted != null) {
            highlighted.ReturnToNormal();
            highlighted = null;
        }
        foreach (GameObject thisLetter in letters) {
            var letter = thisLetter.GetComponent<LearnedLetter>();
            letter.ResumeDistractor();
        }
    }
    public void LetterClicked(LearnedLetter o) {
        // Clicking the tile that is already highlighted does nothing.
        if (highlighted == o) {
            return;
        }
        if (highlighted != null) {
            highlighted.ReturnToNormal();
        }
        o.Highlight();
        highlighted = o;
        if (testMode) {
            UnityEngine.Random.seed = o.gameObject.GetInstanceID();
        }
        foreach (GameObject thisLetter in letters) {
            if (thisLetter == o.gameObject) {
                continue;
            }
            var letter = thisLetter.GetComponent<LearnedLetter>();
            float distractorMode = 0;
            // The confusion rate is taken in both directions and the larger one is divided by 0.1.
            // Values under 0.3 then drop to 0, and others are multiplied by 1.5 and capped at 1.
            // Example: rates of 0.04 and 0.01 give 0.4, which becomes 0.6.
            float clickedToThis = GetPerformance(FilterLetterCase(o.item.RichText), FilterLetterCase(letter.item.RichText));
            float thisToClicked = GetPerformance(FilterLetterCase(letter.item.RichText), FilterLetterCase(o.item.RichText));
            distractorMode = Mathf.Max(clickedToThis, thisToClicked) / WORST_PERFORMANCE;
            if (testMode && UnityEngine.Random.Range(0, 3) == 0) {
                distractorMode = UnityEngine.Random.Range(0f, 1f);
            }

            if (distractorMode < 0.3f) {
                distractorMode = 0;
            } else {
                distractorMode = Mathf.Min(1.0f, 1.5f * distractorMode);
            }
            letter.SetDistractorMode(distractorMode);
        }
    }
    /// <summary>
    /// Share of the recorded answers for target that were this distractor; 0 when either letter is
    /// unseen. The denominator is at least 1 whenever wrongAnswers has an entry, since each entry
    /// also increments wrongCount.
    /// </summary>
    private float GetPerformance(string target, string distractor) {
        LetterPerformance performance = null;
        letterPerformance.TryGetValue(target, out performance);
        if (performance != null) {
            int times = 0;
            if (performance.wrongAnswers.TryGetValue(distractor, out times)) {
                return (float)times / (performance.wrongCount + performance.correctCount);
            }
        }
        return 0;
    }
    /// <summary>
    /// Extra tries still needed: 2·wrong + 1 minus the correct appearances (appearances − wrong),
    /// never negative. Example: 5 appearances with 2 wrong gives 5 − 3 = 2.
    /// </summary>
    private int CountDistractorRequiredTries(ProtoItemDistractorKnowledge idk, string item) {
        ProtoDistractorData data;
        if (idk.distractorData.TryGetValue(item, out data)) {
            int times = data.timesAppearedInAllTrials-data.timesWronglySelected;
            int numberOfConfusableLetters = data.timesWronglySelected*2+1;
            int result = numberOfConfusableLetters - times;
            if (result > 0) {
                return result;
            }
        }
        return 0;
    }
}
