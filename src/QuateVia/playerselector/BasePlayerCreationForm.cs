/*
 * Base for player-creation forms: subclasses build the Player and enable the create button, while
 * this class holds the result in a static newPlayer that outlives the form. CreatePlayer hides the
 * form and stores the new player. It then either runs immigrant-content setup and opens the level
 * selector, when the static flag is set, or opens avatar customization with this form's scene as
 * the way back. When the form starts again with newPlayer set, its fields are refilled from that
 * player; leaving via ExitModule or Escape clears it and returns to the player selector.
 */
using QuateVia.player;
using QuateVia.user;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.playerselector
{
    public abstract class BasePlayerCreationForm : GameModule
    {
        private const string dateFormat = "dd.MM.yyyy";

        [Header("BasePlayerCreationForm")]
        public InputField playerNameField;
        /// <summary>
        /// Not serialized, so a subclass has to assign it before CleanAndValidate runs.
        /// </summary>
        protected Text playerName;
        public Button createButton;
        public Toggle boyToggle;
        public Toggle girlToggle;
        public Toggle excludeFromAnalysisToggle;

        protected bool nameOK;

        protected abstract SceneName ModuleScene { get; }

        /// <summary>
        /// Static, so the player data outlives this form instance, for example across a visit to
        /// avatar customization and back.
        /// </summary>
        public static Player newPlayer { get; set; }

        /// <summary>
        /// A one-shot flag that CreatePlayer clears after acting on it.
        /// </summary>
        public static bool AdjustImmigrantContentLanguage { get; set; }

        public void CreatePlayer()
        {
            gameObject.SetActive(false); // Hide form

            newPlayer = CreatePlayerData();

            // Adjust the immigrant content language, if needed
            if (AdjustImmigrantContentLanguage)
            {
                levelselector.BaseLevelSelector.PrepareImmigrantContent(player.PlayerHandler.CurrentPlayer); // note: this may take a while since it loads the game data to figure out how many pages the books have
                levelselector.BaseLevelSelector.StartLevelSelector();

                // Clear flag
                AdjustImmigrantContentLanguage = false;
            }
            // Continue with avatar creation
            else
            {
                avatar.customization.PlayerAvatarCustomization.SetPreviousModule(ModuleScene);
                Game.Instance.ActivateModule(SceneName.AvatarCustomization);
            }
        }

        protected virtual void Awake()
        {
            // The create button must carry a CreatePlayerButton, whose OnClick is added here, so
            // clicks reach CreatePlayer through that component's module.
            createButton.onClick.AddListener(createButton.GetComponent<CreatePlayerButton>().OnClick);
        }

        void Start()
        {
            // Fill in data if exist
            if (newPlayer != null)
                InitializeForm(newPlayer);
        }

        protected abstract Player CreatePlayerData();
        public abstract void UpdateCreateButton();

        protected virtual void InitializeForm(Player player)
        {
            // Reads the static newPlayer rather than the player argument; Start passes that same
            // object, so the two agree there.
            playerNameField.text = newPlayer.playerName;
            Debug.Log("Gender was " + newPlayer.gender);
            boyToggle.isOn = (newPlayer.gender == Gender.boy);
            girlToggle.isOn = (newPlayer.gender == Gender.girl);
            excludeFromAnalysisToggle.isOn = newPlayer.excludedFromAnalysis;
        }

        /// <summary>
        /// Clearing newPlayer makes the next form start empty.
        /// </summary>
        public override bool ExitModule()
        {
            newPlayer = null;

            // Hide creation form
            gameObject.SetActive(false);

            // Show player selector
            PlayerSelector.StartPlayerSelector();

            return true;
        }

        //Takes the input from the PlayerSelector and checks that it's okay
        protected bool NameOK(string name)
        {
            // A name is accepted when it has at least 3 characters and the current group has no
            // player by that name; for example, "Al" fails on length.
            if (name.Length >= 3 && !UserHandler.Instance.CurrentUser.CurrentGroup.ContainsPlayerName(name))
            {
                return true;
            }
            return false;
        }

        public void CleanAndValidate()
        {
            string cleanedText = Player.CleanPlayerName(playerNameField.text);
            nameOK = NameOK(cleanedText);
            // Only a non-empty rejected name turns red; an empty field stays black even though
            // nameOK is false.
            if (!nameOK && cleanedText.Length > 0)
                playerName.color = Color.red;
            else
                playerName.color = Color.black;
            // The field is rewritten with the cleaned text before subclasses update the create
            // button from nameOK.
            playerNameField.text = cleanedText;
            UpdateCreateButton();
        }

        void Update()
        {
            // Escape leaves the form the same way as ExitModule and discards newPlayer.
            if (GInput.GetKeyDown(KeyCode.Escape))
            {
                ExitModule();
            }
        }
    }
}
