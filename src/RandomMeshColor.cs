/*
 * Tints every vertex of this object's mesh with one palette color picked in Start; the setter only
 * rebuilds vertex colors when the value changes.
 */
using UnityEngine;
using QuateVia;

public class RandomMeshColor : MonoBehaviour
{
	private Color32 _color32;
	public Color32 color32
	{
		get { return _color32; }
		set
		{
			// Important to do this check to avoid infinite recursion
			if (value.Equals(_color32))
				return;
			_color32 = value;
			SetMeshColor();
		}
	}

	void SetMeshColor()
	{
		MeshFilter filter = GetComponent<MeshFilter>();
		Mesh mesh = filter.mesh;
		// mesh.colors32 needs exactly one entry per vertex, so the array is sized to vertexCount.
		Color32[] colors = new Color32[mesh.vertexCount];
		for (int i = 0; i < mesh.vertexCount; i++)
		{
			colors[i] = _color32;
		}
		mesh.colors32 = colors;
	}

	void Start()
	{
		color32 = (Color32)QuateVia.ingame.RandomItemColors.GetNiceRandomColor ();
	}
}
