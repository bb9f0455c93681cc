/*
 * Checks the licence flow from the player selector to the licence screen against LocalServers.
 * OpenPlayerSelector builds a minimal selector, sets its private fields by reflection and wires a
 * LicenseButton. The test presses that button, expects the License scene, then submits one key
 * twice: first to the running server, then after disposing it. Each time it expects the matching
 * dialog. Afterwards the server holds the key once, PlayerPrefs holds no key, and a freshly opened
 * selector still shows the licence button.
 */
using System.Reflection;
using QuateVia.game;
using QuateVia.playerselector;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace QuateVia.Tests
{
    public class LicenceTests
    {
        /// <summary>
        /// These texts are compared exactly with what ServerScene.Dialog reads, so any change to
        /// the game's wording must be copied here.
        /// </summary>
        const string INVALID = "Lisenssiavain ei ole kelvollinen. Tarkista oikeinkirjoitus.";
        const string NO_CONNECTION = "Yhteys palvelimeen ei toimi. Yritä myöhemmin uudestaan.";

        // The player selector scene as far as the licence needs it: its player area and the licence button.
        static PlayerSelector OpenPlayerSelector()
        {
            PlayerSelector.StartPlayerSelector();
            PlayerLoop.RunFrame();
            GameObject selectorObject = new GameObject("PlayerSelector");
            // The object stays inactive, and gets its GameController tag, until every field is
            // set, so the selector's activation code sees a complete object.
            selectorObject.SetActive(false);
            selectorObject.tag = "GameController";
            PlayerSelector selector = selectorObject.AddComponent<PlayerSelector>();
            ScrollRect scroll = ServerScene.Child<ScrollRect>(selectorObject, "Players");
            HorizontalLayoutGroup holder = ServerScene.Child<HorizontalLayoutGroup>(scroll.gameObject, "Holder");
            foreach (var field in new (string name, object value)[] { ("searchField", ServerScene.Child<RectTransform>(selectorObject, "Search").gameObject),
                ("playersScroll", scroll), ("playersHolder", holder.GetComponent<RectTransform>()),
                ("serverAnimation", ServerScene.Child<ServerAnimation>(selectorObject, "Server")),
                ("loadingIcon", ServerScene.Child<RectTransform>(selectorObject, "Loading").gameObject) })
                typeof(PlayerSelector).GetField(field.name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(selector, field.value);
            ServerScene.Child<RectTransform>(selectorObject, "NewPlayerButton");
            Button licenceButton = ServerScene.Child<Button>(selectorObject, "LicenseButton");
            licenceButton.onClick.AddListener(licenceButton.gameObject.AddComponent<LicenseButton>().ButtonClicked);
            // The button starts hidden, so the final assertion that it is visible shows the
            // selector itself chose to show it.
            licenceButton.gameObject.SetActive(false);
            selector.GiveLicenseCodeButton = licenceButton.gameObject;
            selectorObject.SetActive(true);
            PlayerLoop.RunFrame();
            return selector;
        }

        [Fact]
        public void EveryLicenceKeyIsRefusedAndTheSelectorKeepsAskingForOne()
        {
            using (var servers = new LocalServers())
            {
                ServerScene.StartGame();
                // RequireLicenseCode must be on for the button to be offered. Pressing the button
                // must switch the active scene to License within one frame.
                Assert.True(GameSettings.RequireLicenseCode);
                OpenPlayerSelector().GiveLicenseCodeButton.GetComponent<Button>().Press();
                PlayerLoop.RunFrame();
                Assert.Equal(SceneName.License.ToString(), SceneManager.GetActiveScene().name);

                GameObject screenObject = new GameObject("LicenseScreen");
                LicenseScreen screen = screenObject.AddComponent<LicenseScreen>();
                screen.input = ServerScene.Child<InputField>(screenObject, "Key");
                screen.okButton = ServerScene.Child<Button>(screenObject, "OK");
                screen.okButton.onClick.AddListener(screen.OKPressed);
                screen.input.text = "QV-2026-0001";
                foreach (string message in new[] { INVALID, NO_CONNECTION })
                {
                    // The second round disposes the server first, so the same key now produces
                    // NO_CONNECTION instead of INVALID.
                    if (message == NO_CONNECTION)
                        servers.Server.Dispose();
                    screen.okButton.Press();
                    // The OK button is disabled right after the press and is enabled again only
                    // after the dialog has been answered.
                    Assert.False(screen.okButton.interactable);
                    Assert.True(LocalServers.RunUntil(() => ServerScene.Dialog() != null));
                    Assert.Equal(message, ServerScene.Dialog());
                    ServerScene.AnswerDialog();
                    Assert.True(screen.okButton.interactable);
                }
                // The server lists the key exactly once, because the second attempt never reached
                // it.
                Assert.Equal(new[] { "QV-2026-0001" }, servers.Server.LicenceKeys);
                // A refused key is not saved, so a newly opened selector still offers the licence
                // button.
                Assert.False(PlayerPrefs.HasKey("LicenseKey"));
                Assert.True(OpenPlayerSelector().GiveLicenseCodeButton.activeSelf);
            }
        }
    }
}
