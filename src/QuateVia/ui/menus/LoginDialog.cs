/*
 * Shows who is signed in and lets them log out to the local user. OnEnable and UserChanged refresh
 * the name label and logout button. Logout clears auto-login, selects the local user, saves that
 * user as the auto-login choice and raises userChangedEvent.
 */
using QuateVia.game;
using QuateVia.ValtaNix.Localization;
using QuateVia.login;
using QuateVia.ui.menus;
using QuateVia.user;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace QuateVia.ui.menus
{
    public class LoginDialog : BaseMenu
    {
        public UserLogin userLogin;
        public TMP_Text userNameField;
        public GameObject logoutButton;
        public UnityEvent closeEvent = new UnityEvent();
        public UnityEvent userChangedEvent = new UnityEvent();

        void OnEnable()
        {
            UpdateUser();
        }

        public void Logout()
        {
            UserHandler.Instance.RemoveAutoLogin(true);
            UserHandler.Instance.SelectUser(0L); // Selects local user
            // Saved after SelectUser so the local user, not the previous one, is remembered.
            UserHandler.Instance.SaveAutoLogin(UserHandler.Instance.CurrentUser);
            UserChanged();
        }

        private void UpdateUser()
        {
            // The local user gets no logout button and a localized label instead of a name.
            if (UserHandler.Instance.CurrentUser.isLocal)
            {
                logoutButton.SetActive(false);
                userNameField.text = Language.Get("playerSelector_localUser", TK.SHEET_DEFAULT);
            }
            else
            {
                logoutButton.SetActive(true);
                userNameField.text = UserHandler.Instance.CurrentUser.UserName;
            }
        }

        public void UserChanged()
        {
            UpdateUser();
            userChangedEvent.Invoke();
        }

        public void Close()
        {
            // Listeners run before the menu is left.
            closeEvent.Invoke();
            BackToPreviousMenu();
        }
    }
}
