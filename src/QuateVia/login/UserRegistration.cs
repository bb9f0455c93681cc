/*
 * Collects an e-mail and a password typed twice, then registers the user through the auth server.
 * Submit is enabled only while the e-mail validates, the password passes PasswordValidator against
 * that e-mail, the repeat matches, and the auth connection is available. The result callback
 * closes the progress dialog and maps each RegisterUserResult to a localized message. On success,
 * the form is cleared and the login panel is shown again.
 */
namespace QuateVia.login {
    using UnityEngine;
    using UnityEngine.UI;
    using QuateVia.connection;
    using QuateVia.ui;

    /// <summary>
    /// Handles creating a new user account.
    /// </summary>
	public class UserRegistration : MonoBehaviour {
        [Header("New user")]
		public InputField newUserEmailInput;
		public InputField newUserPasswordInput;
		public InputField newUserPasswordInput2;
		public Button newUserSubmitButton;

		private InputFieldValidator emailValidator;
		private InputFieldValidator password1Validator;
		private InputFieldValidator password2Validator;

		private void Awake() {
			emailValidator = newUserEmailInput.GetComponent<InputFieldValidator>();
			emailValidator.textValidator = EmailValidator.ValidateEmail;
			password1Validator = newUserPasswordInput.GetComponent<InputFieldValidator>();
			password1Validator.textValidator = ValidateNewUserPassword;
			password2Validator = newUserPasswordInput2.GetComponent<InputFieldValidator>();
			// The repeat is valid only when the first password is valid and both texts match
			// exactly, so a matching but weak pair still keeps submit disabled.
			password2Validator.textValidator = text => password1Validator.isValid && newUserPasswordInput2.text == newUserPasswordInput.text;
		}

		public void CreateNewUser() {
			Debug.Log("Create new user");
			MenuManager.Instance.ShowProgressDialog(Language.Get("registering_wait", ValtaNix.Localization.TK.SHEET_SERVERS), true, false);
			AuthServer.Instance.QueueNetworkCall(() => {
				// The field texts are read when the queued call runs, not when the button is
				// pressed.
				AuthServer.Instance.RegisterUser(newUserEmailInput.text, newUserPasswordInput.text, UserRegisteredCallback);
			}, 10);
		}

		private void UserRegisteredCallback(AuthServer.RegisterUserResult result) {
			// The progress dialog opened by CreateNewUser is closed before any result dialog
			// appears.
			MenuManager.Instance.CloseProgressDialog();
			switch (result) {
			case AuthServer.RegisterUserResult.succeeded:
				GUIHandler.ShowMessageDialog(null, Language.Get("registration_successInfo", ValtaNix.Localization.TK.SHEET_SERVERS), DialogType.OK, (sender, args) => {
					newUserEmailInput.text = string.Empty;
					newUserPasswordInput.text = string.Empty;
					newUserPasswordInput2.text = string.Empty;
					// Submit is disabled at once, before the next Update re-evaluates the cleared
					// fields.
					newUserSubmitButton.interactable = false;
					// The switch to the login panel waits one frame, until after the dialog
					// callback has returned.
					EventScheduler.Instance.ScheduleNextFrame(() => {
						var module = GameModule.FindModule<LoginScreen>();
						module.ShowScreen(LoginScreens.LoginUser);
					});
				});
				break;
			case AuthServer.RegisterUserResult.userexists:
				GUIHandler.ShowMessageDialog(null, Language.Get("registrationFailedUserAlreadyExists", ValtaNix.Localization.TK.SHEET_SERVERS), DialogType.LoginError, (sender, args) => {
					var errorArgs = args as LoginErrorDialogArgs;
					// Only LoginErrorDialogArgs with ForgotPassPressed set leads to the
					// forgotten-password screen.
					if (errorArgs != null && errorArgs.ForgotPassPressed) {
						GameModule.FindModule<LoginScreen>().ShowScreen(LoginScreens.ForgotPassword);
					}
				});
				break;
			case AuthServer.RegisterUserResult.usernamebad:
				GUIHandler.ShowMessageDialog(null, Language.Get("registrationFailedBadUserName", ValtaNix.Localization.TK.SHEET_SERVERS), DialogType.Error, null);
				break;
			case AuthServer.RegisterUserResult.passwordbad:
				// A rejected password shows the strength message followed by the password tooltip
				// text, joined by a space.
				GUIHandler.ShowMessageDialog(null, Language.Get("passwordNotStrongEnough", ValtaNix.Localization.TK.SHEET_SERVERS) + " " + Language.Get("newuser_password_tooltip", ValtaNix.Localization.TK.SHEET_SERVERS), DialogType.Error, null);
				break;
			case AuthServer.RegisterUserResult.connectiondown:
				GUIHandler.ShowMessageDialog(null, Language.Get("loginFailedNoConnection", ValtaNix.Localization.TK.SHEET_SERVERS), DialogType.Error, null);
				break;
			case AuthServer.RegisterUserResult.bruteforced:
				GUIHandler.ShowMessageDialog(null, Language.Get("loginscreen_bruteforce", ValtaNix.Localization.TK.SHEET_SERVERS), DialogType.Error, null);
				break;
			case AuthServer.RegisterUserResult.otherfailure:
			// otherfailure and any unlisted result share one generic, unlocalized message.
			default:
				GUIHandler.ShowMessageDialog("Error", "Unknown error.", DialogType.Error, null);
				break;
			}
		}

		public void Update() {
			newUserSubmitButton.interactable = emailValidator.isValid && password1Validator.isValid
				&& password2Validator.isValid && AuthServer.ConnectionAvailable;
		}

		private bool ValidateNewUserPassword(string password) {
			// The current e-mail text is passed so that a password equal to it, ignoring case, is
			// rejected.
			return PasswordValidator.ValidatePassword(password, newUserEmailInput.text);
		}
	} // end class
} // end namespace
