/*
 * Shows one inventory slot in the UI: the card's picture, a stack count, an equipped marker and a
 * background tint that depends on the card's category. Setting Card, CardCount or CardEquipped
 * updates the matching UI objects straight away, so callers only assign values. InitItem resets a
 * slot for a new card and stores the shared TooltipPanel. Pointer enter and exit then show or hide
 * that panel for this slot.
 */
namespace QuateVia
{
    using adaptation;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    public class InventoryItem : MonoBehaviour, IPointerExitHandler, IPointerEnterHandler
    {
        /// <summary>
        /// Background tints picked by card category; wearable cards switch between the first two
        /// depending on whether they are equipped.
        /// </summary>
        public Color wearableColor = Color.white,
                     equippedColor = Color.white,
                     levelCardColor = Color.white,
                     mapCardColor = Color.white,
                     usableCardColor = Color.white;

        [SerializeField] private Card card;

        [SerializeField] private int cardCount;

        [SerializeField] private GameObject cardCountObj;

        [SerializeField] private TMPro.TextMeshProUGUI cardCountText;
        [SerializeField] private GameObject cardEquippedObj;

        [SerializeField] private Image cardPicture;
        [SerializeField] private Image colorableTag;
        [SerializeField] private Image cardBackground;

        private TooltipPanel tooltip;

        private RectTransform rectTr;

        private bool cardEquipped;

        /// <summary>
        /// The count label is only shown for stacks larger than one, so a count of 0 or 1 hides it
        /// and leaves the old text in place.
        /// </summary>
        public int CardCount
        {
            get => cardCount;
            set
            {
                cardCount = value;
                if (value > 1) cardCountText.text = value.ToString();

                if (cardCountObj != null) cardCountObj.SetActive(value > 1);
            }
        }

        public bool Colorable
        {
            get => colorableTag.gameObject.activeSelf;
            set => colorableTag.gameObject.SetActive(value);
        }

        /// <summary>
        /// Only wearable cards change their background when equipped; other categories keep their
        /// category colour.
        /// </summary>
        public bool CardEquipped
        {
            get => cardEquipped;
            set
            {
                cardEquipped = value;
                cardEquippedObj.SetActive(value);

                if (card != null && card.Category == CardCategory.WEARABLE) SetWearableColor();
            }
        }

        private void SetWearableColor()
        {
            if (cardEquipped)
                cardBackground.color = equippedColor;
            else
                cardBackground.color = wearableColor;
        }

        public Card Card
        {
            get => card;
            // A null card clears the picture and renames the object to "(Invalid card)", but keeps
            // the previous background colour. Categories not listed in the switch also keep it.
            set
            {
                card = value;
                var img = (card != null) ? card.picture : null;
                cardPicture.sprite = img;
                name = (card != null) ? card.name : "(Invalid card)";

                if (card == null) return;

                switch (Card.Category)
                {
                    case CardCategory.WEARABLE:
                        SetWearableColor();
                        break;
                    case CardCategory.MAP:
                        cardBackground.color = mapCardColor;
                        break;
                    case CardCategory.INGAME:
                        cardBackground.color = levelCardColor;
                        break;
                    case CardCategory.INVENTORY:
                        cardBackground.color = usableCardColor;
                        break;
                }
            }
        }

        /// <summary>
        /// Runs the setters once so the serialized count and the cleared equipped state are
        /// reflected in the UI before first use.
        /// </summary>
        private void Awake()
        {
            rectTr = GetComponent<RectTransform>();
            CardCount = cardCount;
            CardEquipped = false;
        }

        /// <summary>
        /// Hides the shared tooltip so it does not stay open for a slot that is no longer active.
        /// </summary>
        private void OnDisable()
        {
            HideTooltip();
        }

        internal void UpdateColors()
        {
            CardIconColor.ApplyColor(cardPicture, gameObject);
            CardIconDetail.ApplyDetailSprite(cardPicture, gameObject);
        }

        /// <summary>
        /// The card must be assigned before the colour and detail helpers run, because they read
        /// the picture that the Card setter has just placed.
        /// </summary>
        public void InitItem(Card card, TooltipPanel tooltip)
        {
            Card = card;
            CardCount = 1;
            CardEquipped = false;
            CardIconColor.ApplyColor(cardPicture, cardPicture.gameObject);
            CardIconDetail.ApplyDetailSprite(cardPicture, cardPicture.gameObject);
            this.tooltip = tooltip;
        }

        public void ShowTooltip()
        {
            if (tooltip != null) tooltip.ShowItemTooltip(rectTr, this);
        }

        /// <summary>
        /// TooltipPanel treats a null target as a request to hide itself.
        /// </summary>
        public void HideTooltip()
        {
            if (tooltip != null)
                tooltip.ShowItemTooltip(null, null);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            ShowTooltip();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            HideTooltip();
        }
    }
}
