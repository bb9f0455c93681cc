using UnityEngine;

/// <summary>
/// Base of the dialogs GUIHandler shows. A dialog that is Disabled hides itself at the end of the frame.
/// </summary>
public class BaseDialog : MonoBehaviour
{
    public int windowID;
    public string title;
    public GUIHandler.GUIListener listener;
    public GUISkin skin;
    public Rect windowRect;

    public bool Disabled { get; set; }

    private void LateUpdate()
    {
        // This is checked every LateUpdate, so setting Disabled hides the dialog at the end of the
        // current frame, not at once.
        if (Disabled)
        {
            gameObject.SetActive(false);
        }
    }
}
