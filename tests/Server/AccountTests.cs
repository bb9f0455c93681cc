/*
 * Drives the account screens end to end against local servers: each test opens a LocalServers
 * scope, starts the game through ServerScene, builds the login module with LoginScene, then types
 * into fields, presses buttons and waits with LocalServers.RunUntil for a dialog or a state
 * change. Dialog texts are compared with the localized strings of the servers sheet. The tests
 * share the Game, UserHandler, MenuManager, AuthServer and GameServer singletons, so the order
 * matters: servers first, then StartGame, then the scene and menus. Blocking helpers turn the
 * servers' callbacks into plain return values.
 */
using QuateVia.connection;
using QuateVia.login;
using QuateVia.ui.menus;
using QuateVia.user;
using QuateVia.ValtaNix.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace QuateVia.Tests
{
    /// <summary>
    /// Holds only constants; each test makes its own servers and game inside its using block, so
    /// tests depend on no state left by another.
    /// </summary>
    public class AccountTests
    {
        /// <summary>
        /// The valid account; the wrong-password cases use a string that differs from PASSWORD so
        /// the server must refuse it.
        /// </summary>
        const string EMAIL = "opettaja@koulu.fi", PASSWORD = "Lukutaito2024!";

        // The login screen module, started as the game starts it, as its scene holds it: login (with its play offline
        // button), registration and forgotten password forms, wired.
        class LoginScene
        {
            /// <summary>
            /// References kept so tests can type and press: email, password and password2 belong to
            /// the registration form, loginEmail and loginPassword to the login form, forgotEmail
            /// to the forgotten password form.
            /// </summary>
            public LoginScreen screen;
            public UserLogin login;
            public InputField email, password, password2, loginEmail, loginPassword, forgotEmail;
            public Button register, loginButton, forgot, offline;
            public Toggle stayLogged;

            /// <summary>
            /// The login module is activated first, and a frame runs so the scene change has taken
            /// effect before the screen objects are built.
            /// </summary>
            public LoginScene()
            {
                Game.Instance.ActivateModule(SceneName.LoginModule);
                PlayerLoop.RunFrame();
                GameObject screenObject = new GameObject("LoginScreen");
                // Kept inactive while components are added and wired, so their OnEnable does not
                // run until every reference below is set.
                screenObject.SetActive(false);
                screenObject.tag = "GameController";

                UserRegistration registration = ServerScene.Child<UserRegistration>(screenObject, "Register");
                registration.newUserEmailInput = email = ServerScene.Field(registration.gameObject, "Email");
                registration.newUserPasswordInput = password = ServerScene.Field(registration.gameObject, "Password");
                registration.newUserPasswordInput2 = password2 = ServerScene.Field(registration.gameObject, "Password2");
                registration.newUserSubmitButton = register = ServerScene.Child<Button>(registration.gameObject, "Submit");
                // Submit listeners are added by hand here; without them, pressing the buttons
                // would do nothing.
                register.onClick.AddListener(registration.CreateNewUser);

                login = ServerScene.Child<UserLogin>(screenObject, "Login");
                login.loginEmailInput = loginEmail = ServerScene.Field(login.gameObject, "Email");
                login.loginPasswordInput = loginPassword = ServerScene.Field(login.gameObject, "Password");
                login.loginDeviceNameInput = ServerScene.Field(login.gameObject, "Device");
                login.loginDeviceNameInput.gameObject.SetActive(false);
                login.stayLoggedToggle = stayLogged = ServerScene.Child<Toggle>(login.gameObject, "StayLogged");
                login.loginSubmitButton = loginButton = ServerScene.Child<Button>(login.gameObject, "Submit");
                loginButton.onClick.AddListener(login.LoginButtonPressed);
                offline = ServerScene.Child<Button>(login.gameObject, "PlayOffline");

                ForgotPassword forgotten = ServerScene.Child<ForgotPassword>(screenObject, "ForgotPassword");
                forgotten.forgotPassInput = forgotEmail = ServerScene.Field(forgotten.gameObject, "Email");
                forgotten.forgotPassButton = forgot = ServerScene.Child<Button>(forgotten.gameObject, "Submit");
                forgot.onClick.AddListener(forgotten.RetrievePasswordFromServer);

                // Added after the three forms exist, so its group fields can point at them before
                // activation.
                screen = screenObject.AddComponent<LoginScreen>();
                screen.loginUserGroup = login.gameObject;
                screen.registerUserGroup = registration.gameObject;
                screen.forgottenPasswordGroup = forgotten.gameObject;
                screen.eulaGroup = ServerScene.Child<RectTransform>(screenObject, "Eula").gameObject;
                screen.introGroup = ServerScene.Child<RectTransform>(screenObject, "Intro").gameObject;
                // Both exits from the login screen go through LoginScreen: playing offline, and
                // the success event raised by UserLogin after a successful login.
                offline.onClick.AddListener(screen.PlayOffline);
                login.loginSuccessEvent.AddListener(screen.LoginSuccess);
                // Activation runs the components' OnEnable, and the frame that follows runs their
                // first update with every reference in place.
                screenObject.SetActive(true);
                PlayerLoop.RunFrame();
            }

            /// <summary>
            /// Fills the login form and presses submit; a frame runs between the two so components
            /// that react to the new text are updated before the press.
            /// </summary>
            public void LogIn(string email, string password)
            {
                loginEmail.text = email;
                loginPassword.text = password;
                PlayerLoop.RunFrame();
                loginButton.Press();
            }
        }

        /// <summary>
        /// Looks a key up in the servers sheet, the same lookup the dialogs use, so assertions
        /// match whatever the current language gives.
        /// </summary>
        static string Text(string key)
        {
            return Language.Get(key, TK.SHEET_SERVERS);
        }

        /// <summary>
        /// Makes GetAuthToken blocking through ServerScene.Call and returns only the status code;
        /// the user passed to the callback is ignored.
        /// </summary>
        static GraphoStatusCode AuthToken(User user)
        {
            return ServerScene.Call<GraphoStatusCode>(AuthServer.Instance, done => AuthServer.Instance.GetAuthToken(user, (result, tokenUser) => done(result)));
        }

        [Fact]
        public void AccountIsRegisteredLoggedInRefreshedAndLoggedOut()
        {
            using (new LocalServers())
            {
                ServerScene.StartGame();
                LoginScene scene = new LoginScene();
                scene.screen.ShowScreen(LoginScreens.RegisterUser);
                scene.email.text = EMAIL;
                scene.password.text = PASSWORD;
                scene.password2.text = PASSWORD + "?";
                PlayerLoop.RunFrame();
                // A confirmation that does not match the password keeps the register button
                // disabled; an empty email does the same on the next check.
                Assert.False(scene.register.interactable);
                scene.password2.text = PASSWORD;
                scene.email.text = "";
                PlayerLoop.RunFrame();
                Assert.False(scene.register.interactable);
                scene.email.text = EMAIL;
                PlayerLoop.RunFrame();
                scene.register.Press();
                // RunUntil is asserted true so the test fails if the success dialog never appears;
                // answering it brings the login form back.
                Assert.True(LocalServers.RunUntil(() => ServerScene.Dialog() != null));
                Assert.Equal(Text("registration_successInfo"), ServerScene.Dialog());
                ServerScene.AnswerDialog();
                Assert.True(LocalServers.RunUntil(() => scene.login.gameObject.activeSelf));

                // A password that does not match the registered one gives the login-failed dialog
                // and no success event.
                scene.LogIn(EMAIL, "Lukutaito2023!");
                Assert.True(LocalServers.RunUntil(() => ServerScene.Dialog() != null));
                Assert.Equal(Text("loginscreen_usernameOrPasswordFailed"), ServerScene.Dialog());
                ServerScene.AnswerDialog();

                int loggedIn = 0;
                // Counts success events, so the next wait ends exactly when one login has
                // succeeded.
                scene.login.loginSuccessEvent.AddListener(() => loggedIn++);
                scene.stayLogged.isOn = true;
                scene.LogIn(EMAIL, PASSWORD);
                Assert.True(LocalServers.RunUntil(() => loggedIn == 1));
                // The switch to the player selector comes from screen.LoginSuccess, wired to the
                // success event in LoginScene.
                Assert.True(LocalServers.RunUntil(() => Game.Instance.CurrentModuleIs(SceneName.PlayerSelector))); // LoginSuccess
                User user = UserHandler.Instance.CurrentUser;
                Assert.Equal(EMAIL, user.UserName);
                // Saved so the test can check later that a new auth token differs and that the old
                // refresh token stops working.
                string refreshToken = user.RefreshToken, authToken = user.AuthToken;
                Assert.NotNull(refreshToken);

                // With the auth token cleared, GetAuthToken must get a new one with the refresh
                // token; the new value differs from the saved one.
                user.AuthToken = null;
                Assert.Equal(GraphoStatusCode.OK, AuthToken(user));
                Assert.NotEqual(authToken, user.AuthToken);

                // The account dialog (in the player selector) shows the user, and the change-password button only for a
                // logged-in user, and logs the device out on the server.
                GameObject dialogObject = new GameObject("LoginMenu");
                dialogObject.SetActive(false);
                LoginDialog dialog = dialogObject.AddComponent<LoginDialog>();
                dialog.userLogin = scene.login;
                dialog.userNameField = ServerScene.Child<TextMeshProUGUI>(dialogObject, "UserName");
                dialog.logoutButton = ServerScene.Child<Button>(dialogObject, "Logout").gameObject;
                GameObject changePassword = ServerScene.Child<ChangePasswordButton>(dialogObject, "ChangePassword").gameObject;
                dialogObject.SetActive(true);
                Assert.Equal(EMAIL, dialog.userNameField.text);
                Assert.True(changePassword.activeSelf);
                // Logout is asynchronous; the wait ends once the server has dropped the device and
                // the refresh token is cleared, after which the current user is the local one.
                dialog.Logout();
                Assert.True(LocalServers.RunUntil(() => user.RefreshToken == null));
                Assert.True(UserHandler.Instance.CurrentUser.isLocal);
                Assert.Equal(Language.Get("playerSelector_localUser", TK.SHEET_DEFAULT), dialog.userNameField.text);
                Assert.False(dialog.logoutButton.activeSelf);
                // Deactivating and reactivating runs OnEnable again, which is when the dialog
                // decides whether the change-password button shows; for the local user it is
                // hidden.
                dialogObject.SetActive(false); // closed and opened again
                dialogObject.SetActive(true);
                Assert.False(changePassword.activeSelf);
                // A user rebuilt with the saved refresh token is refused, showing that the logout
                // also took effect on the server.
                Assert.Equal(GraphoStatusCode.InvalidRefreshToken, AuthToken(new User(user.UserID, EMAIL) { RefreshToken = refreshToken }));
            }
        }

        // Playing offline makes the local user current, remembers it for the next start (which then skips the login) and
        // opens the player selector.
        [Fact]
        public void PlayingOfflineChoosesTheLocalUserForThisAndTheNextStart()
        {
            using (new LocalServers())
            {
                ServerScene.StartGame();
                LoginScene scene = new LoginScene();
                scene.offline.Press();
                PlayerLoop.RunFrame();
                Assert.True(Game.Instance.CurrentModuleIs(SceneName.PlayerSelector));
                Assert.True(UserHandler.Instance.CurrentUser.isLocal);
                // The offline choice is saved as the autologin entry with the local user's id,
                // which the next start reads.
                Assert.Equal(UserHandler.LOCAL_USER_ID, new AutoLoginManager().GetAutoLogin().userID);
            }
        }

        // The login menu's register and forgot-password buttons close the menu and show their form.
        [Fact]
        public void LoginMenuButtonsCloseTheMenuAndShowTheirForm()
        {
            using (new LocalServers())
            {
                ServerScene.StartGame();
                LoginScene scene = new LoginScene();
                GameObject menus = new GameObject("Menus");
                menus.SetActive(false);
                GameObject menu = ServerScene.Child<BaseMenu>(menus, "LoginMenu").gameObject;
                Button register = ServerScene.Child<Button>(menu, "Register");
                register.onClick.AddListener(register.gameObject.AddComponent<RegisterButton>().OnClick);
                Button forgot = ServerScene.Child<Button>(menu, "ForgotPassword");
                forgot.onClick.AddListener(forgot.gameObject.AddComponent<ForgotPasswordButton>().OnClick);
                menus.AddComponent<MenuManager>();
                menus.SetActive(true);

                // For each button the login menu is opened first, since the press closes it; the
                // press then shows that button's form in place of the login form.
                foreach (var (button, form) in new[] { (register, scene.screen.registerUserGroup), (forgot, scene.screen.forgottenPasswordGroup) })
                {
                    MenuManager.Instance.SwitchMenu("LoginMenu");
                    button.Press();
                    Assert.False(MenuManager.Instance.InMenus());
                    // Two frames pass before the form is checked, because the form is shown after
                    // the press returns rather than during it.
                    PlayerLoop.Run(2);
                    Assert.True(form.activeSelf);
                    Assert.False(scene.login.gameObject.activeSelf);
                }
            }
        }

        [Fact]
        public void RegisteringWhenNoServerAnswersEndsWithTheConnectionDownMessage()
        {
            using (var servers = new LocalServers())
            {
                ServerScene.StartGame();
                LoginScene scene = new LoginScene();
                // Disposing the server before the request means the registration gets no answer.
                servers.Server.Dispose();
                scene.screen.ShowScreen(LoginScreens.RegisterUser);
                scene.email.text = EMAIL;
                scene.password.text = PASSWORD;
                scene.password2.text = PASSWORD;
                PlayerLoop.RunFrame();
                scene.register.Press();
                // Right after the press a menu is open; when the no-connection dialog shows, no
                // menu is open any more.
                Assert.True(MenuManager.Instance.InMenus());
                Assert.True(LocalServers.RunUntil(() => ServerScene.Dialog() != null));
                Assert.Equal(Text("loginFailedNoConnection"), ServerScene.Dialog());
                Assert.False(MenuManager.Instance.InMenus());
            }
        }

        [Fact]
        public void PasswordChangesOnlyWithTheOldOneAndAResetMailIsSent()
        {
            using (var servers = new LocalServers())
            {
                ServerScene.StartGame();
                LoginScene scene = new LoginScene();
                // Registers and logs in the account before the change-password menu is built, so
                // the menu acts for a logged-in user.
                ServerScene.LogInNewUser(EMAIL, PASSWORD, false);

                // The change password menu under the scene's menu manager.
                GameObject menus = new GameObject("Menus");
                menus.SetActive(false);
                ChangePassword menu = ServerScene.Child<ChangePassword>(menus, "ChangePassword");
                menu.oldPass = ServerScene.Field(menu.gameObject, "Old");
                menu.newPass = ServerScene.Field(menu.gameObject, "New");
                menu.newPass2 = ServerScene.Field(menu.gameObject, "New2");
                menu.logOutDevices = ServerScene.Child<Toggle>(menu.gameObject, "LogOutDevices");
                menu.submitButton = ServerScene.Child<Button>(menu.gameObject, "Submit");
                menu.submitButton.onClick.AddListener(menu.SubmitToServer);
                menus.AddComponent<MenuManager>();
                menus.SetActive(true);
                MenuManager.Instance.SwitchMenu("ChangePassword");

                // Order matters: the wrong old password fails first and leaves the password
                // unchanged; the correct one then succeeds, after which the old password no longer
                // works.
                foreach (string oldPassword in new[] { "Lukutaito2023!", PASSWORD })
                {
                    menu.oldPass.text = oldPassword;
                    menu.newPass.text = "Uusi salasana 7";
                    menu.newPass2.text = "Uusi salasana 7";
                    PlayerLoop.RunFrame();
                    menu.submitButton.Press();
                    Assert.True(LocalServers.RunUntil(() => ServerScene.Dialog() != null));
                    Assert.Equal(Text(oldPassword == PASSWORD ? "changePasswordSucceeded" : "changePasswordPasswordFailed"), ServerScene.Dialog());
                    ServerScene.AnswerDialog();
                }
                Assert.False(MenuManager.Instance.InMenus());
                // Logging in again confirms the change on the server: the old password gives
                // InvalidLogin and the new one OK.
                ServerScene.LogIn(EMAIL, PASSWORD, false, GraphoStatusCode.InvalidLogin);
                ServerScene.LogIn(EMAIL, "Uusi salasana 7", false, GraphoStatusCode.OK);

                scene.screen.ShowScreen(LoginScreens.ForgotPassword);
                scene.forgotEmail.text = EMAIL;
                PlayerLoop.RunFrame();
                scene.forgot.Press();
                Assert.True(LocalServers.RunUntil(() => ServerScene.Dialog() != null));
                Assert.Equal(Text("loginscreen_retrievePassSucceeded"), ServerScene.Dialog());
                // The local server records each address a reset mail was sent to; exactly one mail
                // went to the account.
                Assert.Equal(new[] { EMAIL }, servers.Server.ResetMails);
            }
        }

        [Fact]
        public void TheLastUserIsLoggedInAtStart()
        {
            using (new LocalServers())
            {
                ServerScene.StartGame();
                // Logged in with the last argument true, so the user is saved as the one to log in
                // at the next start.
                User user = ServerScene.LogInNewUser(EMAIL, PASSWORD, true);

                // The next run reads the users store: the autologin user is the current one and gets a new auth token.
                ServerScene.StartGame();
                UserHandler.CreateInstance();
                User current = UserHandler.Instance.CurrentUser;
                Assert.NotSame(user, current);
                Assert.Equal(user.UserID, current.UserID);
                Assert.Equal(user.RefreshToken, current.RefreshToken);
                Assert.Null(current.AuthToken);

                // The first server call after the restart gets a new auth token from the saved
                // refresh token; a new account has only its default player group.
                var groups = ServerScene.Call<System.Collections.Generic.List<string>>(GameServer.Instance,
                    done => GameServer.Instance.GetPlayerGroups((result, names) => done(names)));
                Assert.Equal(new[] { User.GetDefaultPlayerGroupName(user.UserID) }, groups);
                Assert.NotNull(current.AuthToken);
            }
        }
    }
}
