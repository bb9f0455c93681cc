/*
 * Drives the sticker book screen: it loads the saved book from player progress, shows one page at
 * a time with its background and placed stickers, and lets the player turn pages, buy new pages
 * and place purchased stickers. A page turn runs in two stages: PageTurnRoutine prepares the
 * containers and triggers the flip animator, whose OnPageTurnBegin, OnPageTurnProgress and
 * OnPageTurned events then move sticker objects between the main and front-page containers.
 * Purchased stickers wait in the book's PendingStickers list, used as a stack, and are shown one
 * at a time in the shop's buy panel until placed. AllowInputs gates player actions and is cleared
 * while page turns and purchases run.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Prime31.GoKitLite;

using QuateVia;
using QuateVia.files;
using QuateVia.game;
using QuateVia.player;
using QuateVia.sound;
using QuateVia.levelselector;
using QuateVia.Protobuf.Player;
using ProtoSticker = QuateVia.Protobuf.Player.ProtoStickerBook.ProtoSticker;
using QuateVia.ValtaNix.serialization;

public class StickerBookModule : GameModule {
	/// <summary>
	/// Uniform scale for stickers placed on a page; pending stickers in the buy panel are created
	/// at scale 1 instead.
	/// </summary>
	public const float STICKER_SCALE = 1.5f;

	public StickerCollection stickerCollection;
	public List<Texture2D> backgroundTextures;
	/// <summary>
	/// Sprite lookup by sticker ID, filled in Start from stickerCollection; CreateSticker logs an
	/// error and passes a null sprite for an unknown ID.
	/// </summary>
	private Dictionary<int, Sprite> stickerSprites;
	public GameObject stickerPrefab;

	public Transform stickerObjectContainer;
	public Renderer pageBackground;

	public StickerShop stickerShop;
	public GameObject newPagePriceTag;
	public RawImage nextBackgroundImage;

	/// <summary>
	/// Page shown in the main container and its index into stickerbook.pages; LoadPage updates
	/// both.
	/// </summary>
	private ProtoStickerBook.ProtoStickerBookPage currentPage;
	private int currentPageNumber;
	public Button newPageButton;
	public Button nextPageButton;
	public Button previousPageButton;

	public GameObject frontPage;
	public GameObject backPage;
	public GameObject dummyPage;

	public Renderer frontPageBackground;
	public Transform frontPageStickerContainer;

	public AudioClip turnPageSound;
	public AudioClip buyPageSound;
	public AudioClip placeStickerSound;
	public AudioClip smokePuffSound;
	public ParticleSystem smokeEffect;

	public Transform cameraStartPos;
	public int newPagePrice = 100;
	
	/// <summary>
	/// Stays false until Start finishes its intro, and is cleared during page turns and sticker
	/// purchases.
	/// </summary>
	public bool AllowInputs { get; set; }

	private StickerBook stickerbook;

	/// <summary>
	/// Builds the sprite lookup and shows page 0, then plays the intro: the camera's current pose
	/// is kept as the target, the camera jumps to cameraStartPos, any pending sticker is revealed,
	/// and only then are inputs enabled and the camera eased back over two seconds.
	/// </summary>
	IEnumerator Start() {
		if(stickerCollection == null) {
			stickerCollection = Resources.Load<StickerCollection>("Stickers");
			if(stickerCollection == null) {
				Debug.LogError("Could not load sticker collection from Resources/Stickers.asset!");
				yield break;
			}
		}

		// Convert list to dictionary for access speed
		stickerSprites = new Dictionary<int, Sprite>(stickerCollection.stickers.Count);
		// A duplicate ID in the collection overwrites the earlier sprite rather than throwing.
		for(int i = 0; i < stickerCollection.stickers.Count; i++) {
			StickerData sticker = stickerCollection.stickers[i];
			stickerSprites[sticker.id] = sticker.sprite;
		}

		LoadStickerbook();
		LoadPage(stickerObjectContainer, pageBackground, 0);
		// CheckPages runs after LoadPage so it sees the page number LoadPage settled on.
		CheckPages(currentPageNumber);
		UpdateNewPagePriceTag();

		Transform cam = Camera.main.transform;
		Vector3 camPos = cam.localPosition;
		Vector3 camRot = cam.localEulerAngles;

		cam.localPosition = cameraStartPos.localPosition;
		cam.localEulerAngles = cameraStartPos.localEulerAngles;

		yield return base.StartCoroutine(LoadLatestPendingSticker(this.stickerShop.stickerbuyPanel));
		AllowInputs = true;
		GoKitLite.instance.localPositionTo(cam, 2.0f, camPos).setEaseFunction(GoKitLiteEasing.Cubic.EaseInOut);
		GoKitLite.instance.localRotationTo(cam, 2.0f, camRot).setEaseFunction(GoKitLiteEasing.Cubic.EaseInOut);
	}

	/// <summary>
	/// Shows the previous button only from index 1 up and the next button only below the last
	/// index; with 3 pages, index 0 shows only next and index 2 shows only previous.
	/// </summary>
	private void CheckPages(int check) {

		previousPageButton.gameObject.SetActive(check - 1 >= 0);
		nextPageButton.gameObject.SetActive(check < stickerbook.pages.Count - 1);

	}

	public void TurnPage(int delta) {
		if(!AllowInputs) {
			return;
		}
		PageTurnRoutine(delta);
	}

	/// <summary>
	/// A left swipe turns forward and a right swipe backward, only when the matching button is
	/// visible, so swipes cannot move past the first or last page.
	/// </summary>
	public void HandlePageSwipe(SwipeDirection dir, Vector2 realDir) {
		switch(dir) {
			default:
				break;
			case SwipeDirection.LEFT:
				if(nextPageButton.gameObject.activeSelf) {
					TurnPage(1);
				}
				break;
			case SwipeDirection.RIGHT:
				if(previousPageButton.gameObject.activeSelf) {
					TurnPage(-1);
				}
				break;
		}
	}

	/// <summary>
	/// Prepares both containers for the flip animation and triggers it; the animator events below
	/// finish the turn. change can be larger than one when BuyPage jumps to the new last page.
	/// </summary>
	private void PageTurnRoutine(int change) {

		if(change > 0) {
			//The animation doesn't support turning to next page, but we can fake it by copying the page contents below the animating page
			frontPageBackground.material.mainTexture = pageBackground.material.mainTexture;
			// Each SetParent removes the current first child, so taking index 0 childCount times
			// moves every sticker across in order.
			for(int a = stickerObjectContainer.childCount - 1; a >= 0; a--) {
				stickerObjectContainer.GetChild(0).SetParent(frontPageStickerContainer, false);
			}
		}

		frontPage.SetActive(true);
		frontPageBackground.gameObject.SetActive(true);
		// The buttons are set for the target page before LoadPage changes currentPageNumber.
		CheckPages(currentPageNumber + change);
		// Forward: the target page loads into the main container underneath the flipping front
		// page. Backward: the target page loads onto the front page, which flips back into view.
		if(change > 0) {
			LoadPage(this.stickerObjectContainer, this.pageBackground, currentPageNumber + change);
			backPage.SetActive(false);
		}else{
			frontPage.SetActive(true);
			LoadPage(this.frontPageStickerContainer, this.frontPageBackground, currentPageNumber + change);
		}
		frontPage.GetComponent<Animator>().SetTrigger(change < 0 ? "TurnBackward" : "TurnForward");
		// Inputs stay off until OnPageTurned.
		AllowInputs = false;
	}

	#region Events from flipping mesh animator
	public void OnPageTurnBegin(int delta) {
		//If we are at first page, hide the dummy (empty) page that fakes page turning backwards
		if(delta < 0 && currentPageNumber == 0) {
			dummyPage.SetActive(false);
		}
		SoundEngine.Instance.Play(turnPageSound);
	}

	/// <summary>
	/// On backward turns each progress event empties the main container and hides the back page. On
	/// forward turns the back page is shown while param is below 0.5, and in the second half the
	/// front page's stickers and background are removed.
	/// </summary>
	public void OnPageTurnProgress(int delta, float param) {
		//When middle of animation hit, completely hide forward sticker container, show backward
		if(delta < 0) {
			ClearStickerObjectContainer(stickerObjectContainer);
			backPage.SetActive(false);
		} else {
			if(param < 0.5F) {
				backPage.SetActive(true);
			} else {
				ClearStickerObjectContainer(frontPageStickerContainer);
				frontPageBackground.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Backward turns end by moving the front page's background and stickers into the main
	/// container, so after any turn the main container holds the current page.
	/// </summary>
	public void OnPageTurned(int delta) {
		frontPage.SetActive(false);
		if(this.currentPageNumber > 0) {
			dummyPage.SetActive(true);
		}
		if(delta < 0) {
			backPage.SetActive(true);
			pageBackground.material.mainTexture = frontPageBackground.material.mainTexture;
			for(int a = frontPageStickerContainer.childCount - 1; a >= 0; a--) {
				frontPageStickerContainer.GetChild(0).SetParent(stickerObjectContainer, false);
			}
		}
		UpdateNewPagePriceTag();
		AllowInputs = true;
	}
	#endregion

	/// <summary>
	/// Reads the book from player progress, defaulting to a new StickerBook; a book with no pages
	/// gets one page with the first background and is saved at once.
	/// </summary>
	private void LoadStickerbook() {
		PlayerProgress progress = PlayerHandler.CurrentPlayer.progress;
		stickerbook = progress.GetSetting(ProgressID.stickerBook, new StickerBook());

		if(stickerbook.pages == null || stickerbook.pages.Count <= 0) {
			//First time trying, lets initialize with the first page unlocked. Save immediately so that we don't allow free pages
			currentPage = new ProtoStickerBook.ProtoStickerBookPage();
			stickerbook.pages.Add(currentPage);
			currentPage.pageBackground = backgroundTextures[0].name;
			currentPage.stickers = new List<ProtoSticker>();
			Save();
		}
	}

	/// <summary>
	/// Saves before switching to a different page number, and a negative pageNum keeps the current
	/// page. Stickers are recreated from the page data at STICKER_SCALE, with the main container as
	/// drag parent even when loading into the front page.
	/// </summary>
	private void LoadPage(Transform container, Renderer background, int pageNum) {
		if(this.currentPageNumber != pageNum) {
			Save();
		}
		if(pageNum >= 0) {
			this.currentPageNumber = pageNum;
		}

		this.currentPage = stickerbook.pages[this.currentPageNumber];
		if(currentPage.stickers == null) {	//Probably unparsable, remove stickers..
			currentPage.stickers = new List<ProtoSticker>();
		}

		background.material.mainTexture = GetBackground(currentPage.pageBackground);
		// Old sticker objects are cleared before this page's stickers are added.
		ClearStickerObjectContainer(container);

		for(int i = 0; i < currentPage.stickers.Count; i++) {
			ProtoSticker sticker = currentPage.stickers[i];
			StickerObject stickerObj = CreateSticker(container, sticker.stickerID, ProtoConversion.ProtoToVec3(sticker.position), new Vector3(STICKER_SCALE, STICKER_SCALE, STICKER_SCALE));
			// Each object keeps a reference to its proto entry, so CatchDrop writes new positions
			// straight into the saved page data.
			stickerObj.sticker = sticker;
			stickerObj.SetDraggable(this, this.stickerObjectContainer as RectTransform);
		}
	}

	/// <summary>
	/// SetParent without keeping world position makes pos and scale local to container.
	/// </summary>
	public StickerObject CreateSticker(Transform container, int stickerID, Vector3 pos, Vector3 scale) {
		GameObject gObj = GameObject.Instantiate(stickerPrefab) as GameObject;
		gObj.transform.SetParent(container, false);
		StickerObject stickerObj = gObj.GetComponent<StickerObject>();
		stickerObj.StickerID = stickerID;
		Sprite stickerSprite = null;
		if(!this.stickerSprites.TryGetValue(stickerID, out stickerSprite)) {
			Debug.LogError("Couldn't find sprite for sticker ID " + stickerID);
		}
		stickerObj.PositionAndScale(pos, scale, stickerSprite);
		return stickerObj;
	}

	/// <summary>
	/// Destroy is deferred to the end of the frame, so childCount does not change during the loop
	/// and every child is visited.
	/// </summary>
	private void ClearStickerObjectContainer(Transform container) {
		for(int j = 0; j < container.childCount; j++) {
			Destroy(container.GetChild(j).gameObject);
		}
	}

	/// <summary>
	/// Returns the background texture with the given name, falling back to the first texture with
	/// an error log when none matches.
	/// </summary>
	private Texture2D GetBackground(string name) {
		for(int i = 0; i < backgroundTextures.Count; i++) {
			if(backgroundTextures[i].name.Equals(name)) {
				return backgroundTextures[i];
			}
		}
		Debug.LogError("Couldn't find background with name " + name);
		return this.backgroundTextures[0];
	}

	private void Save() {
		stickerbook.Save();
	}

	/// <summary>
	/// Runs after the shop has charged coins: destroys the pending sticker shown in container,
	/// pushes the new ID onto PendingStickers, saves, then reveals the newest pending sticker and
	/// re-enables inputs.
	/// </summary>
	public IEnumerator StickerPurchasedRoutine(int stickerID, Transform container) {
		StickerObject pendingSticker = container.GetComponentInChildren<StickerObject>();
		if(pendingSticker != null) {
			Destroy(pendingSticker.gameObject);
		}

		this.stickerbook.PendingStickers.Add(stickerID);
		Save();

		yield return base.StartCoroutine(LoadLatestPendingSticker(container as RectTransform));
		AllowInputs = true;
	}

	/// <summary>
	/// Shows the last entry of PendingStickers in container with a smoke puff and the grow
	/// animation; clicking or dropping it later places it on the current page. Does nothing when
	/// the list is empty.
	/// </summary>
	private IEnumerator LoadLatestPendingSticker(RectTransform container) {
		if(stickerbook.PendingStickers.Count <= 0) {
			yield break;
		}
		// The list acts as a stack: the last ID added is shown first, and
		// PlaceStickerToCurrentPage removes that same last entry.
		int latestStickerID = stickerbook.PendingStickers[stickerbook.PendingStickers.Count -1];

		StickerObject sticker = CreateSticker(container, latestStickerID, Vector3.zero, Vector3.one);
		sticker.sticker = new ProtoSticker();
		sticker.sticker.stickerID = sticker.StickerID;
		sticker.sticker.position = new QuateVia.Protobuf.GameObject.ProtoVector3(0, 0, 0);
		sticker.IsPending = true;

		// Dragging stays off while the grow animation plays.
		sticker.GetComponent<uGUIDraggableButton>().dragEnabled = false;

		SoundEngine.Instance.Play(smokePuffSound);
		smokeEffect.Play();
		yield return base.StartCoroutine(sticker.BuyingAnimation());
		// Unity's overloaded null check catches a sticker destroyed while the animation ran.
		if(sticker != null) {
			sticker.SetDraggable(this, this.stickerObjectContainer as RectTransform);
			sticker.GetComponent<Button>().onClick.AddListener(() => {
				this.PlaceStickerToCurrentPage(sticker, true);
			});
		}
	}

	/// <summary>
	/// Adds a pending sticker's proto entry to the current page, moves it to its stored position at
	/// STICKER_SCALE, pops it from PendingStickers, saves, then shows the next pending sticker if
	/// one is left. Ignored while inputs are off.
	/// </summary>
	public void PlaceStickerToCurrentPage(StickerObject sticker, bool animate) {
		if(!AllowInputs) {
			return;
		}
		currentPage.stickers.Add(sticker.sticker);
		sticker.IsPending = false;
		sticker.GetComponent<Button>().onClick.RemoveAllListeners();
		sticker.SetDraggable(this, stickerObjectContainer as RectTransform);

		sticker.transform.SetParent(stickerObjectContainer);
		sticker.PositionAndScale(ProtoConversion.ProtoToVec3(sticker.sticker.position), new Vector3(STICKER_SCALE, STICKER_SCALE, STICKER_SCALE), sticker.GetComponent<Image>().sprite, animate);
		UpdateNewPagePriceTag();

		stickerbook.PendingStickers.RemoveAt(stickerbook.PendingStickers.Count - 1);
		Save();

		StartCoroutine(LoadLatestPendingSticker(this.stickerShop.stickerbuyPanel));
	}

	/// <summary>
	/// Moving the proto entry to the end keeps saved order matching draw order, since LoadPage
	/// recreates stickers in list order and later siblings draw on top.
	/// </summary>
	public void SendStickerToTop(StickerObject sticker) {
		if(currentPage.stickers.Remove(sticker.sticker)) {
			currentPage.stickers.Add(sticker.sticker);
		}
		sticker.transform.SetAsLastSibling();
	}

	public void ToggleShop() {
		if(!AllowInputs) {
			return;
		}
		this.stickerShop.ToggleShop();
		this.stickerShop.ColorizePriceTags();
	}

	/// <summary>
	/// Checks coins against the converted price, appends a page whose background cycles through
	/// backgroundTextures, charges, saves and flips straight to the new page.
	/// </summary>
	public void BuyPage() {
		if(!AllowInputs) {
			return;
		}
		int recalcedPrice = ShopContents.ConvertCardPrice(newPagePrice);
		int coinsCount = PlayerHandler.CurrentPlayer.progress.CoinCount;

		if(coinsCount < recalcedPrice) {
			SoundEngine.Instance.Play(stickerShop.failSound);
			return;
		}
		SoundEngine.Instance.Play(buyPageSound);

		ProtoStickerBook.ProtoStickerBookPage page1 = new ProtoStickerBook.ProtoStickerBookPage();
		// With 3 textures and 4 existing pages, the new page gets texture 4 % 3 = 1.
		page1.pageBackground = backgroundTextures[stickerbook.pages.Count % backgroundTextures.Count].name;
		page1.stickers = new List<ProtoSticker>();

		stickerbook.pages.Add(page1);

		PlayerHandler.CurrentPlayer.progress.ChangeCoinCount(-recalcedPrice);
		Save();

		// The delta is the distance from the current page to the new last page; on page 0 of a
		// book that now has 3 pages it is 2.
		PageTurnRoutine(stickerbook.pages.Count - 1 - this.currentPageNumber);
		UpdateNewPagePriceTag();
	}

	/// <summary>
	/// An open shop is closed first and the module stays open; otherwise the book is saved and the
	/// level selector starts.
	/// </summary>
	public override bool ExitModule() {
		if(this.stickerShop.IsOpen) {
			this.stickerShop.CloseShop();
			return false;
		}

		Save();
		BaseLevelSelector.StartLevelSelector();
		return true;
	}

	public void ForceExitModule() {
		Save();
		BaseLevelSelector.StartLevelSelector();
	}

	/// <summary>
	/// Refreshes the new-page price, its affordability color and the preview of the next
	/// background, using the same modulo as BuyPage. Buying stays disabled until the last page
	/// holds at least five stickers.
	/// </summary>
	private void UpdateNewPagePriceTag() {
		int recalcedPrice = ShopContents.ConvertCardPrice(newPagePrice);
		newPagePriceTag.GetComponentInChildren<CoinCounterNew>().CoinCount = recalcedPrice;
		int coinsCount = PlayerHandler.CurrentPlayer.progress.CoinCount;

		if(coinsCount < recalcedPrice) {
			newPagePriceTag.GetComponent<Image>().color = ShopCard.PRICETAG_EXPENSIVE_COLOR;
		} else {
			newPagePriceTag.GetComponent<Image>().color = ShopCard.PRICETAG_DEFAULT_COLOR;
		}

		nextBackgroundImage.texture = backgroundTextures[stickerbook.pages.Count % backgroundTextures.Count];
		if(stickerbook != null
				&& stickerbook.pages != null
				&& stickerbook.pages[stickerbook.pages.Count - 1].stickers != null
				&& stickerbook.pages[stickerbook.pages.Count - 1].stickers.Count < 5) {
			this.newPageButton.interactable = false;
			this.nextBackgroundImage.color = new Color(0.75F, 0.75F, 0.75F);
		} else {
			this.newPageButton.interactable = true;
			this.nextBackgroundImage.color = Color.white;
		}

	}
}
