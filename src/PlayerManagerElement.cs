/*
 * Drives one player card in a list and, on the instance where expandedCard is set, the enlarged
 * detail view of a card. Init fills a list card from a Player and the stats provider in
 * GameSettings, and hooks up its click and selection toggle. A click in Normal mode asks
 * PlayerManager to expand the card, and in Selection mode it flips the card's toggle. The expanded
 * instance copies the shown values from the clicked card in SetupExpandedCard and rebuilds its
 * stat rows from prefabs. AnimateIn and AnimateOut then run GoKitLite tweens whose ids are kept
 * for OnDestroy, and AnimateOut ends by calling ExpandCard(null) on the manager.
 */
using System;
using QuateVia.player;
using QuateVia.player.alerts;
using Prime31.GoKitLite;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayerManagerElement : MonoBehaviour
{
	/// <summary>
	/// Duration of the scale tweens and the fade-out; the fade-in runs for 0.9 of it and both
	/// position tweens run for 0.8 of it.
	/// </summary>
	private const float ANIM_DURATION = 0.333f;
	/// <summary>
	/// Scale the expanded card grows from in AnimateIn and shrinks to in AnimateOut.
	/// </summary>
	private static readonly Vector3 ANIM_SCALE = new Vector3(0.2f, 0.2f, 0.2f);
	/// <summary>
	/// Day, month and four-digit year separated by dots, with day and month zero-padded to two
	/// digits.
	/// </summary>
	private const string dateFormat = "dd.MM.yyyy";

	/// <summary>
	/// Set in the Inspector on the expanded detail instance. It gates AnimateIn, CloseExpandedCard
	/// and the tween cleanup in OnDestroy, and it makes a click close the card instead of expanding
	/// it.
	/// </summary>
	[SerializeField]
	private bool expandedCard;

	public Image icon;
	public TMP_Text nameText;
	public TMP_Text idText;
	public TMP_Text playTime;
	public TMP_Text lastPlayedTime;
	public TMP_Text contentLanguageText;
	public Toggle selectionToggle;

	[SerializeField]
	private Slider progressBar;

	[Header("Dynamic field")]
	public GameObject dynamicFieldArea;
	public TMP_Text dynamicFieldName;
	public TMP_Text dynamicFieldValue;

	[SerializeField]
	[Header("Expanded card")]
	private Transform statAreaContent;

	[SerializeField]
	private GameObject statRowPrefab;

	[SerializeField]
	private GameObject headingPrefab;

	[SerializeField]
	private GameObject textRowPrefab;

	[Header("Alert level colors")]
	[SerializeField]
	private Color normalBGColor;

	[SerializeField]
	private Color mediumAlertBGColor;

	[SerializeField]
	private Color highAlertBGColor;

	[SerializeField]
	private Image alertIcon;

	/// <summary>
	/// Set by Init or SetupExpandedCard. While it is null, AlertLevel falls back to white icons,
	/// but the click, selection and AnimateOut paths need it to be set.
	/// </summary>
	private PlayerManager manager;
	private string playerName;
	private long playTimeValue;
	private DateTime lastPlayedTimeValue;
	private DateTime createdTimeValue;
	/// <summary>
	/// Formatted dates cached by Init so the expanded card and the dynamic field can reuse them;
	/// each is empty when its timestamp has zero ticks.
	/// </summary>
	private string createdTimeStr;
	private string lastPlayedTimeStr;

	private bool isAnimating;
	private Vector3 expandedFromPosition;
	/// <summary>
	/// Ids of the latest GoKitLite tweens, kept so OnDestroy can stop them; each Animate call
	/// overwrites them.
	/// </summary>
	private int scaleTweenId;
	private int fadeTweenId;
	private int positionTweenId;
	private PlayerAlertLevel alertLevel;

	public long PlayerID { get; private set; }

	public Player PlayerRef { get; private set; }

	/// <summary>
	/// Setting the level also restyles the card. Normal gives the normal background and hides the
	/// alert icon. Medium and high show the icon in the manager's warning or severe colour, or in
	/// white while no manager is set.
	/// </summary>
	public PlayerAlertLevel AlertLevel
	{
		get
		{
			return alertLevel;
		}
		set
		{
			alertLevel = value;

			Color bgColor;
			Color iconColor = Color.white;
			bool showIcon = false;
			switch (alertLevel)
			{
				// ReSharper disable once RedundantCaseLabel
				case PlayerAlertLevel.Normal:
				default:
					bgColor = normalBGColor;
					showIcon = false;
					break;
				case PlayerAlertLevel.MediumAlert:
					bgColor = mediumAlertBGColor;
					showIcon = true;
					if (manager != null)
						iconColor = manager.warningIconColor;
					break;
				case PlayerAlertLevel.HighAlert:
					bgColor = highAlertBGColor;
					showIcon = true;
					if (manager != null)
						iconColor = manager.severeWarningIconColor;
					break;
			}

			// Supported only on main card
			GetComponent<Image>().color = bgColor; // note: this sets the bg color on expanded card, so not all that useful

			// Set icon if any
			if (alertIcon != null)
			{
				alertIcon.gameObject.SetActive(showIcon);
				alertIcon.color = iconColor;
			}
		}
	}

	private CanvasGroup canvasGroup;

	public CanvasGroup CanvasGroup
	{
		get
		{
			// Looked up on first access and cached, so later reads reuse the same component.
			if (canvasGroup == null)
				canvasGroup = GetComponent<CanvasGroup>();
			return canvasGroup;
		}
	}

	public float ProgressValue
	{
		get
		{
			// Reads and writes the Slider directly, so the value is clamped to the slider's own
			// min and max range.
			return progressBar.value;
		}
		set
		{
			progressBar.value = value;
		}
	}

	public bool ProgressBarVisible
	{
		get
		{
			// Reports the slider object's own active flag, not whether it is visible in the
			// hierarchy.
			return progressBar.gameObject.activeSelf;
		}
		set
		{
			progressBar.gameObject.SetActive(value);
		}
	}

	private void OnDestroy()
	{
		// Only the expanded instance starts tweens, and HasInstance is checked so the stop calls
		// run only when a GoKitLite instance exists.
		if (expandedCard && GoKitLite.HasInstance)
		{
			GoKitLite.instance.stopTween(scaleTweenId);
			GoKitLite.instance.stopTween(fadeTweenId);
			GoKitLite.instance.stopTween(positionTweenId);
		}
	}

	/// <summary>
	/// Each call adds the click and toggle listeners again, so a card should be initialised only
	/// once.
	/// </summary>
	public void Init(Player player, PlayerManager manager, bool archivedPlayer)
	{
		this.PlayerRef = player;
		this.PlayerID = player.playerID;
		this.manager = manager;

		createdTimeValue = player.createdTimeStamp;
		lastPlayedTimeValue = player.progressOverview.timeStamp;

		// Without a stats provider, the progress bar is hidden and the AlertLevel setter never
		// runs, so the background keeps the prefab's colour.
		var statsProvider = QuateVia.game.GameSettings.PlayerStatsProvider;
		if (statsProvider != null)
		{
			this.AlertLevel = statsProvider.GetPlayerAlertLevel(player);
			ProgressBarVisible = statsProvider.SupportsPlayerMainProgress();
			// The progress value is fetched only when the provider supports main progress;
			// otherwise the slider keeps its old value but stays hidden.
			if (ProgressBarVisible)
				ProgressValue = statsProvider.GetPlayerMainProgress(player);
		}
		else
		{
			ProgressValue = 0;
			ProgressBarVisible = false;
		}

		// A missing or empty immigrantContentLang entry hides the language label, and a non-empty
		// one is shown as it is.
		string immigrantContentLanguage = player.progressOverview.GetString("immigrantContentLang", null);
		if (!string.IsNullOrEmpty(immigrantContentLanguage))
		{
			contentLanguageText.text = immigrantContentLanguage;
			contentLanguageText.gameObject.SetActive(true);

		}
		else
		{
			contentLanguageText.text = string.Empty;
			contentLanguageText.gameObject.SetActive(false);
		}

		SetID(this.PlayerID);
		SetName(player.playerName);
		createdTimeStr = GetDateString(createdTimeValue);
		lastPlayedTimeStr = GetDateString(lastPlayedTimeValue);
		playTimeValue = player.progressOverview.totalPlayTime;
		playTime.text = GetPlayTimeString(playTimeValue);
		lastPlayedTime.text = GetDateString(lastPlayedTimeValue);

		// Starts with the dynamic field hidden; the None case leaves the field's texts untouched.
		UpdateDynamicField(PlayerManagerSort.SortField.None, null);

		if (selectionToggle != null)
		{
			selectionToggle.isOn = false;
			// The toggle is unticked before the listener is added, so this reset does not fire
			// SelectionToggled.
			selectionToggle.onValueChanged.AddListener(SelectionToggled);
		}

		// Requires a Button on the same object; its clicks are routed through CardClicked.
		GetComponent<Button>().onClick.AddListener(CardClicked);

		// Avatar
		if (player.Thumbnail != null)
		{
			// The sprite covers the whole texture, with its pivot at the bottom-left corner and 1
			// pixel per unit.
			var sprite = Sprite.Create(player.Thumbnail, new Rect(0, 0, player.Thumbnail.width, player.Thumbnail.height), Vector2.zero, 1);
			icon.sprite = sprite;
		}
		else
		{
			// Without a thumbnail, the image is hidden instead of showing whatever sprite the
			// prefab carries.
			icon.enabled = false;
		}
	}

	private void SetID(long playerID)
	{
		// The id label is shown only when cheats are on or the build is a debug build, and its
		// text is set only then.
		idText.gameObject.SetActive(QuateVia.Ekapeli.CheatsEnabled || QuateVia.Game.IsDebugBuild); // Only show in debug builds
		if (idText.gameObject.activeSelf)
			idText.text = playerID.ToString();
	}

	/// <summary>
	/// Copies what the clicked list card shows into this expanded card and rebuilds the stat list:
	/// basic info first, then the provider's rows, then alerts. It reads the card's cached date
	/// strings, so that card must have gone through Init.
	/// </summary>
	public void SetupExpandedCard(PlayerManager manager, PlayerManagerElement card)
	{
		this.manager = manager;
		SetName(card.GetName());
		SetID(card.PlayerID);
		icon.sprite = card.icon.sprite;
		contentLanguageText.text = card.contentLanguageText.text;
		ProgressValue = card.ProgressValue;
		ProgressBarVisible = card.ProgressBarVisible;
		AlertLevel = card.AlertLevel;

		// Change color. Increase lightness slightly
		var image = GetComponent<Image>();
		Color col = image.color;
		float hue, sat, lum;
		col.ToHSL(out hue, out sat, out lum);
		// The colour read here is the one the AlertLevel setter has just applied. Its lightness is
		// raised by 5% and clamped to 1: for example, lum 0.6 becomes 0.63 and lum 0.98 becomes 1.
		image.color = ColorExtensions.HSLToColor(hue, sat, Mathf.Clamp01(lum*1.05f));

		// Clear stat area
		for (int n = statAreaContent.childCount - 1; n >= 0; n--)
			UnityEngine.Object.DestroyImmediate(statAreaContent.GetChild(n).gameObject);

		// Add stats
		AddStatHeading(Language.Get("playerManager_basicInfo"));
		// Play time is copied from the card's already formatted label, while the dates come from
		// the card's cached strings.
		AddStatRow(Language.Get("playerManager_time"), card.playTime.text);
		AddStatRow(Language.Get("playerManager_playedDate"), card.lastPlayedTimeStr);
		AddStatRow(Language.Get("playerManager_createdDate"), card.createdTimeStr);

		var statsProvider = QuateVia.game.GameSettings.PlayerStatsProvider;
		if (statsProvider != null)
		{
			// A row with a null value is drawn as a heading, and any other row as a stat row with
			// its optional icon; a null list adds nothing.
			var basicStatRows = statsProvider.GetBasicStatRows(card.PlayerRef);
			if (basicStatRows != null)
			{
				for (int n = 0; n < basicStatRows.Count; n++)
				{
					var r = basicStatRows[n];
					if (r.statValue == null)
						AddStatHeading(r.statName);
					else
						AddStatRow(r.statName, r.statValue, r.icon);
				}
			}
		}

		AddStatHeading(Language.Get("playerManager_alerts"));
		// Uses this card's level, copied from the clicked card above. Normal gets a single
		// no-alerts row, other levels list the provider's alert rows, and without a provider only
		// the heading is shown.
		if (AlertLevel == PlayerAlertLevel.Normal)
		{
			AddTextRow(Language.Get("playerManager_noAlerts"), manager.noWarningIcon,
				manager.noWarningIconColor);
		}
		else if (QuateVia.game.GameSettings.PlayerStatsProvider != null)
		{
			var alertRows = QuateVia.game.GameSettings.PlayerStatsProvider.GetAlertRows(card.PlayerRef);
			if (alertRows != null)
			{
				for (int n = 0; n < alertRows.Count; n++)
				{
					var r = alertRows[n];
					// Only HighAlert rows get the severe icon and colour; every other level gets
					// the ordinary warning ones.
					bool high = r.alertLevel == PlayerAlertLevel.HighAlert;
					AddTextRow(r.alertText, high ? manager.severeWarningIcon : manager.warningIcon, high ? manager.severeWarningIconColor : manager.warningIconColor);
				}
			}
		}
	}

	public void CloseExpandedCard()
	{
		// Ignored while a tween is running or on a list card, so repeated clicks cannot start a
		// second close.
		if (isAnimating || !expandedCard)
			return;
		AnimateOut();
	}

	public void AnimateIn(Vector3 fromPos)
	{
		if (!expandedCard)
			return;
		// Cleared only by the scale tween's completion handler; the fade and position tweens are
		// shorter and finish earlier.
		isAnimating = true;
		expandedFromPosition = fromPos;
		// Reset so that scaleFrom grows the card from ANIM_SCALE back up to full scale.
		transform.localScale = Vector3.one;

		// Animate scaling
		var tween = GoKitLite.instance.scaleFrom(transform, ANIM_DURATION, ANIM_SCALE)
			.setEaseFunction(GoKitLiteEasing.Back.EaseOut);
		scaleTweenId = tween.getId();
		tween
			.setCompletionHandler( t =>
			{
				isAnimating = false;
			});

		// Animate card fade in
		CanvasGroup.alpha = 0;
		var cardFadetweenProperty = new FloatTweenProperty(CanvasGroup, "alpha", 1, false);
		fadeTweenId = GoKitLite.instance.propertyTween(cardFadetweenProperty, ANIM_DURATION * 0.9f)
			.setEaseFunction(GoKitLiteEasing.Cubic.EaseOut).getId();

		// Clear out any layout components like LayoutElement
		var card = transform as RectTransform;
		// Zero offsets make the RectTransform fill exactly its anchor area before the position
		// tween starts.
		card.offsetMax = Vector2.zero;
		card.offsetMin = Vector2.zero;

		// Animate position
		var posTween = GoKitLite.instance.positionFrom(transform, ANIM_DURATION * 0.8f, fromPos)
			.setEaseFunction(GoKitLiteEasing.Cubic.EaseOut);
		// fromPos was stored in expandedFromPosition so AnimateOut can move the card back to the
		// same place.
		positionTweenId = posTween.getId();
	}

	public void AnimateOut()
	{
		isAnimating = true;
		transform.localScale = Vector3.one;

		// Animate scaling
		var tween = GoKitLite.instance.scaleTo(transform, ANIM_DURATION, ANIM_SCALE)
			.setEaseFunction(GoKitLiteEasing.Cubic.EaseOut);
		scaleTweenId = tween.getId();
		tween
			.setCompletionHandler( t =>
			{
				isAnimating = false;
				// Once the card has shrunk, the manager is told that no card is expanded; this
				// happens only if the scale tween completes.
				manager.ExpandCard(null);
			});

		// Animate card fade out
		CanvasGroup.alpha = 1f;
		var fadeTweenProperty = new FloatTweenProperty(CanvasGroup, "alpha", 0, false);
		fadeTweenId = GoKitLite.instance.propertyTween(fadeTweenProperty, ANIM_DURATION)
			.setEaseFunction(GoKitLiteEasing.Cubic.EaseOut).getId();

		// Animate position
		var posTween = GoKitLite.instance.positionTo(transform, ANIM_DURATION * 0.8f, expandedFromPosition)
			.setEaseFunction(GoKitLiteEasing.Cubic.EaseOut);
		positionTweenId = posTween.getId();
	}

	/// <summary>
	/// The prefab must carry a PlayerManagerStatRow. The row is parented without keeping world
	/// position, so it follows the layout of statAreaContent and lands after the existing rows.
	/// </summary>
	private GameObject AddStatRow(string stat, string value, Sprite icon = null)
	{
		var go = Instantiate(statRowPrefab);

		// Set name and value
		var row = go.GetComponent<PlayerManagerStatRow>();
		row.SetText(stat, value, icon);

		// Parent to stat content
		go.transform.SetParent(statAreaContent, false);

		return go;
	}

	/// <summary>
	/// Uses textRowPrefab and leaves the value empty; the icon keeps the prefab's colour.
	/// </summary>
	private GameObject AddTextRow(string text, Sprite icon = null)
	{
		var go = Instantiate(textRowPrefab);

		// Set name and value
		var row = go.GetComponent<PlayerManagerStatRow>();
		row.SetText(text, null, icon);

		// Parent to stat content
		go.transform.SetParent(statAreaContent, false);

		return go;
	}

	/// <summary>
	/// Same as the two-argument overload, but it also tints the icon; the alert section uses this
	/// overload.
	/// </summary>
	private GameObject AddTextRow(string text, Sprite icon, Color iconColor)
	{
		var go = Instantiate(textRowPrefab);

		// Set name and value
		var row = go.GetComponent<PlayerManagerStatRow>();
		row.SetText(text, null, icon);
		row.SetIconColor(iconColor);

		// Parent to stat content
		go.transform.SetParent(statAreaContent, false);

		return go;
	}

	/// <summary>
	/// The first TMP_Text found in the heading prefab or its children receives the title.
	/// </summary>
	private GameObject AddStatHeading(string title)
	{
		var go = Instantiate(headingPrefab);

		// Set title
		var headingText = go.GetComponentInChildren<TMP_Text>();
		headingText.text = title;

		// Parent to stat content
		go.transform.SetParent(statAreaContent, false);

		return go;
	}

	private void SetName(string name)
	{
		playerName = name;
		nameText.text = name;
	}

	public string GetName()
	{
		return playerName;
	}

	public long GetPlayTime()
	{
		return playTimeValue;
	}

	public DateTime GetCreatedDate()
	{
		return createdTimeValue;
	}

	public DateTime GetLastPlayedDate()
	{
		return lastPlayedTimeValue;
	}

	/// <summary>
	/// Gives whole hours and leftover whole minutes and drops the seconds: for example, 5,400,000
	/// ms gives 1h 30m and 59,999 ms gives 0m.
	/// </summary>
	private static string GetPlayTimeString(long milliseconds)
	{
		long hours = milliseconds / 3600000L;
		long minutes = (milliseconds - hours * 3600000L) / 60000L;
		if (hours > 0)
			return hours + "h " + minutes + "m";
		return minutes + "m";
	}

	private static string GetDateString(DateTime dateTime)
	{
		// A default DateTime, with zero ticks, counts as no date and gives an empty string.
		if (dateTime.Ticks == 0)
			return string.Empty;
		// UtcNow minus Now is the negative of the current local UTC offset, so subtracting it adds
		// that offset. With local time at UTC+2, the delta is -2h and the time moves 2h later
		// before formatting; the offset used is today's, not the one in force on that date.
		var timeDelta = System.DateTime.UtcNow - System.DateTime.Now;
		dateTime -= timeDelta;
		return dateTime.ToString(dateFormat);
	}

	private void CardClicked()
	{
		if (!expandedCard)
		{
			// A click on a list card does nothing in any other mode. In Selection mode it flips
			// the toggle, which in turn runs SelectionToggled.
			if (manager.CurrentMode == PlayerManager.PlayerManagerMode.Normal)
				manager.ExpandCard(this);
			else if (manager.CurrentMode == PlayerManager.PlayerManagerMode.Selection)
				selectionToggle.isOn = !selectionToggle.isOn;
		}
		else
		{
			CloseExpandedCard();
		}
	}

	/// <summary>
	/// Ticking any card switches the manager into Selection mode; unticking returns it to Normal
	/// only when CountSelectedPlayers reports none left.
	/// </summary>
	private void SelectionToggled(bool selected)
	{
		if (selected)
		{
			manager.CurrentMode = PlayerManager.PlayerManagerMode.Selection;
		}
		else if (manager.CountSelectedPlayers() <= 0)
		{
			manager.CurrentMode = PlayerManager.PlayerManagerMode.Normal;
		}
	}

	/// <summary>
	/// A row from the stats provider; a null statValue makes SetupExpandedCard draw it as a
	/// heading.
	/// </summary>
	public struct BasicStatRow
	{
		public string statName;
		public string statValue;
		public Sprite icon;

		public BasicStatRow(string name, string value, Sprite icon = null)
		{
			this.statName = name;
			this.statValue = value;
			this.icon = icon;
		}
	}

	/// <summary>
	/// One alert from the provider. Only alertText and alertLevel are read here, and the level
	/// picks the icon and colour.
	/// </summary>
	public struct AlertRow
	{
		public string alertText;
		public PlayerAlertLevel alertLevel;
		public DateTime timestamp;

		public AlertRow(string alertText, PlayerAlertLevel alertLevel, DateTime timestamp)
		{
			this.alertText = alertText;
			this.alertLevel = alertLevel;
			this.timestamp = timestamp;
		}
	}

	/// <summary>
	/// Only CreationDate shows the extra field, filled with the sort button's label and the cached
	/// created-date string. None, name, play time and last played hide it, because the card already
	/// shows those values.
	/// </summary>
	internal void UpdateDynamicField(PlayerManagerSort.SortField fieldType, string sortFieldText)
	{
		if (dynamicFieldArea == null)
			return;

		bool active = true;

		switch (fieldType)
		{
			case PlayerManagerSort.SortField.None:
			case PlayerManagerSort.SortField.PlayerName:
			case PlayerManagerSort.SortField.PlayTime:
			case PlayerManagerSort.SortField.LastPlayedDate:
				// In this case the dynamic field is not needed - because the main values are already shown in the card
				active = false;
				break;
			case PlayerManagerSort.SortField.CreationDate:
				dynamicFieldName.text = sortFieldText;
				dynamicFieldValue.text = createdTimeStr;
				break;
		}

		dynamicFieldArea.SetActive(active); // note: this is the root object toggle
	}
}
