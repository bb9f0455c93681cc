/*
 * Scrolls the mesh's texture coordinates by waterSpeed per second every frame to make flowing
 * water, keeping one UV copy and writing it back each time.
 */
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
public class MovingWater : MonoBehaviour {
    public Vector2 waterSpeed = Vector2.right;

    private Vector2[] uvs;
    private Mesh mesh;

    void Awake() {
        MeshFilter mf = GetComponent<MeshFilter>();
        mesh = mf.mesh;
        uvs = mf.mesh.uv;
    }

    void Update() {
        for (int i = 0; i < uvs.Length; ++i) {
            uvs[i] += waterSpeed * Time.deltaTime;
        }

        mesh.uv = uvs;
    }
}
