/// <summary>
/// Style of a message dialog: which buttons it has.
/// </summary>
public enum DialogType
{
    OK = 0,
    /// <summary>
    /// The aliases share value 0 with OK, so ToString on 0 may give any of these names.
    /// </summary>
    Okay = OK,
    POSITIVE = OK,
    Error = 1,
    Warning = 2,
    LoginError = 3,
    Message = 4,
    MessageWithCloseButton = 5
}
