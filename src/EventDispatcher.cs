/*
 * Per-GameObject hub that turns pointer, drag, visibility and uGUI button input into typed C#
 * events for any number of listeners. Start registers the component with TouchHandler. The public
 * Notify methods take TouchHandler's touch and drag data; each one fills an event object only when
 * its event has subscribers, then raises it. Other code goes through the static AddEventListener,
 * RemoveEventListener, RemoveEventListeners and ExistsEventListener helpers, which find or add the
 * component and map a generic event type onto one event or a group of events. Clickability is
 * shared state: SetClickable switches a flag, the optional Button on the same object and any
 * registered components together.
 */
using System;
using System.Collections.Generic;

using QuateVia;
using QuateVia.game;
using GraphoGame.input;

using UnityEngine;
using UnityEngine.UI;

using Button = UnityEngine.UI.Button;
using Touch = GraphoGame.input.Touch;

[DisallowMultipleComponent]
public class EventDispatcher : MonoBehaviour {

	const int DEFAULT_DRAGGING_PIXEL_THRESHOLD = 10;

	/// <summary>
	/// Never use this for visible items
	/// </summary>
	public event GameEventListener<MouseEvent> MouseOver;
	/// <summary>
	/// Every Notify method checks its event for null before building the event object, so with no
	/// subscribers nothing is filled or raised.
	/// </summary>
	public event GameEventListener<MouseDownEvent> MouseDown;
	public event GameEventListener<MouseUpEvent> MouseUp;
	public event GameEventListener<MouseClickedEvent> MouseClicked;
	public event GameEventListener<MouseEnterEvent> MouseEnter;
	public event GameEventListener<MouseExitEvent> MouseExit;
	
	/// <summary>
	/// Drag events are raised only from the NotifyDrag methods; IsDraggingEnabled reports true when
	/// any of these three has a subscriber.
	/// </summary>
	public event GameEventListener<MouseDragStartedEvent> MouseDragStarted;
	public event GameEventListener<MouseDragEndedEvent> MouseDragEnded;
	public event GameEventListener<MouseDragUpdateEvent> MouseDragUpdated;
	
	public event GameEventListener<ItemAppearEvent> BecameVisible;

	/// <summary>
	/// Raised by OnUGUIButtonClicked, which AddEventListener hooks to the Button's onClick, and
	/// also by the parameterless NotifyMouseClicked.
	/// </summary>
	public event GameEventListener<UGUIButtonPressedEvent> uguiButtonPressed;

	/// <summary>
	/// Components that SetClickable enables or disables along with the flag. The list stays null
	/// until RegisterClickableItemComponent first adds one, and it never holds duplicates.
	/// </summary>
	private List<MonoBehaviour> clickableItemComponents;

	/// <summary>
	/// Button on the same GameObject, looked up once in Start. It is null when there is none, and
	/// then clickability rests on isClickable alone.
	/// </summary>
	Button uGUIButton;

	[SerializeField]
	bool isClickable = true;

	/// <summary>
	/// Kept in unscaled pixels and read through DragThresholdDistance, which applies the DPI
	/// multiplier.
	/// </summary>
	[SerializeField]
	int dragThresholdDistance = DEFAULT_DRAGGING_PIXEL_THRESHOLD;
	
	/// <summary>
	/// One event object per kind is created here and reused for every dispatch of that kind. A
	/// listener that keeps the object sees its fields overwritten by the next dispatch. MouseOver
	/// and uguiButtonPressed are the exceptions and get a new object each time.
	/// </summary>
	private MouseDownEvent mouseDownEvent = new MouseDownEvent();
	private MouseUpEvent mouseUpEvent = new MouseUpEvent();
	private MouseClickedEvent mouseClickedEvent = new MouseClickedEvent();
	private MouseEnterEvent mouseEnterEvent = new MouseEnterEvent();
	private MouseExitEvent mouseExitEvent = new MouseExitEvent();

	private MouseDragStartedEvent mouseDragStartedEvent = new MouseDragStartedEvent();
	private MouseDragEndedEvent mouseDragEndedEvent = new MouseDragEndedEvent();
	private MouseDragUpdateEvent mouseDragUpdateEvent = new MouseDragUpdateEvent();

	private ItemAppearEvent itemAppearEvent = new ItemAppearEvent();
	
	/// <summary>
	/// Rounds up after scaling: a threshold of 10 with a multiplier of 1.25 gives 12.5, which
	/// becomes 13.
	/// </summary>
	public int DragThresholdDistance { get { return Mathf.CeilToInt(dragThresholdDistance * ScreenDPI.DPIMultiplier); } }
	
	/// <summary>
	/// uGUIButton is assigned only here, so SetClickable calls made before Start do not reach the
	/// button.
	/// </summary>
	void Start() {
		TouchHandler.Instance.Register(this);
		uGUIButton = GetComponent<Button>();

		if (Game.IsMobile) {
			// handling multitouch is too complicated to be worthwhile
			Input.multiTouchEnabled = false;
		}
	}
	
	void OnDestroy() {
		// stop monitoring for clicks and updates
		TouchHandler.Unregister(this);
	}

	/// <summary>
	/// Called when the drag has been started
	/// </summary>
	public void NotifyDragStarted(TouchHandler.TouchDrag startingDrag, Camera usedCamera) {
		// Start position and current position both come from startedTouchDrag, and the current
		// time equals the start time, so listeners see a drag of zero length and zero duration.
		if (MouseDragStarted != null) {
			MouseDragStartedEvent dragEvent = mouseDragStartedEvent;
			dragEvent.sender = gameObject;
			dragEvent.camera = usedCamera;
			dragEvent.position = startingDrag.startedTouchDrag.position;
			dragEvent.isPressed = true;
			dragEvent.isStartingPress = true;
			dragEvent.dragStartPosition = startingDrag.startedTouchDrag.position;
			dragEvent.dragStartTime = startingDrag.startedTouchDrag.time;
			dragEvent.dragCurrentTime = startingDrag.startedTouchDrag.time;
			
			MouseDragStarted(dragEvent);
		}
	}

	/// <summary>
	/// Returns if dragging events can be triggered
	/// </summary>
	public bool IsDraggingEnabled() {
		return MouseDragStarted != null || MouseDragUpdated != null || MouseDragEnded != null;
	}

	/// <summary>
	/// Sums the position and time steps between consecutive samples. The sums telescope to last
	/// minus first, so the result is the overall displacement divided by the overall time. For
	/// example, samples (0,0) at 0, (10,0) at 0.1 and (30,0) at 0.2 give (30,0)/0.2 = (150,0). At
	/// least one sample is required because index 0 is read unconditionally, and the z component is
	/// dropped.
	/// </summary>
	static Vector2 GetAverageDragSpeed(TouchHandler.TouchDrag drag) {
		Vector3 totalDelta = Vector3.zero;
		float totalTime = 0;

		TouchHandler.TouchDragPosition prevPos = drag.lastTouchDrags[0];

		for (int i=1; i<drag.lastTouchDrags.Count;++i) {
			TouchHandler.TouchDragPosition currentPos = drag.lastTouchDrags[i];
			
			totalDelta += currentPos.position - prevPos.position;
			totalTime += currentPos.time - prevPos.time;
			prevPos = currentPos;
		}

		return new Vector2(totalDelta.x, totalDelta.y)/totalTime;
	}

	/// <summary>
	/// Called when the drag has been updated
	/// </summary>
	public void NotifyDragMove(TouchHandler.TouchDrag drag, Camera usedCamera) {
		// Position and current time come from the newest sample in lastTouchDrags, while the start
		// fields come from startedTouchDrag. The speed passes through a Vector3 and back, which
		// leaves x and y unchanged.
		if (MouseDragUpdated != null) {
			Vector3 averageSpeed = GetAverageDragSpeed(drag);
			TouchHandler.TouchDragPosition lastPos = drag.lastTouchDrags[drag.lastTouchDrags.Count-1];

			MouseDragUpdateEvent dragEvent = mouseDragUpdateEvent;
			dragEvent.sender = gameObject;
			dragEvent.camera = usedCamera;
			dragEvent.position = lastPos.position;
			dragEvent.isPressed = true;
			dragEvent.isStartingPress = true;
			dragEvent.dragStartPosition = drag.startedTouchDrag.position;
			dragEvent.dragStartTime = drag.startedTouchDrag.time;
			dragEvent.dragCurrentTime = lastPos.time;
			dragEvent.dragSpeed = new Vector2(averageSpeed.x, averageSpeed.y);
			
			MouseDragUpdated(dragEvent);
		}
	}
	
	public void NotifyDragEnded(TouchHandler.TouchDrag drag, Camera usedCamera) {
		// Fills the ended event exactly as NotifyDragMove fills the update event.
		// MouseDragEndedEvent derives from MouseDragUpdateEvent, so it carries dragSpeed as well.
		if (MouseDragEnded != null) {
			Vector3 averageSpeed = GetAverageDragSpeed(drag);
			TouchHandler.TouchDragPosition lastPos = drag.lastTouchDrags[drag.lastTouchDrags.Count-1];

			MouseDragEndedEvent dragEvent = mouseDragEndedEvent;
			dragEvent.sender = gameObject;
			dragEvent.camera = usedCamera;
			dragEvent.position = lastPos.position;
			dragEvent.isPressed = true;
			dragEvent.isStartingPress = true;
			dragEvent.dragStartPosition = drag.startedTouchDrag.position;
			dragEvent.dragStartTime = drag.startedTouchDrag.time;
			dragEvent.dragCurrentTime = lastPos.time;
			dragEvent.dragSpeed = new Vector2(averageSpeed.x, averageSpeed.y);
			
			MouseDragEnded(dragEvent);
		}
	}

	/// <summary>
	/// Called when the mouse button is released, but only if the mouse was down on this gameobject
	/// </summary>
	public void NotifyMouseUp(Touch touch, Camera usedCamera) {
		// Writes into the cached mouseUpEvent with isPressed false, in contrast to
		// NotifyMouseDown's true.
		if (MouseUp != null) {
			MouseUpEvent and = mouseUpEvent;
			and.sender = gameObject;
			and.camera = usedCamera;
			and.position = touch.position;
			and.isPressed = false;
			and.isStartingPress = true;
			
			MouseUp(and);
		}
	}
	
	/// <summary>
	/// Called when the mouse button was pressed down over this gameobject
	/// </summary>
	public void NotifyMouseDown(Touch touch, Camera usedCamera) {
		if (MouseDown != null) {
			MouseDownEvent mde = mouseDownEvent;
			mde.sender = gameObject;
			mde.camera = usedCamera;
			mde.position = touch.position;
			mde.isPressed = true;
			mde.isStartingPress = true;
			
			MouseDown(mde);	
		}
	}
	
	/// <summary>
	/// Called when the mouse has been released over this gameobject, but only if it was pressed down over the same gameobject
	/// </summary>
	public void NotifyMouseClicked() {
		// Programmatic click path that runs only when the object is clickable and the visibility
		// check passes. It raises MouseClicked with a Touch built here and Camera.main, then
		// raises uguiButtonPressed, so a listener subscribed to both events is called twice.
		if (IsClickable() && gameObject.IsVisibleToPlayer(false)) {
			NotifyMouseClicked(new Touch(0, TouchPhase.Began, Vector2.zero, true), Camera.main);
			OnUGUIButtonClicked();
		}
	}
	
	/// <summary>
	/// Called when the mouse has been released over this gameobject, but only if it was pressed down over the same gameobject
	/// </summary>
	public void NotifyMouseClicked(Touch touch, Camera usedCamera) {
		if (MouseClicked != null) {
			MouseClickedEvent and = mouseClickedEvent;
			and.sender = gameObject;
			and.camera = usedCamera;
			and.position = touch.position;
			and.isPressed = false;
			and.isStartingPress = true;
			
			MouseClicked(and);
		}
	}
	
	/// <summary>
	/// Called when a mouse is moving over this gameobject.
	/// NEVER use this for objects that disappear, as there is no way to make sure the object advertises a mouse exit if it's scaled away
	/// </summary>
	public void NotifyMouseOver(Touch touch, bool started, Camera usedCamera) {
		// Builds a new MouseEvent on each call instead of reusing a cached one. isPressed follows
		// the touch's mousePressed and isStartingPress follows the caller's flag.
		if (MouseOver != null) {
			MouseEvent and = new MouseEvent() {sender=gameObject, camera=usedCamera, position=touch.position, isPressed=touch.mousePressed, isStartingPress=started};
			
			MouseOver(and);
		}
	}
	
	/// <summary>
	/// Called when the mouse is moved over this gameobject
	/// </summary>
	public void NotifyMouseEnter(Touch touch, bool started, Camera usedCamera) {
		// Fills the same fields as NotifyMouseOver, but writes them into the cached
		// mouseEnterEvent.
		if (MouseEnter != null) {
			MouseEnterEvent and = mouseEnterEvent;
			and.sender = gameObject;
			and.camera = usedCamera;
			and.position = touch.position;
			and.isPressed = touch.mousePressed;
			and.isStartingPress = started;
			
			MouseEnter(and);	
		}
	}

	/// <summary>
	/// Called when the mouse has been moved away from this gameobject
	/// </summary>
	public void NotifyMouseExit(Touch touch, bool started, Camera usedCamera) {
		if (MouseExit != null) {
			MouseExitEvent mee = mouseExitEvent;
			mee.sender = gameObject;
			mee.camera = usedCamera;
			mee.position = touch.position;
			mee.isPressed = touch.mousePressed;
			mee.isStartingPress = started;
			
			MouseExit(mee);		
		}
	}
	
	/// <summary>
	/// Called when the gameobject becomes visible. This is not called if the scaled object is initially visible.
	/// </summary>
	void OnBecameVisible() {
		// Unity calls this message when a renderer on this object becomes visible to any camera.
		// The event carries only the sender; camera is never set on this cached object and stays
		// null.
		if (BecameVisible != null) {
			ItemAppearEvent and = itemAppearEvent;
			and.sender = gameObject;
			
			BecameVisible(and);
		}
	}

	/// <summary>
	/// Remove all event listeners from an object.
	/// </summary>
	/// <param name="gameObject">Game object.</param>
	public static void Reset(GameObject gameObject) {
		// Does nothing when the object has no dispatcher, and it never adds one.
		EventDispatcher dispatcher = gameObject.GetComponent<EventDispatcher>();
		if (dispatcher==null) return;
		
		dispatcher.RemoveAll();
	}

	/// <summary>
	/// Remove all event listeners from this object.
	/// </summary>
	public void RemoveAll() {
		// Clears all eleven events but leaves the Button's onClick hookup, the clickable flag and
		// the registered components as they are. A later button click still reaches
		// OnUGUIButtonClicked, which then finds no subscribers.
		this.BecameVisible = null;
		
		this.MouseEnter = null;
		this.MouseExit = null;
		this.MouseDown = null;
		this.MouseUp = null;
		this.MouseClicked = null;
		this.MouseOver = null;

		this.MouseDragStarted = null;
		this.MouseDragUpdated = null;
		this.MouseDragEnded = null;

		this.uguiButtonPressed = null;
	}

	/// <summary>
	/// Remove a single event listener
	/// </summary>
	public static void RemoveEventListener<T>(GameObject gameObject, GameEventListener<T> listener) where T : BaseEvent
	{
		EventDispatcher dispatcher = gameObject.GetComponent<EventDispatcher>();
		if (dispatcher==null) return;
		
		// Matches the exact type, not subclasses. MouseEvent removes from the six pointer events
		// but not the drag events, MouseDragEvent removes from all three drag events, and
		// ItemEvent acts like ItemAppearEvent. Types with no branch, such as MouseStayEvent or
		// SetClickableEvent, throw. An as cast that does not fit yields null, and removing null
		// changes nothing.
		Type type = typeof(T);
		if (type==typeof(ItemEvent)) {
			dispatcher.BecameVisible -= listener as GameEventListener<ItemAppearEvent>;
		} else if (type==typeof(ItemAppearEvent)) {			
			dispatcher.BecameVisible -= listener as GameEventListener<ItemAppearEvent>;
		} else if (type==typeof(MouseEvent)) {
			dispatcher.MouseEnter -= listener as GameEventListener<MouseEnterEvent>;
			dispatcher.MouseExit -= listener as GameEventListener<MouseExitEvent>;
			dispatcher.MouseDown -= listener as GameEventListener<MouseDownEvent>;
			dispatcher.MouseUp -= listener as GameEventListener<MouseUpEvent>;
			dispatcher.MouseClicked -= listener as GameEventListener<MouseClickedEvent>;
			dispatcher.MouseOver -= listener as GameEventListener<MouseEvent>;
			
		} else if (type==typeof(MouseEnterEvent)) {
			dispatcher.MouseEnter -= listener as GameEventListener<MouseEnterEvent>;
		} else if (type==typeof(MouseExitEvent)) {
			dispatcher.MouseExit -= listener as GameEventListener<MouseExitEvent>;
		} else if (type==typeof(MouseDownEvent)) {
			dispatcher.MouseDown -= listener as GameEventListener<MouseDownEvent>;
		} else if (type==typeof(MouseUpEvent)) {
			dispatcher.MouseUp -= listener as GameEventListener<MouseUpEvent>;
		} else if (type==typeof(MouseClickedEvent)) {
			dispatcher.MouseClicked -= listener as GameEventListener<MouseClickedEvent>;
		} else if (type==typeof(MouseDragEvent)) {
			dispatcher.MouseDragStarted -= listener as GameEventListener<MouseDragStartedEvent>;
			dispatcher.MouseDragUpdated -= listener as GameEventListener<MouseDragUpdateEvent>;
			dispatcher.MouseDragEnded -= listener as GameEventListener<MouseDragEndedEvent>;
		} else if (type==typeof(MouseDragStartedEvent)) {
			dispatcher.MouseDragStarted -= listener as GameEventListener<MouseDragStartedEvent>;
		} else if (type==typeof(MouseDragUpdateEvent)) {
			dispatcher.MouseDragUpdated -= listener as GameEventListener<MouseDragUpdateEvent>;
		} else if (type==typeof(MouseDragEndedEvent)) {
			dispatcher.MouseDragEnded -= listener as GameEventListener<MouseDragEndedEvent>;
		} else if (type==typeof(UGUIButtonPressedEvent)) {
			dispatcher.uguiButtonPressed -= listener as GameEventListener<UGUIButtonPressedEvent>;
		} else {
			throw new Exception("Event type "+ type + " not implemented yet!");
		}
	}
	
	/// <summary>
	/// Remove all event listeners of a type
	/// </summary>
	public static void RemoveEventListeners<T>(GameObject gameObject) where T : BaseEvent
	{
		EventDispatcher dispatcher = gameObject.GetComponent<EventDispatcher>();
		if (dispatcher==null) return;
		
		// Uses the same type mapping as RemoveEventListener, but drops every subscriber of the
		// matched events at once instead of a single delegate.
		Type type = typeof(T);
		if (type==typeof(ItemEvent)) {
			dispatcher.BecameVisible = null;
		} else if (type==typeof(ItemAppearEvent)) {
			dispatcher.BecameVisible = null;
		} else if (type==typeof(MouseEvent)) {
			dispatcher.MouseEnter = null;
			dispatcher.MouseExit = null;
			dispatcher.MouseDown = null;
			dispatcher.MouseUp = null;
			dispatcher.MouseClicked = null;
			dispatcher.MouseOver = null;
		} else if (type==typeof(MouseEnterEvent)) {
			dispatcher.MouseEnter = null;
		} else if (type==typeof(MouseExitEvent)) {
			dispatcher.MouseExit = null;
		} else if (type==typeof(MouseDownEvent)) {
			dispatcher.MouseDown = null;
		} else if (type==typeof(MouseUpEvent)) {
			dispatcher.MouseUp = null;
		} else if (type==typeof(MouseClickedEvent)) {
			dispatcher.MouseClicked = null;
		} else if (type==typeof(MouseDragEvent)) {
			dispatcher.MouseDragStarted = null;
			dispatcher.MouseDragUpdated = null;
			dispatcher.MouseDragEnded = null;
		} else if (type==typeof(MouseDragStartedEvent)) {
			dispatcher.MouseDragStarted = null;
		} else if (type==typeof(MouseDragUpdateEvent)) {
			dispatcher.MouseDragUpdated = null;
		} else if (type==typeof(MouseDragEndedEvent)) {
			dispatcher.MouseDragEnded = null;
		} else if (type==typeof(UGUIButtonPressedEvent)) {
			dispatcher.uguiButtonPressed = null;
		} else {
			throw new Exception("Event type "+ type + " not implemented yet!");
		}
	}
	
	/// <summary>
	/// Add an event listener
	/// </summary>
	public static void AddEventListener<T>(GameObject gameObject, GameEventListener<T> listener) where T : BaseEvent
	{
		// The null check comes first, so a null listener neither adds a dispatcher nor enables
		// one.
		if (listener==null) {
			Debug.LogWarning("Adding null event listener");
			return;
		}
		
		EventDispatcher dispatcher = gameObject.GetComponent<EventDispatcher>();
		// Adds the component on first use, so callers need not place it on the object beforehand.
		if (dispatcher==null) dispatcher = gameObject.AddComponent<EventDispatcher>();

		dispatcher.enabled = true; // Always enable so that the event can be propagated to other listeners

		// Exact type match as in RemoveEventListener: a MouseEvent listener goes onto the six
		// pointer events and a MouseDragEvent listener onto the three drag events. If the as cast
		// for an event does not fit the listener's delegate type, it yields null and that event is
		// left unchanged.
		Type type = typeof(T);
		if (type==typeof(ItemEvent)) {
			dispatcher.BecameVisible += listener as GameEventListener<ItemAppearEvent>;
		} else if (type==typeof(ItemAppearEvent)) {			
			dispatcher.BecameVisible += listener as GameEventListener<ItemAppearEvent>;
		} else if (type==typeof(MouseEvent)) {			
			dispatcher.MouseEnter += listener as GameEventListener<MouseEnterEvent>;
			dispatcher.MouseExit += listener as GameEventListener<MouseExitEvent>;
			dispatcher.MouseDown += listener as GameEventListener<MouseDownEvent>;
			dispatcher.MouseUp += listener as GameEventListener<MouseUpEvent>; 
			dispatcher.MouseClicked += listener as GameEventListener<MouseClickedEvent>;
			dispatcher.MouseOver += listener as GameEventListener<MouseEvent>;
			
		} else if (type==typeof(MouseEnterEvent)) {			
			dispatcher.MouseEnter += listener as GameEventListener<MouseEnterEvent>;
		} else if (type==typeof(MouseExitEvent)) {			
			dispatcher.MouseExit += listener as GameEventListener<MouseExitEvent>;
		} else if (type==typeof(MouseDownEvent)) {			
			dispatcher.MouseDown += listener as GameEventListener<MouseDownEvent>;
		} else if (type==typeof(MouseUpEvent)) {			
			dispatcher.MouseUp += listener as GameEventListener<MouseUpEvent>;
		} else if (type==typeof(MouseClickedEvent)) {	
			dispatcher.MouseClicked += listener as GameEventListener<MouseClickedEvent>; 
		} else if (type==typeof(MouseDragEvent)) {	
			dispatcher.MouseDragStarted += listener as GameEventListener<MouseDragStartedEvent>; 
			dispatcher.MouseDragUpdated += listener as GameEventListener<MouseDragUpdateEvent>; 
			dispatcher.MouseDragEnded += listener as GameEventListener<MouseDragEndedEvent>; 
		} else if (type==typeof(MouseDragStartedEvent)) {	
			dispatcher.MouseDragStarted += listener as GameEventListener<MouseDragStartedEvent>; 
		} else if (type==typeof(MouseDragUpdateEvent)) {	
			dispatcher.MouseDragUpdated += listener as GameEventListener<MouseDragUpdateEvent>; 
		} else if (type==typeof(MouseDragEndedEvent)) {	
			dispatcher.MouseDragEnded += listener as GameEventListener<MouseDragEndedEvent>; 
		} else if (type==typeof(UGUIButtonPressedEvent)) {
			var button = gameObject.GetComponent<Button>();
			if (button == null) throw new Exception("No UGUI button to add event to");
			// Removing before adding keeps OnUGUIButtonClicked on onClick at most once, however
			// many listeners are added. A missing Button throws before any subscription is made.
			button.onClick.RemoveListener(dispatcher.OnUGUIButtonClicked);
			button.onClick.AddListener(dispatcher.OnUGUIButtonClicked);
			dispatcher.uguiButtonPressed += listener as GameEventListener<UGUIButtonPressedEvent>;
		} else {
			throw new Exception("Event type "+ type + " not implemented yet!");
		}
	}

	public void OnUGUIButtonClicked() {
		// Allocates a new event with only sender set for each click; without subscribers nothing
		// happens.
		if (uguiButtonPressed != null) {
			var ev = new UGUIButtonPressedEvent();
			ev.sender = gameObject;

			uguiButtonPressed(ev);
		}
	}

	/// <summary>
	/// Checks whether an event listener exists
	/// </summary>
	public static bool ExistsEventListener<T>(GameObject gameObject) where T : BaseEvent
	{
		// Returns false rather than adding a dispatcher. Group types report true if any event in
		// the group has a subscriber, and unmapped types throw like in the other helpers.
		EventDispatcher dispatcher = gameObject.GetComponent<EventDispatcher>();
		if (dispatcher==null) return false;
		
		Type type = typeof(T);
		if (type==typeof(ItemEvent)) {
			return dispatcher.BecameVisible!=null;
		} else if (type==typeof(ItemAppearEvent)) {
			return dispatcher.BecameVisible!=null;
		} else if (type==typeof(MouseEvent)) {
			return dispatcher.MouseEnter!=null || 
			dispatcher.MouseExit!=null || 
			dispatcher.MouseDown!=null || 
			dispatcher.MouseUp!=null || 
			dispatcher.MouseClicked!=null ||
			dispatcher.MouseOver!=null;
			
		} else if (type==typeof(MouseEnterEvent)) {
			return dispatcher.MouseEnter!=null;
		} else if (type==typeof(MouseExitEvent)) {
			return dispatcher.MouseExit!=null;
		} else if (type==typeof(MouseDownEvent)) {
			return dispatcher.MouseDown!=null;
		} else if (type==typeof(MouseUpEvent)) {
			return dispatcher.MouseUp!=null;
		} else if (type==typeof(MouseClickedEvent)) {
			return dispatcher.MouseClicked!=null;
		} else if (type==typeof(MouseDragEvent)) {						
			return dispatcher.MouseDragStarted!=null || 
			dispatcher.MouseDragUpdated!=null || 
			dispatcher.MouseDragEnded!=null; 
		} else if (type==typeof(MouseDragStartedEvent)) {						
			return dispatcher.MouseDragStarted!=null; 
		} else if (type==typeof(MouseDragUpdateEvent)) {						
			return dispatcher.MouseDragUpdated!=null; 
		} else if (type==typeof(MouseDragEndedEvent)) {						
			return dispatcher.MouseDragEnded!=null; 
		} else if (type==typeof(UGUIButtonPressedEvent)) {
			return dispatcher.uguiButtonPressed!=null;
		} else {
			throw new Exception("Event type "+ type + " not implemented yet!");
		}
	}

	/// <summary>
	/// Updates the flag, the Button's interactable state and the enabled state of every registered
	/// component together; a null list is skipped.
	/// </summary>
	public void SetClickable(bool value) {
		isClickable = value;

		if (uGUIButton != null)
			uGUIButton.interactable = isClickable;

		if (clickableItemComponents != null) {
			for (int i=0;i<clickableItemComponents.Count;++i) {
				clickableItemComponents[i].enabled = value;
			}
		}
	}
	
	public bool IsClickable() {
		// Both conditions must hold: the serialized flag, and the Button's IsInteractable when a
		// Button exists. A button disabled elsewhere therefore also makes this false.
		return isClickable && (uGUIButton == null || uGUIButton.IsInteractable());
	}

	/// <summary>
	/// Finds or adds the dispatcher, creates the list on first use and ignores a component that is
	/// already listed. The component's enabled state is not changed here; it follows isClickable
	/// only from the next SetClickable call.
	/// </summary>
	public static void RegisterClickableItemComponent(GameObject gameObject, MonoBehaviour component) {
		EventDispatcher dispatcher = gameObject.GetComponent<EventDispatcher>();
		if (dispatcher==null) dispatcher = gameObject.AddComponent<EventDispatcher>();
		dispatcher.enabled = true; // Always enable so that the event can be propagated to other listeners
		
		if (dispatcher.clickableItemComponents == null) {
			dispatcher.clickableItemComponents = new List<MonoBehaviour>();
		}

		if (!dispatcher.clickableItemComponents.Contains(component)) {
			dispatcher.clickableItemComponents.Add(component);
		}
	}
}
