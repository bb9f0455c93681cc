/*
 * A Unity test panel whose public methods are meant for UI buttons and exercise the auth, game and
 * log servers one request at a time. Each action reads the input fields and hands the server
 * request, wrapped in a lambda, to that server's QueueNetworkCall. A matching callback logs the
 * outcome and writes returned values such as tokens or player IDs back into the fields.
 * RegisterUser, GetAuthToken and GetMiniLogLinks make the canvas group non-interactive until their
 * callback runs. Most flows look the user up by the email field, while GetAuthToken,
 * RegisterPlayer and ValidateResearchCode read UserHandler.Instance.CurrentUser, which only
 * LoginWithPasswordCallback and GetPlayerProfiles set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using QuateVia;
using QuateVia.connection;
using QuateVia.Analysis;
using QuateVia.user;
using QuateVia.player;
using QuateVia.adaptation;
using QuateVia.ingame;
using QuateVia.game;
using QuateVia.levels;
using QuateVia.game.Logging;
using System.Linq;
using UnityEngine.SceneManagement;

public class ConnectionTest : MonoBehaviour
{
    public CanvasGroup canvasGroup;
    public InputField emailField;
    public InputField passwordField;
    public InputField deviceNameField;
    public InputField refreshTokenField;
    public InputField authTokenField;
    public InputField newPlayerNameField;
    public InputField newPlayerIDField;
    public Toggle newPlayerGenderGirl;
    public InputField newPlayerCodeField;

    /// <summary>
    /// Prefills the refresh token and device name from the stored user matching the email field's
    /// initial text; with no such user or no refresh token, only the default device name is filled
    /// in.
    /// </summary>
    void Start()
    {
        User user = UserHandler.Instance.FindUser (emailField.text);
        if (user != null && user.RefreshToken != null)
        {
            refreshTokenField.text = user.RefreshToken;
            deviceNameField.text = user.deviceName;
        } else
        {
            deviceNameField.text = DeviceName.DefaultDeviceName;
        }
    }

    public void RegisterUser()
    {
        Debug.Log ("Registering " + emailField.text);
        // Stays locked until RegisterUserCallback sets interactable back to true, so the panel is
        // only usable again once the callback runs.
        canvasGroup.interactable = false;
        AuthServer.Instance.QueueNetworkCall (() => 
        {
            AuthServer.Instance.RegisterUser (emailField.text, passwordField.text, RegisterUserCallback);
        });
    }

    /// <summary>
    /// Reads the user back from UserHandler by the email field and logs its name and ID, so the
    /// user has to be known locally by this point.
    /// </summary>
    private void RegisterUserCallback(AuthServer.RegisterUserResult result)
    {
        canvasGroup.interactable = true;
        Debug.Log ("register user result: " + result);
        User user = UserHandler.Instance.FindUser (emailField.text);
        Debug.Log ("Username " + user.UserName + ", ID " + user.UserID);
    }

    public void LoginUser()
    {
        Debug.Log ("Logging in " + emailField.text);
        AuthServer.Instance.QueueNetworkCall (() => 
        {
            AuthServer.Instance.LoginWithPassword (emailField.text, passwordField.text, deviceNameField.text, true, LoginWithPasswordCallback);
        });
    }

    /// <summary>
    /// On OK the returned user becomes CurrentUser, which later actions depend on, and its refresh
    /// token is shown; any other status clears the token field.
    /// </summary>
    private void LoginWithPasswordCallback(GraphoStatusCode result, User user, long loginAgainTimer)
    {
        if (result == GraphoStatusCode.OK)
        {
            Debug.Log ("Login successful, refresh token received");
            string token = user.RefreshToken;
            refreshTokenField.text = token;
            UserHandler.Instance.CurrentUser = user;
        } else
        {
            Debug.Log ("Login failed: " + result);
            refreshTokenField.text = string.Empty;
        }
    }

    /// <summary>
    /// Needs CurrentUser to be set first, by a successful login or by GetPlayerProfiles.
    /// </summary>
    public void GetAuthToken()
    {
        canvasGroup.interactable = false;
        Debug.Log ("Getting auth token for " + UserHandler.Instance.CurrentUser.UserID);
        AuthServer.Instance.QueueNetworkCall (() => 
        {
            AuthServer.Instance.GetAuthToken (UserHandler.Instance.CurrentUser, getAuthTokenCallback);
        });
    }

    private void getAuthTokenCallback(GraphoStatusCode result, User user)
    {
        // Moves the UI updates onto the main thread through Loom.QueueOnMainThread, because Unity
        // UI objects have to be changed from the main thread.
        Loom.QueueOnMainThread (() => 
        {
            canvasGroup.interactable = true;
            if (result == GraphoStatusCode.OK)
            {
                string token = user.AuthToken;
                Debug.Log ("Auth token received");
                authTokenField.text = token;
            } else
            {
                Debug.LogError ("Get auth token result: " + result);
            }
        });
    }

    private void ChangePasswordCallback(AuthServer.ChangePasswordResult result)
    {
        Debug.Log ("change password result: " + result);
    }

    private void RequestPasswordCallback(AuthServer.RequestPasswordResult result)
    {
        Debug.Log ("request password result: " + result);
    }
    /// <summary>
    /// The ID field goes through int.Parse, so it has to hold a whole number or this throws before
    /// any call is queued. The gender is girl when the toggle is on and boy otherwise.
    /// </summary>
    public void RegisterPlayer()
    {
        Player player = new Player (int.Parse(newPlayerIDField.text));
        player.playerName = newPlayerNameField.text;
        player.gender = newPlayerGenderGirl.isOn ? Gender.girl : Gender.boy;
        player.excludedFromAnalysis = false;
        player.ResearchCode = newPlayerCodeField.text;
        Debug.Log ("Registering player " + player.playerName + " for user " + UserHandler.Instance.CurrentUser.UserName);
        GameServer.Instance.QueueNetworkCall (() => 
        {
            GameServer.Instance.RegisterPlayer (player, RegisterPlayerCallback);
        });
    }

    /// <summary>
    /// Writes the ID returned by the server into the ID field, where GetMiniLogLinks later reads it
    /// to pick a player.
    /// </summary>
    private void RegisterPlayerCallback(GraphoStatusCode result, Player player, long oldPlayerID, long playerid)
    {
        Debug.Log ("register player result: " + result + " player id " + playerid);
        newPlayerIDField.text = playerid.ToString ();
    }

    /// <summary>
    /// The user looked up here only feeds the log message; the request itself passes a null group
    /// and true.
    /// </summary>
    public void GetPlayers()
    {
        User user = UserHandler.Instance.FindUser (emailField.text);
        Debug.Log ("Getting players of user " + user.UserName);
        GameServer.Instance.QueueNetworkCall (() => 
        {
            GameServer.Instance.GetPlayersOfGroup (null, true, GetPlayersCallback);
        });
    }

    private void GetPlayersCallback(GraphoStatusCode result, List<long> playerIDs, List<DateTime> serverTimeStamps)
    {
        if (result == GraphoStatusCode.OK)
        {
            Debug.Log ("Players fetched:");
            foreach (long id in playerIDs)
            {
                Debug.Log ("Player " + id);
            }
        } else
        {
            Debug.LogError ("Could not fetch players - " + result);
        }
    }

    /// <summary>
    /// Makes the email field's user current before the request, because the callback logs
    /// CurrentUser's name. The list passed in is empty, and the callback prints whatever
    /// updatedPlayers comes back.
    /// </summary>
    public void GetPlayerProfiles()
    {
        UserHandler.Instance.CurrentUser = UserHandler.Instance.FindUser (emailField.text);
        List<Player> players = new List<Player> ();
        Debug.Log ("Getting player profiles of user " + UserHandler.Instance.CurrentUser.UserName);
        GameServer.Instance.QueueNetworkCall (() => 
        {
            GameServer.Instance.UpdatePlayerProfiles (players, GetPlayerProfilesCallback);
        });
    }

    private void GetPlayerProfilesCallback(GraphoStatusCode result, List<Player> updatedPlayers)
    {
        if (result == GraphoStatusCode.OK)
        {
            Debug.Log ("Updated player profiles fetched for user: " + UserHandler.Instance.CurrentUser.UserName);
            foreach (Player player in updatedPlayers)
            {
                Debug.Log (player.playerID + " - " + player.playerName);
            }
        } else
        {
            Debug.LogError ("Could not fetch player profiles - " + result);
        }
    }

    /// <summary>
    /// Changes the first player of the user's current group before uploading: 100 coins through
    /// ChangeCoinCount, one play of "Stream 1:Level 1", and 5 points through
    /// ChangeGraphoPointsCount. The group needs at least one player.
    /// </summary>
    public void SendGameData()
    {
        User user = UserHandler.Instance.FindUser (emailField.text);
        Player player = user.CurrentGroup.Players [0];
        player.progress.ChangeCoinCount (100);
        player.progress.playedLevels.AddTimes ("Stream 1:Level 1", 1, 1);
        player.ChangeGraphoPointsCount (5);
        Debug.Log ("Updating game data for player " + player.playerName);
        GameServer.Instance.QueueNetworkCall (() =>
        {
            GameServer.Instance.SetGameState (player, SetGameDataCallback, false);
        });
    }

    /// <summary>
    /// Only the result and the server time stamp are logged; the local and server versions and
    /// points go unused here.
    /// </summary>
    private void SetGameDataCallback(GraphoStatusCode result, Player player, int localDataVersion, DateTime localDataTimeStamp, long localGraphoPoints, int serverDataVersion, DateTime serverDataTimeStamp, long serverGraphopoints)
    {
        if (result == GraphoStatusCode.OK)
        {
            Debug.Log ("Game data sent, new time stamp:" + serverDataTimeStamp);
        } else
        {
            Debug.LogError ("Failed! " + result);
        }
    }

    /// <summary>
    /// Builds and ends one fake level log per player in the current group; no network call is
    /// queued in this method itself.
    /// </summary>
    public void SendLogs()
    {
        User user = UserHandler.Instance.FindUser (emailField.text);
        List<Player> players = user.CurrentGroup.Players;
        for (int i = 0; i < players.Count; i++)
        {
            Player p = players [i];
            GameLog log = CreateTestLog (user, p);
            log.EndLog ();
        }
        Debug.Log ("Created fake logs, sending now");
    }

    /// <summary>
    /// Writes a full level log: scene start, level start, ten fake trials, level end with result
    /// Quit, then scene end. The Thread.Sleep(5) calls block the calling thread, which adds about 5
    /// + 10 × 25 = 255 ms when every trial is correct and up to 305 ms when every trial is wrong.
    /// </summary>
    GameLog CreateTestLog(User user, Player player)
    {
        GameLog log = GameLog.StartLog (GameLogType.Level, LaunchConfig.Instance.gameID, user.UserID, player.playerID, player.ResearchCode);
        log.LogEvent (GameLogEventType.SceneStart);
        GameLevel level = new GameLevel ("Generic-PseudoRandom");
        level.FullName = "TestStream: Fake Test Level 1";
        log.StartLevel (level);
        System.Threading.Thread.Sleep (5);

        // A fixed seed gives the same sequence of correct and wrong trials on every run.
        System.Random rndForResult = new System.Random (123456);

        QuateVia.UnitTest.FakeLevelHelper f = new QuateVia.UnitTest.FakeLevelHelper (0);
        for (int i = 0; i < 10; i++)
        {
            Trial trial = f.CreateFakeTrial ();
            log.StartTrial ();
            log.LogTrialValues (trial, trial.Items);
            System.Threading.Thread.Sleep (5);
            log.LogTrialEvent (GameLogEventType.TrialSoundStart);
            System.Threading.Thread.Sleep (5);
            log.LogTrialEvent (GameLogEventType.TrialSoundEnd);
            System.Threading.Thread.Sleep (5);
            log.LogTrialEvent (GameLogEventType.TrialItemsSelectable);
            System.Threading.Thread.Sleep (5);
            TrialResult result = TrialResult.Undetermined;
            // Next(0, 2) returns 0 or 1. A 0 logs the target as picked correctly on the first try,
            // and a 1 logs a wrong pick followed by the correct one.
            if (rndForResult.Next (0, 2) <= 0)
            {
                log.ItemSelected (trial.firstTarget.loggingName, true);
                result = TrialResult.CorrectOnFirst;
            } else
            {
                // Picks the first distractor as the wrong answer, then logs every distractor's
                // name, comma-joined like "a,b", as unselectable before the target is finally
                // picked.
                log.ItemSelected (trial.GetDistractors () [0].loggingName, false);
                result = TrialResult.Wrong;
                System.Text.StringBuilder unselectableBuilder = new System.Text.StringBuilder ();
                foreach (TrialItem unselectableItem in trial.GetDistractors ())
                {
                    if (unselectableBuilder.Length > 0)
                    {
                        unselectableBuilder.Append (',');
                    }
                    unselectableBuilder.Append (unselectableItem.name);
                }
                log.LogTrialEvent (GameLogEventType.TrialItemsUnselectable, new LogEventParameter ("items", unselectableBuilder.ToString ()));
                System.Threading.Thread.Sleep (5);
                log.ItemSelected (trial.firstTarget.loggingName, true);
            }
            // EndTrial records the result and TrialFinished closes the trial, and both come before
            // the next StartTrial.
            log.EndTrial (result);
            log.TrialFinished ();
            System.Threading.Thread.Sleep (5);
        }

        // Ends the level with a single "result" parameter set to Quit's name.
        log.EndLevel ( new List<LogEventParameter> {new LogEventParameter("result", LevelResult.Quit.ToString()) });
        log.LogEvent (GameLogEventType.SceneEnd);
        return log;
    }

    private void SendLogsCallback(GraphoStatusCode result, User user, Player player)
    {
        if (result == GraphoStatusCode.OK)
        {
            Debug.Log ("Logs sent for player " + player.playerID);
        } else
        {
            Debug.LogError ("Log sending failed for player " + player.playerID + " - " + result);
        }
    }

    public void GetLogs()
    {
        Debug.Log ("Using download links now");
    }

    /// <summary>
    /// Picks one player and asks the game server for its logs with a null cursor. A filled ID field
    /// takes priority, and the text has to parse as a long. Otherwise the first registered player
    /// with local progress, at least one level try and more than one minilog is used.
    /// </summary>
    public void GetMiniLogLinks()
    {
        User user = UserHandler.Instance.FindUser (emailField.text);
        Player chosen = null;
        Debug.Log ("Checking " + user.CurrentGroup.Players.Count + " players");
        if (!string.IsNullOrEmpty(newPlayerIDField.text))
        {
            chosen = PlayerHandler.LoadPlayer (long.Parse (newPlayerIDField.text));
            // Loads the player's stored data right after LoadPlayer, so the chosen player arrives
            // with its local data already loaded.
            chosen.LoadLocalData ();
        }
        if (chosen == null)
        {
            foreach (Player p in user.CurrentGroup.Players)
            {
                // Unregistered players are skipped before LoadLocalData, so only players the
                // server knows can be chosen.
                if (!p.IsRegistered) 
                {
                    Debug.Log ("Player " + p.playerID + " is local");
                    continue;
                }
                p.LoadLocalData ();
                if (p.progress != null && p.playedLevels != null && p.playedLevels.GetTimesTriedAllLevels () > 0 &&
                    p.MiniLogs.miniLogs.Count > 1) {
                    chosen = p;
                    break;
                }
            }
        }
        // When no player fits, this returns before the canvas is locked, so the panel stays
        // usable.
        if (chosen == null)
        {
            Debug.LogError ("no suitable player");
            return;
        }
        canvasGroup.interactable = false;
        GameServer.Instance.QueueNetworkCall (() => 
        {
            GameServer.Instance.GetLogs (chosen, null, GetMiniLogLinksCallback);
        });
    }

    private void GetMiniLogLinksCallback(GraphoStatusCode result, Player player, string cursor)
    {
        canvasGroup.interactable = true;
        if (result == GraphoStatusCode.OK)
        {
            Debug.Log ("Got minilogs!");
        } else
        {
            Debug.LogError ("Failed to get minilog links: " + result);
        }
    }

    /// <summary>
    /// Queues one SendMinilogs call for each registered player with at least one level try. Unlike
    /// GetMiniLogLinks, it does not check how many minilogs a player has.
    /// </summary>
    public void SendMiniLogs()
    {
        User user = UserHandler.Instance.FindUser (emailField.text);
        Debug.Log ("Checking " + user.CurrentGroup.Players.Count + " players for minilogs");
        foreach (Player p in user.CurrentGroup.Players)
        {
            if (!p.IsRegistered) 
            {
                continue;
            }
            p.LoadLocalData ();
            if (p.progress != null && p.playedLevels != null && p.playedLevels.GetTimesTriedAllLevels () > 0)
            {
                SendPlayerMiniLogs (user, p);
            }
        }
    }

    /// <summary>
    /// Each player gets a separate queued call, and SendMiniLogsCallbackMethod reports each outcome
    /// on its own.
    /// </summary>
    private void SendPlayerMiniLogs(User user, Player player)
    {
        Debug.Log ("Player " + player.playerID + " has logs, queuing");
        GameServer.Instance.QueueNetworkCall (() => 
        {
            GameServer.Instance.SendMinilogs (player, SendMiniLogsCallbackMethod);
        });
    }

    private void SendMiniLogsCallbackMethod(GraphoStatusCode result, User user, Player player)
    {
        if (result == GraphoStatusCode.OK)
        {
            Debug.Log ("Sent minilogs for player " + player.playerID);
        } else
        {
            Debug.LogError ("Minilog sending failed: " + result);
        }
    }

    /// <summary>
    /// Checks the code field against CurrentUser and logs the returned status in an inline
    /// callback.
    /// </summary>
    public void ValidateResearchCode()
    {
        GameServer.Instance.QueueNetworkCall(()=>
        {
            GameServer.Instance.ValidatePlayerCode(UserHandler.Instance.CurrentUser, newPlayerCodeField.text, (GraphoStatusCode result)=>{
                Debug.Log("Validation result: "+result);
            });
        });
    }

    /// <summary>
    /// Asks the auth server for its time as a reachability check; PingLog and PingGame do the same
    /// against the log and game servers.
    /// </summary>
    public void PingAuth()
    {
        Debug.Log ("Pinging auth server...");
        AuthServer.Instance.QueueNetworkCall (() => 
        {
            AuthServer.Instance.GetServerTime ((GraphoStatusCode result, DateTime serverTime) => 
            {
                if (result == GraphoStatusCode.OK)
                {
                    Debug.Log ("Auth server time is " + serverTime);
                } else
                {
                    Debug.LogError ("Failed to get auth server time: " + result);
                }
            });
        });
    }

    public void PingLog()
    {
        Debug.Log ("Pinging log server...");
        LogServer.Instance.QueueNetworkCall (() => 
        {
            LogServer.Instance.GetServerTime ((GraphoStatusCode result, DateTime serverTime) => 
            {
                if (result == GraphoStatusCode.OK)
                {
                    Debug.Log ("Log server time is " + serverTime);
                } else
                {
                    Debug.LogError ("Failed to get log server time: " + result);
                }
            });
        });
    }

    public void PingGame()
    {
        Debug.Log ("Pinging game server...");
        GameServer.Instance.QueueNetworkCall (() => 
        {
            GameServer.Instance.GetServerTime ((GraphoStatusCode result, DateTime serverTime) => 
            {
                if (result == GraphoStatusCode.OK)
                {
                    Debug.Log ("Game server time is " + serverTime);
                } else
                {
                    Debug.LogError ("Failed to get game server time: " + result);
                }
            });
        });
    }
}
