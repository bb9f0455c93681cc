/*
 * Presents one shop item as a UI card: its icon, its price tag, and overlays for colorable,
 * sold-out and locked states. Each property setter stores its value and updates the visuals at
 * once. Locked takes precedence: while it is set, SoldOut and TooExpensive only record their value
 * and leave the visuals alone. Setting Locked to true also forces a grey visible price tag and
 * disables the button. The button is looked up in Awake, so Awake must have run before Locked is
 * set to true. Two helpers switch the price tag's layout components on or off for the owning list.
 */
using QuateVia.player;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ShopCard : MonoBehaviour
{
    /// <summary>
    /// PRICETAG_DEFAULT_COLOR and PRICETAG_EXPENSIVE_COLOR are public; the other colours are used
    /// only inside this card.
    /// </summary>
    public static readonly Color PRICETAG_DEFAULT_COLOR = Color.white;
    public static readonly Color PRICETAG_EXPENSIVE_COLOR = new Color(.9f, .6f, .6f);
    private static readonly Color PRICETAG_LOCKED_COLOR = new Color(.4f, .4f, .4f);
    private static readonly Color LOCKED_TINT_COLOR = new Color(1f, 1f, 1f, 1f);
    private static readonly Color SOLD_OUT_TINT_COLOR = new Color(.3f, .3f, .3f, .5f);

    private Card card;
    [SerializeField]
    private Image itemIcon;
    [SerializeField]
    private GameObject soldOutTag;
    [SerializeField]
    private GameObject lockedImage;
    [SerializeField]
    private Image priceTagImage;
    [SerializeField]
    private PriceTag priceTag;
    [SerializeField]
    private Image colorableTag;
    public Button button { get; private set; }

    public Card Card
    {
        get { return card; }
        set
        {
            card = value;
            // A null card clears the sprite and skips the colour and detail passes, which need the
            // card's GameObject.
            itemIcon.sprite = ((value != null) ? value.picture : null);
            if (value != null)
            {
                CardIconColor.ApplyColor(itemIcon, value.gameObject);
                CardIconDetail.ApplyDetailSprite(itemIcon, value.gameObject);
            }
        }
    }

    public bool Colorable
    {
        get { return colorableTag.gameObject.activeSelf; }
        set { colorableTag.gameObject.SetActive(value); }
    }

    /// <summary>
    /// The price starts at 0, and Awake pushes it to the tag, so a fresh card shows silver "0" with
    /// the gold part hidden.
    /// </summary>
    private int _price = 0;
    public int Price {
        get { return _price; }
        set {
            _price = value;
            priceTag.Price = value;
        }
    }

    private bool _soldOut;
    public bool SoldOut {
        get { return _soldOut; }
        set {
            // The early-out compares against the stored flag. Because it starts false, setting
            // SoldOut to false on a new card changes nothing on screen.
            if (_soldOut != value) {
                _soldOut = value;

                // A locked card keeps the locked visuals. The sold-out state is stored but not
                // shown.
                if (!Locked) {
                    soldOutTag.SetActive(value);
                    priceTagImage.gameObject.SetActive(!value);
                    itemIcon.color = (value) ? SOLD_OUT_TINT_COLOR : Color.white;
                }
            }
        }
    }

    private bool _locked;
    public bool Locked {
        get { return _locked; }
        set {
            if (_locked != value) {
                _locked = value;
                lockedImage.SetActive(value);

                // Turning the lock on hides any sold-out tag, restores the price tag and greys it,
                // and makes the card unclickable. Turning it off only hides the lock image.
                if (value) {
                    soldOutTag.SetActive(false);
                    priceTagImage.gameObject.SetActive(true);
                    priceTagImage.color = PRICETAG_LOCKED_COLOR;
                    itemIcon.color = LOCKED_TINT_COLOR;
                    button.interactable = false;
                }
            }
        }
    }

    private bool _tooExpensive;
    public bool TooExpensive {
        get { return _tooExpensive; }
        set {
            if (_tooExpensive != value) {
                _tooExpensive = value;

                // For example, a price of 300 against 200 coins gives the reddish expensive
                // colour. A locked card keeps its grey tag.
                if (!Locked)
                    priceTagImage.color = (!value) ? PRICETAG_DEFAULT_COLOR : PRICETAG_EXPENSIVE_COLOR;
            }
        }
    }

    void Awake()
    {
       Price = _price;
       // GetComponentInChildren also checks this GameObject itself, and takes the first Button it
       // finds.
       button = GetComponentInChildren<Button>();
    }

    /// <summary>
    /// Enables or disables the ContentSizeFitter of the price tag.
    /// </summary>
    internal void SetContentSizeFitterEnabled(bool value)
    {
        priceTag.GetComponent<ContentSizeFitter>().enabled = value;
    }

    internal void SetLayoutsEnabled(bool value)
    {
        priceTag.GetComponent<HorizontalLayoutGroup>().enabled = value;
        // The list overload clears tmpList before filling it. It also picks up a LayoutElement on
        // the price tag's own GameObject.
        priceTag.GetComponentsInChildren<LayoutElement>(tmpList);

        for (int i = 0; i < tmpList.Count; i++)
        {
            var le = tmpList[i];
            le.enabled = value;
        }

        // Clearing the list afterwards keeps the shared static buffer from holding references
        // between calls.
        tmpList.Clear();
    }

    /// <summary>
    /// A single buffer shared by every card, reused to avoid allocating a list on each call.
    /// </summary>
    private static List<LayoutElement> tmpList = new List<LayoutElement>();
}
