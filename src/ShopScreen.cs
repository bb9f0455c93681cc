/*
 * Runs the shop module. Awake subscribes to the card selector's insta-buy, select and buy events
 * and to the inventory events, then loads shop contents from a one-shot static hand-off or a debug
 * fallback. A purchase deducts coins, stores the card in the player's saved inventory and marks
 * permanent cards sold out. Opening the pause menu disables the buttons and pauses the game until
 * the menus close. Exiting first closes any open card.
 */
using QuateVia;
using QuateVia.avatar;
using QuateVia.avatar.items;
using QuateVia.levelselector.map;
using QuateVia.player;
using QuateVia.ui.menus;
using MenuSystem;
using UnityEngine;

public class ShopScreen : GameModule
{
	/// <summary>
	/// One-shot hand-off: Awake uses it if it is set and then resets it to null, so a later shop
	/// load falls back to debugShopInventory.
	/// </summary>
	public static ShopInventory shopInventory = null;

	public ShopInventory debugShopInventory;

	public InventoryHandler inventory;

	public InventoryActivator inventoryActivator;

	public ShowCardSelector cardSelector;

	public AudioClip transactionSound;

	public AudioClip clickSound;

	public UnityEngine.UI.Button menuButton;

	public UnityEngine.UI.Button inventoryButton;

	public UnityEngine.UI.Button avatarButton;

	private bool enableInputs = true;

	public bool EnableInputs
	{
		get
		{
			return enableInputs;
		}
		set
		{
			if (enableInputs != value)
			{
				enableInputs = value;
				exitButton.GetComponent<UnityEngine.UI.Button>().interactable = value;
				menuButton.interactable = value;
				inventoryButton.interactable = value;
				avatarButton.interactable = value;
			}
		}
	}

	private void Awake()
	{
		cardSelector.CardInstaBuyListeners += CardInstaBuy;
		cardSelector.CardSelectedListeners += HandleCardSelected;
		cardSelector.CardBoughtListeners += HandleCardBuying;
		inventory.CardChangedListeners += HandleCardChanged;
		inventory.CardActivatedListeners += HandleCardActivated;
		inventoryActivator.InventoryOpenedListeners += HandleInventoryOpening;
		if (shopInventory != null)
		{
			cardSelector.shopCards.inventoryPrefab = shopInventory;
			cardSelector.shopCards.Reload();
			shopInventory = null;
		}
		else if (debugShopInventory != null)
		{
			cardSelector.shopCards.inventoryPrefab = debugShopInventory;
			cardSelector.shopCards.Reload();
		}
	}

	private void OnDestroy()
	{
		Game.SetPaused(false, PauseCause.Default);
	}

	public void OpenMenu()
	{
		MenuManager.Instance.SwitchMenu("Pause Menu", (m) => {
			m.GetComponent<PauseMenu>().menuType = PauseMenu.MenuType.MinimalPauseMenu;
		}); // Switches menu

		// MenusClosed unsubscribes itself, so each OpenMenu call is matched by exactly one restore
		// of inputs and pause state.
		MenuManager.Instance.OnLeavingMenusListener += MenusClosed;
		EnableInputs = false;
		Game.SetPaused(true, PauseCause.PauseMenu);
	}

	private void MenusClosed(GameObject lastMenu)
	{
		MenuManager.Instance.OnLeavingMenusListener -= MenusClosed;
		EnableInputs = true;
		Game.SetPaused(false, PauseCause.PauseMenu);
	}

	private void HandleInventoryOpening()
	{
		// With animations off, SetState(HIDDEN) runs to completion inside the setter, so the panel
		// is already hidden before animations are re-enabled. The explicit State assignment still
		// hides the panel if the setter ignored null during a buy animation.
		cardSelector.enableAnimations = false;
		cardSelector.SelectedShopCard = null;
		cardSelector.State = ShowCardSelector.CardState.HIDDEN;
		cardSelector.enableAnimations = true;
	}

	private void HandleCardChanged(Card card)
	{
		// Only inventory or map cards whose CanUse returns true are selectable; a null card
		// disables selecting.
		bool selectable = false;
		if (card != null)
		{
			selectable = card.Category == CardCategory.INVENTORY || card.Category == CardCategory.MAP;
			if (selectable && !card.CanUse())
			{
				selectable = false;
			}
		}

		inventory.selectedCard.EnableSelecting = selectable;
	}

	private void HandleCardActivated(Card card)
	{
		if (card.Category == CardCategory.MAP)
		{
			inventoryActivator.CloseInventory();
			MapScreen.UseCardQueue = card;
			ExitModule();
		}
	}

	private void HandleDragAreaTouchStarted(GridDragUpdater dragUpdater)
	{
		cardSelector.SelectedShopCard = null;
	}

	private void HandleCardBuying(ShopCard shopCard)
	{
		BuyCard(shopCard, false);
	}

	private void BuyCard(ShopCard shopCard, bool stolen)
	{
		PlayerProgress progress = PlayerHandler.CurrentPlayer.progress;

		GetComponent<AudioSource>().PlayOneShot(transactionSound);

		if (!stolen)
		{
			progress.ChangeCoinCount(-shopCard.Price);
			cardSelector.ShopCards.ColorizePriceTags();
		}

		// The stored inventory, or a new empty one if none is stored, is written back only when
		// AddCard reports success.
		PlayerInventory inventory = progress.GetSetting(ProgressID.playerInventory, new PlayerInventory());

		if (inventory.AddCard(shopCard.Card))
		{
			progress.SetSetting(ProgressID.playerInventory, inventory);
			// SoldOut follows IsPermanent, so non-permanent cards stay buyable after a purchase.
			shopCard.SoldOut = shopCard.Card.IsPermanent;
		}

		AvatarButtonManager.UpdateButtonsAvailability();
	}


	private void CardInstaBuy(ShopCard shopCard)
	{
		// Instant buy skips the buy button, whose interactable state otherwise enforces
		// affordability, so the coin check is repeated here.
		bool playerAffordsPurchase = shopCard.Price <= PlayerHandler.CurrentPlayer.progress.CoinCount;
		if (playerAffordsPurchase)
		{
			BuyCard(shopCard, false);
			cardSelector.UpdateBuyButton();
		}
	}

	private void HandleCardSelected(ShopCard shopCard)
	{
		GetComponent<AudioSource>().PlayOneShot(clickSound);
	}

	public override bool ExitModule()
	{
		// An open card is closed instead of leaving. Returning false reports that the module was
		// not exited.
		if (cardSelector.SelectedShopCard)
		{
			cardSelector.SelectedShopCard = null;
			return false;
		}

		QuateVia.levelselector.BaseLevelSelector.StartLevelSelector();
		return true;
	}

	public override void ProcessModuleCheat()
	{
		Debug.Log("Add money");
		PlayerHandler.CurrentPlayer.progress.ChangeCoinCount(1000);
	}
}
