/*
 * Defines the byte-sized codes used with the server: a connection state, one command code per
 * request type and the status codes a reply can carry. The command and status enums are backed by
 * byte, so each value fits in a single byte.
 */
namespace QuateVia.connection
{
    public enum ServerConnectionStatus
    {
        /// <summary>
        /// Zero, so a default-initialized status reads as UNKNOWN until a check sets it.
        /// </summary>
        UNKNOWN = 0,
        ONLINE = 1,
        OFFLINE = 2
    }

    public enum GraphoServerCommands : byte
    {
        NONE = 0x00,
        /// <summary>
        /// 0x7F sits apart from the grouped ranges below: 0x01–0x06 for accounts, 0x28–0x38 for
        /// players, groups, game state and minilogs, and 0x50–0x54 for logs.
        /// </summary>
        GET_TIME = 0x7F,

        REGISTER_USER = 0x01,
        LOGIN_USER = 0x02,
        GET_AUTH_TOKEN = 0x03,
        REMOVE_REFRESH_TOKEN = 0x04,
        CHANGE_PASSWORD = 0x05,
        REQUEST_PASSWORD_EMAIL = 0x6,

        REGISTER_PLAYER = 0x28,
        GET_PLAYERS_OF_GROUP = 0x29,
        GET_PLAYER_PROFILES = 0x2A,

        GET_GAME_STATE = 0x2B,
        SET_GAME_STATE = 0x2C,

        SEND_MINILOGS = 0x2D,
        GET_MINILOGS = 0x2E,
        ADD_PLAYER_TO_GROUP = 0x2F,
        REMOVE_PLAYER_FROM_GROUP = 0x30,
        VALIDATE_PLAYER_CODE = 0x31,
        DELETE_MINILOGS = 0x32,
        GET_PLAYERGROUPS = 0x33,
        ADD_PLAYERGROUP = 0x34,
        REMOVE_PLAYERGROUP = 0x35,
        FETCH_RESEARCH_CODES = 0x36,
        GET_PLAYER_TOKEN = 0x37,
        GET_PLAYERGROUPS_AND_PLAYERS = 0x38,

        // log requests
        SEND_LOGS = 0x50,
        GET_LOGS = 0x51,
        GET_LOG_LINKS = 0x52,
        /// <summary>
        /// The V2 log requests have codes distinct from SEND_LOGS and GET_LOGS, so both request
        /// forms can coexist.
        /// </summary>
        SEND_LOGS_V2 = 0x53,
        GET_LOGS_V2 = 0x54
    }

    public enum GraphoStatusCode : byte
    {
        /// <summary>
        /// NoConnection is zero, the default value, so an unset status means no connection rather
        /// than OK.
        /// </summary>
        NoConnection = 0x00,
        OK = 0x01,
        UnknownFailure = 0x02,
        PasswordNotGoodEnough = 0x03,
        UserAlreadyExists = 0x04,
        UserNotActive = 0x05,
        InvalidAuthToken = 0x06,
        InvalidRefreshToken = 0x07,
        InvalidLogin = 0x08,
        InvalidPlayerID = 0x09,
        NoRightsToPlayer = 0x0A,
        GameStateConflict = 0x0B,
        GameStateIncompatible = 0x0C,
        PasswordOkRequireChange = 0x0D,
        PasswordAbuse = 0x0E,
        UnknownLogSender = 0x0F,
        IOException = 0x10,
        InvalidAuthCode = 0x11,
        BruteForceIP = 0x12,
        BruteForceUser = 0x13,
        NoNeedToDownloadLogs = 0x14,
        NoNewPlayerData = 0x15,
        InvalidPlayerToken = 0x16
    }
}
