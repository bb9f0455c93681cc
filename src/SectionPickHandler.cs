/*
 * Turns pointer clicks on this object into a SectionPickEvent carrying the click's screen
 * position, for listeners wired in code or the inspector.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class SectionPickHandler : MonoBehaviour, IPointerClickHandler
{
    public SectionPickEvent clickEvent = new SectionPickEvent();

    public void OnPointerClick(PointerEventData eventData)
    {
        clickEvent.Invoke(eventData.position);
    }

    [System.Serializable]
    public class SectionPickEvent : UnityEvent<Vector2>
    {
    }
}
