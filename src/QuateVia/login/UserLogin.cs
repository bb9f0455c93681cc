/*
 * Collects an e-mail, a password and, when its field is visible, a device name, then sends the
 * login to the auth server. The submit button stays enabled only while every active validator
 * passes. A progress dialog covers the wait. The result callback steps the menu back and then
 * either raises loginSuccessEvent or shows a localized error dialog. The invalid-login dialog can
 * also open the forgotten-password screen.
 */
namespace QuateVia.login {
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.UI;
    using QuateVia.connection;
    using QuateVia.ui;
    using QuateVia.user;

    /// <summary>
    /// Handles logging in with e-mail and password.
    /// </summary>
	public class UserLogin : MonoBehaviour {
        [Header("Login")]
		public InputField loginEmailInput;
		public InputField loginPasswordInput;
		public InputField loginDeviceNameInput;
		public Button loginSubmitButton;
		public Toggle stayLoggedToggle;

		private InputFieldValidator emailValidator;
		private InputFieldValidator passwordValidator;
		private InputFieldValidator deviceNameValidator;

		public UnityEvent loginSuccessEvent = new UnityEvent();

		private void Awake() {
			emailValidator = loginEmailInput.GetComponent<InputFieldValidator>();
			// Both the e-mail and the password need only more than two characters here, so "abc"
			// passes and "ab" does not.
			emailValidator.textValidator = text => text.Length > 2;
			passwordValidator = loginPasswordInput.GetComponent<InputFieldValidator>();
			passwordValidator.textValidator = text => text.Length > 2;
			// Device name is asked only when its field is shown
			if (loginDeviceNameInput.gameObject.activeInHierarchy) {
				// If the field is hidden at Awake, this validator stays null, and Update treats
				// null as valid.
				deviceNameValidator = loginDeviceNameInput.GetComponent<InputFieldValidator>();
				deviceNameValidator.textValidator = text => !string.IsNullOrEmpty(text);
			}
		}

		public void LoginButtonPressed() {
			MenuManager.Instance.ShowProgressDialog(Language.Get("login_wait", ValtaNix.Localization.TK.SHEET_SERVERS), true, false);
			// The device name is read now, but the e-mail and password texts are read only when
			// the queued call runs.
			var deviceName = GetDeviceName();
			AuthServer.Instance.QueueNetworkCall(() => {
				AuthServer.Instance.LoginWithPassword(loginEmailInput.text, loginPasswordInput.text, deviceName, stayLoggedToggle.isOn, LoginWithPasswordCallback);
			}, 10);
		}

		private string GetDeviceName() {
			if (loginDeviceNameInput.gameObject.activeInHierarchy) {
				return loginDeviceNameInput.text;
			}
			// Falls back to the system device name whenever the field is hidden.
			return SystemInfo.deviceName;
		}

		private void LoginWithPasswordCallback(GraphoStatusCode result, User user, long secondsLeftToLoginAgain) {
			// BackToPreviousMenu runs exactly once for every result: here before a failure dialog,
			// or in the success case before the event.
			if (result != GraphoStatusCode.OK && result != GraphoStatusCode.PasswordOkRequireChange) {
				MenuManager.Instance.BackToPreviousMenu();
			}
			switch (result) {
			case GraphoStatusCode.OK:
			case GraphoStatusCode.PasswordOkRequireChange:
				MenuManager.Instance.BackToPreviousMenu();
				if (loginSuccessEvent != null) {
					loginSuccessEvent.Invoke();
				}
				break;
			case GraphoStatusCode.NoConnection:
				GUIHandler.ShowMessageDialog(null, Language.Get("loginFailedNoConnection", ValtaNix.Localization.TK.SHEET_SERVERS), DialogType.Error, null);
				break;
			case GraphoStatusCode.UserNotActive:
				GUIHandler.ShowMessageDialog(null, Language.Get("loginFailedUserInactive", ValtaNix.Localization.TK.SHEET_SERVERS), DialogType.Error, null);
				break;
			case GraphoStatusCode.InvalidLogin:
				// Only LoginErrorDialogArgs with ForgotPassPressed set opens the
				// forgotten-password screen; other argument types do nothing.
				GUIHandler.ShowMessageDialog(null, Language.Get("loginscreen_usernameOrPasswordFailed", ValtaNix.Localization.TK.SHEET_SERVERS), DialogType.LoginError, (sender, args) => {
					var errorArgs = args as LoginErrorDialogArgs;
					if (errorArgs != null && errorArgs.ForgotPassPressed) {
						GameModule.FindModule<LoginScreen>().ShowScreen(LoginScreens.ForgotPassword);
					}
				});
				break;
			case GraphoStatusCode.BruteForceIP:
				GUIHandler.ShowMessageDialog(null, Language.Get("loginscreen_bruteforce", ValtaNix.Localization.TK.SHEET_SERVERS), DialogType.Error, null);
				break;
			case GraphoStatusCode.BruteForceUser:
				// Both brute-force codes show the same message.
				GUIHandler.ShowMessageDialog(null, Language.Get("loginscreen_bruteforce", ValtaNix.Localization.TK.SHEET_SERVERS), DialogType.Error, null);
				break;
			default:
				// Unlisted codes show the status code's enum name in an unlocalized message.
				GUIHandler.ShowMessageDialog("Error", "Error during login - " + result, DialogType.Error, null);
				break;
			}
		}

		public void Update() {
			// Recomputed every frame, so the button follows validator state without any change
			// callbacks.
			loginSubmitButton.interactable = emailValidator.isValid && passwordValidator.isValid
				&& (deviceNameValidator == null || deviceNameValidator.isValid);
		}
	} // end class
} // end namespace
