/*
 * Fades every UI Graphic on the object, with or without its children, from the first graphic's
 * alpha down to zero after an optional wait. Fade starts the run and enables the component, and
 * Update lowers the alpha each frame. When the time is up, Update disables the component, and
 * OnDisable then sets the alpha to zero and, if asked, destroys the object.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Fades a UI trial item (its graphics) out.
/// </summary>
public class GUIFadeOut : ItemFadeOut
{
    private float origAlpha;
    private Graphic[] _graphics;
    private float alpha = 1f;
    private float timer;
    private float fadeTime;
    private float waitTime;
    private bool destroy;
    private bool fading;

    public float Alpha
    {
        get { return alpha; }
        set { SetAlpha(value); }
    }

    internal override void Fade(float time, bool destroy = false, float wait = 0, bool includeChildren = true)
    {
        // A Fade call during a running fade is ignored, and the first call's time, wait and
        // destroy flag stay.
        if (fading)
        {
            return;
        }

        this.destroy = destroy;
        if (includeChildren)
        {
            _graphics = GetComponentsInChildren<Graphic>();
        }
        else
        {
            _graphics = GetComponents<Graphic>();
        }

        origAlpha = _graphics.Length > 0 ? _graphics[0].color.a : alpha;

        waitTime = wait;
        fadeTime = time;
        timer = 0;
        fading = true;
        enabled = true;
    }

    private void Update()
    {
        if (!fading)
        {
            enabled = false;
            return;
        }

        if (waitTime > 0)
        {
            waitTime -= Time.deltaTime;
            return;
        }

        timer += Time.deltaTime;

        if (timer >= fadeTime)
        {
            enabled = false;
            return;
        }

        // Example: origAlpha 0.8 and fadeTime 2 give alpha 0.4 one second after the wait.
        SetAlpha(Mathf.Lerp(origAlpha, 0, timer / fadeTime));
    }

    internal override void SetAlpha(float alpha)
    {
        this.alpha = alpha;

        if (_graphics == null)
        {
            // Without an earlier Fade, the graphics are collected here once, inactive ones
            // included.
            _graphics = GetComponentsInChildren<Graphic>(true);
        }

        for (int i = 0; i < _graphics.Length; i++)
        {
            Color color = _graphics[i].color;
            color.a = alpha;
            _graphics[i].color = color;
        }
    }

    private void OnDisable()
    {
        // Disabling when no fade runs, including Update's own shutdown, leaves the alpha as it is.
        if (!fading)
        {
            return;
        }

        fading = false;
        SetAlpha(0f);

        if (destroy)
        {
            Object.Destroy(gameObject);
        }

        timer = 0;
    }
}
