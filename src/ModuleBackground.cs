using UnityEngine;
using QuateVia;

public class ModuleBackground : MonoBehaviour {
	public Camera orthoCam;
	[SerializeField]
	private bool centered;

	/// <summary>
	/// If defined, lower left and upper right corners of
	/// the area where gradient is drawn. The rest of the 
	/// screen is painted with a solid colour.
	/// </summary>
	public Vector2 gradientAreaMin = new Vector2(0.0f, 0.0f);
	public Vector2 gradientAreaMax = new Vector2(1.0f, 1.0f);

	public bool LockBackground { get; set; }

	Sprite sprite;

    private Transform _transform;
    private Renderer _renderer;

	/// <summary>
	/// Clamps both corners into 0..1. The local named min also carries the max corner.
	/// </summary>
	void OnValidate () {
		Vector2 min = gradientAreaMin;
		min.x = Mathf.Clamp01(min.x);
		min.y = Mathf.Clamp01(min.y);
		gradientAreaMin = min;

		min = gradientAreaMax;
		min.x = Mathf.Clamp01(min.x);
		min.y = Mathf.Clamp01(min.y);
		gradientAreaMax = min;
	}

	void Awake () {
		if (orthoCam == null) {
			orthoCam = Camera.main;
		}
		if (orthoCam == null) {
			orthoCam = FindObjectOfType<Camera>();
		}
		// A perspective camera only logs an error here. AdjustBackground then does nothing.
		if (!orthoCam.orthographic) {
			Debug.LogError("Background script expects orthographic camera");
		}
		SpriteRenderer spriteRenderer = GetComponentInChildren<SpriteRenderer>();
		if (spriteRenderer) {
			sprite = spriteRenderer.sprite;
		}
	}

    void OnEnable() {
        _renderer = GetComponent<Renderer>();
        if (_renderer == null)
        {
           _renderer =  GetComponentInChildren<Renderer>();
        }
        _transform = transform;

	    ResolutionChange.Instance.AttachListener(AdjustBackground);
    }

    void Start() {
        AdjustBackground();
    }

    void OnDisable() {
	    if (!Game.Exited) {
		    // Detaching is skipped once Game.Exited is set.
		    ResolutionChange.DetachListener(AdjustBackground);
	    }
    }

    public void AdjustBackground() 
	{
		//Cannot adjust non-ortho camera in this way
		if (LockBackground || !orthoCam.orthographic || !_renderer) {
			return;
		}

		// Steps:
		// 1. calculate distances that renderer has to cover in x and y direction
		// 2. calculate distances that camera expands to at its distance
		// 3. calculate scale factors so that renderer covers the camera frustum
		// 4. calculate changes to position in case heigh is being affected
		Vector2 bgSize = Vector2.one;
		if (sprite != null) {
			Rect r = sprite.textureRect;
			// The result is the sprite's unscaled size in world units. For example, 1024 px over
			// bounds of 10.24 gives 100 px per unit, so the width is 10.24.
			float pixelsPerUnit = r.width / sprite.bounds.size.x;
			bgSize = new Vector2(r.width / pixelsPerUnit, r.height / pixelsPerUnit);
		}
		else {
			// Scale is reset first so bounds give the unscaled size. Otherwise each call would
			// compound the previous scale.
			_transform.localScale = Vector3.one;
			bgSize = _renderer.bounds.size;

			// Slightly larger to circumvent rounding errors
			bgSize.x -= 0.005f;
			bgSize.y -= 0.005f;

		}
		float orthoHeight = orthoCam.orthographicSize * 2;
		float orthoWidth = orthoHeight * orthoCam.aspect;

		float scaleX = orthoWidth / bgSize.x;
		float scaleY = orthoHeight / bgSize.y;

		if (sprite != null) {
			// Original case
			float scale = Mathf.Max(scaleX, scaleY);
            _transform.localScale = new Vector3(scale, scale, _transform.localScale.z);
			Vector3 spriteSize = (sprite != null ? sprite.bounds.size : (Vector3)bgSize) * scale;
			float yPosition = 0.0f;
		    if (!centered) {
                // Puts the sprite's bottom edge at y = -orthographicSize, the bottom of the view
                // when the camera is at y = 0.
                yPosition = -orthoCam.orthographicSize + spriteSize.y * 0.5f;    
            }
            _transform.position = new Vector3(0.0f, yPosition, _transform.position.z);
        }
		// The way of scaling. The background is covered as whole.
		// There is possibility for creating a gradient.
		else {
			float areaWidth = gradientAreaMax.x-gradientAreaMin.x;
			float areaHeight = gradientAreaMax.y-gradientAreaMin.y;

			// The renderer covers only the gradient area's fraction of the view.
			scaleX *= areaWidth;
			scaleY *= areaHeight;

		    _transform.localScale = new Vector3(scaleX, scaleY, _transform.localScale.z);

			// The renderer is positioned so its left edge sits at gradientAreaMin.x of the view.
			// For example, width 10 with area 0..0.5 gives scaled width 5 and xPos = -2.5, so it
			// covers -5..0.
			float xPos = (-orthoWidth  + bgSize.x * scaleX) * 0.5f + gradientAreaMin.x * orthoWidth;
			float yPos = (-orthoHeight + bgSize.y * scaleY) * 0.5f + gradientAreaMin.y * orthoHeight;

		    _transform.position = new Vector3(xPos, yPos, _transform.position.z);
		}
	}
}
