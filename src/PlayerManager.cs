/*
 * Drives the player list screen: it shows either active or archived players of the current group
 * as cards and lets the user select, archive, unarchive, sort and expand them. Archived status is
 * a set of player IDs held in a static list shared by all instances. That list is loaded from a
 * per-user file by ReadArchivedPlayers or lazily by IsArchived, and it is rewritten by
 * SaveArchivedPlayers after every change. Start must load this list before listing players,
 * because ListPlayers reads it directly. Archiving runs as a coroutine that fades the chosen cards
 * out and removes them, and the currentlyArchiving flag blocks overlapping requests.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using QuateVia.files;
using QuateVia.player;
using System.IO;
using System.IO.IsolatedStorage;
using QuateVia.user;

public class PlayerManager : MonoBehaviour {

	public enum PlayerManagerMode {
		Normal,
		Selection
	}

	const string archivedPlayersFileName = "ArchivedPlayers";

	public GameObject PlayerListPrefab;
	public RectTransform PlayersList;

	[Header("Sidebar Tabs")]
	public GameObject playersTab;
	public GameObject archivedPlayersTab;

	/// <summary>
	/// Static and shared. A null value means not loaded yet, which IsArchived handles by reading
	/// the file and ResetArchivedList forces.
	/// </summary>
	private static List<long> archivedPlayers;
	private List<PlayerManagerElement> playerElements = new List<PlayerManagerElement> ();
	private bool showingArchivedPlayers;
	private PlayerManagerSort[] SortFields;

	public PlayerManagerSort firstSort;

	public ScrollRect scrollRect;

	/// <summary>
	/// This starts as Selection so that Start's assignment of Normal differs from the current value
	/// and actually switches the panels. The setter ignores assignments of the current value.
	/// </summary>
	private PlayerManagerMode currentMode = PlayerManagerMode.Selection;

	public PlayerManagerMode CurrentMode {
		get {
			return currentMode;
		}
		set {
			if (value != currentMode) {
				currentMode = value;

				sortingPanel.SetActive (value == PlayerManagerMode.Normal);
				actionPanel.SetActive (value == PlayerManagerMode.Selection);
			}
		}
	}

	[Header("Upper Panels")]
	public GameObject sortingPanel;
	public GameObject actionPanel;

	public GameObject archiveButton;
	public GameObject unarchiveButton;
	public GameObject resetImmigrantLanguageButton;

	[Header("Background")]
	public Camera mainCamera;
	public Color playersBackColor;
	public Color archivedPlayersBackColor;


	[Header("Expanded Card stuff")]
	[SerializeField]
	private GameObject expandedCardScreen;
	[SerializeField]
	private PlayerManagerElement expandedCard;
	public Sprite warningIcon;
	public Sprite severeWarningIcon;
	public Sprite noWarningIcon;
	public Color warningIconColor = Color.white;
	public Color severeWarningIconColor = Color.white;
	public Color noWarningIconColor = Color.white;

	bool currentlyArchiving;
	/// <summary>
	/// Filled by ArchiveSelectedPlayers and read by ArchiveAnimationRoutine, which clears it only
	/// when the fade has finished.
	/// </summary>
	List<PlayerManagerElement> playersBeingArchived = new List<PlayerManagerElement>();

	public static bool IsArchived(long playerID)
	{
		if(archivedPlayers == null)
		{
			ReadArchivedPlayers ();
		}
		return archivedPlayers.Contains (playerID);
	}

	// Use this for initialization
	void Start () {

		SortFields = (PlayerManagerSort[])FindObjectsOfType (typeof(PlayerManagerSort));


		// The panels are set before listing because ListPlayers also forces Normal mode.
		CurrentMode = PlayerManagerMode.Normal;

		// This must precede ShowPlayersButtonClicked, since ListPlayers calls Contains on the
		// static list without a null check.
		ReadArchivedPlayers ();
		ShowPlayersButtonClicked ();
		ExpandCard (null);

		if(QuateVia.LaunchConfig.Instance.gameID != QuateVia.GameID.REFERENCE_IMMIGRANT)
		{
			resetImmigrantLanguageButton.SetActive(false);
		}
	}

	public void ShowPlayersButtonClicked()
	{
		ListPlayers (true);

		firstSort.sortValue = 0;
		firstSort.Clicked ();

		mainCamera.backgroundColor = playersBackColor;
	}

	public void ShowArchivedPlayersButtonClicked()
	{
		ListPlayers (false);

		firstSort.sortValue = 0;
		firstSort.Clicked ();

		mainCamera.backgroundColor = archivedPlayersBackColor;
	}

	public void ResetImmigrantLanguage()
	{
		// For every selected card, the player's immigrant content language is cleared in both the
		// player and its progress overview, the card's text is blanked, and the player is saved.
		// Progress is loaded first when it is absent.
		for(int i = 0; i < playerElements.Count; ++i)
		{
			if(playerElements[i].selectionToggle.isOn)
			{
				long playerID = playerElements[i].PlayerID;
				QuateVia.player.Player player = QuateVia.user.UserHandler.Instance.CurrentUser.CurrentGroup.GetPlayer(playerID);
				if(player != null)
				{
					if(player.progress == null)
					{
						player.LoadLocalPlayerProgress();
					}

					player.ImmigrantContentLanguage = null;
					player.progressOverview.SetString("immigrantContentLang", null);

					playerElements[i].contentLanguageText.text = string.Empty;

					player.SaveLocalData();
					player.UpdateProgressOverview();
				}
			}
		}
	}

	public void ExpandCard(PlayerManagerElement card)
	{
		if(card == null)
		{
			expandedCardScreen.SetActive(false);
		}
		else
		{
			expandedCardScreen.SetActive(true);
			expandedCard.SetupExpandedCard(this, card);
			expandedCard.AnimateIn(card.transform.position);
		}
	}


	void ListPlayers(bool activePlayers)
	{
		showingArchivedPlayers = !activePlayers;

		archiveButton.SetActive (activePlayers);
		unarchiveButton.SetActive (!activePlayers);

		CurrentMode = PlayerManagerMode.Normal;

		// Old cards are destroyed immediately, looping backward over the children as they are
		// removed. This way PlayersList holds only the new cards before Sort reorders its
		// children.
		playerElements.Clear ();
		for (int i = PlayersList.childCount - 1; i >= 0; i--) {
			DestroyImmediate(PlayersList.GetChild(i).gameObject);
		}

		for (int i = 0; i < UserHandler.Instance.CurrentUser.CurrentGroup.Players.Count; ++i) {

			QuateVia.player.Player player = UserHandler.Instance.CurrentUser.CurrentGroup.Players[i];
			if (player == null)
				continue;

			bool playerArchived = archivedPlayers.Contains(player.playerID);

			// Only players matching the requested tab are kept: archived players on the archived
			// tab, unarchived players otherwise.
			if (activePlayers && playerArchived || !activePlayers && !playerArchived)
				continue;
			if (player != null) {
				if (player.progressOverview == null) {
					player.LoadLocalProgressOverview ();
				}
				GameObject playerElement = Instantiate (PlayerListPrefab);
				PlayerManagerElement playerManagerElement = playerElement.GetComponent<PlayerManagerElement> ();
				// The third argument is true when building the archived list.
				playerManagerElement.Init (player, this, !activePlayers);

				playerElement.transform.SetParent (PlayersList, false);

				playerElements.Add (playerManagerElement);
			}
		}
	}

	public int CountSelectedPlayers()
	{
		int count = 0;
		for(int i = 0; i < playerElements.Count; ++i)
		{
			if(playerElements[i].selectionToggle.isOn)
			{
				++count;
			}
		}
		return count;
	}

	public void SelectAllPlayers()
	{
		int selectionCount = CountSelectedPlayers ();

		bool targetState;
		// If not every card is selected, all cards are selected. Otherwise all are cleared. For
		// example, 3 of 5 selected turns all on, 5 of 5 turns all off, and an empty list does
		// nothing.
		if (selectionCount >= 0 && selectionCount < playerElements.Count)
		{
			targetState = true;
		}
		else
		{
			//Toggle off all
			targetState = false;
		}

		for(int i = 0; i < playerElements.Count; ++i)
		{
			playerElements[i].selectionToggle.isOn = targetState;
		}
	}

	public void ExitSelectionMode()
	{
		for(int i = 0; i < playerElements.Count; ++i)
		{
			playerElements[i].selectionToggle.isOn = false;
		}

		CurrentMode = PlayerManagerMode.Normal;
	}

	private static void ReadArchivedPlayers()
	{
		try {
			// A fresh list is created before any file access, so a failed read leaves an empty
			// list instead of null. Unparsable lines and duplicate IDs are skipped.
			archivedPlayers = new List<long>();

			FileInfo archivedPlayersFile = DataStorage.Instance.GetUserGameFile (UserHandler.Instance.CurrentUser.UserID, archivedPlayersFileName);
			if (archivedPlayersFile.Exists) {
				string[] lines = FileOperations.ReadTextLines(archivedPlayersFile, true);
				
				foreach(string line in lines)
				{
					long lineAsLong;
					if(long.TryParse(line, out lineAsLong))
					{
						if(!archivedPlayers.Contains(lineAsLong))
						{
							archivedPlayers.Add(lineAsLong);
						}
					}
				}
			} 
		}
		catch (IsolatedStorageException ie) {
			Debug.Log(ie.Message);
		}
		catch (FileNotFoundException fe) {
			Debug.Log(fe.Message);
		}
		catch (IOException ie) {
			Debug.Log(ie.Message);
		}
		catch (System.Exception e)
		{
			Debug.LogException(e);
		}
	}

	private void SaveArchivedPlayers()
	{
		try {

			FileInfo archivedPlayersFile = DataStorage.Instance.GetUserGameFile (UserHandler.Instance.CurrentUser.UserID, archivedPlayersFileName);

			// IDs are written one per line, each ending in '\n'. An empty set deletes the file
			// instead of writing an empty one.
			if(archivedPlayers.Count > 0)
			{
				System.Text.StringBuilder sb = new System.Text.StringBuilder();

				for(int i = 0; i < archivedPlayers.Count; i++) {
					sb.Append(archivedPlayers[i].ToString());
					sb.Append('\n');
				}

				FileOperations.WriteTextFile(archivedPlayersFile, sb.ToString());
			}
			else
			{
				archivedPlayersFile.Delete();
			}

		}
		catch (System.Exception e) {
			Debug.LogException(e);
		}

	}
	public void ArchiveSelectedPlayers()
	{
		// Ignored while an archive fade is still running, because the coroutine still uses
		// playersBeingArchived.
		if (currentlyArchiving)
			return;

		playersBeingArchived.Clear ();

		for (int i = 0; i < playerElements.Count; i++) {
			var player = playerElements [i];
			if (player.selectionToggle.isOn) {
				playersBeingArchived.Add(player);
			}
		}

		if (playersBeingArchived.Count <= 0)
			return;

		// The same action archives on the active tab and unarchives on the archived tab.
		if (!showingArchivedPlayers) {		
			ArchivePlayers();
		} else {
			UnArchivePlayers();
		}
	}

	void UnArchivePlayers() {

		currentlyArchiving = true;

		for (int i = 0; i < playersBeingArchived.Count; i++) {
			archivedPlayers.Remove(playersBeingArchived[i].PlayerID);
		}

		SaveArchivedPlayers ();

		StartCoroutine (ArchiveAnimationRoutine ());
	}

	void ArchivePlayers() {

		currentlyArchiving = true;

		for (int i = 0; i < playersBeingArchived.Count; i++) {
			var playerElement = playersBeingArchived [i];
			// Duplicates are skipped, so an ID appears in the saved file only once.
			if (archivedPlayers.Contains (playerElement.PlayerID))
				continue;

			archivedPlayers.Add (playerElement.PlayerID);
		}

		SaveArchivedPlayers ();

		StartCoroutine (ArchiveAnimationRoutine ());
	}

	public IEnumerator ArchiveAnimationRoutine() {

		// The cards are made non-interactive so that they cannot be clicked or toggled while
		// fading.
		for (int i = 0; i < playersBeingArchived.Count; i++) {
			playersBeingArchived[i].GetComponent<Button> ().enabled = false;
			playersBeingArchived[i].GetComponent<Button> ().interactable = false;
			playersBeingArchived [i].selectionToggle.interactable = false;
		}

		const float timeShort = 0.25f;

		float time = 0f;
		while (time < timeShort) {

			for (int i = 0; i < playersBeingArchived.Count; i++) {
				var fader = playersBeingArchived [i].CanvasGroup;
				if (fader.alpha > 0) {
					// Alpha drops by 4 per second over 0.25 seconds, so a card at alpha 1 reaches
					// about 0 when the loop ends.
					fader.alpha -= 4f * Time.deltaTime;
				}
			}
			time += Time.deltaTime;
			yield return null;
		}

		// After the fade, each card is removed from playerElements and destroyed. The list is then
		// cleared and the guard released, allowing another archive.
		for (int i = 0; i < playersBeingArchived.Count; i++) {
			var player = playersBeingArchived [i];
			playerElements.Remove(player);
			if(player != null)
				Destroy(player.gameObject);
		}

		playersBeingArchived.Clear ();

		currentlyArchiving = false;
	}

	internal static void ResetArchivedList()
	{
		archivedPlayers = null;
	}

	internal void Sort(PlayerManagerSort sorter, int sortValue, string sortFieldText)
	{
		// Every other sort header is reset to 0, so only the chosen header shows a sort state.
		for (int i = 0; i < SortFields.Length; i++) {
			if(SortFields[i] == sorter)
				continue;
			SortFields [i].SetSortValue(0);
		}

		sorter.SetSortValue (sortValue);

		Sort (sorter.sortField, sorter.sortValue, sortFieldText);

		// The view jumps back to the top after reordering.
		scrollRect.verticalNormalizedPosition = 1f;
		scrollRect.StopMovement ();
	}

	void Sort (PlayerManagerSort.SortField fieldType, int direction, string sortFieldText)
	{
		// The dynamic field is updated before the early return, so lists with zero or one card
		// still show the field's text.
		for (int i = playerElements.Count - 1; i >= 0; i--) {
			playerElements [i].UpdateDynamicField (fieldType, sortFieldText);
		}

		if (playerElements.Count < 2)
			return;

		// The cards are detached, sorted, then reattached in sorted order. The layout follows
		// sibling order, so the reattach order becomes the display order.
		List<Transform> childrenList = new List<Transform> ();
		
		for (int i = PlayersList.childCount - 1; i >= 0; i--) {
			childrenList.Add (PlayersList.GetChild (i));
			PlayersList.GetChild (i).SetParent (null, false);
		}

		childrenList.Sort (new PlayerManagerComparison (fieldType, direction));

		for (int i = 0; i < childrenList.Count; i++) {
			childrenList [i].SetParent (PlayersList, false);
		}
	}
}

/// <summary>
/// Orders card transforms by one field. The field comparison is multiplied by direction, so a
/// direction of -1 reverses the order and 0 makes all cards equal.
/// </summary>
class PlayerManagerComparison : IComparer<Transform> {

	PlayerManagerSort.SortField field;

	int direction;

	public PlayerManagerComparison (PlayerManagerSort.SortField field, int direction)
	{
		this.field = field;
		this.direction = direction;
	}

	public int Compare (Transform item1, Transform item2)
	{

		PlayerManagerElement element1 = item1.GetComponent<PlayerManagerElement> ();
		PlayerManagerElement element2 = item2.GetComponent<PlayerManagerElement> ();

		switch (field) {
		case PlayerManagerSort.SortField.PlayerName:
			return element1.GetName().CompareTo (element2.GetName()) * direction;
		case PlayerManagerSort.SortField.PlayTime:
			return element1.GetPlayTime().CompareTo (element2.GetPlayTime()) * direction;
		case PlayerManagerSort.SortField.CreationDate:
			return element1.GetCreatedDate().CompareTo (element2.GetCreatedDate()) * direction;
		case PlayerManagerSort.SortField.LastPlayedDate:
			return element1.GetLastPlayedDate().CompareTo (element2.GetLastPlayedDate()) * direction;
		}

		// Returned for any field value not handled by the switch.
		return 0;
	}
}
