/*
 * Randomizes a background mist patch once on Awake: its mesh, a cloned material with a dim
 * blue-green tint, rotation, size and position, then puts it on the background layer.
 */
using UnityEngine;

[RequireComponent(typeof(MeshRenderer), typeof(MeshFilter))]
public class Mist : MonoBehaviour {
	public Material[] mistMaterials;

	void Awake() {
		GetComponent<MeshFilter>().sharedMesh = Resources.Load("SimpleMesh") as Mesh;
		// Cloned so that tinting one patch leaves the shared material asset unchanged.
		var material = Instantiate(mistMaterials[RandRange.RandInt(0, mistMaterials.Length)]) as Material;

		// Multiplies red, green and blue, so 0 gives black and 0.75 the brightest tint.
		float shadowColor = RandRange.RandFloat(0, 0.75f);
		material.color = new Color(
			r: RandRange.RandFloat(0, 0.2f) * shadowColor,
			g: RandRange.RandFloat(0.5f, 0.8f) * shadowColor,
			b: RandRange.RandFloat(0.6f, 1) * shadowColor, 
			a: RandRange.RandFloat(0.1f, 0.25f)
		);

		GetComponent<Renderer>().material = material;

		gameObject.SetAngle(RandRange.RandFloat(0, Mathf.PI * 2));
		float scale = 0.75f;
		float mistScale = RandRange.RandFloat(2, 4) * scale;

		gameObject.SetScale(mistScale);

		// Put in random position around the playing area so that gameplay statistics balance out
		float randPosX = RandRange.RandFloat(-1.75f, 1.75f) * scale;
		float randPosY = RandRange.RandFloat(-1.75f, 1.75f) * scale;

		gameObject.SetLogicalPosition(randPosX, randPosY);

		gameObject.SetObjectLayer(ObjectLayer.BACKGROUND);
	}
}
