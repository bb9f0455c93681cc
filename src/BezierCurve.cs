using System.Collections.Generic;
using UnityEngine;

/**
 * A smooth curve through the given world points: one cubic Bezier segment
 * between each two neighbouring points, its control points taken from the
 * neighbours (Catmull-Rom tangents). Positions along the curve are read by
 * the travelled share of its length.
 */
public class BezierCurve : MonoBehaviour
{
    // Samples per segment for measuring the length
    private const int SEGMENT_SAMPLES = 16;

    private List<Vector3> points = new List<Vector3>();

    // Length of the curve from its start to each sample
    private List<float> sampleDistances = new List<float>();

    /// <summary>
    /// After a change, the points must be assigned anew. Editing the list returned by the getter
    /// leaves Length and the samples stale.
    /// </summary>
    public IList<Vector3> Points
    {
        get { return points; }
        set
        {
            points = new List<Vector3>(value);
            Measure();
        }
    }

    public float Length { get; private set; }

    /**
     * The point at the given share (0..1) of the curve's length
     */
    public Vector3 PointAt(float t)
    {
        if (points.Count < 2)
        {
            // With fewer than two points there is no segment: one point is returned as is, and
            // none gives this object's position.
            return points.Count == 1 ? points[0] : transform.position;
        }

        float distance = Mathf.Clamp01(t) * Length;

        int i = 1;
        // This is a linear search for the first sample at or past the distance; it stops at the
        // last sample.
        while (i < sampleDistances.Count - 1 && sampleDistances[i] < distance)
        {
            i++;
        }

        // Length is a sum of chords between samples, so it is slightly shorter than the true arc
        // length.
        float sampleLength = sampleDistances[i] - sampleDistances[i - 1];
        float part = sampleLength > 0 ? (distance - sampleDistances[i - 1]) / sampleLength : 0;
        // Example: i = 20 and part = 0.5 give (19 + 0.5) / 16 = 1.21875, which is segment 1 at u =
        // 0.21875.
        float curveParam = (i - 1 + part) / SEGMENT_SAMPLES;

        // At t = 1 the parameter equals the segment count, so it is clamped to the last segment
        // with u = 1.
        int segment = Mathf.Min((int)curveParam, points.Count - 2);
        return SegmentPoint(segment, curveParam - segment);
    }

    // Point at parameter u (0..1) of the segment from points[segment] to points[segment + 1]
    private Vector3 SegmentPoint(int segment, float u)
    {
        // At either end the endpoint stands in for the missing neighbour.
        Vector3 p0 = points[Mathf.Max(segment - 1, 0)];
        Vector3 p1 = points[segment];
        Vector3 p2 = points[segment + 1];
        Vector3 p3 = points[Mathf.Min(segment + 2, points.Count - 1)];

        // A Catmull-Rom tangent of (p2 - p0) / 2 becomes a Bezier control point at one third of
        // it, hence the 6.
        Vector3 c1 = p1 + (p2 - p0) / 6f;
        Vector3 c2 = p2 - (p3 - p1) / 6f;

        float v = 1 - u;
        return v * v * v * p1 + 3 * v * v * u * c1 + 3 * v * u * u * c2 + u * u * u * p2;
    }

    private void Measure()
    {
        sampleDistances.Clear();
        Length = 0;

        if (points.Count < 2)
        {
            return;
        }

        // The samples hold a 0 followed by 16 distances per segment, for example 1 + 16 × 2 = 33
        // entries for 3 points.
        sampleDistances.Add(0);
        Vector3 previous = points[0];
        for (int segment = 0; segment < points.Count - 1; segment++)
        {
            for (int s = 1; s <= SEGMENT_SAMPLES; s++)
            {
                Vector3 point = SegmentPoint(segment, (float)s / SEGMENT_SAMPLES);
                Length += Vector3.Distance(previous, point);
                sampleDistances.Add(Length);
                previous = point;
            }
        }
    }
}
