/*
 * Sets render queues on this object's shared materials once at Start, so the change reaches every
 * renderer using those materials.
 */
using UnityEngine;

[RequireComponent(typeof(Renderer))]
[AddComponentMenu("Effects/SetRenderQueue")]
public class SetRenderQueue : MonoBehaviour
{
    public int[] queues;
    public int queue = 1;

    protected void Start()
    {
        Renderer r = GetComponent<Renderer>();
        if (!r || !r.sharedMaterial || queues == null)
            return;

        r.sharedMaterial.renderQueue = queue;
        // queues[i] goes to material i up to the shorter length; element 0 is the sharedMaterial,
        // so a non-empty queues overrides queue.
        for (int i = 0; i < queues.Length && i < r.sharedMaterials.Length; i++)
        {
            r.sharedMaterials[i].renderQueue = queues[i];
        }
    }
}
