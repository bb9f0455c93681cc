/*
 * Drives a login panel with three groups: login, forgot password and new user. Exactly one group
 * is shown at a time. Every frame, Update checks the inputs of the visible group and turns its
 * submit button on or off. On the new-user group it also shows a check mark beside each valid
 * field. The button handlers for creating a user, logging in, retrieving a password and playing
 * offline only write a log message.
 */
using UnityEngine;
using GraphoGame.http;
using UnityEngine.UI;

public class LoginScreen : MonoBehaviour
{
    public GameObject NewUserGroup;
    public GameObject LoginGroup;
    public GameObject ForgotPasswordGroup;

    // Login screen
    public InputField loginEmailInput;
    public InputField loginPasswordInput;
    public Button loginSubmitButton;

    // Forgot password screen
    public InputField forgotPassInput;
    public Button forgotPassButton;

    // New user screen
    public InputField newUserEmailInput;
    public InputField newUserPasswordInput;
    public InputField newUserPasswordInput2;
    public InputField newUserNameInput;
    public Button newUserSubmitButton;

    /// <summary>
    /// Applies to both new-user password fields. The confirmation must match the first password and
    /// must also reach this length.
    /// </summary>
    private static int MinimumPasswordLength = 6;

    private void Start()
    {
        ShowLoginScreen();
    }

    public void CreateNewUser()
    {
        Debug.Log("Create new user");

        string serverURL = "http://auth-server.example/authservice?";
    }

    /// <summary>
    /// Each Show method turns one group on and the other two off, so the later Update checks only
    /// ever apply to one group.
    /// </summary>
    public void ShowLoginScreen()
    {
        NewUserGroup.SetActive(false);
        LoginGroup.SetActive(true);
        ForgotPasswordGroup.SetActive(false);
    }

    public void ShowNewUserScreen()
    {
        NewUserGroup.SetActive(true);
        LoginGroup.SetActive(false);
        ForgotPasswordGroup.SetActive(false);
    }

    public void ShowForgotPasswordScreen()
    {
        ForgotPasswordGroup.SetActive(true);
        NewUserGroup.SetActive(false);
        LoginGroup.SetActive(false);
    }

    public void RetrievePasswordFromServer()
    {
        Debug.Log("Retrieve pass");
    }

    public void LoginButtonPressed()
    {
        Debug.Log("Login");
    }

    public void PlayOfflinePressed()
    {
        Debug.Log("Play offline");
    }

    public void Update()
    {
        if (LoginGroup.activeSelf)
        {
            // Both fields need at least three characters; a two-character email leaves the button
            // disabled.
            loginSubmitButton.interactable = loginEmailInput.text.Length > 2 && loginPasswordInput.text.Length > 2;
        }

        if (ForgotPasswordGroup.activeSelf)
        {
            forgotPassButton.interactable = forgotPassInput.text.Length > 2;
        }

        if (NewUserGroup.activeSelf)
        {
            var at = newUserEmailInput.text.IndexOf('@');
            var dot = newUserEmailInput.text.LastIndexOf('.');
            var len = newUserEmailInput.text.Length;
            var emailValid = len > 7 && at > 0 && dot > at && dot < (len - 1);
            var pass1Valid = newUserPasswordInput.text.Length >= MinimumPasswordLength;
            var pass2valid = (newUserPasswordInput2.text == newUserPasswordInput.text && newUserPasswordInput2.text.Length >= MinimumPasswordLength);
            var nameValid = newUserNameInput.text.Length > 2;

            SetCheckMark(newUserEmailInput, emailValid);
            SetCheckMark(newUserPasswordInput, pass1Valid);
            SetCheckMark(newUserPasswordInput2, pass2valid);
            SetCheckMark(newUserNameInput, nameValid);

            newUserSubmitButton.interactable = emailValid && pass1Valid && pass2valid && nameValid;
        }
    }

    private void SetCheckMark(InputField field, bool valid)
    {
        // Every new-user input field must have a child named "check" for this to work.
        field.transform.FindChild("check").gameObject.SetActive(valid);
    }

}
