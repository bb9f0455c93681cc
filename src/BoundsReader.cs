/*
 * Caches an object's bounds and the world-space rectangle its orthographic rendering camera sees,
 * and recomputes them only when needed. Each frame, Update compares the transform, camera aspect,
 * sprite, mesh, box collider and text with snapshots taken at the last fetch. Any difference calls
 * Invalidate, which clears the cache flag and notifies ChangedListener. The next read of
 * ObjectBounds or CameraBounds recomputes both values and takes new snapshots.
 */
using UnityEngine;
using QuateVia.player;
using System;
using System.Collections.Generic;

[DisallowMultipleComponent]
public class BoundsReader : MonoBehaviour 
{
	/// <summary>
	/// Tolerance for rotation angle in degrees, camera aspect and the squared position distance.
	/// </summary>
	private const float EPSILON = 0.001f;
	/// <summary>
	/// Squared-length tolerance for lossy scale and for box collider offset and size.
	/// </summary>
	private const float SQR_EPSILON = 0.00001f;

	public delegate void ChangedHandler (BoundsReader reader);

	[SerializeField] private Camera m_camera;

	public ChangedHandler ChangedListener;

	public bool checkTransform = true;
	public bool checkSprite = true;
	public bool checkBoxCollider = true;
	public bool checkMesh = true;
	public bool checkText = true;

	private SpriteRenderer m_spriteRenderer;
	private MeshFilter m_meshFilter;
	private TextMesh m_textMesh;
	private BoxCollider2D boxCollider;

	private Vector3 old_position;
	private Quaternion old_rotation;
	private Vector3 old_scale;

	private Vector2 oldBoxCenter;
	private Vector2 oldBoxSize;

	private float old_cameraAspect;
	private Sprite old_sprite;
	private Mesh old_mesh;
	private int old_layer;
	private string old_text;

	private bool m_isValid = false;
	private Bounds m_lastBounds, m_lastCameraBounds;

	//supports only a single camera, however you can change the cameras using this variable
	public Camera RenderingCamera 
	{
		get 
		{
			// The camera is looked up again when it is missing or when the object's layer has
			// changed since the last lookup.
			if (m_camera == null || old_layer != gameObject.layer) 
			{
				old_layer = gameObject.layer;
				FetchRenderingCamera();
			}
			return m_camera;
		}
		set
		{
			// Assigning null starts a new camera lookup instead of storing null.
			if (value == null) 
			{
				FetchRenderingCamera ();
			} 
			else
			{
				m_camera = value;
			}
		}
	}

	public Bounds ObjectBounds 
	{
		get 
		{
			if (!m_isValid)
				FetchBounds ();
			return m_lastBounds;
		}
	}

	public Bounds CameraBounds 
	{
		get 
		{
			if (!m_isValid)
				FetchBounds ();
			return m_lastCameraBounds;
		}
	}

	private void Awake ()
	{
		// Components are cached once here; components added later are not watched.
		m_spriteRenderer = GetComponent<SpriteRenderer> ();
		m_meshFilter = GetComponent<MeshFilter>();
		m_textMesh = GetComponent<TextMesh>();
		boxCollider = GetComponent<BoxCollider2D>();
		old_layer = gameObject.layer;
	}

	/// <summary>
	/// Snapshots change only in FetchBounds, so a detected change keeps calling Invalidate and
	/// ChangedListener every frame until ObjectBounds or CameraBounds is read. With checkTransform
	/// on, a missing camera also invalidates every frame.
	/// </summary>
	void Update () 
	{
		//if any transform stuff changes
		if (checkTransform == true &&
		    ((old_scale - transform.lossyScale).sqrMagnitude > SQR_EPSILON || Quaternion.Angle (old_rotation, transform.rotation) > EPSILON ||
		    (old_position - transform.position).sqrMagnitude > EPSILON ||
		    RenderingCamera == null || Mathf.Abs (RenderingCamera.aspect - old_cameraAspect) > EPSILON)) 
		{
			Invalidate ();
		} 
		else if (checkSprite == true && m_spriteRenderer != null && old_sprite != m_spriteRenderer.sprite) 
		{
			//sprites
			Invalidate ();
		} 
		else if (checkMesh == true && m_meshFilter != null && m_meshFilter.sharedMesh != old_mesh) 
		{
			//meshes
			Invalidate();
		} 
		else if(checkBoxCollider == true && boxCollider != null && ((oldBoxCenter - boxCollider.offset).sqrMagnitude > SQR_EPSILON || (oldBoxSize - boxCollider.size).sqrMagnitude > SQR_EPSILON))
		{
			//box collider
			Invalidate();
		}
		else if(checkText == true && m_textMesh != null && old_text != m_textMesh.text)
		{
			//text
			Invalidate();
		}
	}

	private void OnEnable()
	{
		Invalidate ();
	}
	
	/// <summary>
	/// Listeners are notified even when the cache was already invalid.
	/// </summary>
	public void Invalidate()
	{
		if (m_isValid)
		{
			m_isValid = false;
		}
		NotifyChangingListeners ();
	}

	/// <summary>
	/// Subclasses override this to supply their own object bounds.
	/// </summary>
	protected virtual Bounds GetBounds()
	{
		//just do default bounds
		return gameObject.GetBounds (false, false);
	}

	void NotifyChangingListeners()
	{
		if (ChangedListener != null) 
		{
			ChangedListener (this);
		}
	}

	void FetchBounds ()
	{
		m_isValid = true;
		m_lastBounds = GetBounds ();
		m_lastCameraBounds = GetCameraBounds ();
		//write fetched values to check against later
		old_position = transform.position;
		old_scale = transform.lossyScale;
		if (RenderingCamera != null) old_cameraAspect = RenderingCamera.aspect;
		old_rotation = transform.rotation;
		if(m_spriteRenderer!=null)
			old_sprite = m_spriteRenderer.sprite;
		if(m_meshFilter != null)
			old_mesh = m_meshFilter.sharedMesh;
		if(m_textMesh != null)
			old_text = m_textMesh.text;
		if(boxCollider != null)
		{
			oldBoxCenter = boxCollider.offset;
			oldBoxSize = boxCollider.size;
		}
	}

	protected Bounds GetCameraBounds ()
	{
		Camera cam = RenderingCamera;
		if (cam != null) 
		{
			if (cam.orthographic)
				return new Bounds (new Vector3 (cam.transform.position.x, cam.transform.position.y, transform.position.z), new Vector3 (cam.orthographicSize * 2 * cam.aspect, cam.orthographicSize * 2, 0f));
			else
				throw new System.NotImplementedException ("Camera " + cam.name + " is not orthographic");
		}
		else
		{
			// Without a camera, an error is logged and zero-size bounds at the object's position
			// are returned.
			Debug.LogError (name + " doesn't have rendering camera!");
			return new Bounds (transform.position, Vector3.zero);
		}
	}

	void FetchRenderingCamera ()
	{
		List<Camera> rendererCameras = gameObject.RenderingCameras (true);
		// Takes the first camera that RenderingCameras returns, falling back to Camera.main.
		m_camera = rendererCameras.Count > 0 ? rendererCameras [0] : Camera.main;
	}
}
