using QuateVia.game;
using UnityEngine;

/// <summary>
/// This class abstracts away dragging input despite whether it's mouse drag on desktop
/// or finger drag on mobile.
/// </summary>
[System.Obsolete("Dragging is now integrated to the TouchHandler class. Use it instead.")]
public class TouchDragger : MonoBehaviour {

	/// <summary>
	/// Seconds between update callbacks while dragging.
	/// </summary>
	private const float DRAGGING_UPDATE_INTERVAL = 0.01f;
	
	private const float DRAGGING_SAMPLING_INTERVAL = 0.1f;
	
	public GameObject eventReceiver;

	private bool m_dragged;
	
	private Vector3 m_draggingStarPosition;
	
	private Vector3 m_draggingEndPosition;
	
	private Vector3 m_draggingReleaseSpeed;
	
	private float m_lastUpdateTime;
	
	private float m_lastSampleTime;

    private float m_draggingStartTime;
	
	private Vector3 m_lastSampledDraggingPositions;
	
	public delegate void DraggingEventHandler (TouchDragger instance);
	
	public event DraggingEventHandler DraggingEndedListeners;
	
	public event DraggingEventHandler DraggingStartedListeners;
	
	public event DraggingEventHandler DraggingUpdateListeners;

    public event DraggingEventHandler ClickedListeners;
	
	public bool EnableInputs {
		// Delegates to eventReceiver, which Awake defaults to this GameObject.
		get { return eventReceiver.IsClickable(); }
		set { eventReceiver.SetClickable( value ); }
	}
	
	/// <summary>
	/// Stop position of dragging operation.
	/// </summary>
	/// <value>The end position.</value>
	public Vector3 EndPosition {
		
		get { 
			return m_draggingEndPosition;
		}
	}
	
	/// <summary>
	/// Start position of dragging operation.
	/// </summary>
	/// <value>The start position.</value>
	public Vector3 StartPosition {
		
		get {
			return m_draggingStarPosition;
		}
	}
	
	/// <summary>
	/// After dragging ended, this will show the speed at which 
	/// the dragging was ended.
	/// </summary>
	/// <value>The release speed.</value>
	public Vector3 ReleaseSpeed {
		get {
			return m_draggingReleaseSpeed;
		}
	}
	
	/// <summary>
	/// Return the current position in units. Depending 
	/// on when this method is called, it's either Start or the most recent 
	/// altered position.
	/// </summary>
	/// <value>The current position.</value>
	public Vector3 CurrentPosition {
		
		get {
			return m_lastSampledDraggingPositions;	
		}
	}


    private void Awake()
    {
        if (eventReceiver == null) {
            eventReceiver = gameObject;
        }
        eventReceiver.AddEventListener<MouseDownEvent>(HandleMouseDown);
        eventReceiver.AddEventListener<MouseUpEvent>(HandleMouseUp);
    }

    private void HandleMouseDown(MouseEvent e) {
        StartDragging();
    }

    private void HandleMouseUp(MouseEvent e) {
        EndDragging();
    }

	/// <summary>
	/// Call this method from eg. MouseDown
	/// </summary>
	private void StartDragging ()
	{
	    // A second mouse-down during a drag is ignored, so the start point and time stay
	    // unchanged.
	    if (!m_dragged)
	    {
	        m_dragged = true;
            m_draggingStartTime = Time.time;
	        m_draggingReleaseSpeed = Vector3.zero;
	        m_draggingStarPosition = MousePosition();
	        m_lastSampleTime = Time.time;
	        m_lastSampledDraggingPositions = m_draggingStarPosition;

	        if (DraggingStartedListeners != null)
	        {
	            DraggingStartedListeners( this );
	        }
	    }
	}

    private Vector3 MousePosition()
    {
        // Uses the depth from the camera to this object, so the world point lies on the object's
        // plane.
        return Camera.main.ScreenToWorldPoint( new Vector3( GInput.mousePosition.x, GInput.mousePosition.y, transform.position.z - Camera.main.transform.position.z ) );
    }

	/// <summary>
	/// Call this method from eg. MouseUp.
	/// </summary>
	private void EndDragging()
	{
		if (m_dragged) {
			float endTime = Time.time;
			var clicked = false;

            m_dragged = false;
			
			m_draggingEndPosition = MousePosition();
			
			m_draggingReleaseSpeed = Vector3.zero;
			
			// Avoids dividing by zero when release happens at the same time as the last sample.
			// The speed then stays zero.
			if (Mathf.Abs(m_lastSampleTime - endTime) > float.Epsilon) {
				m_draggingReleaseSpeed = (m_draggingEndPosition - m_lastSampledDraggingPositions) / (endTime - m_lastSampleTime);
			}

		    // Counts as a click when release speed is below 0.1 world units per second and the
		    // press lasted under 0.25 s. Ended listeners fire before clicked listeners.
		    if (m_draggingReleaseSpeed.magnitude < DRAGGING_SAMPLING_INTERVAL && endTime - m_draggingStartTime < 0.25f)
		    {
                clicked = true;
		    }

			if (DraggingEndedListeners != null) {
				DraggingEndedListeners(this);
			}
            if (clicked && ClickedListeners != null) {
                ClickedListeners( this );
            }
		}
	}

	private void Update() {
		
		// do not poll position while dragging hasn't been started.
		if (m_dragged) {
			
			float now = Time.time;
			
			// Throttles sampling and update listeners to at most once per
			// DRAGGING_UPDATE_INTERVAL.
			if (now >= (m_lastUpdateTime + DRAGGING_UPDATE_INTERVAL)) 
			{
				m_lastUpdateTime = now;
				
				if (now >= m_lastSampleTime + DRAGGING_UPDATE_INTERVAL) 
				{
					m_lastSampleTime = now;
					
					
					m_lastSampledDraggingPositions = MousePosition();					
				}
				
				if (DraggingUpdateListeners != null) {
				
					DraggingUpdateListeners(this);	
				}			
			}
		}
	}
}
