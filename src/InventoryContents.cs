using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using QuateVia.game;
using QuateVia.avatar;
using QuateVia;

[RequireComponent(typeof(GridLayoutGroup))]
public class InventoryContents : UIBehaviour
{
    public delegate void InventoryChangedHandler(List<InventoryItem> cards);
    public delegate void InventoryItemClicked(InventoryItem item);

    public event InventoryChangedHandler InventoryChangedListeners;
    public event InventoryItemClicked InventoryItemClickedListeners;
    public GameObject itemPrefab;

    /// <summary>
    /// Panel that displays card details
    /// </summary>
    public TooltipPanel tooltipPanel;

    /// <summary>
    /// Color for wearable cards
    /// </summary>
    public Color wearableColor = Color.white;

    /// <summary>
    /// Color for equipped wearable cards
    /// </summary>
    public Color equippedColor = Color.white;

    /// <summary>
    /// Color for normal level cards
    /// </summary>
    public Color levelCardColor = Color.white;
    /// <summary>
    /// Color for map cards
    /// </summary>
    public Color mapCardColor = Color.white;
    /// <summary>
    /// Color for usable cards
    /// </summary>
    public Color usableCardColor = Color.white;
    public List<InventoryItem> currentItems { get; private set; }
    private GridLayoutGroup layout;
    private int layoutRows;
    private RectTransform rectTr;
    private RectTransform parentTr;
    private Canvas parentCanvas;
    public RectTransform spacerPanel;
    private List<CardInfo> _cards;

    public List<CardInfo> InventoryCards
    {
        // Setting the list repopulates the grid at once.
        get { return _cards; } set
        {
            _cards = value;
            Populate(value);
        }
    }

    protected override void Awake()
    {
        base.Awake();
        if (layout == null)
        {
            layout = GetComponent<GridLayoutGroup>();
        }
        // The inspector row count is the base. Resizing may raise the grid to one row more than
        // this.
        layoutRows = layout.constraintCount;
    }

    /// <summary>
    /// Cells are square and sized so the rows fill the parent height, less padding, spacing and the
    /// spacer panel.
    /// </summary>
    protected override void OnRectTransformDimensionsChange()
    {
        base.OnRectTransformDimensionsChange();

        if (rectTr == null)
        {
            rectTr = GetComponent<RectTransform>();
            parentTr = rectTr.parent as RectTransform;
        }

        if (layout == null)
        {
            layout = GetComponent<GridLayoutGroup>();
        }

        if (parentCanvas == null)
        {
            parentCanvas = GetComponentInParent<Canvas>();
        }

        //Size of the grid element
        float length = layout.cellSize.x;

        //If the cell becomes too large, increase the number of rows
        bool singleRowFound = false;
        // Runs at most twice. The second pass only follows a raise above the base, and then the
        // size check is skipped.
        do
        {
            float parentBoundsHeight = parentTr.rect.height;
            parentBoundsHeight -= layout.padding.top;
            parentBoundsHeight -= layout.padding.bottom;
            parentBoundsHeight -= ((layout.constraintCount - 1) * layout.spacing.y);
            if (spacerPanel != null)
            {
                parentBoundsHeight -= spacerPanel.rect.height;
            }

            length = parentBoundsHeight / layout.constraintCount;

            singleRowFound = true;
            if (parentCanvas != null && layout.constraintCount == layoutRows)
            {
                //convert length to centimeters
                float lengthInCm = length * parentCanvas.scaleFactor / ScreenDPI.DPI * 2.54f;

                // Cells over 3 cm get one extra row. Nothing here lowers the count back.
                if (lengthInCm > 3)
                {
                    singleRowFound = false;
                    layout.constraintCount = layoutRows + 1;
                }
            }


        }
        while (!singleRowFound);

        layout.cellSize = new Vector2(length, length);

        // Forces a rebuild so the new cell size applies this frame.
        Canvas.ForceUpdateCanvases();
    }


    public void Populate(List<CardInfo> cards)
    {
        //Create a new list of inventory items
        if (currentItems == null)
        {
            currentItems = new List<InventoryItem>();
        }
        else
        {
            currentItems.Clear();
        }
        // Maps each prefabID to the first item created for it.
        Dictionary<int, InventoryItem> cItems = new Dictionary<int, InventoryItem>();

        
        GameObject playerAvatar = PlayerAvatar.FindActivePlayerAvatar();
        PlayerAvatarSettings avatarSettings = null;
        if (playerAvatar != null)
        {
            PlayerAvatar avatar = playerAvatar.GetComponent<PlayerAvatar>();
            avatarSettings = avatar.playerAvatarSettings;
        }

        //Disable all child objects
        int childCount = transform.childCount;
        // Everything is hidden first. Only the children reused below are reactivated, so leftovers
        // stay hidden.
        for (int i = 0; i < childCount; ++i)
        {
            Transform child = transform.GetChild(i);
            child.gameObject.SetActive(false);
        }

        //Add first instances of different cards
        for (int i = 0; i < cards.Count; ++i)
        {
            var card = cards[i];
            //If the instance of the card is already added, increase the count of it and don't initialize it again
            if (cItems.ContainsKey(card.prefabID))
            {
                cItems[card.prefabID].CardCount++;
                continue;
            }

            Transform instantiatedCard = null;
            Button b = null;
            // The child slot follows the index in the card list, not the count of distinct cards.
            if (i >= childCount)
            {
                GameObject newItem = Instantiate<GameObject>(itemPrefab);
                b = newItem.GetComponent<Button>();

                //If there is no child at index i instantiate a new card and set listener to it
                TestRobotClickable r = b.gameObject.AddOrGetComponent<TestRobotClickable>();
                // The test robot picks each new card with chance 1 over the total card count,
                // duplicates included.
                r.ClickProbability = 1f / cards.Count;
                instantiatedCard = newItem.transform;
                //Make this new card a child of this panel and attach necessary listeners
                instantiatedCard.SetParent(transform, false);
            }
            else
            {
                instantiatedCard = transform.GetChild(i);
                instantiatedCard.gameObject.SetActive(true);
                b = instantiatedCard.GetComponent<Button>();
                // Reused buttons drop old listeners so a click does not also report a previous
                // item.
                b.onClick.RemoveAllListeners();
            }

            InventoryItem item = instantiatedCard.GetComponent<InventoryItem>();
            Card gCard = QuateVia.game.CardsMap.Instance.GetCard(card);
            item.InitItem(gCard, tooltipPanel);
            item.Colorable = (card.features & CardFeature.Colorable) != 0;

            AddItemClickListener(b, item);

            cItems[card.prefabID] = item;
            currentItems.Add(item);

            //If this is a wearable and avatar settings is found, check if this item is equipped
            if (item.Card.Category == CardCategory.WEARABLE && avatarSettings != null)
            {
                // The equipped state is checked only when an active player avatar was found.
                item.CardEquipped = ((QuateVia.avatar.items.WearableItemCard)item.Card.CardBehaviour).HasItemsEquipped(avatarSettings);
            }
        }
        // Listeners receive the distinct items, not the raw card list.
        if (InventoryChangedListeners != null)
        {
            InventoryChangedListeners(currentItems);
        }
    }

    private void AddItemClickListener(Button button, InventoryItem item)
    {
        // Each lambda captures its own item, so every button reports the right one.
        button.onClick.AddListener(() => { this.HandleItemClicked(item); });
    }

    public void HandleItemClicked(InventoryItem item)
    {
        if (InventoryItemClickedListeners != null)
        {
            InventoryItemClickedListeners(item);
        }
    }
}
