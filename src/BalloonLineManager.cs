/*
 * Sets up the line-drawing canvas once on the main camera in world space with 2D drawing. Then it
 * hands out two-point lines of width 5 that share the material and the Default layer.
 */
using System.Collections.Generic;
using UnityEngine;
using Vectrosity;

public class BalloonLineManager : MonoBehaviour {
	[SerializeField]
	private Material material;
	private int layer;

	private void Start () {
		VectorLine.SetCanvasCamera(Camera.main);
		VectorLine.canvas.renderMode = RenderMode.WorldSpace;
		layer = LayerMask.NameToLayer("Default");
		VectorManager.useDraw3D = false;
	}

	internal VectorLine GetLine(GameObject parent) {
		return new VectorLine("BalloonLine", new List<Vector3>() { Vector3.zero, Vector3.zero }, 5) { material = material, layer = layer };
	}
}
