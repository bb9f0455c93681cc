using QuateVia.avatar;
using UnityEngine;

public class HairClipperTest : MonoBehaviour
{
    public Transform clipMesh;
    public Transform targetMesh;

    void Start()
    {
        HairClipper clipper = new HairClipper();
        clipper.ClipMesh(clipMesh, targetMesh);
    }

}
