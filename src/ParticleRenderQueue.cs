/*
 * Sets this particle system's renderer material to the configured render queue on wake.
 */
using UnityEngine;

public class ParticleRenderQueue : MonoBehaviour {
    public int renderQueue = 3000;

    private void Awake()
    {
        GetComponent<ParticleSystem>().GetComponent<Renderer>().material.renderQueue = renderQueue;
    }
}
