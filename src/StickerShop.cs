/*
 * Builds the shop grid with one buyable sticker per collection entry, priced from StickersMap, and
 * switches between desk and shop views. A purchase checks coins, charges them, closes the shop and
 * hands off to StickerBookModule, which keeps inputs off until the sticker is revealed. Layout
 * components are disabled a frame after opening and restored on close.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

using QuateVia.player;
using QuateVia.sound;
using QuateVia.game;

public class StickerShop : MonoBehaviour {
	public StickerBookModule mainModule;
	public GridLayoutGroup stickerContainer;
	public GameObject stickerObjectPrefab;

	public GameObject[] shopRelated;
	public GameObject[] deskRelated;

	private StickerObject[] stickers;
	public RectTransform stickerbuyPanel;

	public bool IsOpen { get; set; }
	public Button toggleShopButton;

	public AudioClip buySound;
	public AudioClip failSound;

	public ScrollRect scrollPanel;

	private bool firstTimeOpen = true;

	private bool disableLayouts;
	private int shopOpenedFrame;


	/// <summary>
	/// The toggle button stays off until every shop sticker has been created.
	/// </summary>
	IEnumerator Start() {
		toggleShopButton.interactable = false;
		yield return base.StartCoroutine(LoadStickers());
		toggleShopButton.interactable = true;
	}

	public void OpenShop() {
		IsOpen = true;
		for(int i = 0; i < deskRelated.Length; i++) {
			deskRelated[i].SetActive(false);
		}

		for(int i = 0; i < shopRelated.Length; i++) {
			shopRelated[i].SetActive(true);
		}

		if(firstTimeOpen) {
			scrollPanel.horizontalNormalizedPosition = 0;
			firstTimeOpen = false;
		}
		scrollPanel.StopMovement();

		// Update turns layouts off on a later frame, so the grid gets a layout pass in its open
		// state before being frozen.
		disableLayouts = true;
		shopOpenedFrame = Time.frameCount;
	}

	public void CloseShop() {
		IsOpen = false;
		for(int i = 0; i < deskRelated.Length; i++) {
			deskRelated[i].SetActive(true);
		}

		for(int i = 0; i < shopRelated.Length; i++) {
			shopRelated[i].SetActive(false);
		}
		EnableLayouts(true);
		disableLayouts = false;
	}

	public void ToggleShop() {
		if(!IsOpen) {
			OpenShop();
		} else {
			CloseShop();
		}
	}

	private void Update() {
		if(disableLayouts && Time.frameCount > shopOpenedFrame) {
			disableLayouts = false;
			EnableLayouts(false);
		}
	}

	private IEnumerator LoadStickers() {
		int numStickers = mainModule.stickerCollection.stickers.Count;
		stickers = new StickerObject[numStickers];
		for(int i = 0; i < numStickers; i++) {
			StickerData stickerData = mainModule.stickerCollection.stickers[i];
			stickers[i] = CreateShopSticker(i, stickerData.sprite, stickerData.id);
			// Yields a frame after every tenth sticker (i = 10, 20, ...) to spread creation over
			// frames.
			if(i > 0 && i % 10 == 0) {
				yield return null;
			}
		}

		ColorizePriceTags();
	}

	/// <summary>
	/// Returns early while module inputs are off or coins fall short; otherwise inputs stay off
	/// until StickerPurchasedRoutine ends.
	/// </summary>
	public IEnumerator HandleStickerBuying(StickerObject sticker) {
		if(!mainModule.AllowInputs) {
			yield break;
		}

		if(PlayerHandler.CurrentPlayer.progress.CoinCount < sticker.Price) {
			SoundEngine.Instance.Play(this.failSound);
			yield break;
		}
		SoundEngine.Instance.Play(this.buySound);
		mainModule.AllowInputs = false;

		PlayerHandler.CurrentPlayer.progress.ChangeCoinCount(-sticker.Price);

		CloseShop();
		yield return mainModule.StartCoroutine(mainModule.StickerPurchasedRoutine(sticker.StickerID, stickerbuyPanel));
	}

	private StickerObject CreateShopSticker(int index, Sprite sprite, int id) {
		GameObject gObj = GameObject.Instantiate(stickerObjectPrefab) as GameObject;
		StickerObject button = gObj.GetComponent<StickerObject>();
		button.priceTag.SetActive(true);
		button.transform.SetParent(this.stickerContainer.transform, false);
		button.PositionAndScale(Vector3.zero, Vector3.one, sprite);
		button.SetBuyable(this.GetStickerPrice(id), id);
		return button;
	}

	/// <summary>
	/// GetStickerInfo throws ArgumentException for an ID missing from the map, which stops
	/// LoadStickers.
	/// </summary>
	private int GetStickerPrice(int id) {
		int price = StickersMap.Instance.GetStickerInfo(id).price;
		return ShopContents.ConvertCardPrice(price);
	}

	public void ColorizePriceTags() {
		int coinsCount = PlayerHandler.CurrentPlayer.progress.CoinCount;

		for(int i = 0; i < stickers.Length; i++) {
			StickerObject sticker = stickers[i];

			sticker.TooExpensive = coinsCount < sticker.Price;
		}
	}

	private void EnableLayouts(bool enabled) {
		stickerContainer.enabled = enabled;
		stickerContainer.GetComponent<ContentSizeFitter>().enabled = enabled;
		for(int i = 0; i < stickers.Length; i++) {
			stickers[i].EnableLayout(enabled);
		}
	}

}
