/*
 * Lets the player press on an avatar's collider to pick a point for that avatar to head toward.
 * One highlight marker is shared by every target. While the mouse is pressed over a target, the
 * marker is reparented under it, made the avatar's target and moved to where the pointer ray hits.
 * It shows on press and hides on release.
 */
using UnityEngine;
using System.Collections.Generic;

using QuateVia.game;

namespace QuateVia.avatar
{
	[RequireComponent(typeof(Collider))]
	public class ClickableAvatarTarget : MonoBehaviour 
	{
		Camera renderingCamera;
		
		public AvatarAIPath avatar;
		public ClickHighlighter highlightPrefab;
		
		static ClickHighlighter highlightObject = null;
		static Dictionary<AvatarAIPath, ClickableAvatarTarget> activeTargets = new Dictionary<AvatarAIPath, ClickableAvatarTarget>();

		// Use this for initialization
		void Start () 
		{
			var cameras = gameObject.RenderingCameras();
			renderingCamera = cameras.Count > 0 ? cameras[0] : null;
			
			gameObject.AddEventListener<MouseEvent>(HandleMouseOver);
			gameObject.AddEventListener<MouseDownEvent>(HandleMouseDown);
			gameObject.AddEventListener<MouseUpEvent>(HandleMouseUp);
			
			
			// The marker is static, so only the first target to start creates it and later ones
			// reuse it.
			if (highlightObject == null)
			{
				highlightObject = Instantiate(highlightPrefab) as ClickHighlighter;
				highlightObject.Highlighting = false;
			}
		}

		public static void ApplyTarget(ClickableAvatarTarget target)
		{
			AvatarAIPath forAvatar = target.avatar;
			
			// The per-avatar map lets repeated presses on the same target skip reparenting.
			if (activeTargets.ContainsKey(forAvatar) && activeTargets[forAvatar] == target)
				return;
			
			activeTargets[forAvatar] = target;
			highlightObject.Reparent(target.transform);
			forAvatar.target = highlightObject.transform;
		}

		void ApplyInputPositionToHighlight(Vector2 screenPosition)
		{
			Vector3 offsetNormal = Vector3.up;
			Vector3 offset = Vector3.zero;

			
			RaycastHit hitInfo;
			Ray testRay = renderingCamera.ScreenPointToRay(new Vector3(screenPosition.x, screenPosition.y, 0));
			// The mask excludes the avatar's own layer, so the ray hits the surface behind it. On
			// a miss the marker sits at this target's origin facing down.
			if (Physics.Raycast(testRay, out hitInfo, float.PositiveInfinity, ~(1 << avatar.gameObject.layer)))
			{
				offsetNormal = hitInfo.normal;
				offset = transform.InverseTransformPoint(hitInfo.point);
			}

			highlightObject.transform.forward = -offsetNormal;
			highlightObject.transform.localPosition = offset;
		}
	
		void HandleMouseOver(MouseEvent e)
		{
			if (avatar != null && e.isPressed)
			{
				// This must run before positioning, because the hit point is converted into this
				// target's local space and the marker must be its child for localPosition to
				// match.
				ApplyTarget(this);
				ApplyInputPositionToHighlight(e.position);
			}
		}
		
		void HandleMouseDown(MouseDownEvent e)
		{
			if (avatar != null)
			{
				highlightObject.Highlighting = true;
			}
		}
		
		void HandleMouseUp(MouseUpEvent e)
		{
			if (avatar != null)
			{
				highlightObject.Highlighting = false;
			}
		}

	}
}
