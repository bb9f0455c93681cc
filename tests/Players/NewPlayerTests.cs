/*
 * Drives player creation from the new-player button through the name form, then avatar acceptance,
 * and finally saving, for both the plain form and the research form with its code check on local
 * servers. CreateFormScene builds the form's scene objects after the scene switch and wires the
 * name field's end of editing to CleanAndValidate. Type then enters a name and reads the create
 * button's interactable state as the form's verdict. Static state touched by a test (the creation
 * settings, BasePlayerCreationForm.newPlayer and PlayerSelector.highlightNewPlayer) is put back at
 * its end.
 */
using System;
using QuateVia.avatar.customization;
using QuateVia.game;
using Quatevia.levels;
using QuateVia.ValtaNix.Localization;
using QuateVia.player;
using QuateVia.playerselector;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace QuateVia.Tests
{
    /// <summary>
    /// RegisterLocalPlayer, SceneObject, Serialized and WaitForFileWrites are called through the
    /// GameRun base.
    /// </summary>
    public class NewPlayerTests : GameRun
    {
        // What a new-player form's scene holds: the name field (its end of editing checks the name), the gender
        // and analysis toggles, the create button; holds adds what the form's own scene holds besides.
        static T CreateFormScene<T>(Action<T> holds) where T : BasePlayerCreationForm
        {
            // The create button gets its CreatePlayerButton here but is activated only at the end,
            // after its module points at the form.
            Button create = SceneObject<Button>("CreateButton", b => b.gameObject.AddComponent<CreatePlayerButton>(), null, false);
            T form = SceneObject<T>("NewPlayerForm", f =>
            {
                f.tag = "GameController";
                f.exitButton = new GameObject("ExitButton");
                f.playerNameField = SceneObject<InputField>("NameField", i => i.textComponent = SceneObject<Text>("Text", null, i.transform));
                f.createButton = create;
                f.boyToggle = SceneObject<Toggle>("Boy");
                f.girlToggle = SceneObject<Toggle>("Girl");
                f.excludeFromAnalysisToggle = SceneObject<Toggle>("Exclude");
                // The caller's additions run inside the same setup, after the common fields are
                // set.
                holds(f);
            });
            // Ending an edit runs CleanAndValidate, which is what Type relies on to update the
            // create button.
            form.playerNameField.onEndEdit.AddListener(text => form.CleanAndValidate());
            create.GetComponent<CreatePlayerButton>().module = form;
            create.gameObject.SetActive(true);
            // One frame lets the form start with everything wired before the test types into it.
            PlayerLoop.Run(1);
            return form;
        }

        // The new-player form's own groups: name and gender, and the content languages with their button prefab.
        static NewPlayerForm CreateFormScene()
        {
            return CreateFormScene<NewPlayerForm>(f =>
            {
                Serialized(f, "nameAndGenderGroup", new GameObject("NameAndGender"));
                Serialized(f, "backButton", new GameObject("BackButton"));
                GameObject languages = new GameObject("ContentLanguages");
                SceneObject<ToggleGroup>("Toggles", null, languages.transform);
                Serialized(f, "contentLanguageGroup", languages);
                Serialized(f, "languageGroupContents", SceneObject<RectTransform>("Contents", null, languages.transform));
                Serialized(f, "languageButtonPrefab", Resources.Load<GameObject>("playerselector/ContentLanguageButton"));
            });
        }

        /// <summary>
        /// Clears the field first, so each call judges only the given name. It then ends the edit
        /// so validation runs, and returns whether creating is allowed.
        /// </summary>
        static bool Type(BasePlayerCreationForm form, string name)
        {
            form.playerNameField.text = "";
            form.playerNameField.ActivateInputField();
            form.playerNameField.Append(name);
            form.playerNameField.DeactivateInputField();
            return form.createButton.interactable;
        }

        // The form refuses an empty, a too short and a taken name and cleans the typed one; the new player
        // goes through the avatar customization, is registered and saved, and the player selector shows it.
        [Fact]
        public void NewPlayerIsCreatedThroughTheFormAndTheAvatarAndSaved()
        {
            // Registering "Aino" first makes that name taken for the form.
            RegisterLocalPlayer("Aino");
            new GameObject("NewPlayerButton").AddComponent<NewPlayerButton>().OnClick();
            PlayerLoop.Run(1);
            // The button is expected to open the scene named in the creation settings.
            Assert.Equal(QuateVia.game.GameSettings.PlayerCreation.playerCreationScene.ToString(), SceneManager.GetActiveScene().name);
            NewPlayerForm form = CreateFormScene();

            // "   " counts as empty, "Ee" is too short and "Aino" is taken. A refused name turns
            // the text red.
            Assert.False(Type(form, "   "));
            Assert.False(Type(form, "Ee"));
            Assert.False(Type(form, "Aino"));
            Assert.Equal(Color.red, form.playerNameField.textComponent.color);
            // Cleaning drops the angle brackets and the extra spaces, so " <Eero>  Ek " becomes
            // "Eero Ek".
            Assert.True(Type(form, " <Eero>  Ek "));
            Assert.Equal("Eero Ek", form.playerNameField.text);
            form.boyToggle.isOn = true;
            form.createButton.Press();
            // (the shipped content languages add their step: a language is chosen before the player is created)
            Assert.False(form.createButton.interactable);
            GameObject.Find("ru").GetComponent<Toggle>().isOn = true;
            form.createButton.Press();
            PlayerLoop.Run(1);
            Assert.Equal(SceneName.AvatarCustomization.ToString(), SceneManager.GetActiveScene().name);
            Player created = BasePlayerCreationForm.newPlayer;
            Assert.Equal("Eero Ek", created.playerName);
            Assert.Equal(Gender.boy, created.avatarSettings.Gender);
            Assert.Equal("ru", created.ImmigrantContentLanguage);
            // The player exists only as newPlayer until the avatar is accepted, so no local lookup
            // finds it yet.
            Assert.Null(LocalUser.GetPlayer("Eero Ek"));

            PlayerAvatarCustomization customization = SceneObject<PlayerAvatarCustomization>("AvatarCustomization", c => c.tag = "GameController");
            PlayerLoop.Run(1);
            customization.AcceptAvatar();
            // Two frames are run before the PlayerSelector scene is expected to be active.
            PlayerLoop.Run(2);
            Assert.Equal(SceneName.PlayerSelector.ToString(), SceneManager.GetActiveScene().name);
            Assert.Null(BasePlayerCreationForm.newPlayer);
            Assert.True(PlayerSelector.highlightNewPlayer);
            // Writes must finish before the group is reset and reread from disk. Otherwise the
            // lookup could miss the saved player.
            WaitForFileWrites();
            LocalUser.ResetCurrentPlayerGroup();
            Player saved = LocalUser.GetPlayer("Eero Ek");
            Assert.Equal(created.playerID, saved.playerID);
            Assert.Equal(Gender.boy, saved.gender);
            // The gender is checked both on the player record and, after LoadLocalData, in the
            // avatar settings.
            saved.LoadLocalData();
            Assert.Equal(Gender.boy, saved.avatarSettings.Gender);
            // Put back, since highlightNewPlayer is static and would carry into later tests.
            PlayerSelector.highlightNewPlayer = false;
        }

        // Research form: a game that asks player codes opens it; the code is validated on the server, one that
        // another player has is refused with a message, a free one goes on to the avatar customization.
        [Fact]
        public void ResearchFormValidatesTheCodeOnTheServer()
        {
            // Kept here and restored in finally, so a failed assertion doesn't leave research
            // settings for other tests.
            PlayerCreationSettings creation = GameSettings.PlayerCreation;
            // askPlayerCode with the research form scene makes the new-player button lead to
            // NewPlayerFormResearch.
            GameSettings.PlayerCreation = new PlayerCreationSettings { askPlayerCode = true, playerCreationScene = SceneName.NewPlayerFormResearch };
            try
            {
                using (new LocalServers())
                {
                    ServerScene.StartGame();
                    ServerScene.LogInNewUser("opettaja@koulu.fi", "Lukutaito2024!", false);
                    // Code T-101 now belongs to Aino, so the form must refuse it.
                    ServerPlayerDataTests.RegisterPlayer("Aino", "T-101");
                    new GameObject("NewPlayerButton").AddComponent<NewPlayerButton>().OnClick();
                    PlayerLoop.Run(1);
                    InputField code = null;
                    NewPlayerFormResearch form = CreateFormScene<NewPlayerFormResearch>(f =>
                    {
                        f.additionalInfoObject = new GameObject("ResearchCode");
                        code = SceneObject<InputField>("CodeField", null, f.additionalInfoObject.transform);
                        // Editing the code rechecks the create button, so with no code the button
                        // is off even for a valid name.
                        code.onValueChanged.AddListener(text => f.UpdateCreateButton());
                    });

                    Assert.False(Type(form, "Eero")); // (no code yet)
                    code.text = "T-101";
                    form.createButton.Press();
                    // The check is asynchronous. RunUntil is expected to return true once the
                    // server's refusal dialog appears, and no new player is made.
                    Assert.True(LocalServers.RunUntil(() => ServerScene.Dialog() != null));
                    Assert.Equal(Language.Get("invalidResearchCode", TK.SHEET_SERVERS), ServerScene.Dialog());
                    Assert.Null(BasePlayerCreationForm.newPlayer);
                    ServerScene.AnswerDialog();

                    code.text = "T-102";
                    form.createButton.Press();
                    // A free code leads on to the avatar customization with the typed name and
                    // code, and input is expected to be enabled again.
                    Assert.True(LocalServers.RunUntil(() => SceneManager.GetActiveScene().name == SceneName.AvatarCustomization.ToString()));
                    Assert.True(GInput.inputEnabled);
                    Assert.Equal("Eero", BasePlayerCreationForm.newPlayer.playerName);
                    Assert.Equal("T-102", BasePlayerCreationForm.newPlayer.ResearchCode);
                }
            }
            finally
            {
                GameSettings.PlayerCreation = creation;
                // newPlayer is static and is set by the successful press.
                BasePlayerCreationForm.newPlayer = null;
            }
        }
    }
}
