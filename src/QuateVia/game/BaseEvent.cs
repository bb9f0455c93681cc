using UnityEngine;

namespace QuateVia.game {
    /// <summary>
    /// Every event type in this file derives from this, so each carries sender and camera.
    /// MouseDragEndedEvent derives through MouseDragUpdateEvent, so it also carries dragSpeed,
    /// dragStartPosition and both drag times.
    /// </summary>
    public class BaseEvent {
		public GameObject sender;

		public Camera camera;
	}

	/// <summary>
	/// Adds no fields; sender and camera are all it carries.
	/// </summary>
	public class UGUIButtonPressedEvent : BaseEvent {
	}

	/// <summary>
	/// Raised when the mouse hovers over or is pressed
	/// </summary>
	public class MouseEvent : BaseEvent {
		/// <summary>
		/// Two-dimensional. A Vector3 assigned here, such as GInput.mousePosition, loses its z
		/// through Unity's implicit conversion.
		/// </summary>
		public Vector2 position;
		/// <summary>
		/// Separate flags. A hover-only MouseEvent would have both false.
		/// </summary>
		public bool isPressed;
		public bool isStartingPress;
	}

	/// <summary>
	/// Raised when the mouse button is pressed when hovering over the item
	/// </summary>
	public class MouseDownEvent : MouseEvent {
	}

	/// <summary>
	/// Raised when the mouse button is released when the mouse was previously pressed on this item
	/// </summary>
	public class MouseUpEvent : MouseEvent {
	}

	/// <summary>
	/// Raised when the mouse is released when the cursor is not over a draggable object and the mouse up was over it
	/// </summary>
	public class MouseClickedEvent : MouseEvent {
	}

	/// <summary>
	/// Base of drag events. NEVER USE!
	/// </summary>
	public class MouseDragEvent : MouseEvent {
		/// <summary>
		/// The position in which the drag started
		/// </summary>
		public Vector2 dragStartPosition;
		
		/// <summary>
		/// The time the drag was started
		/// </summary>
		public float dragStartTime;

		/// <summary>
		/// The time the drag event was sent
		/// </summary>
		public float dragCurrentTime;
	}
	
	/// <summary>
	/// The event that is raised when a drag has been started by the player
	/// </summary>
	public class MouseDragStartedEvent : MouseDragEvent {
	}
	
	/// <summary>
	/// The event that is raised when a drag operation ends
	/// </summary>
	public class MouseDragEndedEvent : MouseDragUpdateEvent {
	}

	/// <summary>
	/// The event that is raised when a drag operation is continued. Note that if a lot of elements have added update listeners, the performance may degrade.
	/// </summary>
	public class MouseDragUpdateEvent : MouseDragEvent {
		/// <summary>
		/// Current drag speed measured in cursor movement / second
		/// </summary>
		public Vector2 dragSpeed;
	}
	/// <summary>
	/// Raised when the mouse hovers over the item
	/// </summary>
	public class MouseEnterEvent : MouseEvent {
	}
	
	/// <summary>
	/// Raised when the mouse moves from hovering above this item to away from this item
	/// </summary>
	public class MouseExitEvent : MouseEvent {
	}
	
	/// <summary>
	/// Never use this for items that disappear, as there is no guarantee that mouse exit will be raised when this item would be scaled away
	/// </summary>
	public class MouseStayEvent : MouseEvent {			
	}
	
	/// <summary>
	/// Raised when the item is being made clickable or unclickable
	/// </summary>
	public class SetClickableEvent : BaseEvent {
	}

	/// <summary>
	/// Generic event
	/// </summary>
	public class ItemEvent : BaseEvent {
	}

	/// <summary>
	/// Raised when the item appears on the stage
	/// </summary>
	public class ItemAppearEvent : ItemEvent {
	}

	/// <summary>
	/// Used internally
	/// </summary>
	public class TimedEvent : BaseEvent {
	}
	
	/// <summary>
	/// Used internally
	/// </summary>
	public class NeverEvent : BaseEvent {
		
	}
}
