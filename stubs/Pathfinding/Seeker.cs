// Stand-in for the A* Pathfinding Project's Seeker: a path request completes on the next frame with the straight line from start to end and is handed to pathCallback; a newer request replaces one still pending.
using Pathfinding;
using UnityEngine;

public class Seeker : MonoBehaviour
{
    public OnPathDelegate pathCallback;
    Path m_Pending;
    int m_RequestFrame;

    public Path StartPath(Vector3 start, Vector3 end)
    {
        m_Pending = new Path(start, end);
        m_RequestFrame = Time.frameCount;
        return m_Pending;
    }

    void Update()
    {
        if (m_Pending == null || Time.frameCount <= m_RequestFrame) return;
        Path p = m_Pending;
        m_Pending = null;
        pathCallback?.Invoke(p);
    }
}
