/*
 * A menu that lists the registered, non-archived players of the current user's group as toggle
 * entries. For the checked players, it can send their local data to the server or delete their
 * local player files. Deleting files closes the menu and, in the player selector scene, reloads
 * the players. Both actions require servers to be enabled, a non-local user and an available
 * connection; otherwise a message dialog is shown.
 */
using UnityEngine;
using System.Collections.Generic;
using QuateVia;
using QuateVia.ui;
using QuateVia.ui.menus;
using QuateVia.game;
using QuateVia.user;
using QuateVia.player;
using QuateVia.connection;
using QuateVia.playerselector;
using System.IO;

namespace QuateVia.playerregistration
{
	/// <summary>
	/// Logic for Force sync/download menu
	/// </summary>
	public class ForceSync : BaseMenu
	{
		public AdoptablePlayerEntry adoptablePlayerPrefab;
		public RectTransform playersHolder;

		private List<AdoptablePlayerEntry> playerEntries = new List<AdoptablePlayerEntry>();
		/// <summary>
		/// Rebuilt from the entry toggles by UpdateSelected before each action.
		/// </summary>
		private List<AdoptablePlayerEntry> selectedEntries = new List<AdoptablePlayerEntry>();

		public void Close(bool reload)
		{
			ClearEntries();
			MenuManager.Instance.BackToPreviousMenu();
			// The reload resets the player group, forces a player reload and reactivates the
			// selector, and happens only when the current scene is the player selector.
			if (reload && Ekapeli.EkapeliInstance.CurrentSceneName == SceneName.playerSelector)
			{
				UserHandler.Instance.CurrentUser.ResetCurrentPlayerGroup();
				PlayerSelector.ForcePlayersReload();
				Game.Instance.ActivateModule(SceneName.playerSelector);
			}
		}

		void OnEnable()
		{
			// The list is rebuilt each time the menu is enabled, so entries reflect the group as
			// it is now.
			Populate();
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
					playerEntries.Add(entry);
				}
			}
		}
		
		private void ClearEntries()
		{
			selectedEntries.Clear();
			
			// Entry objects are destroyed as well as removed, so repeated Populate calls don't
			// stack duplicates.
			for(int i = 0; i < playerEntries.Count; i++)
				Destroy(playerEntries[i].gameObject);
			playerEntries.Clear();
		}
		
		public List<Player> GetUserPlayers()
		{
			PlayerGroup group = UserHandler.Instance.CurrentUser.CurrentGroup;
			// Returns null when there is no group or it is empty; Populate then creates no
			// entries.
			if(group != null && group.Players.Count > 0)
			{
				List<Player> players = new List<Player> ();
				for(int i = 0; i < group.Players.Count; i++)
				{
					Player player = group.Players[i];
					if (player.IsRegistered && !PlayerManager.IsArchived(player.playerID))
						players.Add (player);
				}
				return players;
			}
			
			return null;
		}
		
		public void ForceUploadSelected()
		{
			if (GameSettings.useServers && !UserHandler.Instance.CurrentUser.isLocal && GameServer.ConnectionAvailable)
			{
				Debug.Log("Force send player data");
				UpdateSelected();
				for (int i = 0; i < selectedEntries.Count; i++)
				{
					Player player = selectedEntries[i].player;
					if (player.IsRegistered)
					{
						// Local data is loaded before sending, so the upload carries what is
						// stored on the device.
						player.LoadLocalData();
						PlayerHandler.SendPlayerData(player, true, null);
					}
				}
			}
			else
			{
				GUIHandler.ShowMessageDialog(null, "No server connection!", DialogType.MessageWithCloseButton);
			}
		}

		public void ForceDownloadSelected()
		{
			if (GameSettings.useServers && !UserHandler.Instance.CurrentUser.isLocal && GameServer.ConnectionAvailable)
			{
				Debug.Log("Force load player data");
				UpdateSelected();

				for (int i = 0; i < selectedEntries.Count; i++)
				{
					Player player = selectedEntries [i].player;
					if (player.IsRegistered)
					{
						FileInfo file = PlayerHandler.GetPlayerFile (player.playerID);
						// Refresh updates the FileInfo's cached state after the delete.
						if (file.Exists)
						{
							file.Delete ();
							file.Refresh ();
						}
					}
				}
				Close (true);
			}
			else
			{
				GUIHandler.ShowMessageDialog(null, "No server connection!", DialogType.MessageWithCloseButton);
			}
		}

		void UpdateSelected()
		{
			selectedEntries.Clear();
			for(int i = 0; i < playerEntries.Count; i++)
			{
				AdoptablePlayerEntry entry = playerEntries[i];
				if(entry.toggle.isOn)
					selectedEntries.Add(entry);
			}
		}
	}
}
