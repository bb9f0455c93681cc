/*
 * On click, steps back one menu, then on the next frame switches the login screen to registration.
 */
using UnityEngine;

namespace QuateVia.login
{
	// Moves to registration when pressed
	public class RegisterButton : MonoBehaviour
	{

		public void OnClick()
		{
			MenuManager.Instance.BackToPreviousMenu();
			EventScheduler.Instance.ScheduleNextFrame(() => {
			    var module = GameModule.FindModule<LoginScreen>();
                module.ShowScreen(LoginScreens.RegisterUser);
            });
		}
	}
}
