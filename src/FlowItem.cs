/*
 * Shows one clickable flow item: a sprite from the selected type that spins slowly and switches to
 * its highlighted version while the mouse is over it and the item is clickable. Update watches the
 * EventDispatcher found in Start and greys the label while clicking is off. Start runs before the
 * first Update, and it sets that dispatcher and the label colour that Update later restores.
 */
using QuateVia.game;
using TMPro;
using UnityEngine;
using Random = UnityEngine.Random;

// ReSharper disable once CheckNamespace

public class FlowItem : MonoBehaviour
{
    public SpriteRenderer graphicObject;
    [SerializeField] private TMP_Text text;
    [SerializeField] private Color disabledTextColor = Color.gray;
    private EventDispatcher eventDispatcher;
    
    public FlowItemType[] flowItemTypes;
    public float rotationSpeed;
    public int selectedFlowItemIndex;
    
    
    private bool clickable;
    private Color clickableColor;
    /// <summary>
    /// Null when the index is out of range; UpdateSprite needs both this and the type's
    /// SelectedSprite to be non-null.
    /// </summary>
    public FlowItemType SelectedFlowItemType
        => selectedFlowItemIndex >= 0 && selectedFlowItemIndex < flowItemTypes.Length
        ? flowItemTypes[selectedFlowItemIndex] : null;

    [System.Serializable]
    public class FlowItemType
    {
        public int selectedSpriteIndex = 0;
        public FlowItemSprite[] sprites;
        public FlowItemSprite SelectedSprite
            => selectedSpriteIndex >= 0 && selectedSpriteIndex < sprites.Length
            ? sprites[selectedSpriteIndex] : null;

        public FlowItemSprite RandomizeSprite()
        {
            selectedSpriteIndex = RandRange.RandInt(0, sprites.Length);
            return SelectedSprite;
        }

        [System.Serializable]
        public class FlowItemSprite
        {
            public Sprite normal;
            public Sprite highlighted;
        }
    }

    protected internal void UpdateSprite(bool isHighlighted = false)
    {
        var s = SelectedFlowItemType.SelectedSprite;
        graphicObject.sprite = isHighlighted ? s.highlighted : s.normal;
    }

    private void Update()
    {
        // Acts only when clickability changes, swapping the label between its scene colour and
        // disabledTextColor.
        if (eventDispatcher.IsClickable() != clickable)
        {
            clickable = eventDispatcher.IsClickable();
            text.color = clickable ? clickableColor : disabledTextColor;
        }

        if (rotationSpeed != 0)
            graphicObject.transform.Rotate(Vector3.forward, rotationSpeed * Time.deltaTime);
    }

    private void Start()
    {
        UpdateSprite();

        // Random turn, a size within 10% either way of the current scale, and a spin of up to 10
        // degrees per second in either direction.
        graphicObject.gameObject.SetAngle(RandRange.RandFloat(0f, Mathf.PI * 2f));
        graphicObject.gameObject.SetScale(graphicObject.transform.localScale.x * RandRange.RandFloat(0.9f, 1.1f));

        rotationSpeed = RandRange.RandFloat(-10f, 10f);
        gameObject.AddEventListener<MouseEnterEvent>(HandleMouseEnter);
        gameObject.AddEventListener<MouseExitEvent>(HandleMouseExit);

        clickableColor = text.color;
        eventDispatcher = GetComponent<EventDispatcher>();
    }

    private void HandleMouseEnter(MouseEvent e)
    {
        // Hover highlighting only applies while the item can be clicked.
        if (gameObject.IsClickable())
            UpdateSprite(true); 
    }

    private void HandleMouseExit(MouseEvent e) 
    { 
        if (gameObject.IsClickable())
            UpdateSprite(); 
    }
}
