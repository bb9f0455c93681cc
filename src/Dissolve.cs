/*
 * Drives a dissolve effect by writing a 0-to-1 _SliceAmount value into the mesh's material
 * property block. Setting dissolving makes Update advance the value over time seconds, and Reset
 * returns it to zero.
 */
using UnityEngine;

public class Dissolve : MonoBehaviour {

    public float time = 1;

    private int sliceAmountID;
    private float value;
    private float speed;
    public bool dissolving { get; set; }
    [SerializeField]
    private MeshRenderer meshRenderer;

    /// <summary>
    /// One block is reused for every value write.
    /// </summary>
    private MaterialPropertyBlock mpb;

    private void Awake()
    {
        // Cache shader properties
        sliceAmountID = Shader.PropertyToID("_SliceAmount");

        // Create material property block
        mpb = new MaterialPropertyBlock();
        
        SetDissolveValue(0.0f);
        // speed is fixed from time when the object wakes: time 1 gives 1 per second, so a full
        // dissolve takes about one second.
        speed = 1 / time;
    }

    public void Reset()
    {
        dissolving = false;
        value = 0.0f;
        SetDissolveValue(0.0f);
    }

    // Update is called once per frame
    void Update()
    {
        if (dissolving)
        {
            value += Time.deltaTime * speed;
            // Reaching 1 ends the animation.
            if (value >= 1.0f)
            {
                dissolving = false;
            }
            else
            {
                SetDissolveValue(value);
            }            
        }
    }

    private void SetDissolveValue(float value)
    {
        mpb.SetFloat(sliceAmountID, value);
        meshRenderer.SetPropertyBlock(mpb);
    }
}
