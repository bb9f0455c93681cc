using System;

/// <summary>
/// Answer of a confirm dialog: Result is true when the player said yes.
/// </summary>
public class ConfirmDialogArgs : EventArgs
{
    /// <summary>
    /// Set once in the constructor; listeners only read it.
    /// </summary>
    public readonly bool Result;

    public ConfirmDialogArgs(bool result)
    {
        Result = result;
    }
}
