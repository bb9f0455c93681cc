/*
 * Fades an object's sprite renderers, and a TextMesh or TMP text on a child named "Text", from the
 * first sprite's alpha to zero. Fade records the settings and enables the component; Update waits
 * out the delay, then lerps alpha each frame; reaching the fade time disables the component, and
 * OnDisable sets the final alpha and optionally destroys the object.
 */
using System;
using TMPro;
using UnityEngine;

public class SpriteItemFadeOut : ItemFadeOut
{
    private float origAlpha;
    private SpriteRenderer[] _spriteRenderers;
    private float timer;
    private float fadeTime;
    private TextMesh _textMesh;
    private TMP_Text _textMeshPro;
    private float waitTime;
    private bool destroy;

    internal override void Fade(float time, bool destroy = false, float wait = 0, bool includeChildren = true)
    {
        // An enabled component counts as already fading, so further calls are ignored; the
        // component must be disabled for a fade to start.
        if (enabled)
        {
            return;
        }

        this.destroy = destroy;
        if (includeChildren)
        {
            _spriteRenderers = GetComponentsInChildren<SpriteRenderer>();
        }
        else
        {
            _spriteRenderers = GetComponents<SpriteRenderer>();
        }

        if (_spriteRenderers == null || _spriteRenderers.Length <= 0)
        {
            throw new Exception("No sprite renderer in " + name);
        }
            

        // All renderers fade from this one alpha, whatever their own starting alpha.
        origAlpha = _spriteRenderers[0].color.a;

        Transform tmp = transform.FindChild("Text");

        if (tmp != null)
        {
            _textMesh = tmp.GetComponent<TextMesh>();
            _textMeshPro = tmp.GetComponent<TMP_Text>();
        }

        waitTime = wait;
        fadeTime = time;
        timer = 0;
        enabled = true;
    }

    private void Update()
    {
        if (waitTime > 0)
        {
            waitTime -= Time.deltaTime;
            return;
        }

        timer += Time.deltaTime;

        // A fadeTime of 0 ends the fade on the first frame after the wait.
        if (timer >= fadeTime)
        {
            enabled = false;
            return;
        }

        // Linear fade: with start alpha 1 and a 2 s fade, 0.5 s in gives 0.75.
        float alpha = Mathf.Lerp(origAlpha, 0, timer/fadeTime);

        SetAlpha(alpha);
    }

    internal override void SetAlpha(float alpha)
    {
        if (_spriteRenderers != null)
        {
            for (int i = 0; i < _spriteRenderers.Length; i++)
            {
                SetSpriteAlpha(_spriteRenderers[i], alpha);
            }

            if (_textMesh != null)
            {
                Color textColor = _textMesh.color;
                textColor.a = alpha;
                _textMesh.color = textColor;
            }
            
            if (_textMeshPro != null)
            {
                _textMeshPro.alpha = alpha;
            }
        }
    }

    private void SetSpriteAlpha(SpriteRenderer spriteRenderer, float alpha)
    {
        Color tmp = spriteRenderer.color;
        tmp.a = alpha;
        spriteRenderer.color = tmp;
    }

    private void OnDisable()
    {
        // When disabled before the fade time ran out, the alpha is left as it was and only the
        // timer is reset.
        if (timer < fadeTime)
        {
            timer = 0;
            return;
        }

        float a = 0.0f;
        SetAlpha(a);

       
        if (destroy)
        {
            UnityEngine.Object.Destroy(gameObject);
        }
        else
        {
            enabled = false;
        }

        timer = 0;
    }
}
