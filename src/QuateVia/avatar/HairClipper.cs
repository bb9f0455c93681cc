/*
 * Flattens the part of a hair mesh that rises above a clipping plane down onto that plane, and can
 * later put the original vertices back. ClipMesh and RestoreMesh only record the request and
 * enable the component. The next LateUpdate carries out the request once and disables the
 * component again. The untouched vertex array is kept from the clip so a restore can reapply it,
 * after which all references are dropped.
 */
using UnityEngine;

namespace QuateVia.avatar
{
	public class HairClipper : MonoBehaviour 
	{
		MeshFilter targetMeshFilter;

		Vector3[] sourceVertices;
		Vector3[] targetVertices;
		Mesh targetMesh;
		Transform targetTransform;

		ScheduledClip scheduledClip;


		Transform clipTransform;
		
		// Defer the clipping or restore until the mesh is actually needed, otherwise when instantiating multiple avatars with hair, 
		// only the last hair ever gets properly to its position
		enum ScheduledClip {None, Clip, Restore };

		public bool clipped
		{
			get; private set;
		}
		
		public void ClipMesh(Transform clipMeshTransform, Transform hairTransform)
		{
			// A pending restore is done now, so the old mesh gets its vertices back before the new
			// targets replace the references.
			if (scheduledClip == ScheduledClip.Restore)
			{
				DoRestore();
			}
			scheduledClip = ScheduledClip.Clip;
			clipTransform = clipMeshTransform;
			targetTransform = hairTransform;
			targetMeshFilter = hairTransform.GetComponent<MeshFilter>();
			enabled = true;
		}

		void LateUpdate()
		{
			switch(scheduledClip)
			{
			case ScheduledClip.Clip:
				DoClip();
				scheduledClip = ScheduledClip.None;
				break;
			case ScheduledClip.Restore:
				DoRestore();
				break;
			case ScheduledClip.None:
			default:
				break;
			}
			enabled = false;
		}

		void DoRestore()
		{
			if (targetMesh != null)
			{
				targetMesh.vertices = sourceVertices;
				targetMesh.RecalculateBounds();
			}
			scheduledClip = ScheduledClip.None;
			ResetHair();
		}

		void DoClip()
		{
			if (clipTransform == null || targetMeshFilter == null || targetMeshFilter.mesh == null)
			{
				Debug.LogWarning("Hair clipper reseted(?) but trying to do a clip.");
				clipped = false;
				enabled = false;
				scheduledClip = ScheduledClip.None;
				return;
			}
			
			Vector3 clipNormal = clipTransform.forward;
			
			// The plane should always pass through the scalp
			// Assure that the clip normal points down
			if (clipNormal.y > 0)
			{
				clipNormal *= -1;
			}
			
			Plane clipPlane = new Plane(clipNormal, clipTransform.position);
			
			targetMesh = targetMeshFilter.mesh;
			sourceVertices = targetMesh.vertices;
			targetVertices = new Vector3[sourceVertices.Length];
			targetTransform = targetMeshFilter.transform;
			
			// Push the vertices a tiny bit further away to minimize z fighting
			Vector3 pushBackVector = clipNormal * 0.001f;
			
			for (int i = 0; i < sourceVertices.Length; i++)
			{
				Vector3 source = sourceVertices[i];
				
				Vector3 world = targetTransform.TransformPoint(source);
				bool isOutside = clipPlane.GetSide(world);
				
				// Vertices on the normal's side of the plane (below it) stay; the rest move onto
				// the plane and 0.001 further down. For a normal of (0,-1,0) through y=1.8, a
				// vertex at y=1.9 has distance -0.1 and ends at y=1.799.
				if (!isOutside)
				{
					float diff = clipPlane.GetDistanceToPoint(world);
					world -= clipNormal * diff - pushBackVector;
					targetVertices[i] = targetTransform.InverseTransformPoint(world);
				}
				else
				{
					targetVertices[i] = source;
				}
			}
			
			targetMesh.vertices = targetVertices;
			targetMesh.RecalculateBounds();

			clipped = true;
		}

		public void RestoreMesh()
		{
			scheduledClip = ScheduledClip.Restore;
			enabled = true;
		}

		public void ResetHair()
		{
			// While a restore is pending, DoRestore still needs these references; it clears the
			// flag before calling here.
			if (scheduledClip == ScheduledClip.Restore)
				return;

			targetMeshFilter = null;
			targetMesh = null;
			sourceVertices = null;
			targetVertices = null;
			targetTransform = null;
			clipTransform = null;
			clipped = false;
		}


	}
}
