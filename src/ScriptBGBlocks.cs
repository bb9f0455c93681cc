/*
 * After MoveTextureUp is called, eases the texture's vertical offset from 1 to 0 over the given
 * time, keeping its horizontal offset.
 */
using UnityEngine;

public class ScriptBGBlocks : MonoBehaviour {
    private bool moved;

    private float movementStarted = -10;
    private float movementDuration = 1;

    private Renderer _renderer;

    private void Awake()
    {
        _renderer = GetComponent<Renderer>();
    }

    void Update () {	
		if (moved)
        {
            // SmoothStep clamps its input, so once the duration has passed the offset stays at 0.
            _renderer.material.mainTextureOffset = new Vector2(_renderer.material.mainTextureOffset.x, Mathf.SmoothStep(1, 0, (Time.time - movementStarted) / movementDuration));
        }
	}

    public void MoveTextureUp(float time)
    {
        moved = true;
        movementStarted = Time.time;
        movementDuration = time;
    }
}
