/*
 * A menu that lists the unregistered players of the default player group at index 0 and registers
 * the checked ones on the server, one player at a time. RegisterSelected queues the checked
 * entries, shows a progress dialog and starts RegisterNextQueued, which handles the player at the
 * head of the queue and validates its research code first when that is required. A successful
 * registration removes the entry, saves the player and queues a game state upload, and a
 * successful upload then queues a minilogs upload. Every path ends in PlayerRegistrationDone,
 * which dequeues that player and either continues with the next one or closes the dialog.
 * OpenPlayerAdopterIfRequired opens this menu automatically for a user who hasn't been checked on
 * this device.
 */
using UnityEngine;
using System.Collections.Generic;
using QuateVia;
using QuateVia.ui;
using QuateVia.ui.menus;
using System;
using QuateVia.game;
using QuateVia.user;
using QuateVia.player;
using QuateVia.connection;
using QuateVia.playerselector;
using UnityEngine.UI;
using TMPro;

namespace QuateVia.playerregistration
{
	/// <summary>
	/// Handles player adoption and registration.
	/// A UI that allows the user to register local players to servers.
	/// </summary>
	public class PlayerAdopter : BaseMenu
	{
		public AdoptablePlayerEntry adoptablePlayerPrefab;
		public RectTransform playersHolder;
		public Image currentUserButtonImage;
		public Image localUserButtonImage;
		public Color highlightColor;
		public TextMeshProUGUI titleText;

		private List<AdoptablePlayerEntry> playerEntries = new List<AdoptablePlayerEntry>();
		/// <summary>
		/// The head of the queue is the player being processed; it is dequeued only in
		/// PlayerRegistrationDone, so one registration chain runs at a time.
		/// </summary>
		private Queue<AdoptablePlayerEntry> selectedEntries = new Queue<AdoptablePlayerEntry>();
		/// <summary>
		/// Set by any successful registration; Close reads it to decide whether the player selector
		/// must reload.
		/// </summary>
		private bool registered = false;

		/// <summary>
		/// OpenPlayerAdopterIfRequired sets this to true so entries start checked on the automatic
		/// opening; OnEnable resets it after Populate, so later openings start unchecked.
		/// </summary>
		public static bool PlayersSelectedByDefault = false;

		void OnEnable()
		{
			Populate();
			PlayersSelectedByDefault = false;
			// With more than four entries, the panel offsets are set to 10 at the bottom and -40
			// at the top.
			if (playerEntries.Count > 4)
			{
				//This changes the parent size
				RectTransform parent = GetComponent<RectTransform>();
				parent.offsetMin = new Vector2(parent.offsetMin.x, 10f);
				parent.offsetMax = new Vector2(parent.offsetMax.x, -40f);
			}
		}
		
		public void Close()
		{
			// Captured and reset before closing, so the next opening starts with no registrations
			// recorded.
			bool reloadPlayerSelector = registered;
			registered = false;
			ClearEntries();
			MenuManager.Instance.BackToPreviousMenu();
			if(reloadPlayerSelector && Ekapeli.EkapeliInstance.CurrentSceneName == SceneName.playerSelector)
			{
				PlayerSelector.ForcePlayersReload();
				Ekapeli.EkapeliInstance.ActivateModule(SceneName.playerSelector);
			}
		}
		
		void Populate()
		{
			ClearEntries();
			
			List<Player> players = GetUserPlayers();
			if(players != null)
			{
				for (int i = 0; i < players.Count; i++)
				{
					AdoptablePlayerEntry entry = Instantiate(adoptablePlayerPrefab);
					entry.transform.SetParent(playersHolder, false);
					entry.player = players[i];
					entry.toggle.isOn = PlayersSelectedByDefault;
					playerEntries.Add(entry);
				}
			}
		}
		
		void ClearEntries()
		{
			selectedEntries.Clear();
			for(int i = 0; i < playerEntries.Count; i++)
				Destroy(playerEntries[i].gameObject);
			playerEntries.Clear();
		}
		
		public List<Player> GetUserPlayers()
		{
			PlayerGroup group = null;
				// Reads the default group at index 0, not the current user's group.
				group = PlayerGroup.LoadPlayerGroup(User.GetDefaultPlayerGroupName(0));

			if(group != null && group.Players.Count > 0)
			{
				List<Player> players = new List<Player>();
				for(int i = 0; i < group.Players.Count; i++)
				{
					Player player = group.Players[i];
					if (!player.IsRegistered)
						players.Add(player);
				}
				return players;
			}
			
			return null;
		}
		
		public void RegisterSelected()
		{
			selectedEntries.Clear();
			for(int i = 0; i < playerEntries.Count; i++)
			{
				AdoptablePlayerEntry entry = playerEntries[i];
				if(entry.toggle.isOn)
					selectedEntries.Enqueue(entry);
			}
			// Nothing happens when no entry is checked.
			if (selectedEntries.Count > 0)
			{
				MenuManager.Instance.ShowProgressDialog(Language.Get("registerLocalPlayersWait", ValtaNix.Localization.TK.SHEET_SERVERS), true);
				RegisterNextQueued();
			}
		}

		void RegisterNextQueued()
		{
			// Peek leaves the player queued until its chain of callbacks reaches
			// PlayerRegistrationDone.
			Player selectedPlayer = selectedEntries.Peek().player;
			
			selectedPlayer.LoadLocalData(); // load the local data first

			// The research code is validated only when code entry is required, servers are used
			// and the user isn't local; otherwise the player registers directly with its existing
			// code.
			if(GameSettings.PlayerCreation.askPlayerCode && GameSettings.useServers && !UserHandler.Instance.CurrentUser.isLocal)
			{
				PlayerHandler.ValidateLocalPlayerCode(UserHandler.Instance.CurrentUser, selectedPlayer, selectedPlayer.ResearchCode, ValidationCallback);
			}
			else
			{
				PlayerHandler.RegisterLocalPlayer(selectedPlayer, selectedPlayer.playerID, selectedPlayer.ResearchCode, RegisterCallback);
			}
		}

		void ValidationCallback(bool result, Player player, string newResearchCode)
		{
			if(result == true)
			{
				// The player takes the validated code, but registration is passed the code held
				// before the update.
				string oldCode = player.ResearchCode;
				if(oldCode != newResearchCode)
				{
					player.ResearchCode = newResearchCode;
				}
				PlayerHandler.RegisterLocalPlayer(player, player.playerID, oldCode, RegisterCallback);
			}
			else
			{
				Debug.LogWarning("Failed to validate research code " + player.ResearchCode + " for player " + player.playerName);
				// A failed validation skips this player and moves on to the next queued one.
				PlayerRegistrationDone(player.playerID);
			}
		}

		void RegisterCallback(GraphoStatusCode result, Player updatedPlayer, long oldPlayerID, long newPlayerID)
		{
			if (result == GraphoStatusCode.OK)
			{
				registered = true;
				Debug.Log("Local player " + oldPlayerID + " registered as " + newPlayerID);
				
				//Remove adapted player
				for(int i = 0; i < playerEntries.Count; i++)
				{
					AdoptablePlayerEntry entry = playerEntries[i];
					if(entry.playerID == oldPlayerID)
					{
						playerEntries.RemoveAt(i);
						Destroy(entry.gameObject);
						break;
					}
				}

				updatedPlayer.LoadLocalData();
				updatedPlayer.ChangeGraphoPointsCount(1);

				//Save and upload the updated player data
				PlayerHandler.SavePlayerToDisk(updatedPlayer);
				// Both saves happen before the game state upload is queued.
				PlayerDataSaver.Instance.SaveToDisk(); // also save before uploading new data
				GameServer.Instance.QueueNetworkCall(() => GameServer.Instance.SetGameState(updatedPlayer, PlayerDataSent, false), 10);
			}
			else
			{
				GUIHandler.ShowMessageDialog(null, Language.Get("playerCreationFailed", ValtaNix.Localization.TK.SHEET_SERVERS) + oldPlayerID + ", " + result, DialogType.MessageWithCloseButton);
				PlayerRegistrationDone(oldPlayerID);
			}
		}

		void PlayerDataSent(GraphoStatusCode result, Player player, int localDataVersion, System.DateTime localDataTimeStamp, long localZalnenorPoints, int serverDataVersion, System.DateTime serverDataTimeStamp, long serverGraphopoints)
		{
			if (result == GraphoStatusCode.OK)
			{
				Debug.Log("Game state set for player " + player.playerID + ", sending minilogs");
				// Minilogs are sent only after the game state upload succeeds.
				GameServer.Instance.QueueNetworkCall(() => GameServer.Instance.SendMinilogs(player, MiniLogsSent), 10);
			}
			else
			{
				GUIHandler.ShowMessageDialog("Error sending data",
				                             "Failed to send game data of player" + player.playerName + ", result code: " + result, 
				                             DialogType.MessageWithCloseButton);
				PlayerRegistrationDone(player.playerID);
			}
		}

		void MiniLogsSent(GraphoStatusCode result, User user, Player player)
		{
			if (result == GraphoStatusCode.OK)
			{
				Debug.Log("Minilogs sent for player " + player.playerID);
			}
			else
			{
				GUIHandler.ShowMessageDialog("Error sending data",
				                             "Failed to send minilogs of player" + player.playerName + ", result code: " + result, 
				                             DialogType.MessageWithCloseButton);
			}

			// The chain ends here whether or not the minilogs were sent.
			PlayerRegistrationDone(player.playerID);
		}

		void PlayerRegistrationDone(long playerID)
		{
			selectedEntries.Dequeue();
			// Stops when the connection is lost, leaving the remaining queued players unprocessed.
			if (selectedEntries.Count > 0 && GameServer.ConnectionAvailable)
				RegisterNextQueued();
			else
			{
				MenuManager.Instance.CloseProgressDialog();
				// The menu closes by itself only once every listed player has been registered.
				if(playerEntries.Count <= 0)
					Close();
			}
		}

		internal static void OpenPlayerAdopterIfRequired(int currentPlayerCount)
		{
			//Is this the first time that device is used with this account and are there local players to be registered?
			string key = "localPlayersChecked_" + UserHandler.Instance.CurrentUser.UserID;
			// The key is per user on this device. The menu opens when that user was never checked
			// or has no current players, and the flag is stored only when unregistered players
			// exist and the menu actually opens.
			if (PlayerPrefs.GetInt(key, 0) == 0 || currentPlayerCount == 0)
			{
                if (HasUnregisteredPlayers())
                {
                    PlayerPrefs.SetInt(key, 1);
                    PlayersSelectedByDefault = true;
                    MenuManager.Instance.SwitchMenu("PlayerAdoption");
                }
			}
		}

		private static bool HasUnregisteredPlayers()
		{
			PlayerGroup group = PlayerGroup.LoadPlayerGroup(User.GetDefaultPlayerGroupName(0));
			if(group != null)
			{
				return group.HasUnregisteredPlayers();
			}
			
			return false;
		}
	}
}
