using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Opens the named menus (the BaseMenu objects under the manager, named by their GameObject) over each other and
/// goes back through them. Every SwitchMenu is undone by one BackToPreviousMenu. The progress and text field
/// dialogs are menus of the same stack.
/// </summary>
public class MenuManager : MonoBehaviour
{
    private const string PROGRESS_DIALOG_NAME = "Progress Dialog";
    private const string TEXT_FIELD_DIALOG_NAME = "Text Field Dialog";
    private const string FEEDBACK_MENU_NAME = "Feedback Menu";

    private static MenuManager instance;

    /// <summary>
    /// Raised when the last open menu has closed, with that menu's GameObject.
    /// </summary>
    public event OnLeavingMenus OnLeavingMenusListener;

    private readonly List<BaseMenu> openMenus = new List<BaseMenu>();

    private BaseMenu progressDialog;
    private Text progressText;
    private GameObject progressSpinner;
    private Button progressCancelButton;

    private BaseMenu textFieldDialog;
    private Text textFieldTitle;
    private Text textFieldMessage;
    private InputField textField;
    private Button textFieldOkButton;
    private Button textFieldCancelButton;

    /// <summary>
    /// Uses the scene's manager, or creates an empty persistent one. A created one holds no menus,
    /// so SwitchMenu on it only logs that the menu is missing.
    /// </summary>
    public static MenuManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<MenuManager>();
                if (instance == null)
                {
                    GameObject managerObject = new GameObject("MenuManager");
                    DontDestroyOnLoad(managerObject);
                    instance = managerObject.AddComponent<MenuManager>();
                }
            }
            return instance;
        }
    }

    public static bool IsInitialized()
    {
        return instance != null;
    }

    private void Awake()
    {
        // The latest awakened manager takes over as the instance.
        instance = this;
        // Menus stay hidden until they are switched to.
        foreach (BaseMenu menu in GetComponentsInChildren<BaseMenu>(true))
        {
            // The manager itself is skipped in case it carries a BaseMenu.
            if (menu.gameObject != gameObject)
            {
                menu.gameObject.SetActive(false);
            }
        }
    }

    private void OnDestroy()
    {
        // Only the registered instance clears the reference, so destroying a second manager leaves
        // the live one in place.
        if (instance == this)
        {
            instance = null;
        }
    }

    #region Menus

    /// <summary>
    /// Opens the named menu over the current one. onShown gets the menu's GameObject before the menu's OnShowMenu.
    /// </summary>
    public GameObject SwitchMenu(string menuName, Action<GameObject> onShown = null)
    {
        BaseMenu menu = FindMenu(menuName);
        if (menu == null)
        {
            Debug.LogError("Menu '" + menuName + "' not found");
            return null;
        }
        // Switching to the menu already on top keeps it shown and pushes it again. It then needs
        // two BackToPreviousMenu calls.
        if (openMenus.Count > 0 && openMenus[openMenus.Count - 1] != menu)
        {
            openMenus[openMenus.Count - 1].gameObject.SetActive(false);
        }
        // Pushed before activation, so code run by the activation already sees InMenus() as true.
        openMenus.Add(menu);
        menu.gameObject.SetActive(true);
        if (onShown != null)
        {
            onShown(menu.gameObject);
        }
        menu.OnShowMenu();
        return menu.gameObject;
    }

    /// <summary>
    /// Closes the current menu and shows the one under it; closing the last one leaves the menus.
    /// </summary>
    public void BackToPreviousMenu()
    {
        if (openMenus.Count == 0)
        {
            return;
        }
        BaseMenu menu = openMenus[openMenus.Count - 1];
        openMenus.RemoveAt(openMenus.Count - 1);
        int stillOpen = openMenus.Count;
        BaseMenu previous = stillOpen > 0 ? openMenus[stillOpen - 1] : null;
        // Equal when the same menu was pushed twice in a row; it then stays shown.
        if (previous != menu)
        {
            menu.gameObject.SetActive(false);
        }
        // Leaving the menus is told before the last menu hides: the in-game pause menu stops listening when it hides
        // (PauseMenu.OnHideMenu) and resumes the game on leaving.
        if (previous == null)
        {
            menu.OnLeavingMenus();
            if (OnLeavingMenusListener != null)
            {
                OnLeavingMenusListener(menu.gameObject);
            }
        }
        menu.OnHideMenu();
        // A menu may switch or go back itself while hiding (LevelInstructions does); that call has then done the rest.
        if (openMenus.Count != stillOpen)
        {
            return;
        }
        if (previous != null)
        {
            previous.gameObject.SetActive(true);
        }
    }

    public bool InMenus()
    {
        return openMenus.Count > 0;
    }

    /// <summary>
    /// True when the named menu exists and is not open already.
    /// </summary>
    public bool CanSwitchToMenu(string menuName)
    {
        BaseMenu menu = FindMenu(menuName);
        // False while the menu is open anywhere in the stack, even under others.
        return menu != null && !openMenus.Contains(menu);
    }

    public IEnumerator OpenFeedbackFormCoroutine()
    {
        // The form opens once the current frame has been drawn.
        yield return new WaitForEndOfFrame();
        SwitchMenu(FEEDBACK_MENU_NAME);
    }

    private BaseMenu FindMenu(string menuName)
    {
        // Inactive menus are included. The first menu with a matching GameObject name wins.
        foreach (BaseMenu menu in GetComponentsInChildren<BaseMenu>(true))
        {
            if (menu.gameObject.name == menuName)
            {
                return menu;
            }
        }
        return null;
    }

    /// <summary>
    /// Closes the menu's latest opening: goes back if it is the current menu, else drops it from under the others.
    /// </summary>
    private void CloseMenu(BaseMenu menu)
    {
        // Uses the latest entry, since a menu can be on the stack more than once.
        int index = openMenus.LastIndexOf(menu);
        if (index < 0)
        {
            return;
        }
        if (index == openMenus.Count - 1)
        {
            BackToPreviousMenu();
        }
        else
        {
            // Menus under the top are already hidden, so no deactivation is needed. Something
            // stays open, so the menus are not left.
            openMenus.RemoveAt(index);
            menu.OnHideMenu();
        }
    }

    #endregion

    #region Dialogs

    public void ShowProgressDialog(string text, bool showSpinner, bool cancelable = false)
    {
        // Built on first use and reused afterwards.
        if (progressDialog == null)
        {
            progressDialog = CreateDialogMenu(PROGRESS_DIALOG_NAME);
            progressText = AddChild<Text>(progressDialog, "Text");
            progressSpinner = AddChild<Image>(progressDialog, "Spinner").gameObject;
            progressCancelButton = AddButton(progressDialog, "Cancel Button", "Peruuta");
            // Cancel only closes the dialog; the caller is not told.
            progressCancelButton.onClick.AddListener(CloseProgressDialog);
        }
        progressText.text = text;
        // Null text hides the text object.
        progressText.gameObject.SetActive(text != null);
        progressSpinner.SetActive(showSpinner);
        progressCancelButton.gameObject.SetActive(cancelable);
        // Showing the dialog while it is open adds another entry. CloseProgressDialog closes one
        // entry per call.
        SwitchMenu(PROGRESS_DIALOG_NAME);
    }

    public void CloseProgressDialog()
    {
        if (progressDialog != null)
        {
            CloseMenu(progressDialog);
        }
    }

    /// <summary>
    /// Asks the player for a text: callback(canceled, text) once the dialog is answered.
    /// </summary>
    public void ShowTextFieldDialog(string message, string title, Action<bool, string> callback)
    {
        if (textFieldDialog == null)
        {
            textFieldDialog = CreateDialogMenu(TEXT_FIELD_DIALOG_NAME);
            textFieldTitle = AddChild<Text>(textFieldDialog, "Title");
            textFieldMessage = AddChild<Text>(textFieldDialog, "Message");
            textField = AddChild<InputField>(textFieldDialog, "InputField");
            textFieldOkButton = AddButton(textFieldDialog, "OK Button", "OK");
            textFieldCancelButton = AddButton(textFieldDialog, "Cancel Button", "Peruuta");
        }
        textFieldTitle.text = title;
        textFieldMessage.text = message;
        textField.text = string.Empty;
        // Listeners are replaced, so only the latest request's callback fires. An earlier,
        // unanswered request never gets its callback.
        textFieldOkButton.onClick.RemoveAllListeners();
        textFieldOkButton.onClick.AddListener(() => {
            // Closed before the callback, so the callback can open another menu on top.
            CloseMenu(textFieldDialog);
            callback(false, textField.text);
        });
        textFieldCancelButton.onClick.RemoveAllListeners();
        textFieldCancelButton.onClick.AddListener(() => {
            CloseMenu(textFieldDialog);
            callback(true, null);
        });
        SwitchMenu(TEXT_FIELD_DIALOG_NAME);
    }

    private BaseMenu CreateDialogMenu(string menuName)
    {
        // A RectTransform lets the dialog lay out under the UI.
        GameObject menuObject = new GameObject(menuName, typeof(RectTransform));
        // Created inactive, so it stays hidden until switched to, like the menus hidden in Awake.
        menuObject.SetActive(false);
        // False keeps the local position and scale instead of the world ones.
        menuObject.transform.SetParent(transform, false);
        menuObject.AddComponent<Image>();
        return menuObject.AddComponent<BaseMenu>();
    }

    private static T AddChild<T>(BaseMenu menu, string childName) where T : Component
    {
        GameObject child = new GameObject(childName, typeof(RectTransform));
        child.transform.SetParent(menu.transform, false);
        return child.AddComponent<T>();
    }

    private static Button AddButton(BaseMenu menu, string buttonName, string label)
    {
        Button button = AddChild<Button>(menu, buttonName);
        button.gameObject.AddComponent<Image>();
        GameObject labelObject = new GameObject("Text", typeof(RectTransform));
        labelObject.transform.SetParent(button.transform, false);
        labelObject.AddComponent<Text>().text = label;
        return button;
    }

    #endregion
}
