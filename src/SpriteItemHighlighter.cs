/*
 * Swaps the sprite on its GameObject's SpriteRenderer in response to mouse events: the base sprite
 * at rest, the highlight sprite on hover, the pressed sprite while the button is held, and the
 * disabled sprite when the component is turned off. Awake requires the base and highlight sprites
 * and subscribes to down and up events only when a pressed sprite exists. Each handler acts only
 * while the component is enabled and MonitorMouseEvents is true.
 */
using System;
using UnityEngine;
using QuateVia.game;

[DisallowMultipleComponent]
public class SpriteItemHighlighter : ItemHighlighter
{
    // When set as true, the sprite renderer's sprite will change to the disabled sprite 
    // ...instead of remaining the "base" sprite only if the sprite was the "base" sprite.
    // Use this if you don't want your sprite to remain the "hover-over" sprite when it becomes disabled.
    public bool alwaysChangeToDisabled = false;

    public Sprite baseSprite;
    public Sprite highlightSprite;
    public Sprite pressedSprite;
    public Sprite disabledSprite;

    private SpriteRenderer _spriteRenderer;

    private bool _monitorMouseEvents = true;
    public bool MonitorMouseEvents
    {
        get
        {
            return _monitorMouseEvents;
        }
        set
        {
            _monitorMouseEvents = value;

            // Turning monitoring off snaps the sprite out of its hover or pressed look: to the
            // base sprite if enabled, otherwise to disabledSprite, which can be null.
            if (!value)
            {
                _spriteRenderer.sprite = base.enabled ? baseSprite : disabledSprite;
            }
        }
    }

    private void Awake()
    {
        if (baseSprite == null)
        {
            throw new Exception("No base sprite for SpriteItemHighlighter of GameObject " + base.gameObject.name);
        }
        else if (highlightSprite == null)
        {
            throw new Exception("No highlight sprite for SpriteItemHighlighter of GameObject " + base.gameObject.name);
        }

        _spriteRenderer = base.gameObject.GetComponent<SpriteRenderer>();

        base.gameObject.AddEventListener<MouseEnterEvent>(HandleMouseEnter);
        base.gameObject.AddEventListener<MouseExitEvent>(HandleMouseExit);
        if (pressedSprite != null)
        {
            base.gameObject.AddEventListener<MouseDownEvent>(HandleMouseDown);
            base.gameObject.AddEventListener<MouseUpEvent>(HandleMouseUp);
        }

        // Registers this component as the clickable handler for its GameObject.
        EventDispatcher.RegisterClickableItemComponent(base.gameObject, this);
    }

    private void OnEnable()
    {
        _spriteRenderer.sprite = baseSprite;
    }

    private void OnDisable()
    {
        if (disabledSprite != null)
        {
            // Example: when the object is disabled while hovered and alwaysChangeToDisabled is
            // false, the highlight sprite stays, because only the base sprite is replaced.
            if (alwaysChangeToDisabled || _spriteRenderer.sprite == baseSprite)
            {
                _spriteRenderer.sprite = disabledSprite;
            }
        }        
    }

    private void HandleMouseEnter(MouseEvent e)
    {
        if (base.enabled && MonitorMouseEvents)
        {
            // Entering with the button already held shows the pressed sprite straight away.
            if (pressedSprite != null && e.isPressed)
                _spriteRenderer.sprite = pressedSprite;
            else
                _spriteRenderer.sprite = highlightSprite;
        }
            
    }

    private void HandleMouseExit(MouseEvent e)
    {
        if (base.enabled && MonitorMouseEvents)
        {
            _spriteRenderer.sprite = baseSprite;
        }
    }

    private void HandleMouseDown(MouseEvent e)
    {
        if (base.enabled && MonitorMouseEvents && pressedSprite != null)
        {
            _spriteRenderer.sprite = pressedSprite;
        }
    }

    private void HandleMouseUp(MouseEvent e)
    {
        // Releasing reverts to the highlight sprite only if the pressed sprite is still shown;
        // after an exit has set the base sprite, it stays base.
        if (base.enabled && MonitorMouseEvents && _spriteRenderer.sprite == pressedSprite)
        {
            _spriteRenderer.sprite = highlightSprite;
        }
    }
}
