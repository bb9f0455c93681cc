/*
 * Builds the in-game card panel from the player's inventory and runs the use of each card. Start
 * draws up to usableCardsCount INGAME cards at random, without drawing the same inventory entry
 * twice. If the whitelist has entries only those IDs are allowed; otherwise the blacklist, if it
 * has entries, removes IDs. Each card gets an icon holder whose button calls UseCard. Each card's
 * end-of-use event calls HandleCardUsingEnded, which slides the panel away once every holder
 * reports used. The behaviour types in cardsInProgress stop two cards with the same behaviour type
 * from running at once.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Prime31.GoKitLite;

public class CardHolderPanel : MonoBehaviour {
	public enum PanelOrientation {
		HORIZONTAL, VERTICAL
	};

	/// <summary>
	/// Filled in Start, so GetUsableCards and HandleCardUsingEnded need Start to have run first.
	/// </summary>
	private List<CardIconHolder> cards;
	/// <summary>
	/// Behaviour types of cards whose use has begun but not ended: added in UseCard after a
	/// successful Use, removed in HandleCardUsingEnded.
	/// </summary>
	private List<System.Type> cardsInProgress = new List<System.Type>();
	private List<int> usedCards;
	private QuateVia.ingame.BaseTrialGame gameModule;

	public CardIconHolder cardIconHolderPrefab;
	public AudioClip cardUseAudio;
	public int usableCardsCount = 4;
	public PanelOrientation orientation;

	/// <summary>
	/// GoKitLite tween ids; iconTween stays -1 while no shake is running, and UseCard starts a new
	/// shake only in that state.
	/// </summary>
	private int iconTween = -1;
	private int moveTween = -1;
	private Transform _transform;
	/// <summary>
	/// Buffer reused by ComputeBounds so GetWorldCorners does not allocate on each call.
	/// </summary>
	private Vector3[] corners = new Vector3[4];
	private List<int> _blacklistedCardIDs;
	private List<int> _whitelistedCardIDs;

	/// <summary>
	/// Created on first access; Start reads both lists, so entries must be added before Start to
	/// affect the draw, and a non-empty whitelist makes the blacklist ignored.
	/// </summary>
	public List<int> BlacklistedCardIDs {
		get {
			if(_blacklistedCardIDs == null){
				_blacklistedCardIDs = new List<int>();
			}
			return _blacklistedCardIDs;
		}
	}
	public List<int> WhitelistedCardIDs {
		get {
			if(_whitelistedCardIDs == null){
				_whitelistedCardIDs = new List<int>();
			}
			return _whitelistedCardIDs;
		}
	}

	/// <summary>
	/// Returns a new list, empty if none qualify, holding the holders that are neither used nor in
	/// use and whose card reports CanUse.
	/// </summary>
	public List<CardIconHolder> GetUsableCards() {
		List<CardIconHolder> usableCards = new List<CardIconHolder>();
		foreach (var card in cards) {
			if (!card.IsUsed && !card.IsInUse && card.Card.CanUse()) {
				usableCards.Add(card);
			}
		}
		return usableCards;
	}

	/// <summary>
	/// Enables just the layout group that matches the orientation; the DPI scaler constrains height
	/// for a horizontal panel and width for a vertical one.
	/// </summary>
	private void UpdateOrientation() {
		GetComponent<HorizontalLayoutGroup>().enabled = orientation == PanelOrientation.HORIZONTAL;
		GetComponent<VerticalLayoutGroup>().enabled = orientation == PanelOrientation.VERTICAL;
		// switch dpi constraint direction according to layouting
		GetComponent<ComponentDPIScaler>().constraintDirection = orientation == PanelOrientation.HORIZONTAL ?
			ComponentDPIScaler.ConstraintDirection.Height : ComponentDPIScaler.ConstraintDirection.Width;
	}

	void Start () {
		UpdateOrientation();
		_transform = transform;
		PlayerInventory playerInventory =
			QuateVia.player.PlayerHandler.CurrentPlayer.progress.GetSetting(QuateVia.player.ProgressID.playerInventory, new PlayerInventory());
		List<CardInfo> ingameCards = playerInventory.GetCardsOfCategory(CardCategory.INGAME);

		if(WhitelistedCardIDs.Count > 0){
			// Only card IDs in the whitelist can be accepted.
			ingameCards = ingameCards.Where(x => WhitelistedCardIDs.Contains(x.prefabID)).ToList();
		}else if(BlacklistedCardIDs.Count > 0){
			// Only card IDs not in the blacklist can be accepted.
			ingameCards = ingameCards.Where(x => !BlacklistedCardIDs.Contains(x.prefabID)).ToList();
		}

		// For example, 6 eligible cards with usableCardsCount 4 gives 4 cards; 2 eligible cards
		// gives 2.
		int cardCount = Mathf.Min(ingameCards.Count, usableCardsCount);

		List<Card> panelCards = new List<Card>(cardCount);
		usedCards = new List<int>(cardCount);
		// Choose random cards from the inventory.
		for (int i = 0; i < cardCount; ++i) {
			// The int Random.Range excludes its upper bound, and the chosen entry is removed
			// below, so the next draw picks only from the remaining entries.
			var cardIdx = Random.Range(0, ingameCards.Count);
			var cardInfo = ingameCards[cardIdx];
			Card card = Instantiate(QuateVia.game.CardsMap.Instance.GetCard(cardInfo)) as Card;
			// Make sure a same card is not used twice.
			ingameCards.RemoveAt(cardIdx);
			panelCards.Add(card);
		}

		cards = new List<CardIconHolder>(panelCards.Count);
		for(int i = 0; i < panelCards.Count; ++i) {
			var card = panelCards[i];
			var iconHolder = Instantiate(cardIconHolderPrefab) as CardIconHolder;
			iconHolder.Card = card;
			card.CardUsingEndedListeners += HandleCardUsingEnded;
			// The card object sits under its holder; the holder is parented with
			// worldPositionStays false so the panel's layout group places it.
			card.transform.parent = iconHolder.transform;
			iconHolder.transform.SetParent(_transform, false);
			// iconHolder is declared inside the loop, so each lambda captures its own holder
			// rather than the last one.
			iconHolder.GetComponent<Button>().onClick.AddListener(() => UseCard(iconHolder));
			cards.Add(iconHolder);
		}
		// Only show the panel in levels with the default level intention.
		gameModule = FindObjectOfType<QuateVia.ingame.BaseTrialGame>();
		// && binds tighter than ||: the panel hides when there are no cards, or when a game module
		// exists and its level intention is not the default; with no module found, only the card
		// count decides.
		if (cardCount <= 0 || gameModule && gameModule.currentLevel.analysisSettings.levelIntention !=
			default(QuateVia.levels.LevelIntention)) {
			gameObject.SetActive(false);
		}

		// force a canvas update so that container size is actually updated
		if (gameObject.activeSelf) {
			// Layout must be current before AnimatePanel reads the panel's corners, or the offset
			// would come from a stale size.
			Canvas.ForceUpdateCanvases();
			// then set is animated to hidden position
			AnimatePanel(0.5f, false);
		}
	}

	/// <summary>
	/// Stops the shake coroutine and both tweens; the tweens are stopped only while a GoKitLite
	/// instance still exists.
	/// </summary>
	private void OnDestroy(){
		StopCoroutine(iconAnim);
		if(GoKitLite.instance){
			GoKitLite.instance.stopTween(iconTween, false);
			GoKitLite.instance.stopTween(moveTween, false);
		}
	}

	/// <summary>
	/// Checks run in order: pause, level end or no active trial, null holder, behaviour type
	/// already in progress, CanUse, and then Use itself. Only a successful Use plays the sound,
	/// disables the button and records the type, so the method returns true only in that case.
	/// </summary>
	public bool UseCard(CardIconHolder cardHolder) {
		if (QuateVia.Game.Paused || gameModule.levelEnded || gameModule.activeTrial == null)
			return false;

		if (cardHolder == null)
			return false;

		bool shouldUseCard = true;
		if (cardsInProgress.Contains(cardHolder.Card.CardBehaviour.GetType())) {
			if (QuateVia.Game.IsDebugBuild)
				Debug.Log("Tried to use a card type that is already in use: " + cardHolder.Card.CardBehaviour.GetType());
			shouldUseCard = false;
		}
		else {
			shouldUseCard = cardHolder.Card.CanUse();
		}
		if (!shouldUseCard) {
			// Repeated taps during a shake do not stack further animations.
			if(iconTween < 0) {
				iconAnim = CantUseCardAnimation(cardHolder.gameObject);
				StartCoroutine(iconAnim);
			}
			return false;
		}
		bool usedCard = cardHolder.Card.Use();
		if (!usedCard)
			return false;

		if (cardUseAudio != null)
			QuateVia.sound.SoundEngine.Instance.Play(cardUseAudio, 1f, 1f);
		// The button is not re-enabled anywhere in this class, so each holder can start its card
		// once.
		cardHolder.GetComponent<Button>().interactable = false;
		cardsInProgress.Add(cardHolder.Card.CardBehaviour.GetType());
		return true;
	}

	/// <summary>
	/// Whenever any card's use ends, all holders are checked, and the panel hides after a 1 s delay
	/// only when every one reports IsUsed. Removing the type afterwards lets another card with that
	/// behaviour type be used.
	/// </summary>
	private void HandleCardUsingEnded(Card card) {
		usedCards.Add(card.prefabID);
		bool allUsed = true;
		for(int i = 0; i < cards.Count; ++i) {
			if(!cards[i].IsUsed) {
				allUsed = false;
				break;
			}
		}
		if (allUsed) {
			AnimatePanel(1f, true);
		}
		cardsInProgress.Remove(card.CardBehaviour.GetType());
	}

	/// <summary>
	/// GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so corner 2 minus
	/// corner 0 on x gives the width and corner 1 minus corner 0 on y gives the height.
	/// </summary>
	Vector2 ComputeBounds() {
		RectTransform rect = GetComponent<RectTransform>();
		rect.GetWorldCorners(corners);
		Vector2 cornerDist = new Vector2(corners[2].x-corners[0].x, corners[1].y-corners[0].y);
		return cornerDist;
	}

	private IEnumerator iconAnim;

	/// <summary>
	/// Darkens the icon to 75% of its colour with alpha kept. It then rotates +10° in 0.05 s, -10°
	/// in 0.1 s and back in 0.05 s, each step started by the previous step's completion handler.
	/// After the 0.2 s wait, which matches that total, it restores the colour, rotation and
	/// interactable state and clears iconTween.
	/// </summary>
	IEnumerator CantUseCardAnimation(GameObject iconHolder) {
		var button = iconHolder.GetComponent<Button>();
		bool wasInteractable = button.interactable;
		button.interactable = false;
		var icon = iconHolder.GetComponent<CardIconHolder>();
		Image iconImg = icon.icon;
		var iconTr = iconHolder.transform;
		Color col = iconImg.color;
		iconImg.color = new Color(col.r*0.75f, col.g*0.75f, col.b*0.75f, col.a);
		Vector3 currentRot = iconTr.localEulerAngles;
		Vector3 rot = new Vector3(0, 0, 10);

		var tween = GoKitLite.instance.localRotationTo(iconTr, 0.05f, rot+currentRot);
		tween.setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
		iconTween = tween.getId();
		tween.setCompletionHandler( t => {
			rot.z = -rot.z;
			tween = GoKitLite.instance.localRotationTo(t, 0.1f, rot + currentRot);
			tween.setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
			iconTween = tween.getId();

			tween.setCompletionHandler(tr => {
				rot.z = 0;
				tween = GoKitLite.instance.localRotationTo(tr, 0.05f, rot + currentRot);
				tween.setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
				iconTween = tween.getId();
			});
		});
		yield return new WaitForSeconds(0.2f);
		iconImg.color = col;
		iconTween = -1;
		iconTr.localEulerAngles = currentRot;
		button.interactable = wasInteractable;
	}

	/// <summary>
	/// The off-screen point is the panel position shifted up by its height when horizontal, or left
	/// by its width when vertical; for example, a horizontal panel at y 0 that is 2 units tall
	/// hides at y 2. Hiding tweens to that point over 0.75 s and then deactivates the object;
	/// showing uses positionFrom, so the panel starts there and moves back to its laid-out
	/// position.
	/// </summary>
	private void AnimatePanel(float delay, bool hide){
		Vector2 bounds = ComputeBounds();
		Vector3 pos = _transform.position;
		if (orientation == PanelOrientation.HORIZONTAL) {
			pos.y += bounds.y;
		}else{
			pos.x -= bounds.x;
		}

		Prime31.GoKitLite.GoKitLite.Tween tween = null;
		if(hide){
			tween = GoKitLite.instance.positionTo(_transform, 0.75f, pos);
			tween.setDelay(delay);
			tween.setEaseFunction(GoKitLiteEasing.Exponential.EaseOut);
			tween.setCompletionHandler(t => gameObject.SetActive(false));
		}else{
			tween = GoKitLite.instance.positionFrom(_transform, 0.75f, pos);
			tween.setDelay(delay);
			tween.setEaseFunction(GoKitLiteEasing.Exponential.EaseOut);
		}
		moveTween = tween.getId();
	}
}
