/*
 * Button handler that flips the stored music setting, tells MusicEngine to react, and swaps the
 * child Icon image between enabled and disabled sprites.
 */
using QuateVia.files;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.sound
{
    public class MusicToggle : MonoBehaviour
    {
        public Sprite musicEnabledSprite;
        public Sprite musicDisabledSprite;
        private LocalSettingsManager localSettings;
        private Image iconImage;

        private void Awake()
        {
            iconImage = transform.FindChild("Icon").GetComponent<Image>();
        }
        
        private void Start()
        {
            // Settings are read in Start, after Awake has found the icon, so SetSprite shows the
            // saved state at startup.
            localSettings = LocalSettingsManager.Instance;
            SetSprite();
        }

        public void OnClick()
        {
            localSettings.MusicEnabled = !localSettings.MusicEnabled;
            MusicEngine.Instance.MusicToggled();
            SetSprite();
        }

        private void SetSprite()
        {
            iconImage.sprite = localSettings.MusicEnabled ? musicEnabledSprite : musicDisabledSprite;
        }


    }
}
