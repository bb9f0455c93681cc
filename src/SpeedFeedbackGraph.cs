/*
 * Draws one word's speed history as a line graph, lazily, the first time it is asked. It sets the
 * label to the word in the player's letter case, reverses the data, and scales each sample into
 * the parent rect. It then builds a Vectrosity line and parents it under the Line child.
 */
using UnityEngine;
using System.Collections.Generic;
using Vectrosity;
using QuateVia.player;

public class SpeedFeedbackGraph : MonoBehaviour {
    public SpeedFeedbackScreen.Speed datapoint;
    public string word;
    public float maxValue;
    public int maxDataPoints;
    public Texture2D lineTexture;

    private bool ready = false;

    public void MakeReadyForDrawing() {
        if (ready)
            return;
        // Set before the work, so any repeat call returns at once.
        ready = true;
        transform.FindTransformInChildren("TextMeshPro Text").GetComponent<TMPro.TextMeshProUGUI>().text = QuateVia.adaptation.AdaptationBase.HandleCase(word, PlayerHandler.CurrentPlayer.progress.GetLetterCase());
        var data = datapoint.data;
        // Reverse works in place on the Speed object's list, so anyone holding that Speed sees the
        // new order.
        data.Reverse();
        var lineObject = transform.FindTransformInChildren("Line").gameObject;
        var width = lineObject.transform.parent.GetComponent<RectTransform>().rect.width;
        var height = lineObject.transform.parent.GetComponent<RectTransform>().rect.height;

        // NOTE: Linejoints cannot be capped
        // these magic numbers fix the bad borders what the vectrosity gives us when there
        // is 10+ linejoints
        width = Mathf.Max(width - 25, width * 0.9f);
        height = Mathf.Max(height - 25, height * 0.9f);

        var points = new List<Vector2>(data.Count);
        for (int i = 0; i < data.Count; ++i) {
            // x spreads maxDataPoints slots across the width and y scales against maxValue; with 5
            // slots in 400 px, point 2 sits at 200, and a sample of 3 against a max of 6 sits at
            // half height.
            points.Add(new Vector2(((float)i / (maxDataPoints - 1f)) * width, (data[i] / maxValue) * height));
        }
        VectorLine line = new VectorLine("VectorLine", points, lineTexture, 8f, LineType.Continuous, Joins.Weld);

        line.continuousTexture = false;
        line.color = new Color32(255, 255, 255, 255);

        line.matrix = Matrix4x4.identity;
        line.Draw();
        line.rectTransform.SetParent(lineObject.transform, false);
    }
}
