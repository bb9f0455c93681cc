/*
 * Decides which HUD buttons are shown: menu, exit, inventory, avatar and avatar colours. The
 * choice depends on the current player's inventory cards, their unlocked colours and whether the
 * inventory is open. Start finds any unassigned inventory or avatar button by name, hides its
 * Highlight child, works out the first button state and subscribes to the InventoryActivator open
 * and close events, which OnDestroy removes again. Opening the inventory recalculates the buttons,
 * and closing it clears the tab highlights before recalculating. SwitchTab moves the highlight
 * between the inventory and avatar tabs, and the static UpdateButtonsAvailability lets other code
 * refresh the instance found in the scene.
 */
using UnityEngine;
using QuateVia.player;
using UnityEngine.UI;
using QuateVia.avatar;

public class AvatarButtonManager : MonoBehaviour
{
	public GameObject exitButton;
	public GameObject menuButton;
	public GameObject inventoryButton;
	public GameObject avatarButton;
	public GameObject avatarColorsButton;
	/// <summary>
	/// Cached menu button visibility, read from the button only when UpdateButtonAvailability runs
	/// with checkMenuButtonStatus true; calls passing false reuse the value captured earlier.
	/// </summary>
	bool wasMenuButtonEnabled = false;

	public InventoryActivator InventoryActivatorNew; /* the InventoryActivator script from QuateViaLogic */
	
	/// <summary>
	/// When true, only unlocked non-default colours count toward making the avatar button
	/// available.
	/// </summary>
	bool excludeDefaultColors = false;

	[SerializeField]
	private GameObject inventoryButtonHilight =null;

	[SerializeField]
	private GameObject avatarButtonHilight = null;


	/// <summary>
	/// False while the active game module is a level selector; when true the exit button may show
	/// together with the menu button.
	/// </summary>
	bool showMenuAndExit;

	private void Start()
	{
		showMenuAndExit = !(GameModule.FindModule () is QuateVia.levelselector.BaseLevelSelector);
		if (inventoryButton == null)
		{
			inventoryButton = GameObject.Find("InventoryButton");
			if (inventoryButton != null)
			{
				// The Highlight child is looked up only when the button itself was found by name,
				// so a button assigned in the inspector keeps the highlight assigned there.
				Transform inventoryHilightTransform = inventoryButton.transform.Find("Highlight");
				inventoryButtonHilight = inventoryHilightTransform != null ? inventoryHilightTransform.gameObject : null;
				if (inventoryButtonHilight != null)
				{
					inventoryButtonHilight.SetActive(false);
				}
			}
		}

		if (avatarButton == null)
		{
			avatarButton = GameObject.Find("AvatarButton");
			if (avatarButton != null)
			{
				Transform avatarHilightTransform = avatarButton.transform.Find("Highlight");
				avatarButtonHilight = avatarHilightTransform != null ? avatarHilightTransform.gameObject : null;
				if (avatarButtonHilight != null)
				{
					avatarButtonHilight.SetActive(false);
				}
			}
		}

		// Runs before subscribing, so the buttons start in a state that matches the inventory
		// contents.
		UpdateButtonAvailability();

		//Register to inventory changes. For adding new cards etc
		if (InventoryActivatorNew)
		{
			// Removed again in OnDestroy, so the activator does not keep calling into a destroyed
			// component.
			InventoryActivatorNew.InventoryOpenedListeners += InventoryOpened;
			InventoryActivatorNew.InventoryClosedListeners += InventoryClosed;
		}
	}

	private void OnDestroy()
	{
		//Cleanup inventory listeners
		if( InventoryActivatorNew )
		{
			InventoryActivatorNew.InventoryOpenedListeners -= InventoryOpened;
			InventoryActivatorNew.InventoryClosedListeners -= InventoryClosed;
		}
	}

	private void InventoryOpened()
	{
		UpdateButtonAvailability ();
	}

	private void InventoryClosed()
	{
		SwitchTab(BaseInventory.InventoryTab.None);
		// Passes false because the menu button was hidden while the inventory was open; reading
		// its activeSelf now would leave it hidden, so the state captured when the inventory
		// opened is used instead.
		UpdateButtonAvailability (false);
	}

	public static void UpdateButtonsAvailability()
	{
		// Refreshes the instance FindObjectOfType returns and does nothing if there is none.
		AvatarButtonManager man = FindObjectOfType<AvatarButtonManager>();
		if (man != null)
			man.UpdateButtonAvailability(false);
	}

	public void UpdateButtonAvailability(bool checkMenuButtonStatus = true)
	{
		if (checkMenuButtonStatus && menuButton != null)
			wasMenuButtonEnabled = menuButton.activeSelf;

		bool menuButtonAvailable = wasMenuButtonEnabled;
		// Exit shows when the menu is hidden or, outside a level selector, alongside it.
		bool exitButtonAvailable =  !wasMenuButtonEnabled || showMenuAndExit;
		bool inventoryButtonAvailable = false;
		bool avatarButtonAvailable = false;
		
		//Check if current player has something to unlock
		bool hasColors = (excludeDefaultColors ? PlayerHandler.CurrentPlayer.avatarColors.UnlockedNonDefaultColorsCount : PlayerHandler.CurrentPlayer.avatarColors.UnlockedColorsCount) > 0;
		// Reads the stored inventory, passing a new empty PlayerInventory as the default value.
		PlayerInventory inventory = PlayerHandler.CurrentPlayer.progress.GetSetting( ProgressID.playerInventory, new PlayerInventory() );
		
		System.Collections.Generic.List<CardInfo> storeCards = new System.Collections.Generic.List<CardInfo>();
		System.Collections.Generic.List<CardInfo> wearableCards = new System.Collections.Generic.List<CardInfo>();

		System.Collections.Generic.List<CardInfo> cards = inventory.GetCardList();
		// Wearable cards count toward the avatar button; every other card counts toward the
		// inventory button unless it is PERMANENT_HIDDEN. Example: one WEARABLE and one
		// PERMANENT_HIDDEN card give wearableCards 1 and storeCards 0, so only the avatar button
		// can appear.
		for (int i = 0; i < cards.Count; i++)
		{
			CardInfo c = cards[i];
			if (c.cardCategory == CardCategory.WEARABLE)
				wearableCards.Add(c);
			else if(c.cardPermanentType != CardPermanentType.PERMANENT_HIDDEN)
				storeCards.Add(c);
		}
		
		inventoryButtonAvailable = storeCards.Count > 0 && inventoryButton != null;
		avatarButtonAvailable = (hasColors || wearableCards.Count > 0) && avatarButton != null;

		// While the inventory is open, exit is forced on and menu off, and a lone inventory or
		// avatar button is hidden as well. Example: inventory available and avatar not, so
		// inventoryButtonAvailable becomes false and neither tab button shows; the tab buttons
		// appear only when both have content.
		if (InventoryActivatorNew && InventoryActivatorNew.IsInventoryOpen)
		{
			exitButtonAvailable = true;
			menuButtonAvailable = false;
			if (inventoryButtonAvailable && !avatarButtonAvailable)
				inventoryButtonAvailable = false;
			else if (avatarButtonAvailable && !inventoryButtonAvailable)
				avatarButtonAvailable = false;
		}

		//Disable min menus and all buttons if there is nothing unlocked
		if (menuButton != null)
		{
			menuButton.SetActive(menuButtonAvailable);
			if (exitButton != null)
				exitButton.SetActive(exitButtonAvailable);
		}
		else if (exitButton != null)
		{
			exitButton.SetActive(true);
		}

		if (inventoryButton != null)
			inventoryButton.SetActive(inventoryButtonAvailable);
		
		if (avatarButton != null)
			avatarButton.SetActive(avatarButtonAvailable);

		if (avatarColorsButton != null)
		{	//This is only used at least in FE and Speech so there is no issue with active sounds on Visual LNC
			// The colours toggle is visible only while the inventory is open on the Wearables tab,
			// and each refresh turns the toggle off.
			avatarColorsButton.SetActive (InventoryActivatorNew && InventoryActivatorNew.IsInventoryOpen && InventoryActivatorNew.CurrentTab == BaseInventory.InventoryTab.Wearables);

			avatarColorsButton.GetComponent<Toggle> ().isOn = false;
		}
	}

	/// <summary>
	/// This is for automatically highlighting inventory and avatar tabs
	/// Called from InventoryActivator.cs
	/// </summary>
	/// <param name="tab">Tab.</param>
	internal void SwitchTab(BaseInventory.InventoryTab tab)
	{
		// Does nothing unless all three buttons exist, since every branch below touches the
		// colours button.
		if (inventoryButton == null || avatarButton == null || avatarColorsButton == null)
			return;

		switch (tab)
		{
			case BaseInventory.InventoryTab.Cards:
				{
					inventoryButtonHilight.SetActive(true);
					avatarButtonHilight.SetActive(false);
					avatarColorsButton.SetActive(false);
				}
				break;
			case BaseInventory.InventoryTab.Wearables:
				{
					inventoryButtonHilight.SetActive(false);
					avatarButtonHilight.SetActive(true);
					avatarColorsButton.SetActive(true);
				}
				break;
			// None and any unlisted tab clear both highlights, then hide the colours button and
			// turn its toggle off.
			case BaseInventory.InventoryTab.None:
			default:
				inventoryButtonHilight.SetActive(false);
				avatarButtonHilight.SetActive(false);
				avatarColorsButton.SetActive(false);
				avatarColorsButton.GetComponent<Toggle>().isOn = false;
				break;
		}
	}
}
