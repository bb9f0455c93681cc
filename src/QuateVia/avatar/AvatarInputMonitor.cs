/*
 * Turns a held left mouse button into a movement target for the AvatarAIPath. Each frame, Update
 * raycasts the pointer against clickableLayers. On a hit, the one highlight object shared by all
 * instances is parented to the hit transform, offset to the hit point, and made the path target.
 * When a path finishes, the highlight turns green if the path can reach the grid node nearest the
 * target and red otherwise. It is hidden unless the button is still held.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace QuateVia.avatar
{
	[RequireComponent(typeof(AvatarAIPath))]
	public class AvatarInputMonitor : MonoBehaviour 
	{
		private static TouchReader inputReader = null;
		private static ClickHighlighter highlightObject = null;
		
        /// <summary>
        /// ~0 selects every layer by default.
        /// </summary>
        public LayerMask clickableLayers = ~0;

        public ClickHighlighter highlightPrefab;

		private AvatarAIPath avatar;

        private Camera _renderingCamera = null;
		public Camera RenderingCamera
		{
			get
			{
				if (_renderingCamera == null)
				{
					List<Camera> relevantcameras = gameObject.RenderingCameras( true );

					// Caches the first rendering camera found. If none is found it stays null, so
					// the next access looks it up again.
					_renderingCamera = relevantcameras.Count > 0 ?
									   relevantcameras[0]        : null;
				}

				return _renderingCamera;
			}
		}

		private bool isPressed;

		void Awake()
		{
			avatar = GetComponent< AvatarAIPath >();

			avatar.PathFinishedListener += HandlePathFinished;

			if ( inputReader == null )
			{
				inputReader = FindObjectOfType<TouchReader>();
			}

			if ( highlightObject == null )
			{
				highlightObject = Instantiate( highlightPrefab ) as ClickHighlighter;
				highlightObject.Highlighting = false;
			}
		}

		private void HandlePathFinished ( Pathfinding.Path path )
		{
			Pathfinding.NNInfo nno = AstarPath.active.astarData.gridGraph.GetNearest ( avatar.target.position );
			bool target = path.CanTraverse( nno.node );

			highlightObject.HighlightColor = target ? Color.green : Color.red;

			if ( !isPressed )
			{
				highlightObject.Highlighting = false;
			}
		}

		private int lastUpdatedFrame = -1;

		void Update()
		{
			if (lastUpdatedFrame == Time.frameCount)
			{
				return;
			}
			
			lastUpdatedFrame = Time.frameCount;

			bool UIHit = EventSystem.current != null &&
						 EventSystem.current.IsPointerOverGameObject();

			//update the pressed state
			bool allowPress    = !isPressed;
				 // A press may begin over UI only if the button was held last frame. isPressed is
				 // cleared here and set again below only while the button is still down.
				 isPressed     = false;

			if ( allowPress && UIHit )
			{
				return; //can't press if we started our press on the UI, or haven't let go with the mouse
			}

			if (Input.GetMouseButton(0))
			{
				isPressed = true;

				Vector3 pos = Input.mousePosition;

				HandleInput(new Vector2(Mathf.Clamp(pos.x, 0f, Screen.width), Mathf.Clamp(pos.y, 0f, Screen.height)));
			}
		}
		
		public void ApplyTarget ( Transform target, Vector3 clickPosition, Vector3 clickPositionNormal )
		{
			////if our target has changed we absolutely need to reparent the highlight
			////so the path does not move snd so it becomes anchored
			if ( avatar.target != target )
			{
				// The highlight is reparented only when the target changes, so it moves with the
				// clicked object.
				highlightObject.Reparent( target );
				avatar.target = highlightObject.transform;
			}

			// The offset is stored in the target's local space, so it stays correct as the target
			// moves.
			highlightObject.SetHighlightOffset( target.InverseTransformPoint( clickPosition ), clickPositionNormal );
		}

		private void HandleInput(Vector2 inputPosition)
		{
			RaycastHit hit;

			Ray ray = RenderingCamera.ScreenPointToRay(new Vector3(inputPosition.x, inputPosition.y, 0));

			if (Physics.Raycast(ray, out hit, Mathf.Infinity, clickableLayers))
			{
				ApplyTarget( hit.transform, hit.point, hit.normal );
			}

			highlightObject.Highlighting = true;
		}

	}
}
