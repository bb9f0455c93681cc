/*
 * Wraps a protobuf user record and exposes its fields as properties. The local flag, auth token
 * and player token live only in this object, and Serialize does not write them. The current player
 * group is found lazily from the stored group name or a per-user default. It is then loaded or
 * created, and cached until it is reset or reassigned. Player lookups go through that group,
 * except for ID zero. Implicit conversions let User and ProtoUser be used in place of each other.
 */
using System.Collections.Generic;
using QuateVia.files;
using QuateVia.ValtaNix.serialization;
using QuateVia.player;
using QuateVia.Protobuf.User;
using UnityEngine;

namespace QuateVia.user
{
	/// <summary>
	/// Wraps and deserializes stored user data.
	/// </summary>
	public class User
	{
		private ProtoUser protoData;
		private PlayerGroup _currentGroup;

		public User()
		{
			protoData = new ProtoUser();
		}

		/// <summary>
		/// The chained constructor already creates a ProtoUser, and this line replaces it with
		/// another empty one before the fields are set.
		/// </summary>
		public User(long userID, string userName)
			: this()
		{
			protoData = new ProtoUser();
			UserID = userID;
			UserName = userName;
			PlayerGroupNames = new List<string>();
		}

		/// <summary>
		/// The given record may have no group list, so an empty one is attached to make later
		/// Contains and Add calls work.
		/// </summary>
		public User(ProtoUser protoUser)
		{
			protoData = protoUser;
			if (PlayerGroupNames == null)
			{
				PlayerGroupNames = new List<string>();
			}
		}

		#region Public Properties
		public bool isLocal { get; set; }

		/// <summary>
		/// The timestamp is stored as DateTime ticks, so a stored 0 reads back as
		/// DateTime.MinValue.
		/// </summary>
		public System.DateTime lastPlayerProfileUpdateOnServer
		{
			get { return new System.DateTime(protoData.timeStamp); }
			set { protoData.timeStamp = value.Ticks; }
		}

		public long UserID
		{
			get { return protoData.userID; }
			set { protoData.userID = value; }
		}

		public string UserName
		{
			get { return protoData.userName; }
			set { protoData.userName = value; }
		}

		public string deviceName
		{
			get { return protoData.deviceName; }
			set { protoData.deviceName = value; }
		}

		public string RefreshToken
		{
			get { return protoData.refreshToken; }
			set { protoData.refreshToken = value; }
		}

		public string AuthToken { get; set; }
		public PlayerTokenC PlayerToken { get; set; }

		public UserType UserType
		{
			// The stored value is a byte, so only UserType values from 0 to 255 survive a round
			// trip.
			get { return (UserType)protoData.userType; }
			set { protoData.userType = (byte)value; }
		}

		public List<string> PlayerGroupNames
		{
			get { return protoData.playerGroups; }
			set { protoData.playerGroups = value; }
		}

		public PlayerGroup CurrentGroup
		{
			get
			{
				if (_currentGroup == null)
				{
					// With no stored group name, user 42 falls back to the group "42_default".
					string tmpGroup = protoData.currentPlayerGroupName ?? GetDefaultPlayerGroupName(UserID);
					_currentGroup = PlayerGroup.LoadPlayerGroup(tmpGroup);
					if (_currentGroup == null)
					{
						// If no group can be loaded, a new one is created under that name and
						// recorded in PlayerGroupNames. User data is saved at once only when the
						// new group is a default group.
						_currentGroup = new PlayerGroup(tmpGroup);
						if (!PlayerGroupNames.Contains(tmpGroup))
						{
							PlayerGroupNames.Add(tmpGroup);
							if (_currentGroup.isDefault)
							{
								UserHandler.Instance.SaveToFile();
							}
						}
					}
				}
				return _currentGroup;
			}
            set
			{
				_currentGroup = value;
                if (_currentGroup != null)
				{
					protoData.currentPlayerGroupName = _currentGroup.groupName;
				}
				else
				{
					protoData.currentPlayerGroupName = null;
				}
				// Changing the group drops the player token, because that token lists the player
				// IDs it grants rights for.
				PlayerToken = null;
			}
		}

		#endregion

		public byte[] Serialize()
		{
			return ProtoSerializer.SerializeProtoObject(protoData);
		}

		public void UserLoggedOut()
		{
			Debug.Log("User logged out");
			CurrentGroup = null;
		}

		/// <summary>
		/// Gets player by ID
		/// </summary>
		public Player GetPlayer(long playerID)
		{
			// ID 0 never reaches the group lookup. It returns the current player only when that
			// player is a test player.
			if (playerID == 0)
			{
				//Offline user
				if (PlayerHandler.CurrentPlayer != null && PlayerHandler.CurrentPlayer.IsTestPlayer)
				{
					return PlayerHandler.CurrentPlayer;
				}
				return null;
			}
			else
			{
				return CurrentGroup.GetPlayer(playerID);
			}
		}

		/// <summary>
		/// Gets player from current playerGroup by name
		/// </summary>
		public Player GetPlayer(string playerName)
		{
			return CurrentGroup.GetPlayer(playerName);
		}

		public static string GetDefaultPlayerGroupName(long userID)
		{
			return userID + "_default";
		}

		public void ResetCurrentPlayerGroup()
		{
			_currentGroup = null;
		}

		public static implicit operator ProtoUser(User user)
		{
			return user.protoData;
		}

		public static implicit operator User(ProtoUser protoUser)
		{
			// The object initializer replaces the record after the parameterless constructor has
			// run. Unlike the ProtoUser constructor, it leaves a missing group list as null.
			return new User
			{
				protoData = protoUser
			};
		}

		public class PlayerTokenC
		{
			private string token;
			private long[] validPlayerIDs;

			public PlayerTokenC(string token, long[] validPlayerIDs)
			{
				this.token = token;
				this.validPlayerIDs = validPlayerIDs;
			}

			public string GetToken()
			{
				return token;
			}

			public bool HasRightsForPlayer(long id)
			{
				// A linear scan that returns true on the first ID that matches.
				for (int i = 0; i < validPlayerIDs.Length; i++)
				{
					if (validPlayerIDs[i] == id)
					{
						return true;
					}
				}
				return false;
			}
		}
	}
}
