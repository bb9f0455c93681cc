/*
 * Forwards pointer click and pointer down events on this UI element to UnityEvents assigned in the
 * inspector, passing no event data.
 */
using UnityEngine.EventSystems;

public class ShopScrollPanel : UIBehaviour, IPointerClickHandler, IEventSystemHandler, IPointerDownHandler
{
	public UnityEngine.Events.UnityEvent pointerClickEvent;
	public UnityEngine.Events.UnityEvent pointerDownEvent;

	public void OnPointerClick(PointerEventData eventData)
	{
		pointerClickEvent.Invoke();
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		pointerDownEvent.Invoke();
	}
}
