/*
 * While the left mouse button is held, casts a ray from the rendering camera into clickableLayers.
 * A hit moves a highlighter onto the hit object at the clicked point and makes the highlighter the
 * AvatarAIPath target. The highlighter and the TouchReader are static, so all instances share
 * them, and the first instance to wake creates the highlighter from its prefab. When a path
 * completes, the highlight turns green or red depending on whether the path can cross the grid
 * node nearest the target. The highlight is then hidden if the button is no longer held.
 */
using UnityEngine;
using Pathfinding;
using QuateVia.game;
using UnityEngine.EventSystems;
/* A simple script monitoring input and moves the defined model in that direction.
 * The script uses the CharacterController to do movement which also calculates
 * gravity and collisions.
* */
 
[RequireComponent(typeof(AvatarAIPath))]
public class AvatarInputMonitor : MonoBehaviour
{
	private static ClickHighlighter highlightObject = null;
	private static TouchReader inputReader;
	
	public LayerMask clickableLayers = ~(0); //all layers by default

	private AvatarAIPath avatar;

	public ClickHighlighter highlightPrefab;

	public Camera RenderingCamera
	{
		get
		{
			if (_renderingCamera == null)
			{
				// Looked up again on every read while null; the first camera found is cached.
				var cameras = gameObject.RenderingCameras(true);
				
				_renderingCamera = cameras.Count > 0 ? cameras[0] : null;
			}
			
			return _renderingCamera;
		}
	}

	private Camera _renderingCamera;

	protected void Awake()
	{
        avatar = GetComponent<AvatarAIPath>();
        avatar.PathFinishedListener += HandlePathFinished;

        if (inputReader == null)
		    inputReader = GameObject.FindObjectOfType<TouchReader>();

		if (highlightObject == null)
		{
			// Later instances reuse this object and ignore their own highlightPrefab.
			highlightObject = GameObject.Instantiate(highlightPrefab) as ClickHighlighter;
			highlightObject.Highlighting = false;
		}
	}

    private void HandlePathFinished(Path path)
    {
        var nearestNode = AstarPath.active.astarData.gridGraph.GetNearest(avatar.target.position);
        // CanTraverse returning true colors the highlight green; false colors it red.
        bool pathErrors = path.CanTraverse(nearestNode.node);

        highlightObject.HighlightColor = pathErrors ? Color.green : Color.red;

        if (isPressed == false)
        {
            highlightObject.Highlighting = false;
        }
    }

    private int lastUpdatedFrame = -1;
    private bool isPressed = false;

    void Update()
    {
        // Ensures the input is handled at most once per frame.
        if (lastUpdatedFrame != Time.frameCount)
        {
	        lastUpdatedFrame = Time.frameCount;

		    bool isOverGui = EventSystem.current != null ? EventSystem.current.IsPointerOverGameObject() : false;

		    //check if too keep highlighting the same place
	        bool wasPressed = !this.isPressed;

		    this.isPressed = false;

		    if (wasPressed && isOverGui)
		    {
			    return;
		    }

            if (Input.GetMouseButton(0))
            {
	            this.isPressed = true;

				var mPos = Input.mousePosition;
			    // Clamping keeps positions outside the window on the screen edge before the ray is
			    // cast.
			    HandleInput(new Vector2(Mathf.Clamp(mPos.x, 0, Screen.width), Mathf.Clamp(mPos.y, 0, Screen.height)));
			}
        }
    }

    public void ApplyTarget(Transform target, Vector3 clickPosition, Vector3 clickPositionNormal)
    {
        // After the first hit, avatar.target is the highlighter's own transform, so this branch
        // runs for any hit except on the highlighter itself.
        if(avatar.target != target)
        {
            highlightObject.Reparent(target);
            avatar.target = highlightObject.transform;
        }

        // The offset is stored in the target's local space, so the highlight moves with the
        // target.
        highlightObject.SetHighlightOffset(target.InverseTransformPoint(clickPosition), clickPositionNormal);
    }
    
    private void HandleInput(Vector2 inputPosition)
    {
		Ray ray = RenderingCamera.ScreenPointToRay(new Vector3(inputPosition.x, inputPosition.y));
		RaycastHit hit;
		
		if (Physics.Raycast(ray, out hit, Mathf.Infinity, clickableLayers))
		{
	        ApplyTarget(hit.transform, hit.point, hit.normal);
		}
		// The highlight is shown even when the ray misses, and it stays at its last position.
		highlightObject.Highlighting = true;
    }
}
