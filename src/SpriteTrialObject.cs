/*
 * A trial item drawn with two sprite renderers: the one on this object is the back body, and an
 * optional child named "Image" shows the item's picture. Colours are kept in fields, and
 * UpdateColors pushes them to the renderers whenever a colour, a sprite, the disabled flag or the
 * greyout flag changes. Activate and Disable flip IsDisabled, which also drives the highlighter.
 * ResetTrialObject returns a pooled object to a blank white state before reuse.
 */
using System.Collections;
using UnityEngine;
using QuateVia.adaptation;
using Prime31.GoKitLite;

// Should only be used with the SpriteItemFactory
[RequireComponent(typeof(SpriteRenderer))]
public class SpriteTrialObject : TrialObject
{
    private SpriteRenderer m_frontSpriteRenderer;
    private SpriteRenderer m_backSpriteRenderer;
    private ItemFadeOut m_fader;
    private ItemHighlighter m_highlighter;
    private SpriteItemHighlighter m_spriteHighlighter;

    [Header("SpriteTrialObject")]
    public Sprite baseSprite;

    private Color _backColor;
    public Color BackSpriteColor
    {
        get
        {
            return _backColor;
        }
        set
        {
            _backColor = value;
            UpdateColors();
        }
    }

    private Color _frontColor;
    public Color FrontSpriteColor
    {
        get
        {
            return _frontColor;
        }
        set
        {
            _frontColor = value;
            UpdateColors();
        }
    }

    private bool disabled;
    public bool IsDisabled
    {
        get
        {
            return disabled;
        }
        set
        {
            disabled = value;
            // Both checks must pass, so only a SpriteItemHighlighter is switched. Mouse tracking
            // follows whether the item is ACTIVE, and the highlighter is off while disabled.
            if (m_highlighter && m_spriteHighlighter != null)
            {
                m_spriteHighlighter.MonitorMouseEvents = (ItemState == TrialItemState.ACTIVE);
                m_highlighter.enabled = !value;
            }
            UpdateColors();
        }
    }

    private bool _ignoreDisabledGreyout;
    public bool IgnoreDisabledGreyout
    {
        get
        {
            return _ignoreDisabledGreyout;
        }
        set
        {
            _ignoreDisabledGreyout = value;
            UpdateColors();
        }
    }

    public override TrialItem Item
    {
        get
        {
            return base.Item;
        }

        set
        {
            base.Item = value;

            Sprite itemImage = null;
            if (value != null && !string.IsNullOrEmpty(value.Image))
            {
                // The picture comes from ResourceList by name; a null item or an empty image name
                // clears the front sprite.
                itemImage = QuateVia.ResourceList.Instance.GetSprite(value.Image);
            }
            FrontSprite = itemImage;
        }
    }

	// the visible image of the item (changed only on recycling)
    // property is set to active/inactive according to null check
    public Sprite FrontSprite
    {
        get
        {
            return (m_frontSpriteRenderer != null) ? m_frontSpriteRenderer.sprite : null;
        }

        set
        {
            if (m_frontSpriteRenderer != null)
            {
                m_frontSpriteRenderer.sprite = value;
                // The child object is hidden whenever there is no sprite.
                m_frontSpriteRenderer.gameObject.SetActive(value != null);
                UpdateColors();
            }
            
        }
    }
	
	// Does not denote the back of the item visuals, but instead the colored bottom that determines the click clickable bounds of the object
    public Sprite BackSprite
    {
        get
        {
            // RequireComponent keeps a SpriteRenderer on this object, so after Awake this renderer
            // is available.
            return m_backSpriteRenderer.sprite;
        }
        set
        {
            if (m_backSpriteRenderer != null)
            {
                m_backSpriteRenderer.sprite = value;
                UpdateColors();
            }
        }
    }

    protected override void Awake()
    {
        base.Awake();

        m_backSpriteRenderer = GetComponent<SpriteRenderer>();
        m_fader = GetComponent<ItemFadeOut>();

        m_highlighter = GetComponent<ItemHighlighter>();
        m_spriteHighlighter = m_highlighter as SpriteItemHighlighter;

        // Only a direct child named "Image" is used; without one, the front sprite setters do
        // nothing.
        Transform frontSpriteTransform = transform.FindChild("Image");
        if (frontSpriteTransform != null)
        {
            m_frontSpriteRenderer = frontSpriteTransform.GetComponent<SpriteRenderer>();
        }

        // The fields start from the renderers' own colours, so the first UpdateColors keeps the
        // colours already on the renderers.
        _backColor = m_backSpriteRenderer != null ? m_backSpriteRenderer.color : Color.clear;
        _frontColor = m_frontSpriteRenderer != null ? m_frontSpriteRenderer.color : Color.clear;
    }

    #region BaseTrialObject
    public override IEnumerator Fade()
    {
        // Shrinks the item to zero scale over one second with a back-ease-in curve, then yields
        // each frame until the tween ends.
        int scaleTweenId = GoKitLite.instance.scaleTo(transform, 1.0f, Vector3.zero).setEaseFunction(GoKitLiteEasing.Back.EaseIn).getId();

        while (GoKitLite.instance.isTweenActive(scaleTweenId))
        {
            yield return null;
        }
    }

    protected override void Disable()
    {
        // IsDisabled is set before the base call, so greyout and the highlighter switch-off happen
        // as part of disabling.
        IsDisabled = true;
        base.Disable();
    }

    #endregion BaseTrialObject

    private void UpdateColors()
    {
        if (m_backSpriteRenderer != null)
        {
            Color bgColor = _backColor;
            if (IsDisabled && !IgnoreDisabledGreyout)
            {
                // Example: a white back colour (1, 1, 1, 1) becomes (0.8, 0.8, 0.8, 1); alpha is
                // kept.
                bgColor = new Color(_backColor.r * 0.8f, _backColor.g * 0.8f, _backColor.b * 0.8f, _backColor.a);
            }
            m_backSpriteRenderer.color = bgColor;
        }
        if (m_frontSpriteRenderer != null)
        {
            // The front picture is never greyed out.
            m_frontSpriteRenderer.color = _frontColor;
        }
    }

    protected override void Activate()
    {
        IsDisabled = false;
        base.Activate();
    }

    #region ResetObject

    public override void ResetTrialObject()
    {
        if (m_fader != null)
        {
            m_fader.SetAlpha(1.0f);
            m_fader.enabled = false;
        }
        gameObject.StopPulseAnimation();
        transform.localScale = Vector3.one;
        gameObject.RemoveEventListeners<QuateVia.game.MouseClickedEvent>();
        // Assigning null runs the Item setter, which clears the front sprite.
        Item = null;
        if (baseSprite != null)
        {
            BackSprite = baseSprite;
        }
        // These fields are written directly, so the renderers pick up the white colour at the next
        // UpdateColors, such as the IsDisabled write in Activate.
        _backColor = Color.white;
        _ignoreDisabledGreyout = false;
        if (text != null)
        {
            // The text is made fully opaque again, because a pooled object may have been faded.
            Color textColor = text.color;
            textColor.a = 1.0f;
            text.color = textColor;
            text.text = string.Empty;
        }
        base.ResetTrialObject();
    }

    #endregion ResetObject
}
