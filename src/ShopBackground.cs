/*
 * Wraps a row of background segments endlessly around a camera's x position. Start measures each
 * segment and gives it a home position, laying the segments end to end from x = 0, with the widths
 * summed into one repeat period. Whenever the camera has moved, each segment is placed at the copy
 * of its home position, shifted by whole periods, that lies nearest the camera. Only x is changed;
 * each segment keeps its own y and z.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShopBackground : MonoBehaviour
{
    private List<Bounds> m_segmentBounds;
    private float m_segmentWidthSum;

    [SerializeField]
    private List<Transform> m_backgroundSegments;

    public Camera backgroundCamera;

    private Vector3 oldCameraPosition = Vector3.zero;

    void Start()
    {
        m_segmentWidthSum = 0;
        m_segmentBounds = new List<Bounds>(m_backgroundSegments.Count);

        for (int i = 0; i < m_backgroundSegments.Count; i++)
        {
            Bounds bounds = m_backgroundSegments[i].gameObject.GetBounds();
            // Each home centre is the sum of the earlier widths plus half this segment's width.
            // For example, widths 10 and 6 give centres 5 and 13 and a period of 16.
            m_segmentBounds.Add(new Bounds(new Vector3(bounds.extents.x + m_segmentWidthSum, 0, 0), bounds.size));
            m_segmentWidthSum += bounds.size.x;
        }
    }

    void Update()
    {
        Vector3 cameraPos = backgroundCamera.transform.position;

        // The squared threshold 0.0001 means a move shorter than 0.01 units does not trigger a
        // reposition.
        if (Vector3.SqrMagnitude(cameraPos - oldCameraPosition) > 0.0001f)
        {
            oldCameraPosition = cameraPos;
            UpdateSegmentPositions();
        }
    }

    private void UpdateSegmentPositions()
    {
        Vector3 cameraPos = backgroundCamera.transform.position;
        // Gives the index of the period the camera is in, offset by half a period. For example,
        // period 16 and camera x 20 give floor(12 / 16) = 0.
        int centerSegIndex = Mathf.FloorToInt((cameraPos.x - m_segmentWidthSum * 0.5f) / m_segmentWidthSum);

        for (int i = 0; i < m_backgroundSegments.Count; i++)
        {
            float dist1 = m_segmentBounds[i].center.x + (centerSegIndex + 0) * m_segmentWidthSum;
            float dist2 = m_segmentBounds[i].center.x + (centerSegIndex + 1) * m_segmentWidthSum;
            float segmentPosX;

            // Picks the nearer of the two candidate copies. For a centre of 13 and camera x 20,
            // the candidates are 13 and 29. 29 − 20 = 9 is more than 20 − 13 = 7, so 13 is chosen.
            if (dist2 - cameraPos.x > cameraPos.x - dist1)
                segmentPosX = dist1;
            else
                segmentPosX = dist2;

            m_backgroundSegments[i].position = new Vector3(segmentPosX, m_backgroundSegments[i].position.y, m_backgroundSegments[i].position.z);
        }
    }
}
