using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ButtonDoubleClick : MonoBehaviour, IPointerClickHandler
{
    [System.Serializable]
    public class DoubleClickEvent : UnityEvent
    {
    }
        
    //Set clickTime to the time you want to allow as a double click
    public float clickTime = 0.5f;
    //Store the time of the single click

    public float elapsedTime = 0.0f;

    int clicks = 0;

    //This event is fired when the user performs a double click
    public DoubleClickEvent doubleClickEvent;


    void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
    {
        float time = Time.realtimeSinceStartup;

        
        // A click arriving later than clickTime after the first one starts a new pair. Real time
        // is used, so timeScale changes do not stretch the window.
        if ((time - elapsedTime) > clickTime)
        {
            elapsedTime = 0.0f;
            clicks = 0;
        }

        if(clicks <= 0)
        {
            elapsedTime = time;
        }
          
        clicks++;

        // The counter is reset before invoking, so a third quick click starts a new pair instead
        // of firing again.
        if (clicks >= 2)
        {
            clicks = 0;
            elapsedTime = 0;
            doubleClickEvent.Invoke();
        }
            
    }
}
