/*
 * Sets up a player's avatar, by default the logged-in player's, from that player's stored avatar
 * settings, and wires item equipping back into those settings. Awake fills in the player and
 * settings before base setup and marks the avatar initialized. It may then resume a timed scale
 * effect saved in the player's progress. Settings assigned later apply at once when the avatar is
 * initialized and active; otherwise only a pending colour update is flagged.
 */
using UnityEngine;
using QuateVia.player;
using QuateVia.avatar.items;

namespace QuateVia.avatar
{
	public class PlayerAvatar : BaseAvatar
	{
		internal static bool restoreScalerEffect = true;

		public bool initialized { get; private set; }
		public Player playerData
		{
			get;
			set;
		}
		
		private PlayerAvatarSettings _avatarSettings;
		public bool useCurrentPlayerAvatar = true;

		public PlayerAvatarSettings playerAvatarSettings
		{
			get
			{
				return _avatarSettings;
			}
			set
			{
				_avatarSettings = value;
				
				// Only do anything if we are up and running
				// Models are loaded async and the Awake function might not have been called yet,
				// Hence we delay the intialization until the initialization function is called upon enable
				if (initialized && gameObject.activeInHierarchy)
				{
					UpdateGender(false);
					UpdateItemsAndColors(true);
				} else {
					updated = UpdateType.Colors;
				}
			}
		}

		/// <summary>
		/// Returns the first object tagged Player that carries this component, or null.
		/// </summary>
		public static GameObject FindActivePlayerAvatar()
		{
			GameObject[] goArray = GameObject.FindGameObjectsWithTag("Player");
			foreach (var g in goArray) 
			{
				if (g.GetComponent<PlayerAvatar>() != null)
					return g;
			}
			return null;
		}

		protected override void Awake()
		{
			// Store a reference to the current logged in player
			if (playerData == null) {
				playerData = PlayerHandler.CurrentPlayer;
			}
	
			if (playerAvatarSettings == null)
			{
				if (useCurrentPlayerAvatar && playerData != null) {
					playerAvatarSettings = playerData.avatarSettings;
					// Copies the player's gender into the settings; that setter raises events only
					// when the value differs.
					playerAvatarSettings.Gender = playerData.gender;
				} else {
					playerAvatarSettings = new PlayerAvatarSettings();
				}
			}

			avatarCustomization = _avatarSettings;
			
			base.Awake();

			initialized = true;
			
			RestoreScaleEffect();	
			
			itemEquipListener = new ItemEquipListener(EquipItem);
		}

		private void RestoreScaleEffect()
		{
			if (!restoreScalerEffect)
				return;

			if (playerData == null)
				return;

			// An existing scaler in the scene means the effect is already running, so nothing is
			// restored.
			TimedAvatarScaler scaler = GameObject.FindObjectOfType<TimedAvatarScaler>();
			if (scaler == null)
			{
				var data = playerData.progress.GetSetting<QuateVia.Protobuf.ProtoTimedAvatarScaler>(ProgressID.avatarScalerData);

				if (data != null)
				{
					// Both values are seconds of play time. With 10 minutes saved and 240 seconds
					// elapsed, 240 < 600, so a scaler is added with 6 minutes left; at 600 or more
					// the saved data is deleted instead.
					float elapsedTime = playerData.analysisData.TotalGameTimeSeconds - data.startTimeStamp;

					if (Game.IsDebugBuild)
					{
						ErrorLog.LogInfo("ABOUT TO RESTORE SCALER, elapsed play time: " + elapsedTime + " / " + data.durationInMinutes*60);
					}

					if (elapsedTime < data.durationInMinutes * 60)
					{
						scaler = Game.Instance.gameObject.AddComponent<TimedAvatarScaler>();
						data.durationInMinutes = Mathf.Max(0, data.durationInMinutes - elapsedTime / 60f);

						scaler.ProtoData = data;
						
						if (Game.IsDebugBuild)
						{
							ErrorLog.LogInfo("RESTORING.. " + data.durationInMinutes);
						}
						scaler.StartScaler(true);
					} else {
						playerData.progress.RemoveSetting(ProgressID.avatarScalerData, DataChangeImportance.Normal);
					}
				}
			}
		}
		
		public void EquipItem(WearableItem itemDefinition, bool worn)
		{
			if (worn)
			{
				playerAvatarSettings.EquipItem(itemDefinition.prefabID);
			} else {
				playerAvatarSettings.UnEquipItem(itemDefinition.prefabID);
			}
		}	
	}
}
