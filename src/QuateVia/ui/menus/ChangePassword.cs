/*
 * Lets a signed-in user change their password on the authentication server. Awake wires the two
 * new-password fields to InputFieldValidators, and Update enables submitting only when both pass
 * and a connection is available. SubmitToServer queues the request with the old and new passwords
 * and the log-out-devices choice. ServerAnswered then steps back from the progress dialog and
 * shows a message for the result.
 */
using System;
using System.Threading;
using QuateVia.connection;
using QuateVia.user;
using UnityEngine;
using UnityEngine.UI;
using QuateVia.ui.menus;
using QuateVia.ValtaNix.Localization;

namespace QuateVia.ui.menus
{
    public class ChangePassword : BaseMenu
    {
        public InputField oldPass;
        public InputField newPass;
        public InputField newPass2;

        public Button submitButton;

        public Toggle logOutDevices;

        private InputFieldValidator password1Validator, password2Validator;

        private void Awake()
        {
            password1Validator = newPass.GetComponent<InputFieldValidator>();
            // The new password must pass PasswordValidator, which also receives the current user
            // name.
            password1Validator.textValidator = ValidateNewUserPassword;
            password2Validator = newPass2.GetComponent<InputFieldValidator>();
            // The confirmation is valid only if the first password is valid and both fields match
            // exactly.
            password2Validator.textValidator = (text) =>
                password1Validator.isValid && newPass2.text == newPass.text;
        }

        void OnEnable()
        {
            // Each opening starts with empty fields and the toggle off.
            oldPass.text = string.Empty;
            newPass.text = string.Empty;
            newPass2.text = string.Empty;
            logOutDevices.isOn = false;
        }

        void Update()
        {
            // Enable button only when form passes validation.
            submitButton.interactable = password1Validator.isValid && password2Validator.isValid &&
                                        AuthServer.ConnectionAvailable;
        }

        public void SubmitToServer()
        {
            Debug.Log("Change password on server");
            Debug.Log(Thread.CurrentThread.Name + " start " + DateTime.Now.UnixTimeStampMilliSeconds());
            // The progress dialog opened here is stepped back from by BackToPreviousMenu in
            // ServerAnswered.
            MenuManager.Instance.ShowProgressDialog(null, true, false);
            // Put the network call in a queue so that it doesn't
            // try to process multiple requests in parallel.
            AuthServer.Instance.QueueNetworkCall(() =>
            {
                // The fields and toggle are read when the queued call runs, not when submit is
                // pressed.
                AuthServer.Instance.ChangePassword(UserHandler.Instance.CurrentUser, oldPass.text, newPass.text,
                    logOutDevices.isOn,
                    ServerAnswered);
            }, 10d);
            Debug.Log(Thread.CurrentThread.Name + " end " + DateTime.Now.UnixTimeStampMilliSeconds());        
        }

        public void ServerAnswered(AuthServer.ChangePasswordResult result)
        {
            Debug.Log(Thread.CurrentThread.Name + " server returned " + DateTime.Now.UnixTimeStampMilliSeconds());
            MenuManager.Instance.BackToPreviousMenu();
            if (result == AuthServer.ChangePasswordResult.succeeded)
            {
                // On success, confirming the dialog also leaves this menu.
                GUIHandler.ShowMessageDialog(null,
                    Language.Get("changePasswordSucceeded", TK.SHEET_SERVERS),
                    DialogType.Okay,
                    (obj, args) => { this.BackToPreviousMenu(); });
            } else if (result == AuthServer.ChangePasswordResult.connectiondown)
            {
                GUIHandler.ShowMessageDialog(null,
                    Language.Get("generalConnectionFailure", TK.SHEET_SERVERS),
                    DialogType.Warning);
            } else if (result == AuthServer.ChangePasswordResult.oldPasswordFailure)
            {
                GUIHandler.ShowMessageDialog(null,
                    Language.Get("changePasswordPasswordFailed", TK.SHEET_SERVERS),
                    DialogType.Warning);
            } else if (result == AuthServer.ChangePasswordResult.passwordNotComplexEnough)
            {
                // A password that is not complex enough reuses the new-user password tooltip text;
                // unlisted results get the generic failure message.
                GUIHandler.ShowMessageDialog(null,
                    Language.Get("newuser_password_tooltip", TK.SHEET_SERVERS),
                    DialogType.Warning);    
            }
            else
            {
                GUIHandler.ShowMessageDialog(null,
                    Language.Get("changePasswordFailed", TK.SHEET_SERVERS),
                    DialogType.Warning);
            }
            Debug.Log("Server answered " + result);
        }

        private bool ValidateNewUserPassword(string password)
        {
            return PasswordValidator.ValidatePassword(password, UserHandler.Instance.CurrentUser.UserName);
        }
    }
}
