/*
 * Fires longPressEvent once when the pointer stays down on the object for more than longPressTime
 * seconds. Releasing the pointer or leaving the object cancels the hold. When the event fires, the
 * sibling Button is set non-interactable.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ButtonLongPress : MonoBehaviour, IEventSystemHandler, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
{
    [System.Serializable]
    public class LongPressEvent : UnityEvent
    {
    }
        
    [SerializeField]
    private float longPressTime = 1.5f;
        

    private float pressedTime;
    private bool pressed;

    public ButtonLongPress.LongPressEvent longPressEvent;


    public void OnPointerDown(PointerEventData eventData)
    {
        this.pressedTime = 0f;
        this.pressed = true;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        this.pressed = false;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        this.pressed = false;
    }
        

    private void Update()
    {
        if (this.pressed)
        {
            // Unscaled time keeps the count running when Time.timeScale is 0; 1.5 s at 60 fps is
            // about 90 frames.
            this.pressedTime += Time.unscaledDeltaTime;
            if (this.pressedTime > this.longPressTime)
            {
                GetComponent<Button>().interactable = false;
                // Clearing pressed first makes the event fire only once per press.
                this.pressed = false;
                this.longPressEvent.Invoke();
            }
        }
    }

    public void ClearListeners()
    {
        longPressEvent.RemoveAllListeners();
    }
}
