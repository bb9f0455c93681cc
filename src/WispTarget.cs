/*
 * Holds hover data for a wisp; when it is selected in the editor, it draws the maximum hover
 * radius as a yellow sphere.
 */
using UnityEngine;

public class WispTarget : MonoBehaviour
{
	public Vector3 positionOffset;
	public float wispHoverMinDistance 	= 0.2f;
	public float wispHoverMaxDistance 	= 0.25f;
	private void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.yellow;
		Gizmos.DrawWireSphere(transform.position + positionOffset, wispHoverMaxDistance);
	}
}
