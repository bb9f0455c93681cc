/// <summary>
/// Byte-backed result codes starting at 1, so zero matches no named code. OK is the single success
/// value; the others name specific failures, including a password that works but must be changed.
/// </summary>
public enum GraphoStatusCode : byte
{
    OK = 1,
    UnknownFailure = 2,
    SessionNotLoggedIn = 3,
    SessionFailure = 4,
    PasswordNotGoodEnough = 5,
    UserAlreadyExists = 6,
    LoginTokenExpired = 7,
    UserNotActive = 8,
    InvalidLoginToken = 9,
    InvalidPassword = 10,
    InvalidUserName = 11,
    InvalidPlayerID = 12,
    NoRightsToPlayer = 13,
    GameStateConflict = 14,
    GameStateIncompatible = 15,
    PasswordOkRequireChange = 16,
    PasswordAbuse = 17,
    UnknownLogSender = 18,
    IOException = 19
}
