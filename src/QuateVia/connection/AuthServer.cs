/*
 * Keeps one shared connection to the authentication server and runs account operations over it:
 * registration, password login, fetching an auth token from a refresh token, revoking a refresh
 * token, and changing or resetting a password. Each operation builds a request packet whose
 * parameters go in a fixed order, waits for the response from Send, and maps the server status to
 * a result for the callback. Login and registration store their results through UserHandler, which
 * adds the user, saves to file and selects the user. Operations that need an auth token go through
 * CheckAuth, which fetches one with GetAuthToken when it is missing and then re-enters the
 * operation; authCheckCount bounds these round trips until AuthSuccess resets it. Most callbacks
 * are queued to the main thread with Loom, but CheckAuth and GetAuthToken call back on the calling
 * thread.
 */
using System;
using System.Threading;
using QuateVia.user;

namespace QuateVia.connection
{
    public class AuthServer : GraphoServerConnection
    {

        protected override int ProtocolVersion { get { return 2; } }

        /// <summary>
        /// The one shared instance. CreateNewInstance replaces it and ShutDown sets it to null, so
        /// the static properties below report no instance until the next CreateNewInstance.
        /// </summary>
        private static AuthServer connection;

        public static AuthServer Instance { get { return connection; } }
        public static bool hasInstance { get { return connection != null; } }
        /// <summary>
        /// False when there is no instance, so callers can check availability without first
        /// null-checking Instance.
        /// </summary>
        public static bool ConnectionAvailable { get { return connection != null && connection.ServerConnectionAvailable; } }

        /// <summary>
        /// Creates the auth server connection using the server settings of the launch configuration
        /// </summary>
        /// <param name="config"></param>
        public static void CreateNewInstance(LaunchConfig config)
        {
            // The previous connection is shut down and awaited before the static field points at
            // the new one.
            if (connection != null)
            {
                connection.ShutDownAndWaitToFinish();
            }

            if (Game.IsDebugBuild)
            {
                UnityEngine.Debug.Log("Creating auth server instance to " + config.AuthServerSettings.ServerURL);
            }

            // config and serverSettings are assigned before SetupConnection receives the instance.
            connection = new AuthServer();
            connection.config = config;
            connection.serverSettings = config.AuthServerSettings;
            SetupConnection(connection);
        }


        /// <summary>
        /// Sends email, password, a fixed key string and the locale text as REGISTER_USER
        /// parameters, in that order. A null response maps to connectiondown. Known failure
        /// statuses map to their own results, with BruteForceIP and BruteForceUser both mapping to
        /// bruteforced, and any other non-OK status maps to otherfailure.
        /// </summary>
        public void RegisterUser(string email, string password, RegisterUserCallback callback)
        {
            GraphoRequestPacket packet = new GraphoRequestPacket(GraphoServerCommands.REGISTER_USER);
            packet.AddParameter(email);
            packet.AddParameter(password);
            packet.AddParameter("YOUR_REGISTRATION_KEY");
            packet.AddParameter(config.Locale.ToString());
            GraphoResponsePacket response = Send(packet, 60*1);

            if (response == null)
            {
                Loom.QueueOnMainThread(() => { callback(RegisterUserResult.connectiondown); });
                return;
            }
            else if (response.serverResult != GraphoStatusCode.OK)
            {
                if (response.serverResult == GraphoStatusCode.UserAlreadyExists)
                {
                    Loom.QueueOnMainThread(() => { callback(RegisterUserResult.userexists); });
                }
                else if (response.serverResult == GraphoStatusCode.PasswordNotGoodEnough)
                {
                    Loom.QueueOnMainThread(() => { callback(RegisterUserResult.passwordbad); });
                }
                else if (response.serverResult == GraphoStatusCode.InvalidLogin)
                {
                    Loom.QueueOnMainThread(() => { callback(RegisterUserResult.usernamebad); });
                }
                else if (response.serverResult == GraphoStatusCode.BruteForceIP || response.serverResult == GraphoStatusCode.BruteForceUser)
                {
                    Loom.QueueOnMainThread(() => { callback(RegisterUserResult.bruteforced);});
                }
                else
                {
                    Loom.QueueOnMainThread(() => { callback(RegisterUserResult.otherfailure); });
                }
                return;
            }

            // On OK the first response parameter is the new user's ID. The user is added, written
            // to file and selected before succeeded is queued to the main thread.
            long id = response.GetNextParameter<long>();
            User user = new User(id, email);
            UserHandler.Instance.AddUser(user);
            UserHandler.Instance.SaveToFile();
            UserHandler.Instance.SelectUser(id);
            Loom.QueueOnMainThread(() => { callback(RegisterUserResult.succeeded); }); 
        }

        /// <summary>
        /// Attempts to login to server using userName/password
        /// </summary>
        /// <param name="userName">user's username</param>
        /// <param name="password">user's password</param>
        /// <param name="deviceID">name of device (user dependable)</param>
        /// <param name="permanentLogin">set to true to keep login permanently, no password needed ever afterwards</param>
        /// <param name="callback">receives the result and the User if successfull</param>
        public void LoginWithPassword(string userName, string password, string deviceID, bool permanentLogin, LoginCallback callback)
        {
            // Parameters go in the order user name, password, device ID, permanent-login flag,
            // game ID, with the game ID widened to long.
            GraphoRequestPacket packet = new GraphoRequestPacket(GraphoServerCommands.LOGIN_USER);
            packet.AddParameter(userName);
            packet.AddParameter(password);
            packet.AddParameter(deviceID);
            packet.AddParameter(permanentLogin);
            packet.AddParameter((long)config.gameID);
            GraphoResponsePacket response = Send(packet, 20);

            // A null response and an explicit NoConnection status are handled the same way and
            // reported with no user.
            if (response == null || response.serverResult == GraphoStatusCode.NoConnection)
            {
                // Connection failed or aborted before getting response?
                Loom.QueueOnMainThread(() => { callback(GraphoStatusCode.NoConnection, null, 0); });
                return;
            }
            else if (response.serverResult == GraphoStatusCode.PasswordAbuse)
            {
                // For PasswordAbuse the response carries the seconds left before another attempt,
                // passed as the callback's third argument; the other failure paths pass 0.
                long secondsLeft = response.GetNextParameter<long>();
                Loom.QueueOnMainThread(() => { callback(response.serverResult, null, secondsLeft); });
                return;
                

            } else if (response.serverResult != GraphoStatusCode.OK && response.serverResult != GraphoStatusCode.PasswordOkRequireChange)
            {
                // Logging in failed
                Loom.QueueOnMainThread(() => { callback(response.serverResult, null, 0);});
                return;
            }

            // Only OK and PasswordOkRequireChange get this far. The response parameters must be
            // read in order: user ID here, then the refresh token, then the auth token.
            long serverUserID = -1;
            if (response.serverResult == GraphoStatusCode.OK || response.serverResult == GraphoStatusCode.PasswordOkRequireChange)
            {
                serverUserID = response.GetNextParameter<long>();
            }

            // Looks the user up by server ID first, then by name. For example, if local user 5 is
            // named a and the server returns 7 for a, GetUser(7) finds nothing and FindUser(a)
            // returns user 5, whose ID mismatch below discards it, so a new user 7 is added
            // alongside it.
            User user = UserHandler.Instance.GetUser(serverUserID); // find user
            if (user == null)
            {
                user = UserHandler.Instance.FindUser(userName);
            }

            if (user != null)
            {
                // A user found by ID but stored under another name is renamed to the name just
                // used for login.
                if (user.UserName != userName)
                {
                    UnityEngine.Debug.LogWarning("Found user with same ID but different email");
                    user.UserName = userName;
                }


                // A user whose ID differs from the server's is dropped, so the block below creates
                // a fresh user with the server's ID.
                if (user.UserID != serverUserID)
                {
                    UnityEngine.Debug.LogWarning("Found user with same email address but different ID");
                    user = null;
                }
            }

            if (user == null)
            {
                // Create new user
                user = new User(serverUserID, userName);
                UserHandler.Instance.AddUser(user);
                UserHandler.Instance.SaveToFile();

            }

            // Save new auth and refresh tokens!
            string refreshToken = response.GetNextParameter<string>();
            user.RefreshToken = refreshToken; // we need this token to fetch auth token
            user.deviceName = deviceID;
            // Auto-login is saved only when permanentLogin was requested, after the refresh token
            // and device name are set on the user. The auth token is assigned only after that
            // save.
            if (permanentLogin)
            {
                UserHandler.Instance.SaveAutoLogin(user);
                UserHandler.Instance.SaveToFile();
            }

            user.AuthToken = response.GetNextParameter<string>(); //authToken is released only when refresh token is verified
            // Selecting by serverUserID finds this user because it now carries that ID, whether it
            // was matched or newly created.
            UserHandler.Instance.SelectUser(serverUserID);

            // PasswordOkRequireChange is passed through unchanged; any other success is reported
            // as OK.
            if (response.serverResult == GraphoStatusCode.PasswordOkRequireChange)
            {
                Loom.QueueOnMainThread(() => { callback(response.serverResult, user, 0); });
            }
            else
            {
                Loom.QueueOnMainThread(() => { callback(GraphoStatusCode.OK, user, 0); });
            }
        }



        public delegate void RegisterUserCallback(RegisterUserResult result);
        /// <summary>
        /// The outcomes RegisterUser reports. Every server status other than the four named
        /// failures becomes otherfailure.
        /// </summary>
        public enum RegisterUserResult
        {
            succeeded,
            connectiondown,
            userexists,
            passwordbad,
            usernamebad,
            bruteforced,
            otherfailure
        }

        /// <summary>
        /// secondsLeftToLoginAgain is read from the response only for PasswordAbuse; other outcomes
        /// pass 0.
        /// </summary>
        public delegate void LoginCallback(GraphoStatusCode result, User user, long secondsLeftToLoginAgain);


        /// <summary>
        /// Reports OK at once if the user has an auth token, InvalidRefreshToken if there is
        /// neither an auth token nor a refresh token, and otherwise fetches a token through
        /// GetAuthToken. Each call increments authCheckCount: with the count at 10, the next call
        /// raises it to 11 and throws. This stops the retry loops in RemoveRefreshToken and
        /// ChangePassword unless AuthSuccess resets the count. The callback runs on the calling
        /// thread.
        /// </summary>
        internal void CheckAuth(User user, AuthServer.GetAuthTokenCallback callback)
        {
            if (++authCheckCount > 10)
            {
                throw new InvalidOperationException("Too many auth retries!");
            }
            if (user.AuthToken == null)
            {
                if (user.RefreshToken == null)
                {
                    callback(GraphoStatusCode.InvalidRefreshToken, user); // Logged out!, have to login!
                    return;
                } else
                {
                    GetAuthToken(user, callback);
                    return;
                }
            } else
            {
                callback(GraphoStatusCode.OK, user);
                return;
            }
        }

        public delegate void GetAuthTokenCallback(GraphoStatusCode result, User user);
        /// <summary>
        /// Fetches a new auth token using the user's refresh token.
        /// Calls back with OK if got new auth token, otherwise with the failure status.
        /// If the refresh token is missing or invalid, automatic login is removed.
        /// </summary>
        /// <param name="user">user needs to be logged here</param>
        public void GetAuthToken(User user, GetAuthTokenCallback callback)
        {
            // Without a live connection no request is made, and the callback gets NoConnection
            // directly.
            if (!ServerConnectionAvailable)
            {
                callback(GraphoStatusCode.NoConnection, user);
                return;
            }

            if (Game.IsDebugBuild)
            {
                UnityEngine.Debug.Log("Get auth token");
            }

            // A missing or empty refresh token removes automatic login and is reported as
            // InvalidRefreshToken, the same status the server returns for a rejected token.
            if (user.RefreshToken == null || user.RefreshToken.Length <= 0)
            {
                UnityEngine.Debug.LogWarning("No refresh token");
                UserHandler.Instance.RemoveAutoLogin(false);
                callback(GraphoStatusCode.InvalidRefreshToken, user);
                return;
            }

            GraphoRequestPacket packet = new GraphoRequestPacket(GraphoServerCommands.GET_AUTH_TOKEN);
            packet.AddParameter(user.RefreshToken);
            packet.AddParameter((long)config.gameID);
            // Send waits for the reply; a null result is treated as no connection.
            GraphoResponsePacket response = Send(packet, 20);

            if (response == null || response.serverResult == GraphoStatusCode.NoConnection)
            {
                // Connection failed or aborted before getting response?
                callback(GraphoStatusCode.NoConnection, user);
                return;
            }
            else if (response.serverResult != GraphoStatusCode.OK)
            {
                // Refresh failed
                UnityEngine.Debug.Log("Could not get auth token");
                // Only InvalidRefreshToken removes automatic login. Both branches call back with
                // the server's status.
                if (response.serverResult == GraphoStatusCode.InvalidRefreshToken)
                {
                    UserHandler.Instance.RemoveAutoLogin(false); // we don't want to ask user log in automaticly again
                    callback(response.serverResult, user);
                } else
                {
                    callback(response.serverResult, user);
                }
                return;
            }

            // The new auth token is the first response parameter. The refresh token on the user is
            // left unchanged.
            user.AuthToken = response.GetNextParameter<string>();


            UnityEngine.Debug.Log("Auth token fetched");
            callback(GraphoStatusCode.OK, user);
        }

        public delegate void RemoveRefreshTokenCallback(User user, GraphoStatusCode result);
        /// <summary>
        /// Calls server to remove the refresh token from database. Next time user logins, this refresh token cannot be used anymore.
        /// User stays logged in on this device though, but undefined behaviour on reinstallation.
        /// </summary>
        /// <param name="user">User. Must be logged in.</param>
        internal void RemoveRefreshToken(User user, RemoveRefreshTokenCallback callback)
        {
            // A missing refresh token throws here instead of being reported through the callback.
            if (String.IsNullOrEmpty(user.RefreshToken))
            {
                throw new ArgumentException("No refresh token on user " + user.UserID);
            }

            // Once an auth token is available, onAuthCheck re-runs the whole removal with the user
            // passed back by the auth check. Any other auth result is queued to the main thread as
            // the final callback.
            GetAuthTokenCallback onAuthCheck = (GraphoStatusCode result, User callbackUser) =>
            {
                if (result == GraphoStatusCode.OK)
                {
                    RemoveRefreshToken(callbackUser, callback);
                } else
                {
                    Loom.QueueOnMainThread(() => { callback(callbackUser, result); });
                }
            };

            // Without an auth token the request waits until CheckAuth has obtained one; CheckAuth
            // then calls back into this method through onAuthCheck.
            if (user.AuthToken == null)
            {
                CheckAuth(user, onAuthCheck);
                return;
            }

            GraphoRequestPacket packet = new GraphoRequestPacket(GraphoServerCommands.REMOVE_REFRESH_TOKEN);
            packet.AddParameter(user.AuthToken);
            packet.AddParameter(user.RefreshToken);
            GraphoResponsePacket response = Send(packet,60);

            // A rejected auth token is cleared and fetched again, and the request then retries.
            // The CheckAuth counter limits how often this can repeat.
            if (response != null && response.serverResult == GraphoStatusCode.InvalidAuthToken)
            {
                user.AuthToken = null;
                CheckAuth(user, onAuthCheck);
                return;
            }

            // Any other outcome, including no response, resets the retry counter. A null response
            // is reported as NoConnection.
            AuthSuccess();
            GraphoStatusCode removeResult = response != null ? response.serverResult : GraphoStatusCode.NoConnection;
            Loom.QueueOnMainThread(() => { callback(user, removeResult); });
        }

        public delegate void ChangePasswordCallback(ChangePasswordResult result);
        public enum ChangePasswordResult
        {
            succeeded, connectiondown, passwordNotComplexEnough, otherfailure, oldPasswordFailure
        };
        /// <summary>
        /// Uses the same auth pattern as RemoveRefreshToken. A missing or rejected auth token sends
        /// the call through CheckAuth, and an OK result re-runs ChangePassword with the original
        /// user and arguments. NoConnection maps to connectiondown, and any other auth failure maps
        /// to otherfailure.
        /// </summary>
        public void ChangePassword(User user, string currentPassword, string newPassword, bool logOutDevices, ChangePasswordCallback callback)
        {

            GetAuthTokenCallback onAuthCheck = (GraphoStatusCode authResult, User callbackUser) =>
            {
                if (authResult == GraphoStatusCode.OK)
                {
                    ChangePassword(user, currentPassword, newPassword, logOutDevices, callback);
                }
                else if (authResult == GraphoStatusCode.NoConnection)
                {
                    Loom.QueueOnMainThread(() => { callback(ChangePasswordResult.connectiondown); });
                } else
                {
                    Loom.QueueOnMainThread(() => { callback(ChangePasswordResult.otherfailure); });
                }
            };


            if (user.AuthToken == null)
            {
                AuthServer.Instance.CheckAuth(user, onAuthCheck);
                return;
            }

            // Parameter order is auth token, new password, current password, then the flag that
            // logs out other devices.
            GraphoRequestPacket packet = new GraphoRequestPacket(GraphoServerCommands.CHANGE_PASSWORD);
            packet.AddParameter(user.AuthToken);
            packet.AddParameter(newPassword);
            packet.AddParameter(currentPassword);
            packet.AddParameter(logOutDevices);
            // Logs the thread name and millisecond timestamps before and after Send, so the log
            // shows how long the blocking call took.
            UnityEngine.Debug.Log(Thread.CurrentThread.Name + " send " + DateTime.Now.UnixTimeStampMilliSeconds());
            GraphoResponsePacket response = Send(packet, 60);
            UnityEngine.Debug.Log(Thread.CurrentThread.Name + " send done " + DateTime.Now.UnixTimeStampMilliSeconds());


            // The if/else chain queues exactly one result, except when the auth token was rejected
            // and the call re-enters through CheckAuth. InvalidLogin is reported as
            // oldPasswordFailure.
            if (response == null)
            {
                Loom.QueueOnMainThread(() => { callback(ChangePasswordResult.connectiondown); });
            }
            else if (response.serverResult == GraphoStatusCode.InvalidAuthToken)
            {
                user.AuthToken = null;
                AuthServer.Instance.CheckAuth(user, onAuthCheck);
                return;
            } else if (response.serverResult == GraphoStatusCode.InvalidLogin)
            {
                Loom.QueueOnMainThread(() => { callback(ChangePasswordResult.oldPasswordFailure); });
            }
            else if (response.serverResult == GraphoStatusCode.PasswordNotGoodEnough)
            {
                Loom.QueueOnMainThread(() => { callback(ChangePasswordResult.passwordNotComplexEnough); });
            }
            else if (response.serverResult != GraphoStatusCode.OK)
            {
                Loom.QueueOnMainThread(() => { callback(ChangePasswordResult.otherfailure); });
            } else
            {
                Loom.QueueOnMainThread(() => { callback(ChangePasswordResult.succeeded); });
            }
        }

        public delegate void RequestPasswordCallback(RequestPasswordResult result);
        public enum RequestPasswordResult
        {
            succeeded, connectiondown, otherfailure
        };
        /// <summary>
        /// Sends only the email. Every non-OK status becomes otherfailure, so the caller cannot
        /// tell the server's failure reasons apart.
        /// </summary>
        public void RequestNewPasswordToEmail(string email, RequestPasswordCallback callback)
        {
            GraphoRequestPacket packet = new GraphoRequestPacket(GraphoServerCommands.REQUEST_PASSWORD_EMAIL);
            packet.AddParameter(email);
            GraphoResponsePacket response = Send(packet, 60);

            if (response == null)
            {
                Loom.QueueOnMainThread(() => { callback(RequestPasswordResult.connectiondown); });
            }
            else if (response.serverResult != GraphoStatusCode.OK)
            {
                Loom.QueueOnMainThread(() => { callback(RequestPasswordResult.otherfailure); });
            }
            else
            {
                Loom.QueueOnMainThread(() => { callback(RequestPasswordResult.succeeded); });
            }
        }

        /// <summary>
        /// Clears the CheckAuth retry counter; RemoveRefreshToken calls it once a request finishes
        /// without an auth-token rejection.
        /// </summary>
        public void AuthSuccess()
        {
            authCheckCount = 0;
        }

        private int authCheckCount = 0;
        /// <summary>
        /// True while the shared instance reports IsProcessing; false when there is no instance.
        /// </summary>
        public static bool InstanceProcessing { get { return connection != null && connection.IsProcessing; } }

        /// <summary>
        /// Clears the static instance, so Instance, hasInstance and ConnectionAvailable report no
        /// connection afterwards. This happens whichever instance the call is made on.
        /// </summary>
        public override void ShutDown()
        {
            connection = null;
        }
    }
}
