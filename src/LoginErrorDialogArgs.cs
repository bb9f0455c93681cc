using System;

/// <summary>
/// Answer of a login error dialog: ForgotPassPressed is true when the player chose the forgotten password button.
/// </summary>
public class LoginErrorDialogArgs : EventArgs
{
    /// <summary>
    /// Set once in the constructor. False covers every other way the dialog was answered.
    /// </summary>
    public readonly bool ForgotPassPressed;

    public LoginErrorDialogArgs(bool forgotPassPressed)
    {
        ForgotPassPressed = forgotPassPressed;
    }
}
