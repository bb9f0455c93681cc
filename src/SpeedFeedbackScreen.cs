/*
 * Builds a scrollable grid of speed graphs from the player's fluency logs. LoadLogs collects, for
 * each lowercased target, the reciprocal of each correct trial's selection time, reading newest
 * first and capping samples per word. CanShow reloads and decides whether any word has at least
 * four samples. Start reloads, fills in random sample data when nothing was found, creates a panel
 * for each word with two or more samples, and disables scrolling for six or fewer panels. Update
 * then asks the graphs near the scroll position to draw themselves.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Vectrosity;
using QuateVia.Protobuf.Logging;
using System;
using QuateVia.adaptation;
using QuateVia.player;
using TMPro;

public class SpeedFeedbackScreen : GameModule {

    #region DATAHOLDER
    public class Speed {
        public string name;
        public List<float> data = new List<float>();
    }
    #endregion

    /// <summary>
    /// Static and rebuilt by every LoadLogs call, so CanShow and Start work on the latest load.
    /// </summary>
    private static Dictionary<string, Speed> datapoints;
    /// <summary>
    /// Words in first-seen order, which is newest first because logs are read backwards.
    /// </summary>
    private static List<string> order;

    public Texture2D lineTexture;

    public GameObject panelPrefab;
    public GameObject graphs;
    public ScrollRect scrollRect;
    private float graphAreaWidth;
    private float graphAreaHeight;
    private float xCount = 3.5f;
    private List<SpeedFeedbackGraph> graphElements = new List<SpeedFeedbackGraph>();

    /// <summary>
    /// Per-word sample cap, also used as the x scale of each graph.
    /// </summary>
    private static int maxDataPoints = EkapeliAlkuFluencyAdaptation.HowManyTimesToAskSyllable;

    public static bool CanShow() {
        LoadLogs();
        if (datapoints.Count < 1)
            return false;

        int max = 0;
        foreach (var d in datapoints) {
            max = Math.Max(max, d.Value.data.Count);
        }
        // At least one word needs four or more samples; three in every word is not enough.
        if (max < 4)
            return false;

        return true;
    }

    private static void LoadLogs() {
        datapoints = new Dictionary<string, Speed>();
        List<ProtoMiniLog> logs = PlayerHandler.CurrentPlayer.MiniLogs.miniLogs;

        order = new List<string>();

        if (logs != null && logs.Count > 0) {
            // Both loops run backwards, so the newest logs and trials are read first and the cap
            // keeps the most recent samples.
            for (int i = logs.Count - 1; i >= 0; i--) {
                var l = logs[i];
                if (l.levelName.StartsWith("Fluency")) {
                    for (int j = l.trials.Count - 1; j >= 0; j--) {
                        var trial = l.trials[j];

                        if (trial.answerWasCorrect) {
                            Speed s;
                            // Lowercasing merges case variants of the same target into one entry.
                            string targetLower = trial.target.ToLowerInvariant();
                            if (!datapoints.TryGetValue(targetLower, out s)) {
                                s = new Speed();
                                s.name = targetLower;
                                datapoints[targetLower] = s;
                                order.Add(targetLower);
                            }
                            // Times of 0.2 s or less are skipped, and each sample is a rate, so
                            // 0.5 s gives 2. The word's entry exists even if every time is
                            // filtered out.
                            if (s.data.Count < maxDataPoints && trial.trialSelectableTime > 0.2f) {
                                s.data.Add(1f / trial.trialSelectableTime);
                            }
                        }
                    }
                }
            }
        }

    }
    void Start() {
        LoadLogs();

        // With no logged data, 500 words named "a 0" to "a 499" each get a random number of
        // integer samples from 0 to 6, fewer than maxDataPoints.
        if (datapoints.Count == 0) {
            order = new List<string>();
            for (int i = 0; i < 500; ++i) {
                Speed s = new Speed();
                s.name = "a " + i;
                for (int j = UnityEngine.Random.Range(0, maxDataPoints), k = 0; k < j; ++k) {
                    s.data.Add(UnityEngine.Random.Range(0, 7));
                }
                datapoints[s.name] = s;
                order.Add(s.name);
            }
        }


        if (datapoints.Count > 0) {
            // The common y scale is the largest sample over all words, never below 0, so every
            // graph shares one scale.
            float max = 0;
            float min = 0;

            foreach (var d in datapoints) {
                var data = d.Value.data;
                for (int i = 0; i < data.Count; ++i) {
                    if (data[i] > max)
                        max = data[i];
                    if (data[i] < min)
                        min = data[i];
                }
            }
            // Forces layout first, so the rect sizes read below are current.
            Canvas.ForceUpdateCanvases();
            graphAreaWidth = graphs.transform.parent.GetComponent<RectTransform>().rect.width;
            graphAreaHeight = graphs.transform.GetComponent<RectTransform>().rect.height;

            var grid = graphs.GetComponent<GridLayoutGroup>();

            var yCount = 2f;
            // Cells are sized so that 3.5 columns and two rows fill the visible area; 700 by 400
            // gives 200 by 200 cells.
            grid.cellSize = new Vector2(graphAreaWidth / xCount, graphAreaHeight / yCount);

            foreach (var d in order) {
                var s = datapoints[d];
                var data = s.data;

                if (data.Count <= 1) { // Not enough data
                    continue;
                }

                var obj = Instantiate(panelPrefab);

                obj.GetComponent<LayoutElement>().preferredWidth = graphAreaWidth / xCount;
                obj.GetComponent<LayoutElement>().preferredHeight = graphAreaHeight / yCount;

                obj.transform.SetParent(graphs.transform, false);
                SpeedFeedbackGraph g = obj.GetComponent<SpeedFeedbackGraph>();
                g.datapoint = s;
                g.word = d;
                g.maxDataPoints = maxDataPoints;
                g.maxValue = max;
                g.lineTexture = lineTexture;
                graphElements.Add(g);
            }
        }

        // Reversed after creation, so graphElements runs opposite to the panels' sibling order.
        graphElements.Reverse();
        if (graphElements.Count <= 6) { // Scrollbar is not needed yet!
            scrollRect.horizontalScrollbar.gameObject.SetActive(false);
            scrollRect.enabled = false;
        }

        Canvas.ForceUpdateCanvases();
    }


    private void CheckVisibility() {
        // step is the scroll fraction per column: the column count is count/2, minus the three
        // fully visible; 20 graphs give 1/ceil(10 − 3) = 1/7.
        float step = 1f / Mathf.CeilToInt(graphElements.Count / 2f - Mathf.FloorToInt(xCount));

        // Starts two columns before the one at the scroll position, as a margin.
        int firstIndex = (int)(scrollRect.horizontalNormalizedPosition / step) - 2;
        // Covers ceil(3.5) + 3 = 7 columns from there; each column holds two graphs at index
        // m*2+k, and indices outside the list are skipped.
        for (int l = firstIndex + Mathf.CeilToInt(xCount) + 3, m = firstIndex; m < l; ++m) {
            for (int k = 0; k < 2; ++k) {
                int index = m * 2 + k;
                if (index >= 0 && index < graphElements.Count) {
                    graphElements[index].MakeReadyForDrawing();
                }

            }
        }

    }

    private void Update() {
        CheckVisibility();
    }

    /// <summary>
    /// Always hands control to the next module and reports true.
    /// </summary>
    public override bool ExitModule() {
        QuateVia.ingame.GameHandler.Instance.StartNextModule();
        return true;
    }
}
