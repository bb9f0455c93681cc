/*
 * A player creation form that can ask for a research code and, when online, has the game server
 * check that code before the player is created. Awake swaps the create button's
 * CreatePlayerButton.OnClick listener for ValidateAndCreate. It shows the code field only when
 * GameSettings.PlayerCreation.askPlayerCode is set. ValidateAndCreate either calls CreatePlayer
 * directly or queues a server check, with input blocked and a progress dialog shown until the
 * callback arrives. CreatePlayerData copies the name, gender, exclusion flag and code into a new
 * read-only player.
 */
using QuateVia.connection;
using QuateVia.game;
using QuateVia.player;
using QuateVia.ui;
using QuateVia.user;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace QuateVia.playerselector
{
    public class NewPlayerFormResearch : BasePlayerCreationForm
    {
        protected override SceneName ModuleScene { get { return SceneName.NewPlayerFormResearch; } }

        [Header("NewPlayerFormResearch")]
        public GameObject additionalInfoObject;

        /// <summary>
        /// Set in Awake only when codes are asked for. When it is null, the code requirement in
        /// UpdateCreateButton is dropped and no code is stored.
        /// </summary>
        [FormerlySerializedAs("additionalInfoField")]
        private InputField researchCodeField;

        protected override void InitializeForm(QuateVia.player.Player player)
        {
            base.InitializeForm(player);

            // The field is null when codes are not asked for, so nothing is copied then.
            if (researchCodeField != null)
            {
                researchCodeField.text = player.ResearchCode;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            // The research code is validated before the player is created
            createButton.onClick.RemoveListener(createButton.GetComponent<CreatePlayerButton>().OnClick);
            createButton.onClick.AddListener(ValidateAndCreate);

            // Uses the input field's own textComponent as playerName.
            playerName = this.playerNameField.textComponent;
            if (GameSettings.PlayerCreation.askPlayerCode)
            {
                additionalInfoObject.gameObject.SetActive(true);
                researchCodeField = additionalInfoObject.GetComponentInChildren<InputField>();
            }
            else
            {
                additionalInfoObject.SetActive(false);
            }
        }

        public override void UpdateCreateButton()
        {
            // A valid name with an empty code field keeps the button disabled. With no code field
            // at all, only the name counts.
            createButton.interactable = nameOK && (researchCodeField == null || researchCodeField.text.Length > 0);
        }

        public void ValidateAndCreate()
        {
            // The server check runs only when all four conditions hold; every other case creates
            // the player at once.
            if (GameSettings.PlayerCreation.askPlayerCode
                && researchCodeField != null
                && GameSettings.useServers
                && !UserHandler.Instance.CurrentUser.isLocal)
            {
                // Input stays disabled until the server answers. This method turns it back on only
                // on failure.
                GInput.inputEnabled = false;

                MenuManager.Instance.ShowProgressDialog("Validating player code...", true, false);

                GameServer.Instance.QueueNetworkCall(() =>
                {
                    // researchCodeField.text is read when the queued call runs, not when it is
                    // queued.
                    GameServer.Instance.ValidatePlayerCode(UserHandler.Instance.CurrentUser, researchCodeField.text, delegate (GraphoStatusCode result)
                    {
                        MenuManager.Instance.CloseProgressDialog();
                        switch (result)
                        {
                            case GraphoStatusCode.OK:
                                CreatePlayer();
                                break;
                            // Any status other than OK shows a localized error and restores input,
                            // and no player is created.
                            default:
                                Debug.LogWarning("Failed to validate research code " + result);
                                GUIHandler.ShowMessageDialog("Error", Language.Get("invalidResearchCode", QuateVia.ValtaNix.Localization.TK.SHEET_SERVERS), DialogType.OK, null);
                                GInput.inputEnabled = true;
                                break;
                        }
                    });
                }, 10d);
            }
            else
            {
                CreatePlayer();
            }
        }

        protected override QuateVia.player.Player CreatePlayerData()
        {
            QuateVia.player.Player player = new QuateVia.player.Player(PlayerHandler.GetUniqueTempPlayerID());
            player.playerName = playerNameField.text;
            player.gender = boyToggle.isOn ? Gender.boy : Gender.girl;

            player.avatarSettings.Gender = player.gender;
            player.readOnly = true;
            player.excludedFromAnalysis = excludeFromAnalysisToggle.isOn;

            // The code is stored only when the field exists.
            if (researchCodeField != null)
            {
                player.ResearchCode = researchCodeField.text;
            }

            return player;
        }
    }
}
