/*
 * Drives the login module's panels. ShowScreen hides the login, registration, forgotten-password,
 * EULA and intro groups, then activates the one for the requested screen. On Awake it clears
 * auto-login, forces a player reload, and picks either the intro or the login panel. Both login
 * success and offline play hand over to the player selector, and exiting the module exits the
 * whole game.
 */
namespace QuateVia.login {
    using System;

    using UnityEngine;
    using UnityEngine.UI;
    using QuateVia.game;
    using QuateVia.player;
    using QuateVia.playerselector;
    using QuateVia.ui;
    using QuateVia.user;

    /// <summary>
    /// Controls the login screen.
    /// </summary>
	public class LoginScreen: GameModule {
        [Header("LoginScreen")]
		public GameObject loginUserGroup;
		public GameObject registerUserGroup;
		public GameObject forgottenPasswordGroup;
		public GameObject eulaGroup;
	    public ScrollRect eulaScroll;
	    public GameObject introGroup;


	    private void Awake() {
	        UserHandler.Instance.RemoveAutoLogin();
            PlayerSelector.ForcePlayersReload();
	        // Only consider showing intro message if server content actually has a message
	        var showIntro = GameSettings.ShowServerIntroMessage
	                        && !string.IsNullOrEmpty(Language.Get("newuser_intro", ValtaNix.Localization.TK.SHEET_SERVERS));
            // If the server message expiration is past, just show the login screen
	        if (showIntro)
	        {
	            // After a fixed cutoff, compared in local time, the intro is suppressed whatever
	            // the settings or the localized text say.
	            if (DateTime.Now.CompareTo(new DateTime(2016, 11, 1)) >= 0)
	            {
	                showIntro = false;
	            }
	        }
	        var key = "ServerIntroShown";
	        // GetInt returns 0 for a missing key, so the first run that qualifies shows the intro
	        // and stores 1; every later run on that device goes to the login panel.
	        if (showIntro && PlayerPrefs.GetInt(key) == 0)
	        {
	            ShowScreen(LoginScreens.intro);
	            PlayerPrefs.SetInt(key, 1);
	        }
	        else
	        {
	            ShowScreen(LoginScreens.LoginUser);
	        }
	    }

#region Module activation
		/// <summary>
		/// Exit game when activation is removed.
		/// </summary>
		public override bool ExitModule ()
		{
			Ekapeli.ExitGame();
			return true;
		}
#endregion

#region Public
        /// <summary>
        /// Forwards call to ShowScreen(LoginScreens) after type conversion
        /// </summary>
        /// <param name="screen">Screen.</param>
		public void ShowScreen(int screen)
		{
			// The int is cast straight to LoginScreens, so it must equal an enum member's value; a
			// value that matches no case skips every branch and leaves the panels as they were.
			ShowScreen((LoginScreens)screen);
		}

		public void ShowScreen(LoginScreens screen)
		{
			switch(screen) {
			case LoginScreens.RegisterUser:
				Hide();
				registerUserGroup.SetActive(true);
				break;
			case LoginScreens.LoginUser:
				Hide();
				loginUserGroup.SetActive(true);
				break;
			case LoginScreens.ForgotPassword:
				Hide();
				forgottenPasswordGroup.SetActive(true);
				break;
			case LoginScreens.eula:
				Hide();
                // When the localized EULA text is empty, the EULA step is skipped and the
                // registration panel opens directly.
                if (String.IsNullOrEmpty(Language.Get("newuser_eula", ValtaNix.Localization.TK.SHEET_SERVERS))) {
				    registerUserGroup.SetActive(true);
				}
				else {
					eulaGroup.SetActive(true);
				    // A normalized vertical position of 1 puts the EULA scroll at its top.
				    eulaScroll.verticalNormalizedPosition = 1;
				}
			    break;
            case LoginScreens.intro:
                Hide();
                introGroup.SetActive(true);
                break;
			}
			// Grayscale is switched off on every call, even when the screen value matched no case.
			GUIHandler.GrayScaleEnabled = false;
		}
#endregion
#region Private

		private void Hide()
		{
			loginUserGroup.SetActive(false);
			forgottenPasswordGroup.SetActive(false);
			registerUserGroup.SetActive(false);
			eulaGroup.SetActive(false);
			introGroup.SetActive(false);
		}
#endregion

		// CALLBACKS

		public void LoginSuccess ()
		{
			Debug.Log("Got auth token, load player selector");
			PlayerSelector.StartPlayerSelector();
		}

		public void PlayOffline() {
			UserHandler.Instance.RemoveAutoLogin();
			// Offline play picks user index 0 and saves it as the new auto-login user after the
			// old one is removed.
			UserHandler.Instance.SelectUser(0);
			UserHandler.Instance.SaveAutoLogin(UserHandler.Instance.CurrentUser);
			PlayerSelector.StartPlayerSelector();
		}
	} // end class
} // end namespace
