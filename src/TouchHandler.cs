/*
 * Each frame, Update builds one pointer sample from the first touch or the left mouse button and
 * hit-tests the registered dispatchers through every camera. It notifies in a fixed order: exit
 * and enter when the hovered dispatcher changes, then over, then down on a press, drag updates
 * while held, and on release up followed by either drag-ended or clicked. The fields hovered,
 * pressed, pressedCamera, drag and dragging carry a gesture across frames. Up and drag
 * notifications go to the pressed dispatcher with the camera it was pressed through, even after
 * the pointer has moved off it. Unregister also removes a dispatcher from the hover and press
 * state.
 */
using System.Collections.Generic;
using UnityEngine;
using Touch = GraphoGame.input.Touch;

/// <summary>
/// Reads the pointer (mouse, or the first finger on mobile) once per frame, finds the topmost
/// registered EventDispatcher under it and tells it about enter/exit/over, down/up, clicks and drags.
/// </summary>
public class TouchHandler : MonoBehaviour
{
	/// <summary>
	/// At most this many positions are kept; the oldest is dropped when a sixth arrives.
	/// </summary>
	const int MAX_DRAG_SAMPLES = 5;

	public class TouchDragPosition
	{
		public Vector3 position;
		public float time;

		public TouchDragPosition(Vector3 position, float time)
		{
			this.position = position;
			this.time = time;
		}
	}

	public class TouchDrag
	{
		public TouchDragPosition startedTouchDrag;
		/// <summary>
		/// Starts with the press position and grows only when the pointer moves.
		/// </summary>
		public List<TouchDragPosition> lastTouchDrags = new List<TouchDragPosition>();
	}

	static TouchHandler instance;
	readonly List<EventDispatcher> dispatchers = new List<EventDispatcher>();

	EventDispatcher hovered;
	EventDispatcher pressed;
	Camera pressedCamera;
	TouchDrag drag;
	bool dragging;

	public static TouchHandler Instance
	{
		get
		{
			if (instance == null)
			{
				GameObject holder = new GameObject("TouchHandler");
				DontDestroyOnLoad(holder);
				instance = holder.AddComponent<TouchHandler>();
			}
			return instance;
		}
	}

	public void Register(EventDispatcher dispatcher)
	{
		// Duplicates are ignored, so a dispatcher is tested only once per camera each frame.
		if (!dispatchers.Contains(dispatcher))
			dispatchers.Add(dispatcher);
	}

	public static void Unregister(EventDispatcher dispatcher)
	{
		// Static, so dispatchers can unregister without creating a handler through Instance.
		if (instance == null)
			return;
		instance.dispatchers.Remove(dispatcher);
		if (instance.hovered == dispatcher) instance.hovered = null;
		// Clearing pressed ends the gesture, so no up, click or drag-ended reaches the removed
		// dispatcher.
		if (instance.pressed == dispatcher) instance.pressed = null;
	}

	void OnDestroy()
	{
		if (instance == this)
			instance = null;
	}

	void Update()
	{
		Vector2 position;
		bool down, up, held;
		// A finger takes priority over the mouse, and only touch 0 is read.
		if (Input.touchCount > 0)
		{
			UnityEngine.Touch finger = Input.GetTouch(0);
			position = finger.position;
			down = finger.phase == TouchPhase.Began;
			up = finger.phase == TouchPhase.Ended || finger.phase == TouchPhase.Canceled;
			// Every phase except Ended and Canceled counts as held, including Stationary.
			held = !up;
		}
		else
		{
			position = GInput.mousePosition;
			down = GInput.GetMouseButtonDown(0);
			up = GInput.GetMouseButtonUp(0);
			held = GInput.GetMouseButton(0);
		}
		// A mouse pressed and released in the same frame reports Began, yet the press and release
		// branches below both run, so that click still lands.
		TouchPhase phase = down ? TouchPhase.Began : up ? TouchPhase.Ended : held ? TouchPhase.Moved : TouchPhase.Stationary;
		Touch touch = new Touch(0, phase, position, held || up);

		Camera camera;
		EventDispatcher hit = FindDispatcherAt(position, out camera);

		// Exit is sent to the old dispatcher before enter is sent to the new one.
		if (hit != hovered)
		{
			if (hovered != null) hovered.NotifyMouseExit(touch, down, camera);
			hovered = hit;
			if (hit != null) hit.NotifyMouseEnter(touch, down, camera);
		}
		if (hit != null)
			hit.NotifyMouseOver(touch, down, camera);

		// A press that hits nothing starts no gesture.
		if (down && hit != null)
		{
			pressed = hit;
			pressedCamera = camera;
			dragging = false;
			drag = new TouchDrag();
			drag.startedTouchDrag = new TouchDragPosition(position, Time.time);
			drag.lastTouchDrags.Add(drag.startedTouchDrag);
			hit.NotifyMouseDown(touch, camera);
		}
		else if (pressed != null && (held || up))
		{
			// This also runs on the release frame, so the final position is sampled before
			// drag-ended is sent.
			UpdateDrag(position);
		}

		if (up && pressed != null)
		{
			EventDispatcher released = pressed;
			// Cleared before the notifications run.
			pressed = null;
			released.NotifyMouseUp(touch, pressedCamera);
			// A drag suppresses the click; otherwise a click needs the release to happen over the
			// same dispatcher while it is still clickable.
			if (dragging)
				released.NotifyDragEnded(drag, pressedCamera);
			else if (hit == released && released.IsClickable())
				released.NotifyMouseClicked(touch, pressedCamera);
			dragging = false;
		}
	}

	void UpdateDrag(Vector2 position)
	{
		// With dragging disabled no samples are taken and no drag starts, so a release only checks
		// for a click.
		if (!pressed.IsDraggingEnabled())
			return;
		TouchDragPosition last = drag.lastTouchDrags[drag.lastTouchDrags.Count - 1];
		// Only positions that changed are sampled.
		if (last.position.x != position.x || last.position.y != position.y)
		{
			drag.lastTouchDrags.Add(new TouchDragPosition(position, Time.time));
			if (drag.lastTouchDrags.Count > MAX_DRAG_SAMPLES)
				drag.lastTouchDrags.RemoveAt(0);
		}
		if (!dragging)
		{
			// Below DragThresholdDistance, in screen pixels from the press point, the gesture can
			// still become a click.
			if (Vector2.Distance(position, drag.startedTouchDrag.position) < pressed.DragThresholdDistance)
				return;
			dragging = true;
			pressed.NotifyDragStarted(drag, pressedCamera);
		}
		else if (drag.lastTouchDrags.Count > 1)
		{
			// The frame that crosses the threshold only starts the drag; moves are sent from the
			// next frame on, even while the pointer is still.
			pressed.NotifyDragMove(drag, pressedCamera);
		}
	}

	/// <summary>
	/// The nearest clickable dispatcher whose collider the pointer's ray hits, looking through the cameras from the topmost down.
	/// </summary>
	EventDispatcher FindDispatcherAt(Vector2 screenPosition, out Camera usedCamera)
	{
		List<Camera> cameras = new List<Camera>(Camera.allCameras);
		// Highest depth comes first, so a hit through the camera drawn last hides dispatchers seen
		// through the cameras below it.
		cameras.Sort((a, b) => b.depth.CompareTo(a.depth));
		foreach (Camera camera in cameras)
		{
			Ray ray = camera.ScreenPointToRay(screenPosition);
			EventDispatcher nearest = null;
			float nearestDistance = float.MaxValue;
			foreach (EventDispatcher dispatcher in dispatchers)
			{
				// Skips destroyed, inactive or unclickable dispatchers, and those on layers this
				// camera does not render.
				if (dispatcher == null || !dispatcher.isActiveAndEnabled || !dispatcher.IsClickable()
				    || (camera.cullingMask & (1 << dispatcher.gameObject.layer)) == 0)
					continue;
				float distance;
				if (HitDistance(dispatcher, ray, out distance) && distance < nearestDistance)
				{
					nearest = dispatcher;
					nearestDistance = distance;
				}
			}
			if (nearest != null)
			{
				usedCamera = camera;
				return nearest;
			}
		}
		// With no hit, Camera.main is reported so the exit notification still has a camera.
		usedCamera = Camera.main;
		return null;
	}

	static bool HitDistance(EventDispatcher dispatcher, Ray ray, out float distance)
	{
		Collider2D collider2D = dispatcher.GetComponent<Collider2D>();
		if (collider2D != null && collider2D.enabled)
		{
			// A 2D collider is tested only at the ray origin's x and y, and the z gap ranks the
			// hits: an origin at z -10 with objects at 0 and 5 gives 10 and 15, so the object at 0
			// wins.
			distance = Mathf.Abs(dispatcher.transform.position.z - ray.origin.z);
			return collider2D.OverlapPoint(ray.origin);
		}
		Collider collider = dispatcher.GetComponent<Collider>();
		distance = 0;
		// Used only when no enabled 2D collider is present; the distance is measured along the ray
		// to the bounds.
		return collider != null && collider.enabled && collider.bounds.IntersectRay(ray, out distance);
	}
}
