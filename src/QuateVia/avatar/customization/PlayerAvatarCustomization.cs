using QuateVia.connection;
using QuateVia.player;
using QuateVia.playerselector;
using QuateVia.ui;
using UnityEngine;

namespace QuateVia.avatar.customization
{
	/// <summary>
	/// Last step of the player creation: the avatar of the new player made by the creation form
	/// (BasePlayerCreationForm.newPlayer). Accepting it registers the player and shows it in the player
	/// selector; going back returns to the module that opened this one.
	/// </summary>
	public class PlayerAvatarCustomization : GameModule
	{
		/// <summary>
		/// Static, so it survives module switches; when nothing has been set, going back opens the
		/// player selector.
		/// </summary>
		private static SceneName previousModule = SceneName.PlayerSelector;

		public static void SetPreviousModule(SceneName module)
		{
			previousModule = module;
		}

		void Awake()
		{
			// The player is still being created
			mustHaveCurrentPlayer = false;
		}

		/// <summary>
		/// Creates the player with the chosen avatar.
		/// </summary>
		public void AcceptAvatar()
		{
			// The result arrives in PlayerRegistered.
			PlayerHandler.RegisterNewPlayer(BasePlayerCreationForm.newPlayer, PlayerRegistered);
		}

		private void PlayerRegistered(GraphoStatusCode result, Player player, long oldPlayerID, long newPlayerID)
		{
			if (result == GraphoStatusCode.OK)
			{
				// The form's pending player is cleared only on success, so a failed attempt keeps
				// it.
				BasePlayerCreationForm.newPlayer = null;
				// The highlight flag is set before the selector is reloaded and started.
				PlayerSelector.highlightNewPlayer = true;
				PlayerSelector.ForcePlayersReload();
				PlayerSelector.StartPlayerSelector();
			}
			else
			{
				// On failure, shows the old player ID and the status, then returns to the previous
				// module.
				GUIHandler.ShowMessageDialog(null, Language.Get("playerCreationFailed", ValtaNix.Localization.TK.SHEET_SERVERS) + oldPlayerID + ", " + result, DialogType.MessageWithCloseButton);
				ExitModule();
			}
		}

		public override bool ExitModule()
		{
			Game.Instance.ActivateModule(previousModule);
			return true;
		}
	}
}
