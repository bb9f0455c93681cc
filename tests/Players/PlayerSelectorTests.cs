using System.Collections.Generic;
using System.Linq;
using QuateVia.game;
using QuateVia.player;
using QuateVia.playerselector;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace QuateVia.Tests
{
    public class PlayerSelectorTests : GameRun
    {
        readonly int expirationDays = GameSettings.ExpirationDays;

        public override void Dispose()
        {
            GameSettings.ExpirationDays = expirationDays;
            Game.SetPaused(false);
            base.Dispose();
        }

        static SelectablePlayer SelectablePlayerPrefab(Transform prefabs)
        {
            return SceneObject<SelectablePlayer>("SelectablePlayer", p =>
            {
                p.gameObject.AddComponent<RectTransform>();
                p.gameObject.AddComponent<Button>();
                p.gameObject.AddComponent<LayoutElement>().preferredWidth = 300;
                p.avatarHolder = SceneObject<RectTransform>("AvatarHolder", null, p.transform);
                p.playerName = SceneObject<TextMeshProUGUI>("Name", null, p.transform);
            }, prefabs);
        }

        // What the player selector's scene holds: the scrolling players panel, the prefabs of a player and its
        // avatar, the cameras, the buttons panel and the status icons.
        static PlayerSelector OpenPlayerSelector()
        {
            PlayerSelector.StartPlayerSelector();
            PlayerLoop.Run(1);
            return CreateSelectorScene();
        }

        static PlayerSelector CreateSelectorScene()
        {
            Assert.Equal(SceneName.PlayerSelector.ToString(), SceneManager.GetActiveScene().name);
            Transform prefabs = new GameObject("Prefabs").transform;
            prefabs.gameObject.SetActive(false);
            Transform buttons = SceneObject<RectTransform>("ButtonsPanel");
            SceneObject<Button>("ExitButton", null, buttons);
            SceneObject<Button>("NewPlayerButton", null, buttons);
            Canvas canvas = SceneObject<Canvas>("PlayersCanvas");
            ScrollRect scroll = SceneObject<ScrollRect>("ScrollPanel", null, canvas.transform);
            RectTransform holder = SceneObject<HorizontalLayoutGroup>("Players", null, scroll.transform).GetComponent<RectTransform>();
            scroll.content = holder;
            scroll.gameObject.AddComponent<ScrollRectAutoScroll>();
            PlayerSelector selector = SceneObject<PlayerSelector>("PlayerSelector", s =>
            {
                s.tag = "GameController";
                s.playersCanvas = canvas;
                Serialized(s, "playersHolder", holder);
                Serialized(s, "playersScroll", scroll);
                s.playerPrefab = SelectablePlayerPrefab(prefabs);
                s.avatarPrefab = AvatarPrefab.Create(prefabs).gameObject;
                s.playersCamera = SceneObject<Camera>("PlayersCamera", c => { c.orthographic = true; c.orthographicSize = 5; });
                s.thumbNailCamera = SceneObject<Camera>("ThumbnailCamera", null, null, false);
                s.newPlayerParticles = new GameObject("NewPlayerParticles");
                s.playerSelectedParticles = SceneObject<Transform>("SelectedParticles", null, null, false).gameObject;
                s.spotlightSprite = new GameObject("Spotlight");
                s.expirationInfo = SceneObject<Transform>("ExpirationInfo", null, null, false).gameObject;
                s.GiveLicenseCodeButton = SceneObject<Button>("LicenseButton", null, null, false).gameObject;
                Serialized(s, "searchField", new GameObject("SearchField"));
                Serialized(s, "loadingIcon", new GameObject("LoadingIcon"));
                Serialized(s, "serverAnimation", SceneObject<ServerAnimation>("ServerIcon", a => a.icon = a.gameObject.AddComponent<Image>()));
            });
            PlayerLoop.Run(5);
            return selector;
        }

        static SelectablePlayer[] ShownPlayers()
        {
            return Object.FindObjectsOfType<SelectablePlayer>().Where(p => p.gameObject.activeInHierarchy && p.PlayerData != null)
                .OrderBy(p => p.transform.GetSiblingIndex()).ToArray();
        }

        // Job 4: the selector lists the players of the current group (the latest played first), finds them by a
        // search, and a click on the centred player chooses it, loads its data and opens the level selector.
        [Fact]
        public void SelectorListsSearchesAndChoosesAPlayer()
        {
            Player aino = RegisterLocalPlayer("Aino");
            Player eero = RegisterLocalPlayer("Eero", Gender.boy);
            Player iida = RegisterLocalPlayer("Iida");
            WaitForFileWrites();
            PlayerSelector.SaveLatestPlayersFile(new List<long> { eero.playerID });
            PlayerSelector selector = OpenPlayerSelector();

            Assert.Equal(new[] { "Eero", "Aino", "Iida" }, ShownPlayers().Select(p => p.playerName.text));
            Assert.Equal(2, selector.UpdateSearchTerm("I", true));
            Assert.Equal(new[] { "Aino", "Iida" }, ShownPlayers().Select(p => p.playerName.text));
            Assert.Equal(0, selector.UpdateSearchTerm("Ville", true));
            Assert.Equal(3, selector.UpdateSearchTerm(null, true));

            // (the player prefab's button calls OnClick)
            ShownPlayers()[0].OnClick();
            Assert.Equal(eero.playerID, PlayerHandler.CurrentPlayer.playerID);
            Assert.True(PlayerLoop.RunUntil(() => SceneManager.GetActiveScene().name == BaseLevelSelectorScene, 600));
            Assert.NotNull(PlayerHandler.CurrentPlayer.progress);
            Assert.Equal(eero.playerID, PlayerSelector.LoadLatestPlayersFile()[0]);
        }

        static string BaseLevelSelectorScene { get { return QuateVia.levelselector.BaseLevelSelector.DefaultLevelSelectorType.ToString(); } }

        // Job 4: the test player only after the confirm dialog says yes; a deleted player leaves the selector
        // (its own entry, also after the list was rebuilt in another order).
        [Fact]
        public void TestPlayerIsConfirmedAndADeletedPlayerLeavesTheList()
        {
            Player aino = RegisterLocalPlayer("Aino");
            Player eero = RegisterLocalPlayer("Eero", Gender.boy);
            WaitForFileWrites();
            PlayerSelector selector = OpenPlayerSelector();
            Assert.Equal(new[] { "Aino", "Eero" }, ShownPlayers().Select(p => p.playerName.text));
            PlayerSelector.SaveLatestPlayersFile(new List<long> { eero.playerID });
            selector.SendMessage("ShowCurrentPlayerGroupPlayers");
            PlayerLoop.Run(3);
            Assert.Equal(new[] { "Aino", "Eero" }, ShownPlayers().Select(p => p.playerName.text));

            PlayerHandler.DeletePlayer(LocalUser.CurrentGroup.GetPlayer(eero.playerID));
            PlayerLoop.Run(1);
            Assert.Equal(new[] { "Aino" }, ShownPlayers().Select(p => p.playerName.text));

            selector.StartTestPlayer();
            BaseDialog dialog = Object.FindObjectOfType<BaseDialog>();
            Button no = dialog.GetComponentsInChildren<Button>().Last();
            no.Press();
            PlayerLoop.Run(1);
            Assert.Null(PlayerHandler.CurrentPlayer);
            selector.StartTestPlayer();
            Object.FindObjectOfType<BaseDialog>().GetComponentsInChildren<Button>()[0].Press();
            Assert.True(PlayerHandler.CurrentPlayer.IsTestPlayer);
            PlayerLoop.Run(1);
            Assert.Equal(BaseLevelSelectorScene, SceneManager.GetActiveScene().name);
        }

        // Job 4: an expired build stops at the expiry notice and lists no players.
        [Fact]
        public void ExpiredBuildListsNoPlayers()
        {
            RegisterLocalPlayer("Aino");
            GameSettings.ExpirationDays = 1;
            PlayerSelector selector = OpenPlayerSelector();
            Assert.True(Game.Paused);
            Assert.NotNull(Object.FindObjectOfType<BaseDialog>());
            Assert.True(selector.expirationInfo.activeSelf);
            Assert.Empty(ShownPlayers());
        }

        // Job 4: choosing another group of the user in the group list shows that group's players.
        [Fact]
        public void SwitchingTheGroupShowsItsPlayers()
        {
            RegisterLocalPlayer("Aino");
            string defaultGroup = LocalUser.CurrentGroup.groupName;
            LocalUser.PlayerGroupNames.Add("Luokka 1A");
            LocalUser.CurrentGroup = new PlayerGroup("Luokka 1A");
            RegisterLocalPlayer("Eero", Gender.boy);
            LocalUser.CurrentGroup = PlayerGroup.LoadPlayerGroup(defaultGroup);
            WaitForFileWrites();
            OpenPlayerSelector();
            Assert.Equal(new[] { "Aino" }, ShownPlayers().Select(p => p.playerName.text));

            PlayerGroupList groups = SceneObject<PlayerGroupList>("GroupList", g =>
            {
                g.groupsDropdown = SceneObject<Dropdown>("Dropdown", null, g.transform);
                g.groupsDropdown.onValueChanged.AddListener(g.GroupChanged);
            });
            PlayerLoop.Run(1);
            Assert.Equal(new[] { "Default player group", "Luokka 1A" }, groups.groupsDropdown.options.Select(o => o.text));
            Assert.Equal(0, groups.groupsDropdown.value);
            groups.groupsDropdown.value = 1;
            PlayerLoop.Run(1);
            CreateSelectorScene();
            Assert.Equal("Luokka 1A", LocalUser.CurrentGroup.groupName);
            Assert.Equal(new[] { "Eero" }, ShownPlayers().Select(p => p.playerName.text));
        }
    }
}
