/*
 * Looks up its text and button children lazily, the first time a setter needs them, and caches
 * them. The button is wired to Close only once. Close hides the bubble and calls the listener that
 * was set, at most once per assignment.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ingame
{
    /// <summary>
    /// Speech bubble with the level's instruction text; its button closes the bubble and starts the level.
    /// </summary>
    public class InstructionsBubble : MonoBehaviour
    {
        /// <summary>
        /// Cached by FindParts; both stay null if no matching child exists, and the setters then do
        /// nothing.
        /// </summary>
        private TMP_Text textObj;
        private Button button;
        private DefaultDelegate _listener;

        public string text
        {
            set
            {
                // Looking the parts up here lets the text be set before Awake or Start has run on
                // this object.
                FindParts();
                if (textObj != null)
                {
                    textObj.text = value;
                }
            }
        }

        /// <summary>
        /// Called when the player closes the bubble.
        /// </summary>
        public DefaultDelegate listener
        {
            set { _listener = value; }
        }

        public bool ShowButton
        {
            set
            {
                FindParts();
                if (button != null)
                {
                    button.gameObject.SetActive(value);
                }
            }
        }

        private void FindParts()
        {
            if (textObj == null)
            {
                // Passing true also searches inactive children, so the parts are found while the
                // bubble is hidden.
                textObj = GetComponentInChildren<TMP_Text>(true);
            }
            if (button == null)
            {
                button = GetComponentInChildren<Button>(true);
                if (button != null)
                {
                    // Runs only when the button is first found and cached, so Close is never
                    // attached twice.
                    button.onClick.AddListener(Close);
                }
            }
        }

        private void Close()
        {
            // The bubble is deactivated, not destroyed, so it can be shown again with a new text
            // and listener.
            gameObject.SetActive(false);
            DefaultDelegate listener = _listener;
            // Cleared before the call, so a second click cannot call the listener again. A
            // listener that sets a new listener inside its own call keeps it.
            _listener = null;
            if (listener != null)
            {
                listener();
            }
        }
    }
}
