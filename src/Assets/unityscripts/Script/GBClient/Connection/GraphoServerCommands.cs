/*
 * Byte-backed command codes with fixed values. Account and session commands run 1–8, player and
 * game-state commands 9–13, and log-sending commands are set apart at 100–103.
 */
namespace Assets.unityscripts.Script.GBClient.Connection
{
    public enum GraphoServerCommands : byte
    {
        RegisterUser = 1, LoginWithPassword = 2, LoginWithToken = 3, EndSession = 4,
        ForgetLoginToken = 5, InitializeConnection = 6, ChangePassword = 7,
        RequestNewPasswordToEmail = 8,
        RegisterPlayer = 9, GetPlayers = 10, GetPlayerProfiles = 11,
        GetGameState = 12, SetGameState = 13,
        RegisterLogSender = 100, SendLogs = 101, VerifyExistingLogs = 102, DownloadLogs = 103
    }
}
