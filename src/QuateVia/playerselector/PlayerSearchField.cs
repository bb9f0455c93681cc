/*
 * A search box for the player selector. Each text change is cleaned by Player.CleanPlayerName,
 * written back to the field and passed to PlayerSelector.UpdateSearchTerm. A result of zero or
 * less shows an exclamation mark and the error colour. Ending the edit while that mark shows
 * enables a shake. On desktop, Start focuses the field.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


using QuateVia.player;

namespace QuateVia.playerselector
{
    public class PlayerSearchField : MonoBehaviour
    {
        [SerializeField]
        private InputField inputField;

        [SerializeField]
        private PlayerSelector playerSelector;

        [SerializeField]
        private GameObject exclamation;

        [SerializeField]
        private Shake shake;

        private string previousRawText = string.Empty;

        [SerializeField]
        private Color normalColor = Color.white;

        [SerializeField]
        private Color errorColor = Color.red;

        public void Start()
        {
            if (!Game.IsMobile)
            {
                EventSystem.current.SetSelectedGameObject(inputField.gameObject);
                inputField.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
            }
        }

        public void TextUpdated()
        {
            string rawText = inputField.text;

            // Storing the cleaned text means a repeat call with that same text, such as one caused
            // by writing it back, is skipped.
            if (previousRawText != rawText)
            {
                string cleanedText = Player.CleanPlayerName(rawText);
                inputField.text = cleanedText;
                previousRawText = cleanedText;

                // A result of zero or less from UpdateSearchTerm, for example no matching players,
                // turns the error display on.
                ShowError(playerSelector.UpdateSearchTerm(cleanedText, true) <= 0);
            }
        }

        private void ShowError(bool value)
        {
            exclamation.SetActive(value);
            inputField.image.color = value ? errorColor : normalColor;
        }

        public void EndEdit()
        {
            if (exclamation.activeSelf)
            {
                shake.enabled = true;
            }
        }
    }
}
