/*
 * Builds dialogs at run time as uGUI objects: CreateDialog puts each under the scene's modal
 * canvas when there is one and registers it, and the Show methods attach buttons whose clicks all
 * go through Answer. Answer closes a dialog once and passes the button's EventArgs to the
 * listener. The progress dialog is a single object, kept and reshown across calls. A separate
 * stack of modal objects decides where one shared transparent blocker sits, and clicks on that
 * blocker reach the clicked-outside listeners.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the message, confirm and progress dialogs and keeps the stack of modal uGUI objects.
/// A dialog's buttons call its listener once, with the dialog as sender, and close it.
/// </summary>
public static class GUIHandler
{
    public delegate void GUIListener(object sender, EventArgs args);

    private const string UGUI_HOLDER_NAME = "uGUI Holder";
    private const string MODAL_CANVAS_NAME = "ModalCanvas";

    /// <summary>
    /// Dialogs created and not yet answered; destroyed entries are pruned when IsEnabled reads the
    /// list.
    /// </summary>
    private static readonly List<BaseDialog> dialogs = new List<BaseDialog>();
    private static readonly List<GameObject> modalObjects = new List<GameObject>();
    private static Action clickedOutsideModalListeners;
    private static GameObject modalBlocker;
    private static ProgressDialog progressDialog;
    /// <summary>
    /// Shared counter for the window IDs of message, confirm and progress dialogs alike, so each
    /// dialog gets a different ID.
    /// </summary>
    private static int nextWindowID = 1;

    public static bool GrayScaleEnabled { get; set; }

    /// <summary>
    /// True while a dialog is shown.
    /// </summary>
    public static bool IsEnabled
    {
        get
        {
            // Destroyed Unity objects compare equal to null, so this drops dialogs destroyed
            // elsewhere before their flags are read.
            dialogs.RemoveAll(d => d == null);
            foreach (BaseDialog dialog in dialogs)
            {
                if (!dialog.Disabled && dialog.gameObject.activeSelf)
                {
                    return true;
                }
            }
            return false;
        }
    }

    #region Dialogs

    public static void ShowMessageDialog(string title, string msg, DialogType type = DialogType.OK, GUIListener listener = null)
    {
        BaseDialog dialog = CreateDialog("MessageDialog (" + type + ")", title, msg, listener);
        // Error, Warning and OK all fall to the default case and get the single OK button; only
        // LoginError has two answers, told apart by the LoginErrorDialogArgs flag.
        switch (type)
        {
            case DialogType.LoginError:
                AddButton(dialog, "OK", new LoginErrorDialogArgs(false));
                AddButton(dialog, "Unohtuiko salasana?", new LoginErrorDialogArgs(true));
                break;
            case DialogType.Message:
                // No button of its own: a click anywhere on the message closes it.
                AddAnswer(dialog.gameObject.AddComponent<Button>(), dialog, EventArgs.Empty);
                break;
            case DialogType.MessageWithCloseButton:
                AddButton(dialog, "Sulje", EventArgs.Empty);
                break;
            default:
                AddButton(dialog, "OK", EventArgs.Empty);
                break;
        }
    }

    public static void ShowConfirmDialog(string title, string msg, GUIListener listener)
    {
        BaseDialog dialog = CreateDialog("ConfirmDialog", title, msg, listener);
        AddButton(dialog, "Kyllä", new ConfirmDialogArgs(true));
        AddButton(dialog, "Ei", new ConfirmDialogArgs(false));
    }

    /// <summary>
    /// Adds or updates a bar of the progress dialog (by its name) and shows the dialog.
    /// </summary>
    public static void ShowProgressDialog(ProgressParams progressParams)
    {
        // The parameters go to ProgressDialog before the instance is checked, so they are set even
        // on the call that creates it.
        ProgressDialog.SetParams(progressParams);
        // Only one progress dialog exists; later calls reuse it and only reshow it below.
        if (progressDialog == null)
        {
            GameObject dialogObject = new GameObject("ProgressDialog");
            progressDialog = dialogObject.AddComponent<ProgressDialog>();
            progressDialog.Init(nextWindowID++, null, null);
            progressDialog.skin = GUI.skin;
            dialogs.Add(progressDialog);
        }
        // Clearing Disabled stops BaseDialog.LateUpdate from hiding the dialog again at the end of
        // the frame.
        progressDialog.Disabled = false;
        progressDialog.gameObject.SetActive(true);
    }

    public static bool ESCPressed()
    {
        return GInput.GetKeyDown(KeyCode.Escape);
    }

    private static BaseDialog CreateDialog(string name, string title, string msg, GUIListener listener)
    {
        GameObject dialogObject = new GameObject(name, typeof(RectTransform));
        // FindModalCanvas searches inactive children too, so an inactive modal canvas is found and
        // switched on here.
        Canvas modalCanvas = FindModalCanvas(FindUGUIHolder());
        if (modalCanvas != null)
        {
            modalCanvas.gameObject.SetActive(true);
            dialogObject.transform.SetParent(modalCanvas.transform, false);
        }
        else
        {
            // Without the uGUI holder the dialog is a canvas of its own, over the others.
            Canvas canvas = dialogObject.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 999;
            dialogObject.AddComponent<GraphicRaycaster>();
        }
        dialogObject.AddComponent<Image>();

        BaseDialog dialog = dialogObject.AddComponent<BaseDialog>();
        dialog.windowID = nextWindowID++;
        dialog.title = title;
        dialog.listener = listener;
        if (title != null)
        {
            AddText(dialogObject, "Title", title);
        }
        AddText(dialogObject, "Message", msg);
        dialogs.Add(dialog);
        return dialog;
    }

    private static void AddText(GameObject parent, string name, string text)
    {
        GameObject textObject = new GameObject(name, typeof(RectTransform));
        textObject.transform.SetParent(parent.transform, false);
        textObject.AddComponent<Text>().text = text;
    }

    private static void AddButton(BaseDialog dialog, string label, EventArgs args)
    {
        GameObject buttonObject = new GameObject("Button " + label, typeof(RectTransform));
        buttonObject.transform.SetParent(dialog.transform, false);
        buttonObject.AddComponent<Image>();
        Button button = buttonObject.AddComponent<Button>();
        AddText(buttonObject, "Text", label);
        AddAnswer(button, dialog, args);
    }

    private static void AddAnswer(Button button, BaseDialog dialog, EventArgs args)
    {
        button.onClick.AddListener(() => Answer(dialog, args));
    }

    private static void Answer(BaseDialog dialog, EventArgs args)
    {
        // Guards against a second click before the destroyed object is gone: only the first answer
        // reaches the listener.
        if (dialog.Disabled)
        {
            return;
        }
        dialog.Disabled = true;
        dialogs.Remove(dialog);
        // Object.Destroy takes effect after the current update loop, so the listener below still
        // gets a readable dialog as sender.
        UnityEngine.Object.Destroy(dialog.gameObject);
        if (dialog.listener != null)
        {
            dialog.listener(dialog, args);
        }
    }

    #endregion

    #region uGUI holder and modal objects

    /// <summary>
    /// The scene's uGUI holder (children Canvas, OverlayCanvas and ModalCanvas), or null when the scene has none.
    /// </summary>
    public static GameObject FindUGUIHolder()
    {
        return GameObject.Find(UGUI_HOLDER_NAME);
    }

    private static Canvas FindModalCanvas(GameObject uGUIHolder)
    {
        if (uGUIHolder == null)
        {
            return null;
        }
        // Inactive canvases are included; the first one named ModalCanvas is used and any others
        // are ignored.
        foreach (Canvas canvas in uGUIHolder.GetComponentsInChildren<Canvas>(true))
        {
            if (canvas.name == MODAL_CANVAS_NAME)
            {
                return canvas;
            }
        }
        return null;
    }

    /// <summary>
    /// The modal object begun last and not ended yet, or null.
    /// </summary>
    public static GameObject CurrentModalObject
    {
        get
        {
            // Destroyed modal objects count as null and are dropped, so a modal destroyed without
            // EndModalObject stops being current.
            modalObjects.RemoveAll(m => m == null);
            return modalObjects.Count > 0 ? modalObjects[modalObjects.Count - 1] : null;
        }
    }

    public static void BeginModalObject(GameObject uGUIHolder, GameObject modalObject)
    {
        // Removing first keeps each object in the stack once: beginning an object already listed
        // moves it to the top.
        modalObjects.Remove(modalObject);
        modalObjects.Add(modalObject);
        UpdateModalBlocker();
    }

    public static void EndModalObject(GameObject modalObject)
    {
        modalObjects.Remove(modalObject);
        UpdateModalBlocker();
    }

    public static void AddClickedOutsideModalListener(Action listener)
    {
        clickedOutsideModalListeners += listener;
    }

    public static void RemoveClickedOutsideModalListener(Action listener)
    {
        clickedOutsideModalListeners -= listener;
    }

    /// <summary>
    /// A transparent full-screen button just below the current modal object: it takes the clicks that miss the modal,
    /// so the canvases under it get none.
    /// </summary>
    private static void UpdateModalBlocker()
    {
        GameObject modal = CurrentModalObject;
        // With no modal, or one without a parent to share, the blocker is hidden rather than
        // destroyed and is reused later.
        if (modal == null || modal.transform.parent == null)
        {
            if (modalBlocker != null)
            {
                modalBlocker.SetActive(false);
            }
            return;
        }
        if (modalBlocker == null)
        {
            modalBlocker = new GameObject("ModalBlocker", typeof(RectTransform));
            // A fully transparent Image is invisible but still a raycast target, so the Button on
            // the blocker receives the clicks.
            modalBlocker.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0f);
            modalBlocker.AddComponent<Button>().onClick.AddListener(ClickedOutsideModal);
        }
        RectTransform blockerRect = (RectTransform)modalBlocker.transform;
        // The blocker joins the modal's parent; anchors from zero to one with a zero sizeDelta
        // stretch it over that whole parent.
        blockerRect.SetParent(modal.transform.parent, false);
        blockerRect.anchorMin = Vector2.zero;
        blockerRect.anchorMax = Vector2.one;
        blockerRect.sizeDelta = Vector2.zero;
        // Moving the blocker last first means the modal's index read below does not count it.
        // Example: blocker at 0 and modal at 3; after this step the modal is at 2, and inserting
        // the blocker at 2 puts it right under the modal, now at 3. Without this step the blocker
        // would land at 3, above the modal.
        blockerRect.SetAsLastSibling();
        blockerRect.SetSiblingIndex(modal.transform.GetSiblingIndex());
        modalBlocker.SetActive(true);
    }

    private static void ClickedOutsideModal()
    {
        if (clickedOutsideModalListeners != null)
        {
            clickedOutsideModalListeners();
        }
    }

    #endregion
}
