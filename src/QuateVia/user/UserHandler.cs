/*
 * Keeps the known users keyed by ID, loaded from a protobuf file in the users directory, and
 * tracks which user is current. CreateInstance builds the singleton: it loads the file, makes sure
 * a local parent user with ID 0 exists, creates the auto-login manager, and picks the current user
 * from the saved auto-login, falling back to the local user. Changes made through AddUser reach
 * disk only when SaveToFile runs. Auto-login records are stored separately through
 * AutoLoginManager. Revoking a refresh token waits for the server callback before clearing the
 * token locally and saving.
 */
using QuateVia.connection;
using QuateVia.files;
using QuateVia.Protobuf.User;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace QuateVia.user
{
    /// <summary>
    /// This class is used for getting and setting the current user.
    /// </summary>
    public sealed class UserHandler
    {
        private const short VERSION = 1;
        /// <summary>
        /// The local user always exists after CreateInstance, is a parent, and serves as the
        /// fallback whenever no other current user is set.
        /// </summary>
        public const long LOCAL_USER_ID = 0;
		private static UserHandler instance;
        private const string LOCAL_USERNAME = "_local_user_";

        private Dictionary<long, User> users = new Dictionary<long, User>();

        private UserHandler() { }

        public User CurrentUser
        {
            get
            {
                // A null current user, for example after SelectUser with an unknown ID or after
                // RemoveAutoLogin, falls back to the local user on the next read.
                if (currentUser == null)
                {
                    currentUser = users[LOCAL_USER_ID];
                }

                return currentUser;
            }
            set
            {
                currentUser = value;
            }
        }

        private static string USERS_FILE_NAME = "users.proto";
        private User currentUser;
        /// <summary>
        /// Set only when reading or parsing the users file throws; a missing or empty file leaves
        /// it false.
        /// </summary>
        private bool loadFailed;

        public AutoLoginManager autoLoginManager { get; private set; }

        public static UserHandler Instance
        {
            get
            {
                if (instance == null)
                {
                    CreateInstance();
                }
                return instance;
            }
            private set
            {
                instance = value;
            }
        }

        /// <summary>
        /// Calling this again replaces the existing instance, reloading users from disk and
        /// rereading the auto-login.
        /// </summary>
        public static void CreateInstance()
        {
            if (instance != null)
            {
                Debug.Log("Recreating UserHandler");
            }

            instance = new UserHandler();
            instance.LoadFromFile();

            if(instance.users == null)
            {
                instance.users = new Dictionary<long, User>();
            }

            if (!instance.users.ContainsKey(LOCAL_USER_ID))
            {
                User localUser = new User(LOCAL_USER_ID, LOCAL_USERNAME);
                localUser.UserType = UserType.PARENT;
                localUser.isLocal = true;
                instance.users[LOCAL_USER_ID] = localUser;

                // After a failed load the file is not rewritten, so an unreadable users file is
                // kept instead of being replaced by one that holds only the local user.
                if (!instance.loadFailed)
                {
                    instance.SaveToFile();
                }
            } else
            {
                instance.users[LOCAL_USER_ID].isLocal = true;
            }

            instance.autoLoginManager = new AutoLoginManager();
            ProtoUserAutoLogin autoLogin = instance.autoLoginManager.GetAutoLogin();
			if (autoLogin != null)
			{
                // A saved auto-login whose ID is no longer in the file is logged as an error, and
                // the local user is used.
                if(instance.HasUser(autoLogin.userID))
                {
                    instance.currentUser = instance.users[autoLogin.userID];
                    Debug.Log("Current user: " + instance.currentUser.UserName);
                } else
                {
                    Debug.LogError("Saved user " + autoLogin.userID + " not found");
                    instance.currentUser = instance.users[LOCAL_USER_ID];
                }
			} else
            {
                instance.currentUser = instance.users[LOCAL_USER_ID];
            }
		}

		/// <summary>
		/// Replaces any user with the same ID; the change stays in memory until SaveToFile runs.
		/// </summary>
		public void AddUser(User user)
		{
			users[user.UserID] = user;
		}

		public bool HasUser(long userID)
		{
			return users.ContainsKey(userID);
		}

		/// <summary>
		/// Returns true only when a non-empty file was read and parsed; a missing file returns
		/// false without marking the load as failed.
		/// </summary>
		private bool LoadFromFile()
		{
			try
			{
                FileInfo file = GetUsersFile();
                if (file.Exists && file.Length > 0)
                {
                    byte[] bytes = FileOperations.ReadBinaryFileBytesAuto(file);
                    Deserialize(bytes);
                    return true;
                }
			}
			catch (Exception e)
			{
				Debug.LogWarning("Failed to deserialize users file");
				loadFailed = true;
				Debug.LogException(e);
			}
            return false;
		}

		private void Deserialize(byte[] bytes)
		{
			// The dictionary is replaced before parsing, so a parse exception leaves an empty set,
			// which CreateInstance then fills with the local user.
			users = new Dictionary<long, User>();
			ProtoUsersSave protoUserSave = ValtaNix.serialization.ProtoSerializer.DeserializeProtoObject<ProtoUsersSave>(bytes);
			if (protoUserSave.users != null)
			{
				foreach (ProtoUser protoUser in protoUserSave.users)
				{
					users[protoUser.userID] = new User(protoUser);
				}
			}
		}

		private static FileInfo GetUsersFile()
		{
			return new FileInfo(Path.Combine(DataStorage.Instance.GetUsersDir().FullName, USERS_FILE_NAME));
		}

		internal void SaveToFile()
		{
			FileInfo file = GetUsersFile();
			if (!file.Exists)
			{
				DirectoryInfo parent = file.Directory;
				if (!parent.Exists)
				{
					parent.Create();
					parent.Refresh();
				}
			}

			ProtoUsersSave protoUserSave = new ProtoUsersSave();
			protoUserSave.users = new List<ProtoUser>(users.Count);
			foreach (User u in users.Values)
			{
				protoUserSave.users.Add(u);
			}
			byte[] protoUserBytes = ValtaNix.serialization.ProtoSerializer.SerializeProtoObject(protoUserSave);
			FileOperations.WriteBinaryFileAuto(protoUserBytes, file);
            Debug.Log("Users file saved to " + file.FullName);
		}
		/// <summary>
		/// True when any user besides the local one exists, since the local user is always present.
		/// </summary>
		internal bool HasActualUsers()
		{
			return users.Count > 1;
		}

		internal User GetUser(long userID)
		{
            if(!users.ContainsKey(userID))
            {
                return null;
            }
			return users[userID];
		}

        internal User FindUser(string userName)
        {
            foreach (KeyValuePair<long, User> us in users)
			{
                User u = us.Value;
                // Uses an exact, case-sensitive name match and returns the first user found, or
                // null if none matches.
                if (u.UserName == userName)
                {
                	return u;
                }
            }
            return null;
        }

		internal void SelectUser(long userID)
		{
			User user = GetUser(userID);
			if (user == null)
			{
				Debug.LogError("Could not find user " + userID);
            } else
            {
                Debug.Log("Selected user " + user.UserName);
            }

			CurrentUser = user;
		}

		/// <summary>
		/// Clears the saved auto-login and the current user; when removeFromServer is set, a
		/// non-local auto-login user who has a refresh token also gets a server request to revoke
		/// it.
		/// </summary>
		internal void RemoveAutoLogin(bool removeFromServer = false)
        {
            ProtoUserAutoLogin autoLogin = autoLoginManager.GetAutoLogin();
            if (autoLoginManager != null && autoLogin != null)
            {
                if (HasUser(autoLogin.userID))
                {
                    User user = users[autoLogin.userID];
                    if (!user.isLocal && removeFromServer)
                    {
                        RemoveRefreshToken(user);
                    }
                }
                autoLoginManager.SaveAutoLogin(null);
            }
            currentUser = null;
        }

        internal void RemoveRefreshToken(User user)
        {
            if (user.RefreshToken != null)
            {
                AuthServer.Instance.RemoveRefreshToken(user, RemoveRefreshTokenCallback);
            }
        }

        private void RemoveRefreshTokenCallback(User user, GraphoStatusCode result)
		{
			// Only a successful server reply clears the token and device name and saves the users
			// file; the auto-login is rewritten if it still points at this user.
			if (result == GraphoStatusCode.OK)
			{
				// Locally remove device login token
				user.RefreshToken = null;
				user.deviceName = null;
				SaveToFile();
				if (autoLoginManager.GetAutoLogin() != null && autoLoginManager.GetAutoLogin().userID == user.UserID)
				{
					SaveAutoLogin(user);
				}
			}
		}

		internal void SaveAutoLogin(User user)
		{
			ProtoUserAutoLogin autoLogin = new ProtoUserAutoLogin();
			// The record stores the game ID from LaunchConfig together with the user's ID.
			autoLogin.gameID = (long)LaunchConfig.Instance.gameID;
			autoLogin.userID = user.UserID;
			autoLoginManager.SaveAutoLogin(autoLogin);
        }
    }
}
