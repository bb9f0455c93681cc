/*
 * Leaves the current menu, then on the next frame switches the login module to its
 * forgotten-password screen.
 */
using QuateVia;
using UnityEngine;
using UnityEngine.UI;
using QuateVia.ingame;
using QuateVia.ui;
using QuateVia.ui.menus;

namespace QuateVia.login
{
    public class ForgotPasswordButton : MonoBehaviour
    {
        public void OnClick()
        {
            MenuManager.Instance.BackToPreviousMenu();
            EventScheduler.Instance.ScheduleNextFrame(() =>
            {
                GameModule.FindModule<LoginScreen>().ShowScreen(LoginScreens.ForgotPassword);
            });
        }
    }
}
