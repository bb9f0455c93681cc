// Stand-in for the Camera Path Animator asset (CameraPath, CameraPathAnimator): the animator runs through its path over pathTime seconds in the chosen mode and calls the path's events as it passes them; path shapes are not rebuilt, so the animated object stays where it is.
using System.Collections.Generic;
using UnityEngine;

public class CameraPathEvent
{
    public float percent;          // 0..1 along the path
    public GameObject target;
    public string methodName;      // sent to the target as a message
}

public class CameraPathEventList
{
    readonly List<CameraPathEvent> m_Events = new List<CameraPathEvent>();
    internal IEnumerable<CameraPathEvent> events => m_Events.ToArray();
    public void AddEvent(CameraPathEvent e) => m_Events.Add(e);
    public void Clear() => m_Events.Clear();
}

public class CameraPath : MonoBehaviour
{
    public bool loop;
    public CameraPathEventList eventList { get; } = new CameraPathEventList();
}

[RequireComponent(typeof(CameraPath))]
public class CameraPathAnimator : MonoBehaviour
{
    public enum animationModes { once, loop, reverse }

    public animationModes animationMode = animationModes.once;
    public float pathTime = 10f;
    public bool playOnStart = true;

    float m_Percentage;
    bool m_Playing, m_Paused;

    public bool isPlaying => m_Playing && !m_Paused;

    bool Reversed => animationMode == animationModes.reverse;

    void Start()
    {
        if (playOnStart) Play();
    }

    // Plays from the start of the path (its end in reverse mode), or on from where it was paused.
    public void Play()
    {
        if (!m_Paused) Rewind();
        m_Playing = true;
        m_Paused = false;
    }

    public void Pause() => m_Paused = m_Playing;

    public void Stop()
    {
        m_Playing = m_Paused = false;
        Rewind();
    }

    void Rewind() => m_Percentage = Reversed ? 1f : 0f;

    void Update()
    {
        if (!isPlaying) return;
        float from = m_Percentage;
        float step = Time.deltaTime / Mathf.Max(pathTime, 0.0001f);
        m_Percentage = Mathf.Clamp01(Reversed ? from - step : from + step);
        FireEvents(from, m_Percentage);
        if (Reversed ? m_Percentage > 0f : m_Percentage < 1f) return;
        if (animationMode == animationModes.loop) m_Percentage = 0f;
        else m_Playing = false;
    }

    // Calls the events passed on the way from one position to the other (an event at the starting end when leaving it).
    void FireEvents(float from, float to)
    {
        var path = GetComponent<CameraPath>();
        if (path == null) return;
        foreach (var e in path.eventList.events)
        {
            bool passed = to > from ? e.percent > from && e.percent <= to || e.percent <= 0f && from <= 0f
                                    : e.percent < from && e.percent >= to || e.percent >= 1f && from >= 1f;
            if (passed && e.target != null && !string.IsNullOrEmpty(e.methodName))
                e.target.SendMessage(e.methodName, SendMessageOptions.DontRequireReceiver);
        }
    }
}
