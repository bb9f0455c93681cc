/*
 * Level selector that lists level streams as buttons and, for the selected stream, one button per
 * level with its name, picture, try count and passed colour. Start builds the stream buttons and
 * selects the first stream. A click on a level calls StartLevel, which for a Generic level first
 * opens a module chooser whose buttons set the module and call StartLevel again. With cheats
 * enabled, a long press starts a robot level loop instead.
 */
using QuateVia.levels;
using QuateVia.player;
using QuateVia.ingame;
using QuateVia.playerselector;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;
using QuateVia.game;

namespace QuateVia.levelselector
{
    public class ListLevelSelector : BaseLevelSelector
    {
        private GameLevels levels;
        private IList<string> streams;

        [Header("ListLevelSelector")]
        public GameObject streamSelectionButtonPrefab;
        public GameObject levelSelectionButtonPrefab;
        public GameObject moduleChooserPrefab;
        public GameObject moduleChooseButtonPrefab;
        public RectTransform streamButtonsPanel;
        public RectTransform levelButtonsPanel;
        /// <summary>
        /// Read from the stream button prefab in Start, and used to unhighlight a stream that has
        /// not been passed.
        /// </summary>
        private Color defaultStreamButtonColor;
        public Color selectedStreamButtonColor = Color.cyan;
        /// <summary>
        /// Null until Start selects the first stream, and compared by reference so that repeated
        /// clicks are ignored.
        /// </summary>
        private Button selectedStreamButton;
        private GameObject moduleChooser;

        [Header("Colors")]
        [SerializeField]
        private Color passedColor = Color.green;
        [SerializeField]
        private Color normalButtonColor = Color.white;

        private Analysis.PlayedLevels playedLevels;
        
        // Use this for initialization
        protected override void Start()
        {
            base.Start();
            levels = GameLevels.Instance;
            streams = levels.GetStreamNamesList();
            
            playedLevels = PlayerHandler.CurrentPlayer.playedLevels;
            
            for (var i=0; i<streams.Count;i++)
            {
                string stream = streams[i];
                GameObject streamSelectionButton = Instantiate(streamSelectionButtonPrefab);
                streamSelectionButton.GetComponentInChildren<Text>().text = stream;
				streamSelectionButton.transform.SetParent(streamButtonsPanel, false);
                Button button = streamSelectionButton.GetComponent<Button>();
                SetStreamClickEvent(button, stream);
                streamSelectionButton.name = stream;
                GameLevelStream streamLevels = levels.GetStream(stream);
                if (playedLevels.IsStreamPassed(streamLevels))
                {
                    button.image.color = passedColor;
                }
                // Done only for the first stream, so the default colour is set before any later
                // SelectStream needs it, and the level panel is filled as soon as the screen
                // opens.
                if (i == 0)
                {
                    defaultStreamButtonColor = streamSelectionButtonPrefab.GetComponent<Button>().image.color;
                    SelectStream(button, streams[0]);
                }
            }
        }

        private void SetStreamClickEvent(Button button, string streamName)
        {
            button.onClick.AddListener(delegate { SelectStream(button, streamName); });
        }

        private void SetLevelClickEvent(Button button, GameLevel level)
        {
            // Level buttons are reused across streams, so the old click and long-press listeners
            // are removed before the new level's listeners are added.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(delegate {
                StartLevel(level);
            });

            LongPressEventTrigger longPress = button.GetComponent<LongPressEventTrigger>();
            longPress.onLongPress.RemoveAllListeners();
            longPress.onCancel.RemoveAllListeners();
            longPress.enabled = true;
            // The long-press listener is always added, but it starts a robot loop only while
            // cheats are enabled.
            longPress.onLongPress.AddListener(delegate { if (Ekapeli.CheatsEnabled) { StartRobotLoop(level);} } );
        }

        private void StartRobotLoop(GameLevel level)
        {
            Ekapeli.EkapeliInstance.SetRobotLevelLoop(level);
            enabled = false;
            // For a Generic level, the module is chosen on the copy returned by DeepCopy, and that
            // copy is started instead of the listed level.
            if (level.moduleSettings.gameModule == IngameModule.Generic)
            {
                GameLevel levelCopy = level.DeepCopy();
                genericModuleChooser.ChooseGenericModule(levelCopy);
                base.StartLevel(levelCopy, true);
            }
            else
            {
                base.StartLevel(level, true);
            }
        }

        public void SelectStream(Button streamButton, string streamName)
        {
            // Clicking the stream that is already selected does nothing, so its level buttons are
            // not rebuilt.
            if (streamButton == selectedStreamButton)
            {
                return;
            }
            if (selectedStreamButton != null)
            {
                // The previous button gets back the passed colour or the prefab default. Its
                // stream is looked up by the button's object name, which Start set to the stream
                // name.
                if (playedLevels.IsStreamPassed(levels.GetStream(selectedStreamButton.name)))
                {
                    selectedStreamButton.image.color = passedColor;
                }
                else
                {
                    selectedStreamButton.image.color = defaultStreamButtonColor;
                }
            }
            selectedStreamButton = streamButton;
            selectedStreamButton.image.color = selectedStreamButtonColor;
            
            GameLevelStream streamLevels = levels.CopyStream(streamName);
            // Child count taken before the loop: level indices below it reuse an existing button,
            // and the rest instantiate a new one. With 5 children and 3 levels, children 0 to 2
            // are reused and 3 and 4 are hidden below. With 7 levels, children 0 to 4 are reused
            // and 5 and 6 are created.
            int siblingIndex = levelButtonsPanel.childCount;
            for (int i = 0; i < streamLevels.streamLevels.Count; i++)
            {
                GameLevel gameLevel = streamLevels.streamLevels[i];
                GameObject levelSelectionButton;
                if (i >= siblingIndex)
                {
                    levelSelectionButton = Instantiate(levelSelectionButtonPrefab);
                    levelSelectionButton.transform.SetParent(levelButtonsPanel, false);
                }
                else
                {
                    levelSelectionButton = levelButtonsPanel.GetChild(i).gameObject;
                    levelSelectionButton.SetActive(true);
                }

                levelSelectionButton.GetComponentInChildren<Text>().text = gameLevel.LevelName;
                
                // Only the first picture is used. When it is null, the icon keeps whatever sprite
                // the button already had.
                Sprite showSprite = gameLevel.GetLevelPicture()[0];
                if (showSprite != null)
                {
                    levelSelectionButton.transform.Find("LevelIcon").GetComponent<Image>().sprite = showSprite;
                }

                // Tries are looked up by the level's full name and passes by the level itself. A
                // level with zero tries hides the counter.
                int tries = playedLevels.GetTimesTried(gameLevel.FullName);
                int passed = playedLevels.GetTimesPassed(gameLevel);
                bool levelIsTouched = tries > 0;
                bool levelIsPassed = passed > 0;
                
                // The try counter is taken as the button's third child by index, so the prefab's
                // child order matters.
                GameObject numeral = levelSelectionButton.transform.GetChild(2).gameObject;
                numeral.GetComponent<Text>().text = tries.ToString();
                numeral.SetActive(levelIsTouched);
                
                levelSelectionButton.GetComponent<Image>().color = levelIsPassed
                    ? passedColor
                    : normalButtonColor;
                SetLevelClickEvent(levelSelectionButton.GetComponent<Button>(), gameLevel);
            }
            //disable rest of children
            for (int i = streamLevels.streamLevels.Count; i < siblingIndex; i++)
            {
                GameObject levelSelectionButton = levelButtonsPanel.GetChild(i).gameObject;
                levelSelectionButton.SetActive(false);
                // Hidden buttons also lose their click listeners, so they keep no handler for a
                // level from an earlier stream.
                levelSelectionButton.GetComponent<Button>().onClick.RemoveAllListeners();
            }
        }

        public override bool ExitModule()
        {
            // Goes back to the player selector when that is the default selector type, and
            // otherwise restarts the level selector. It always returns true.
            if (BaseLevelSelector.DefaultLevelSelectorType == SceneName.PlayerSelector)
                PlayerSelector.StartPlayerSelector();
            else
                BaseLevelSelector.StartLevelSelector();
            return true;
        }

        protected internal override void ProcessLevelCheat()
        {
            if (BaseLevelSelector.DefaultLevelSelectorType == SceneName.PlayerSelector)
                PlayerSelector.StartPlayerSelector();
        }

        public override void StartLevel(GameLevel level)
        {
            if (level.settings.moduleSettings.gameModule == IngameModule.Generic)
            {
                // A Generic level needs at least one possible module to offer. With a null or
                // empty array, it throws instead of showing an empty chooser.
                if (level.settings.moduleSettings.possibleGameModules == null ||
                    level.settings.moduleSettings.possibleGameModules.Length == 0)
                {
                    throw new System.InvalidOperationException("No possible modules for " + level.FullName);
                }

                if (moduleChooser == null)
                {
                    moduleChooser = Instantiate(moduleChooserPrefab);
                }

                moduleChooser.SetActive(true);

                RectTransform modulesList = (RectTransform) TransformExtensions.FindTransformInChildren(moduleChooser.transform, "ModuleButtons");
                // Buttons left from an earlier Generic level are destroyed before the new ones are
                // added.
                for (int i = 0; i < modulesList.childCount; i++)
                {
                    Destroy(modulesList.GetChild(i).gameObject);
                }

                moduleChooser.transform.Find("Text").GetComponent<Text>().text = "Choose module for " + level.FullName;
                
                foreach (IngameModule module in level.settings.moduleSettings.possibleGameModules)
                {
                    string moduleName = module.ToString();
                    GameObject moduleButton = Instantiate(moduleChooseButtonPrefab);
                    Image image = moduleButton.GetComponent<Image>();
                    
                    // The icon path is the module's override icon, or LevelIcons/<module name>.png
                    // when there is none. If loading it throws, the generic icon is used instead.
                    string overrideIcon = module.GetOverrideLevelIcon();
                    if (overrideIcon == null)
                    {
                        overrideIcon = "LevelIcons/" + moduleName + ".png";
                    }

                    try
                    {
                        image.sprite = ResourceList.Instance.GetSprite(overrideIcon);
                    }
                    catch
                    {
                        image.sprite = ResourceList.Instance.GetSprite("LevelIcons/Generic.png");
                    }
                    
                    moduleButton.GetComponentInChildren<Text>().text = moduleName;
                    RectTransform moduleRectTransform = (RectTransform) moduleButton.transform;
                    moduleRectTransform.SetParent(modulesList, false);

                    SetModuleButtonListener(moduleButton.GetComponent<Button>(), level, module);
                }
            }
            else
            {
                // For a level with a concrete module, the base class starts it and any open module
                // chooser is hidden.
                base.StartLevel(level);
                if (moduleChooser != null)
                {
                    moduleChooser.SetActive(false);
                }
            }

            // The component is disabled after either branch, including when only the chooser was
            // shown.
            enabled = false;
        }

        private void SetModuleButtonListener(Button button, GameLevel level, IngameModule module)
        {
            button.onClick.AddListener(delegate { StartLevelWithModule(level, module); });
        }

        private void StartLevelWithModule(GameLevel level, IngameModule module)
        {
            // The chosen module becomes the level's base settings, and StartLevel runs again on
            // that level. If the settings no longer name Generic, the other branch starts the
            // level and hides the chooser.
            level.settings.SetBaseSettings(module);
            StartLevel(level);
        }
    }
}
