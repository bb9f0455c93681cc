/*
 * On start, adds a HairClipper to this object and calls ClipMesh with clipMesh and targetMesh.
 */
using QuateVia.avatar;
using UnityEngine;

public class HairClipperTest : MonoBehaviour
{
    public Transform clipMesh;
    public Transform targetMesh;

    void Start()
    {
        HairClipper clipper = gameObject.AddComponent<HairClipper>();
        clipper.ClipMesh(clipMesh, targetMesh);
    }

}
