using UnityEngine;
using QuateVia.files;
using QuateVia.utils;
using QuateVia.sound;
using QuateVia.levelselector;


/// <summary>
/// Base class for menus. Titlescreen scripts that are not a game itself have to be derived from this class.
/// </summary>
public class BaseMenu : MonoBehaviour
{
    internal virtual void OnShowMenu() {}
    internal virtual void OnHideMenu() {}
    /// <summary>
    /// Overrides should call the base so the stored screenshot is still freed when leaving the
    /// menus.
    /// </summary>
    internal virtual void OnLeavingMenus() {
        QuateVia.camera.ScreenShotTaker.FreeScreenShot();
	}

	public void OpenFeedbackForm()
	{
		// The coroutine runs on MenuManager, so it keeps going even if this menu's object is
		// deactivated meanwhile.
		MenuManager.Instance.StartCoroutine(MenuManager.Instance.OpenFeedbackFormCoroutine());
	}

    public void SwitchMenu(string menu) {
        MenuManager.Instance.SwitchMenu(menu);
    }

    public void BackToPreviousMenu() {
        MenuManager.Instance.BackToPreviousMenu();
    }
}
