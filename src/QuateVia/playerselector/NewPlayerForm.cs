/*
 * A two-step player creation form: the player first enters a name and gender, then picks a content
 * language from toggle buttons that Awake builds out of the "ContentLanguages" resource asset.
 * When that asset loads, the create button's listeners are replaced by CreateButtonClicked. Its
 * first click moves to the language step, and its second click hands off to
 * CreatePlayerButton.OnClick. SwitchFormState shows and hides the groups and buttons for each step
 * and then re-evaluates the create button through UpdateCreateButton. With
 * AdjustImmigrantContentLanguage set, the form only edits the current player's language: the back
 * button is hidden, and CreatePlayerData writes the language and returns null.
 */
namespace QuateVia.playerselector
{
    using QuateVia.player;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    public class NewPlayerForm : BasePlayerCreationForm
    {
        protected override SceneName ModuleScene { get { return SceneName.NewPlayerForm; } }

        [Header("New Player Form")]
        [SerializeField]
        private GameObject nameAndGenderGroup;

        [SerializeField]
        private GameObject backButton;

        /// <summary>
        /// Step order of the form; currentFormState starts at NameAndGender.
        /// </summary>
        private enum FormState
        {
            NameAndGender = 0,
            SelectContentLanguage = 1
        };

        [Header("Content Languages")]
        [SerializeField]
        private GameObject contentLanguageGroup;

        [SerializeField]
        private RectTransform languageGroupContents;

        [SerializeField]
        private GameObject languageButtonPrefab;

        /// <summary>
        /// Becomes true only after the language asset has loaded and its buttons are built.
        /// CreatePlayerData stores a language only then, and CreateButtonClicked refuses to act
        /// without it.
        /// </summary>
        private bool immigrantVersion;

        /// <summary>
        /// Holds the languageCode, which is also the button name, of the last toggle switched on.
        /// While it is null or empty, the create button stays disabled on the language step.
        /// </summary>
        private string selectedContentLanguage;
        private ToggleGroup languageToggleGroup;

        private FormState currentFormState = FormState.NameAndGender;

        protected override void Awake()
        {
            base.Awake();

            playerName = playerNameField.GetComponentInChildren<Text>();

            // Only on desktop during a robot batch run, the name field is selected and clicked so
            // typed input goes straight into it.
            if (!Game.IsMobile && QuateVia.RobotRunner.RobotBatchRunner.isRunning)
            {
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(playerNameField.gameObject);
                playerNameField.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
            }

            // Sets the initial visibility and create-button state before the language buttons
            // exist.
            SwitchFormState(FormState.NameAndGender);

            // If the asset is missing, immigrantVersion stays false and the create button keeps
            // the listeners it already had.
            LoadImmigrantContentLanguages();
        }

        public override void UpdateCreateButton()
        {
            switch (currentFormState)
            {
                case FormState.NameAndGender:
                    createButton.interactable = nameOK;
                    break;
                case FormState.SelectContentLanguage:
                    // On the language step a language must be chosen. Either the name must be
                    // valid, or the form must only be adjusting an existing player's language,
                    // where no name is entered. For example, adjust mode with code "fi" selected
                    // enables the button even when nameOK is false.
                    createButton.interactable = (nameOK || AdjustImmigrantContentLanguage) && !string.IsNullOrEmpty(selectedContentLanguage);
                    break;
            }
        }

        protected override void InitializeForm(QuateVia.player.Player player)
        {
            base.InitializeForm(player);

            // Select selected content language
            selectedContentLanguage = player.ImmigrantContentLanguage;
            // A player who already has a language gets it preselected and opens straight on the
            // language step.
            if (!string.IsNullOrEmpty(selectedContentLanguage))
            {
                // Clears every toggle first so that only the matching one ends up on.
                languageToggleGroup.SetAllTogglesOff();

                for (int i = languageGroupContents.childCount - 1; i >= 0; --i)
                {
                    GameObject child = languageGroupContents.GetChild(i).gameObject;

                    // Buttons are named by language code in LoadImmigrantContentLanguages, and the
                    // code is compared ignoring case. The loop stops at the first match.
                    if (child.name.EqualsIgnoreCase(selectedContentLanguage))
                    {
                        // Turning the toggle on fires its listener, which stores the code through
                        // LanguageSelectionChanged and refreshes the create button.
                        child.GetComponent<Toggle>().isOn = true;
                        break;
                    }
                }

                SwitchFormState(FormState.SelectContentLanguage);
            }
            else if (AdjustImmigrantContentLanguage)
            {
                SwitchFormState(FormState.SelectContentLanguage);
            }
        }

        protected override QuateVia.player.Player CreatePlayerData()
        {
            // Adjust mode changes the existing current player in place and builds no new player,
            // hence the null result.
            if (AdjustImmigrantContentLanguage)
            {
                PlayerHandler.CurrentPlayer.ImmigrantContentLanguage = selectedContentLanguage;
                return null;
            }

            // A new player gets a temporary unique ID and starts read-only.
            QuateVia.player.Player player = new QuateVia.player.Player(PlayerHandler.GetUniqueTempPlayerID());
            player.readOnly = true;
            player.playerName = playerNameField.text;
            player.gender = boyToggle.isOn ? Gender.boy : Gender.girl;
            player.excludedFromAnalysis = excludeFromAnalysisToggle.isOn;
            player.avatarSettings.Gender = player.gender;

            // A language is stored only when the language buttons were built.
            if (immigrantVersion)
            {
                player.ImmigrantContentLanguage = selectedContentLanguage;
            }

            return player;
        }

        private void LoadImmigrantContentLanguages()
        {
            if (languageGroupContents != null)
            {
                // Walks the children from last to first so indices stay valid while
                // DestroyImmediate removes each one at once.
                for (int i = languageGroupContents.childCount - 1; i >= 0; --i)
                {
                    GameObject.DestroyImmediate(languageGroupContents.GetChild(i).gameObject);
                }
            }

            // Resources.Load gives null when no such asset exists, and the method then ends before
            // immigrantVersion is set.
            ContentLanguageAsset asset = Resources.Load<ContentLanguageAsset>("ContentLanguages");

            if (asset == null)
            {
                return;
            }

            languageToggleGroup = contentLanguageGroup.GetComponentInChildren<ToggleGroup>();

            Debug.Log(" - Found " + asset.languages.Length + " content languages.");

            foreach (ContentLanguage language in asset.languages)
            {
                GameObject button = GameObject.Instantiate(languageButtonPrefab);
                button.transform.SetParent(languageGroupContents, false);

                // The language code becomes the button name, which both the InitializeForm match
                // and the selection listener read.
                button.name = language.languageCode;

                ContentLanguageButton languageButton = button.GetComponent<ContentLanguageButton>();

                languageButton.icon.sprite = language.languageIcon;
                languageButton.nameText.text = language.languageName;
                languageButton.descriptionText.text = language.languageDescription;

                Toggle toggle = button.GetComponent<Toggle>();
                // The shared toggle group keeps at most one language on at a time.
                toggle.group = this.languageToggleGroup;

                // Only a toggle turning on is handled, so switching the previous toggle off leaves
                // selectedContentLanguage unchanged.
                toggle.onValueChanged.AddListener(delegate (bool selected)
                {
                    if (selected)
                    {
                        LanguageSelectionChanged(button.name);
                    }
                });
            }

            immigrantVersion = true;

            // Replaces the existing create listeners so that the first click only advances to the
            // language step instead of creating the player.
            createButton.onClick.RemoveAllListeners();
            createButton.onClick.AddListener(CreateButtonClicked);
        }

        private void CreateButtonClicked()
        {
            if (!immigrantVersion)
            {
                Debug.Log("This should not happen..");
                return;
            }

            // On the name step a click advances the form, and on the language step it runs the
            // normal create action.
            if (immigrantVersion && currentFormState == FormState.NameAndGender)
            {
                SwitchFormState(FormState.SelectContentLanguage);
            }
            else if (immigrantVersion && currentFormState == FormState.SelectContentLanguage)
            {
                createButton.GetComponent<CreatePlayerButton>().OnClick();
            }
        }

        /// <summary>
        /// BackToNameAndGender does nothing in adjust mode, so Escape on the language step has no
        /// effect there.
        /// </summary>
        private void Update()
        {
            // (this Update replaces BasePlayerCreationForm's, so Escape on the name step exits here)
            if (GInput.GetKeyDown(KeyCode.Escape))
            {
                if (currentFormState == FormState.SelectContentLanguage)
                    BackToNameAndGender();
                else
                    ExitModule();
            }
        }

        private void LanguageSelectionChanged(string lang)
        {
            if (Game.IsDebugBuild)
            {
                Debug.Log("Selected content language: " + lang);
            }

            selectedContentLanguage = lang;

            // Refreshes the create button because the language rule in UpdateCreateButton depends
            // on the stored code.
            UpdateCreateButton();
        }

        private void SwitchFormState(FormState newState)
        {
            currentFormState = newState;

            switch (currentFormState)
            {
                case FormState.NameAndGender:
                    nameAndGenderGroup.SetActive(true);
                    contentLanguageGroup.SetActive(false);
                    exitButton.SetActive(true);
                    backButton.SetActive(false);
                    break;
                case FormState.SelectContentLanguage:
                    nameAndGenderGroup.SetActive(false);
                    contentLanguageGroup.SetActive(true);
                    // Adjust mode has no name step to return to, so it shows exit instead of back.
                    exitButton.SetActive(AdjustImmigrantContentLanguage);
                    backButton.SetActive(!AdjustImmigrantContentLanguage);
                    break;
            }

            // The create rule differs per step, so it must be rechecked after every switch.
            UpdateCreateButton();
        }

        public void BackToNameAndGender()
        {
            // Adjust mode stays on the language step.
            if (!AdjustImmigrantContentLanguage)SwitchFormState(FormState.NameAndGender);
        }
    }
}
