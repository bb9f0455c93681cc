/*
 * A trial item built from UI components. Awake finds the text and selectable among the children
 * and remembers the starting background colour. The state hooks switch only the selectable's
 * interactivity, and a reset restores that background colour and clears the picture.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UITrialObject : BaseTrialObject
{
    [Header("UITrialObject")]
    public Image itemImage;
    public Image itemBackground;
    /// <summary>
    /// Captured in Awake so ResetTrialObject can restore the background after it has been
    /// recoloured.
    /// </summary>
    private Color bgColor;

    public Selectable selectable;

    private void Awake()
    {
        if (text == null)
        {
            text = GetComponentInChildren<TextMeshProUGUI>();

        }
        if (selectable == null)
        {
            // GetComponentInChildren also checks this object itself, and by default it finds only
            // active components.
            selectable = GetComponentInChildren<Selectable>();
        }
        if (itemBackground != null)
        {
            bgColor = itemBackground.color;
        }
    }

    #region BaseTrialObject

    public override bool TextEnabled
    {
        get
        {
            if (text != null)
            {
                return text.gameObject.activeSelf;
            }
            return false;
        }
        set
        {
            if (text != null)
            {
                text.gameObject.SetActive(value);
            }
        }
    }

    protected override void Activate()
    {
        // Sometimes we removed it from the scene (SpriteCounter)
        gameObject.SetActive(true);
        if (selectable != null)
        {
            selectable.interactable = true;
        }
    }

    protected override void Deactivate()
    {
        if (selectable != null)
        {
            selectable.interactable = false;
        }
        base.Deactivate();
    }

    protected override void Disable()
    {
        if (selectable != null)
        {
            // Unlike Deactivate, this does not call the base method; the item stays visible and
            // only stops taking input.
            selectable.interactable = false;
        }
    }
    #endregion BaseTrialObject

    #region ResetObject

    public override void ResetTrialObject()
    {
        base.ResetTrialObject();
        if (itemBackground != null)
        {
            itemBackground.color = bgColor;
        }
        if (itemImage != null)
        {
            itemImage.sprite = null;
        }
    }

    #endregion ResetObject

    public override bool IsFadeSupported()
    {
        // Don't use animated visual cues that alter the scale or position of the item as
        // this is a UI item.
        return false;
    }
}
