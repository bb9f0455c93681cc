/*
 * Lets desktop players pick a screen resolution, full-screen mode and quality level. On mobile the
 * resolution panel is hidden and only quality is applied. OnShowMenu rebuilds one toggle row per
 * entry of Screen.resolutions, largest first, and each row's toggle writes its size into
 * selectedWidth and selectedHeight. ApplySettings applies the choice and shows a confirm dialog
 * with a ten-second revertTimer, counted down in LateUpdate, that restores the stored previous
 * settings unless AcceptResolution is called. Hiding the menu while the dialog is open also
 * reverts.
 */
using QuateVia.files;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ui.menus
{
    public class ResolutionMenu : BaseMenu
    {
        // Inspector references
        public GameObject resolutionPanel;
        public RectTransform resolutionContents;
        public GameObject resolutionLinePrefab;
        public Slider qualitySlider;
        public Toggle fullScreenToggle;
        public Toggle optimalResolutionToggle;
        public Scrollbar resolutionScrollbar;
        public Color selectedResolutionColor = Color.white;
        public TMPro.TextMeshProUGUI helpText;
        public GameObject confirmDialog;

        // private
        private ToggleGroup toggleGroup;
        /// <summary>
        /// Sorted copy of Screen.resolutions in which index i matches child i of
        /// resolutionContents. SelectResolution relies on this to find a row by its size.
        /// </summary>
        private List<Resolution> resolutionList = new List<Resolution>();
        private int selectedWidth, selectedHeight;

        // Reverting logic
        private int previousWidth, previousHeight;
        private bool previousFullScreen;
        private int previousQualityLevel;
        /// <summary>
        /// Seconds left before RevertResolution runs automatically. -1, or any value not above
        /// zero, means no revert is pending.
        /// </summary>
        private float revertTimer;

        /// <summary>
        /// Scroll the resolution list to the top after it has been populated
        /// </summary>
        private bool focusSelected;

        void Awake()
        {
            if (Game.IsMobile)
            {
                resolutionPanel.SetActive(false);
                Vector2 size = GetComponent<RectTransform>().sizeDelta;
                // On mobile the menu shrinks to 80% of its width and 70% of its height, e.g. 1000
                // x 800 becomes 800 x 560.
                GetComponent<RectTransform>().sizeDelta = new Vector2(size.x * 0.8f, size.y * 0.7f);
                helpText.SetText(Language.Get("graphicsSettings_HelpTextQuality"));
            }
            else
            {
                helpText.SetText(Language.Get("graphicsSettings_HelpTextResolution") + "\n\n" + Language.Get("graphicsSettings_HelpTextQuality"));
            }

            optimalResolutionToggle.gameObject.SetActive(false);
        }

        internal override void OnShowMenu()
        {
            base.OnShowMenu();

            // Remove stale resolutions
            for (int i = resolutionContents.childCount - 1; i >= 0; i--)
            {
                // DestroyImmediate is used rather than Destroy because Destroy only removes
                // objects at the end of the frame. The old rows would otherwise still hold the
                // child indices that SelectResolution reads.
                DestroyImmediate(resolutionContents.GetChild(i).gameObject);
            }

            resolutionList.Clear();

            // Disable reverting
            revertTimer = -1;

            // Store initial resolution settings
            selectedWidth = previousWidth = Screen.width;
            selectedHeight = previousHeight = Screen.height;
            previousFullScreen = Screen.fullScreen;
            optimalResolutionToggle.isOn = LocalSettingsManager.Instance.UseOptimalResolution;

            // Set up quality slider
            qualitySlider.minValue = 0;
            qualitySlider.maxValue = QualitySettings.names.Length - 1;
            qualitySlider.value = QualitySettings.GetQualityLevel();
            previousQualityLevel = (int)qualitySlider.value;

            // On mobile the panel was hidden in Awake, so no resolution rows are built and only
            // the quality slider is set up.
            if (!resolutionPanel.activeSelf)
                return;

            fullScreenToggle.isOn = Screen.fullScreen;

            toggleGroup = resolutionContents.GetComponent<ToggleGroup>();
            foreach (Resolution resolution in Screen.resolutions)
            {
                resolutionList.Add(resolution);
            }

            // Sorts by width descending, then by height descending within the same width, e.g.
            // 2560x1440, 1920x1200, 1920x1080, 1280x720.
            resolutionList.Sort((r1, r2) =>
            {
                if (r1.width == r2.width) return r2.height - r1.height; //descending from same width (to get 2k -> 1080p order)
                return r2.width - r1.width; //descending
            });

            PopulateResolutions();
        }

        internal override void OnHideMenu()
        {
            base.OnHideMenu();

            // Revert resolution if confirmation dialog is still open
            if (confirmDialog.activeSelf)
            {
                RevertResolution();
            }
        }

        /// <summary>
        /// Applies selected resolution and quality, starts revert timer
        /// </summary>
        public void ApplySettings()
        {
            int level = (int)qualitySlider.value;
            Debug.Log("Switching resolution to " + selectedWidth + " x " + selectedHeight + (fullScreenToggle.isOn ? " fullscreen." : " windowed.") +
                     "\nSetting quality level to " + level + ": " + QualitySettings.names[level]);

            // Only change resolution on devices with a mouse
            if (resolutionPanel.activeSelf)
            {
                // The screen changes at once, but the menu is locked and a ten-second countdown
                // starts. Unless AcceptResolution is called, the previous size comes back.
                Screen.SetResolution(selectedWidth, selectedHeight, fullScreenToggle.isOn);
                GetComponent<CanvasGroup>().interactable = false;
                confirmDialog.SetActive(true);
                revertTimer = 10;
            }
            // Quality is applied on every platform outside the confirmation, though a revert also
            // restores previousQualityLevel.
            QualitySettings.SetQualityLevel(level, true);

            LocalSettingsManager.Instance.UseOptimalResolution = optimalResolutionToggle.isOn;

            // Exit menu if close doesn't need confirmation
            if (!confirmDialog.activeSelf)
            {
                // On mobile no dialog was shown, so the menu closes straight away. On desktop it
                // stays open until the dialog is answered or times out.
                MenuManager.Instance.BackToPreviousMenu();
            }
        }

        /// <summary>
        /// Reverts resolution back to previous one in case the settings have caused problems.
        /// </summary>
        public void RevertResolution()
        {
            Debug.Log("Reverting resolution to " + previousWidth + " x " + previousHeight + (previousFullScreen ? " fullscreen.." : " windowed.."));

            confirmDialog.SetActive(false);
            GetComponent<CanvasGroup>().interactable = true;
            // Restores the values captured in OnShowMenu, then re-syncs the controls. Switching
            // the matching row on also resets selectedWidth and selectedHeight through that row's
            // listener.
            Screen.SetResolution(previousWidth, previousHeight, previousFullScreen);
            QualitySettings.SetQualityLevel(previousQualityLevel, true);

            SelectResolution(previousWidth, previousHeight);
            qualitySlider.value = previousQualityLevel;
            fullScreenToggle.isOn = previousFullScreen;

            CancelRevert();
        }

        /// <summary>
        /// Accepts selected resolution and exits from the menu.
        /// </summary>
        public void AcceptResolution()
        {
            // The dialog is hidden before going back, so OnHideMenu finds it closed and keeps the
            // new resolution instead of reverting.
            confirmDialog.SetActive(false);
            GetComponent<CanvasGroup>().interactable = true;
            MenuManager.Instance.BackToPreviousMenu();
            CancelRevert();
        }

        void LateUpdate()
        {
            if (focusSelected)
            {
                // Runs once per rebuild: PopulateResolutions sets the flag, and the next
                // LateUpdate scrolls the list and clears it.
                resolutionScrollbar.value = 1;
                focusSelected = false;
            }

            if (revertTimer > 0)
            {
                // Unscaled time keeps the countdown running while the game is paused at zero time
                // scale. For example, starting from 10 it reaches zero after ten real seconds and
                // reverts once.
                revertTimer -= Time.unscaledDeltaTime;
                if (revertTimer <= 0)
                {
                    RevertResolution();
                }
            }
        }

        private void CancelRevert()
        {
            revertTimer = -1;
        }

        private void PopulateResolutions()
        {
            // Populate the list with current screens supported resolutions.
            for (int i = 0; i < resolutionList.Count; i++)
            {
                CreateResolution(resolutionList[i].width, resolutionList[i].height);
            }

            // Marks the current screen size. If that size is not in the list, no row is switched
            // on and selectedWidth and selectedHeight keep the values set in OnShowMenu.
            SelectResolution(Screen.width, Screen.height);

            focusSelected = true;
        }

        /// <summary>
        /// Select correct resolution from the list
        /// </summary>
        /// <param name="width">Width in pixels</param>
        /// <param name="height">Height in pixels</param>
        private void SelectResolution(int width, int height)
        {
            // Select correct resolution
            for (int i = 0; i < resolutionList.Count; i++)
            {
                // The first row with this size wins. Duplicate sizes, such as one size at several
                // refresh rates, leave the later rows untouched.
                if (resolutionList[i].width == width && resolutionList[i].height == height)
                {
                    resolutionContents.GetChild(i).GetComponent<Toggle>().isOn = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Create a prefab for a resolution and put it to the panel.
        /// </summary>
        /// <param name="width">Width in pixels</param>
        /// <param name="height">Height in pixels</param>
        private void CreateResolution(int width, int height)
        {
            GameObject resObj = Instantiate(resolutionLinePrefab);
            // Builds text such as "1920 x 1080 (16:9)", with the TextMeshPro alpha tag dimming the
            // ratio part.
            string lineText = string.Format("{0} x {1} <alpha=#66>({2})", width, height, GetNiceAspectRatioString(width, height));
            resObj.GetComponentInChildren<TMPro.TextMeshProUGUI>().text = lineText;
            Toggle toggle = resObj.GetComponent<Toggle>();
            // The listener captures this row's width and height. Because the ToggleGroup keeps at
            // most one row on, switching another row on turns this one off and clears its
            // highlight to transparent.
            toggle.onValueChanged.AddListener((value) => {
                if (value)
                {
                    resObj.GetComponent<Image>().color = selectedResolutionColor;
                    selectedWidth = width;
                    selectedHeight = height;
                }
                else
                {
                    resObj.GetComponent<Image>().color = new Color(0, 0, 0, 0);
                }
            });
            toggle.group = toggleGroup;
            toggle.isOn = false;
            resObj.transform.SetParent(resolutionContents, false);
        }

        private static string GetNiceAspectRatioString(int width, int height)
        {
            // Rounds to two decimals before matching, e.g. 1920/1080 = 1.7777 rounds to 1.78 and
            // becomes "16:9"; 1366/768 also rounds to 1.78.
            float ratio = (float)System.Math.Round((double)width / height, 2);

            if (Mathf.Approximately(ratio, 1))
                return "1:1";
            if (Mathf.Approximately(ratio, 1.2f))
                return "6:5";
            if (Mathf.Approximately(ratio, 1.25f))
                return "5:4";
            if (Mathf.Approximately(ratio, 1.33f))
                return "4:3";
            if (Mathf.Approximately(ratio, 1.5f))
                return "3:2";
            if (Mathf.Approximately(ratio, 1.6f))
                return "16:10";
            // Two rounded values are accepted here, e.g. 1280x768 gives 1.67, and 1.66 maps to 5:3
            // as well.
            if (Mathf.Approximately(ratio, 1.67f) || Mathf.Approximately(ratio, 1.66f))
                return "5:3";
            if (Mathf.Approximately(ratio, 1.77f) || Mathf.Approximately(ratio, 1.78f))
                return "16:9";
            if (Mathf.Approximately(ratio, 2.33f))
                return "21:9";

            // Unmatched ratios fall back to the number in the current culture's format, e.g.
            // 2560x1080 gives 2.37 and prints "2.37".
            return ratio.ToString("0.00");
        }
    }
}
