using QuateVia.avatar.customization;
using QuateVia.player;
using QuateVia.playerselector;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace QuateVia.Tests
{
    public class NewPlayerTests : GameRun
    {
        // What the new-player form's scene holds: the name field (its end of editing checks the name), the gender
        // and analysis toggles, the create button and the form's groups.
        static NewPlayerForm CreateFormScene()
        {
            Button create = SceneObject<Button>("CreateButton", b => b.gameObject.AddComponent<CreatePlayerButton>(), null, false);
            NewPlayerForm form = SceneObject<NewPlayerForm>("NewPlayerForm", f =>
            {
                f.tag = "GameController";
                f.exitButton = new GameObject("ExitButton");
                f.playerNameField = SceneObject<InputField>("NameField", i => i.textComponent = SceneObject<Text>("Text", null, i.transform));
                f.createButton = create;
                f.boyToggle = SceneObject<Toggle>("Boy");
                f.girlToggle = SceneObject<Toggle>("Girl");
                f.excludeFromAnalysisToggle = SceneObject<Toggle>("Exclude");
                Serialized(f, "nameAndGenderGroup", new GameObject("NameAndGender"));
                Serialized(f, "backButton", new GameObject("BackButton"));
                Serialized(f, "contentLanguageGroup", new GameObject("ContentLanguages"));
            });
            form.playerNameField.onEndEdit.AddListener(text => form.CleanAndValidate());
            create.GetComponent<CreatePlayerButton>().module = form;
            create.gameObject.SetActive(true);
            PlayerLoop.Run(1);
            return form;
        }

        static bool Type(NewPlayerForm form, string name)
        {
            form.playerNameField.text = "";
            form.playerNameField.ActivateInputField();
            form.playerNameField.Append(name);
            form.playerNameField.DeactivateInputField();
            return form.createButton.interactable;
        }

        // Job 5: the form refuses an empty, a too short and a taken name and cleans the typed one; the new player
        // goes through the avatar customization, is registered and saved, and the player selector shows it.
        [Fact]
        public void NewPlayerIsCreatedThroughTheFormAndTheAvatarAndSaved()
        {
            RegisterLocalPlayer("Aino");
            new GameObject("NewPlayerButton").AddComponent<NewPlayerButton>().OnClick();
            PlayerLoop.Run(1);
            Assert.Equal(QuateVia.game.GameSettings.PlayerCreation.playerCreationScene.ToString(), SceneManager.GetActiveScene().name);
            NewPlayerForm form = CreateFormScene();

            Assert.False(Type(form, "   "));
            Assert.False(Type(form, "Ee"));
            Assert.False(Type(form, "Aino"));
            Assert.Equal(Color.red, form.playerNameField.textComponent.color);
            Assert.True(Type(form, " <Eero>  Ek "));
            Assert.Equal("Eero Ek", form.playerNameField.text);
            form.boyToggle.isOn = true;
            form.createButton.Press();
            PlayerLoop.Run(1);
            Assert.Equal(SceneName.AvatarCustomization.ToString(), SceneManager.GetActiveScene().name);
            Player created = BasePlayerCreationForm.newPlayer;
            Assert.Equal("Eero Ek", created.playerName);
            Assert.Equal(Gender.boy, created.avatarSettings.Gender);
            Assert.Null(LocalUser.GetPlayer("Eero Ek"));

            PlayerAvatarCustomization customization = SceneObject<PlayerAvatarCustomization>("AvatarCustomization", c => c.tag = "GameController");
            PlayerLoop.Run(1);
            customization.AcceptAvatar();
            PlayerLoop.Run(2);
            Assert.Equal(SceneName.PlayerSelector.ToString(), SceneManager.GetActiveScene().name);
            Assert.Null(BasePlayerCreationForm.newPlayer);
            Assert.True(PlayerSelector.highlightNewPlayer);
            WaitForFileWrites();
            LocalUser.ResetCurrentPlayerGroup();
            Player saved = LocalUser.GetPlayer("Eero Ek");
            Assert.Equal(created.playerID, saved.playerID);
            Assert.Equal(Gender.boy, saved.gender);
            saved.LoadLocalData();
            Assert.Equal(Gender.boy, saved.avatarSettings.Gender);
            PlayerSelector.highlightNewPlayer = false;
        }
    }
}
