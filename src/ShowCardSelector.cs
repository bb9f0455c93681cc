/*
 * Drives the pop-up that shows one shop card's picture, title, description and price, with a buy
 * button. Clicking a card in ShopContents selects it, or raises an instant-buy event when left
 * Shift is held. The SelectedShopCard setter turns a selection into a State change. Each change
 * stops any running transition, marks the state INVALID and runs the SetState coroutine, which
 * plays the hide, show or buy animation before recording the new state. After a purchase the panel
 * hides, or shows a card that was clicked in the meantime.
 */
using UnityEngine;
using UnityEngine.UI;
using QuateVia;
using QuateVia.player;
using System.Collections;


[RequireComponent(typeof(Animation))]
public class ShowCardSelector : MonoBehaviour
{
    /// <summary>
    /// Card clicked while the buy animation was playing. SetState(BOUGHT) takes it, clears it and
    /// selects it afterwards.
    /// </summary>
    private ShopCard m_queuedShopCard;

    public enum CardState
    {
        /// <summary>
        /// Held in m_currentState while a transition runs, so assigning any State during a
        /// transition restarts it.
        /// </summary>
        INVALID,
        VISIBLE,
        HIDDEN,
        BOUGHT
    }

    [SerializeField]
    private bool m_isVisible = false;

    [SerializeField]
    private Image picture;

    [SerializeField]
    private TMPro.TextMeshProUGUI title;

    [SerializeField]
    private TMPro.TextMeshProUGUI description;

    [SerializeField]
    private CoinCounterNew priceTag;

    [SerializeField]
    private Button buyButton;

    [SerializeField]
    private AnimationClip showAnimation;

    [SerializeField]
    private AnimationClip hideAnimation;

    [SerializeField]
    private AnimationClip buyAnimation;

    private Animation anim;

    public delegate void ShopCardHandlerNew(ShopCard card);
    /// <summary>
    /// Raised instead of selecting when a card is clicked with left Shift held; the panel does not
    /// open.
    /// </summary>
    public event ShopCardHandlerNew CardInstaBuyListeners;
    public event ShopCardHandlerNew CardSelectedListeners;
    /// <summary>
    /// Raised while SelectedShopCard still holds the bought card, before the buy animation clears
    /// it.
    /// </summary>
    public event ShopCardHandlerNew CardBoughtListeners;

    public ShopContents shopCards;

    public bool enableAnimations = true;

    public bool clicking { get; set; }

    /// <summary>
    /// m_currentState is the last completed state, or INVALID mid-transition. m_targetState is what
    /// the latest transition aims for.
    /// </summary>
    private CardState m_currentState = CardState.HIDDEN;
    private CardState m_targetState = CardState.HIDDEN;
    private ShopCard _selectedShopCard = null;
    public ShopCard SelectedShopCard
    {
        get { return _selectedShopCard; }
        set
        {
            // While a purchase animates (target BOUGHT, not yet reached), selection changes are
            // ignored. HandleShopCardClicked queues clicks instead.
            if (m_targetState == CardState.BOUGHT &&
                m_currentState != CardState.BOUGHT)
            {
                return;
            }

            // Reassigning the same card still applies when the target is not VISIBLE, so a card
            // that is being hidden can be reopened. Selecting null raises no CardSelected event.
            if (_selectedShopCard != value ||
                m_targetState != CardState.VISIBLE)
            {
                _selectedShopCard = value;
                State = (value == null ? CardState.HIDDEN : CardState.VISIBLE);

                if (value != null && CardSelectedListeners != null)
                {
                    CardSelectedListeners(_selectedShopCard);
                }
            }
        }
    }

    public ShopContents ShopCards
    {
        get { return shopCards; }
        set
        {
            // Unsubscribing before subscribing means reassigning the same ShopContents, as Start
            // does, never registers the handler twice.
            if (shopCards != null)
            {
                shopCards.ShopCardClickedListeners -= new ShopContents.ShopCardClickedDelegate(HandleShopCardClicked);
            }

            if (value != null)
            {
                value.ShopCardClickedListeners += new ShopContents.ShopCardClickedDelegate(HandleShopCardClicked);
            }

            shopCards = value;
        }
    }

    public bool IsVisible
    {
        get { return m_isVisible; }
        set
        {
            m_isVisible = value;

            // Visibility is the active flag of every direct child. The root object stays active,
            // so this component's coroutines keep running while the panel is hidden.
            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.SetActive(value);
            }
        }
    }

    public CardState State
    {
        get
        {
            return m_currentState;
        }

        set
        {
            // Example: going from VISIBLE to HIDDEN stops the running transition, sets the target
            // to HIDDEN, marks the current state INVALID and starts SetState(HIDDEN). Assigning
            // VISIBLE while already VISIBLE only refreshes the card details.
            if (m_currentState != value)
            {
                StopAllCoroutines();
                m_targetState = value;
                m_currentState = CardState.INVALID;

                StartCoroutine(SetState(m_targetState));
            }
            else if (value == CardState.VISIBLE)
            {
                UpdateSelectedCardInfo();
            }
        }
    }

    public void HideCurrentIfClicking()
    {
        if (clicking && _selectedShopCard != null)
        {
            SelectedShopCard = null;
        }
    }

    void Awake()
    {
        anim = GetComponent<Animation>();
    }

    void Start()
    {
        buyButton.onClick.AddListener(HandleBuyButtonClicked);

        // Runs the property setter on the inspector-assigned field so the click handler gets
        // subscribed.
        ShopCards = shopCards;

        IsVisible = m_isVisible;
        IsVisible = false;

        if (QuateVia.game.GameSettings.researchSettings.hideItemDescription)
        {
            description.enabled = false;
        }
    }

    public void BuySelectedCard()
    {
        // During a transition the current state is INVALID, so a buy cannot start mid-animation.
        if (m_currentState == CardState.VISIBLE && SelectedShopCard != null)
        {
            State = CardState.BOUGHT;
        }
    }

    /// <summary>
    /// Requires a non-null _selectedShopCard. It fills the panel from the card and its price, then
    /// refreshes the buy button.
    /// </summary>
    private void UpdateSelectedCardInfo()
    {
        picture.sprite = _selectedShopCard.Card.picture;
        description.text = _selectedShopCard.Card.TranslatedDescription;
        title.text = _selectedShopCard.Card.TranslatedTitle;
        priceTag.CoinCount = _selectedShopCard.Price;

        CardIconColor.ApplyColor(picture, _selectedShopCard.Card.gameObject);
        CardIconDetail.ApplyDetailSprite(picture, _selectedShopCard.Card.gameObject);
        UpdateBuyButton();
    }

    /// <summary>
    /// Example: with a price of 50 and 40 coins the button is disabled. With 60 coins a permanent
    /// card is still disabled if the saved inventory already holds a card with the same prefabID. A
    /// null selection leaves the button unchanged.
    /// </summary>
    public void UpdateBuyButton()
    {
        if (_selectedShopCard != null)
        {
            bool playerAffordsPurchase =
                _selectedShopCard.Price <= PlayerHandler.CurrentPlayer.progress.CoinCount;

            if (playerAffordsPurchase && _selectedShopCard.Card.IsPermanent)
            {
                // disallow buying duplicates of permanent cards

                PlayerInventory inventory =
                    PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.playerInventory,
                                                                    new PlayerInventory());

                if (inventory.GetCardList().Exists(x => x.prefabID == _selectedShopCard.Card.prefabID))
                {
                    playerAffordsPurchase = false;
                }
            }

            buyButton.interactable = playerAffordsPurchase;
        }
    }

    /// <summary>
    /// Started only by the State setter. It waits on animations when they are enabled and records
    /// m_currentState only at the end, then chains into the follow-up state after a purchase.
    /// </summary>
    IEnumerator SetState(CardState state)
    {
        ShopCard willSelectQueuedCard = null;

        if (state == CardState.BOUGHT)
        {
            if (enableAnimations)
            {
                buyButton.interactable = false;
                anim.Play(buyAnimation.name);
            }

            // Cleared through the field rather than the setter, so no nested State change
            // interrupts this transition.
            _selectedShopCard = null;

            if (enableAnimations)
            {
                while (anim.isPlaying)
                {
                    yield return null;
                }
            }

            IsVisible = false;
            buyButton.interactable = true;

            willSelectQueuedCard = m_queuedShopCard;
            m_queuedShopCard = null;
        }
        else
        {
            // Resets scale and rotation to identity, so hide and show start from a neutral pose
            // whatever animation ran before.
            transform.localScale = Vector3.one;
            transform.localRotation = Quaternion.identity;

            if (state == CardState.HIDDEN)
            {
                if (enableAnimations)
                {
                    if (anim.isPlaying)
                    {
                        // Cross-fading blends out of an animation that is still playing instead of
                        // snapping.
                        anim.CrossFade(hideAnimation.name, 0.1f);
                    }
                    else
                    {
                        anim.Play(hideAnimation.name);
                    }

                    while (anim.isPlaying)
                    {
                        yield return null;
                    }
                }

                IsVisible = false;
            }
            else if (state == CardState.VISIBLE)
            {
                // Switching from one visible card to another plays the hide animation fully before
                // loading the new details and playing the show animation.
                if (IsVisible)
                {
                    if (enableAnimations)
                    {
                        if (anim.isPlaying)
                        {
                            if (m_currentState == CardState.BOUGHT)
                            {
                                while (anim.isPlaying)
                                {
                                    yield return null;
                                }
                            }
                            else
                            {
                                anim.CrossFade(hideAnimation.name, 0.1f);
                            }
                        }
                        else
                        {
                            anim.Play(hideAnimation.name);
                        }

                        while (anim.isPlaying)
                        {
                            yield return null;
                        }
                    }
                }
                else
                {
                    // Samples the show animation at time 0 before activating the children, so the
                    // panel appears in that animation's starting pose.
                    transform.GetComponent<Animation>()[showAnimation.name].time = 0;
                    anim.Sample();
                    anim.Stop();
                    IsVisible = true;
                }

                UpdateSelectedCardInfo();

                if (enableAnimations)
                {
                    // CompleteOthers starts the show animation only after the other animations
                    // finish.
                    anim.PlayQueued(showAnimation.name, QueueMode.CompleteOthers);
                }
            }
        }

        m_currentState = state;

        // After a purchase the panel either opens the card clicked during the animation or settles
        // to HIDDEN. Both paths go through setters that start a new transition.
        if (willSelectQueuedCard)
        {
            SelectedShopCard = willSelectQueuedCard;
        }
        else if (m_currentState == CardState.BOUGHT)
        {
            State = CardState.HIDDEN;
        }
    }

    private void HandleShopCardClicked(ShopCard card)
    {
        if (GInput.GetKey(KeyCode.LeftShift))
        {
            if (CardInstaBuyListeners != null)
            {
                CardInstaBuyListeners(card);
            }
        }
        else if (m_targetState != CardState.BOUGHT)
        {
            SelectedShopCard = card;
        }
        else // wait until the animation has ended before selecting the card
        {
            // A click during a purchase is kept only while the buy animation plays; otherwise it
            // is dropped. A later click replaces an earlier queued card.
            if (anim.isPlaying)
            {
                m_queuedShopCard = card;
            }
        }
    }

    public void HandleBuyButtonClicked()
    {
        // Listeners run first, while the bought card is still selected. BuySelectedCard then
        // starts the buy animation, which clears the selection.
        if (SelectedShopCard != null)
        {
            if (CardBoughtListeners != null)
            {
                CardBoughtListeners(SelectedShopCard);
            }
            BuySelectedCard();
        }
    }

    void HandleCloseButtonClicked(QuateVia.game.MouseClickedEvent e)
    {
        // Clearing the selection hides the panel through the State setter.
        SelectedShopCard = null;
    }
}
