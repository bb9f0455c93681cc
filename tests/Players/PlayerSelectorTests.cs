/*
 * These tests build the player selector's scene in code, drive it with simulated clicks, field
 * edits and frame runs, and check what the selector shows and saves. OpenPlayerSelector starts the
 * selector and gives it one frame to switch scenes. CreateSelectorScene then fills that scene with
 * objects and sets their fields through Serialized. ShownPlayers reads back which players are
 * listed, in their order under the holder. Local tests register players and wait for file writes
 * before opening the selector, so it finds them on disk. Server tests run inside LocalServers, log
 * in a new user and force a players reload first.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using QuateVia.avatar.items;
using QuateVia.connection;
using QuateVia.files;
using QuateVia.game;
using QuateVia.player;
using QuateVia.playerregistration;
using QuateVia.playerselector;
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace QuateVia.Tests
{
    public class PlayerSelectorTests : GameRun
    {
        /// <summary>
        /// Taken when the test object is built, so Dispose can put back the value that
        /// ExpiredBuildListsNoPlayers overwrites.
        /// </summary>
        readonly int expirationDays = GameSettings.ExpirationDays;

        public override void Dispose()
        {
            // The setting is restored and the game unpaused before the base cleanup, so the next
            // test starts with an unexpired build that is not paused.
            GameSettings.ExpirationDays = expirationDays;
            Game.SetPaused(false);
            base.Dispose();
        }

        // What the player selector's scene holds: the scrolling players panel, the shipped prefabs of a player and its
        // avatar, the cameras, the buttons panel and the status icons.
        static PlayerSelector OpenPlayerSelector()
        {
            // One frame lets the scene switch take effect, because CreateSelectorScene asserts the
            // active scene's name before filling it.
            PlayerSelector.StartPlayerSelector();
            PlayerLoop.Run(1);
            return CreateSelectorScene();
        }

        static PlayerSelector CreateSelectorScene()
        {
            // Every object below is created in whatever scene is active, so this fails early if
            // that is not the selector scene.
            Assert.Equal(SceneName.PlayerSelector.ToString(), SceneManager.GetActiveScene().name);
            Transform buttons = SceneObject<RectTransform>("ButtonsPanel");
            // The exit button's listener is the OnClick of an ExitModule added to the button
            // itself, so pressing it in LeavingTheSelectorQuitsOnceTheDataIsSent runs that module.
            SceneObject<Button>("ExitButton", b => b.onClick.AddListener(b.gameObject.AddComponent<ExitModule>().OnClick), buttons);
            SceneObject<Button>("NewPlayerButton", null, buttons);
            Canvas canvas = SceneObject<Canvas>("PlayersCanvas");
            ScrollRect scroll = SceneObject<ScrollRect>("ScrollPanel", null, canvas.transform);
            // The horizontal layout object becomes the scroll rect's content, so selectable
            // players placed under the holder are laid out in a row and scroll.
            RectTransform holder = SceneObject<HorizontalLayoutGroup>("Players", null, scroll.transform).GetComponent<RectTransform>();
            scroll.content = holder;
            scroll.gameObject.AddComponent<ScrollRectAutoScroll>();
            Object.Instantiate(Resources.Load<GameObject>("GUI/EventSystem"));
            PlayerSearchField search = SceneObject<PlayerSearchField>("SearchField", null, canvas.transform, false);
            InputField field = SceneObject<InputField>("InputField", f => f.image = f.gameObject.AddComponent<Image>(), search.transform);
            // Every edit of the input field calls TextUpdated, which is how setting field.text in
            // SearchFieldCleansTheTextAndMarksANoMatch runs a search.
            field.onValueChanged.AddListener(text => search.TextUpdated());
            Serialized(search, "inputField", field);
            Serialized(search, "exclamation", SceneObject<Transform>("Exclamation", null, search.transform, false).gameObject);
            // The selector and the search field reference each other: the selector holds the
            // field's object and the field holds the selector.
            PlayerSelector selector = SceneObject<PlayerSelector>("PlayerSelector", s =>
            {
                s.tag = "GameController";
                s.playersCanvas = canvas;
                Serialized(s, "playersHolder", holder);
                Serialized(s, "playersScroll", scroll);
                s.playerPrefab = Resources.Load<SelectablePlayer>("playerselector/SelectablePlayer");
                s.avatarPrefab = Resources.Load<GameObject>("avatar/Avatar");
                // The players camera is orthographic with size 5.
                s.playersCamera = SceneObject<Camera>("PlayersCamera", c => { c.orthographic = true; c.orthographicSize = 5; });
                s.thumbNailCamera = SceneObject<Camera>("ThumbnailCamera", null, null, false);
                s.newPlayerParticles = new GameObject("NewPlayerParticles");
                s.playerSelectedParticles = SceneObject<Transform>("SelectedParticles", null, null, false).gameObject;
                s.spotlightSprite = new GameObject("Spotlight");
                s.expirationInfo = SceneObject<Transform>("ExpirationInfo", null, null, false).gameObject;
                s.GiveLicenseCodeButton = SceneObject<Button>("LicenseButton", null, null, false).gameObject;
                Serialized(s, "searchField", search.gameObject);
                Serialized(search, "playerSelector", s);
                Serialized(s, "loadingIcon", new GameObject("LoadingIcon"));
                Serialized(s, "exitInfoText", SceneObject<Transform>("ExitInfo", null, null, false).gameObject);
                Serialized(s, "serverAnimation", SceneObject<ServerAnimation>("ServerIcon", a => a.icon = a.gameObject.AddComponent<Image>()));
            });
            // Five frames let the selector start and list its players, so callers can read
            // ShownPlayers right after this returns.
            PlayerLoop.Run(5);
            return selector;
        }

        static SelectablePlayer[] ShownPlayers()
        {
            // Only active selectable players that carry player data count. Sorting by sibling
            // index gives the order in which they sit under the holder, which is the shown order.
            return Object.FindObjectsOfType<SelectablePlayer>().Where(p => p.gameObject.activeInHierarchy && p.PlayerData != null)
                .OrderBy(p => p.transform.GetSiblingIndex()).ToArray();
        }

        // The selector lists the players of the current group (the latest played first), finds them by a
        // search, and a click on the centred player chooses it, loads its data and opens the level selector.
        [Fact]
        public void SelectorListsSearchesAndChoosesAPlayer()
        {
            Player aino = RegisterLocalPlayer("Aino");
            Player eero = RegisterLocalPlayer("Eero", Gender.boy);
            Player iida = RegisterLocalPlayer("Iida");
            WaitForFileWrites();
            // Only Eero is written as latest played, so he is listed first and the others follow,
            // here Aino then Iida.
            PlayerSelector.SaveLatestPlayersFile(new List<long> { eero.playerID });
            PlayerSelector selector = OpenPlayerSelector();

            Assert.Equal(new[] { "Eero", "Aino", "Iida" }, ShownPlayers().Select(p => p.playerName.text));
            // UpdateSearchTerm returns the number of matches. "I" matches Aino and Iida but not
            // Eero, so the result is 2 and the match is not limited to the start of the name.
            Assert.Equal(2, selector.UpdateSearchTerm("I", true));
            Assert.Equal(new[] { "Aino", "Iida" }, ShownPlayers().Select(p => p.playerName.text));
            // "Ville" matches nobody and gives 0. A null term clears the search, so all three
            // players count again.
            Assert.Equal(0, selector.UpdateSearchTerm("Ville", true));
            Assert.Equal(3, selector.UpdateSearchTerm(null, true));

            // Eero is first in the shown order, so clicking him makes him the current player at
            // once.
            SimulatedInput.ClickUI(ShownPlayers()[0].gameObject); // the player prefab's button calls OnClick
            Assert.Equal(eero.playerID, PlayerHandler.CurrentPlayer.playerID);
            // Loading his data and switching to the level selector take frames; up to 600 are run.
            Assert.True(PlayerLoop.RunUntil(() => SceneManager.GetActiveScene().name == BaseLevelSelectorScene, 600));
            Assert.NotNull(PlayerHandler.CurrentPlayer.progress);
            // Choosing a player puts it at the front of the latest-players file.
            Assert.Equal(eero.playerID, PlayerSelector.LoadLatestPlayersFile()[0]);
        }

        // A player shown in the selector gets its thumbnail (its avatar taken by the thumbnail camera) in its
        // file, which a fresh copy of the player reads back.
        [Fact]
        public void ShownPlayerGetsAThumbnailThatAFreshCopyReads()
        {
            Player aino = RegisterLocalPlayer("Aino");
            WaitForFileWrites();
            OpenPlayerSelector();
            // Only opening the selector is needed for thumbnail.png to appear in the player's game
            // files.
            Assert.True(QuateVia.files.DataStorage.Instance.GetPlayerGameFile(aino.playerID, "thumbnail.png").Exists);
            // After the group is reset, GetPlayer returns a new object read from disk, as NotSame
            // checks, so the thumbnail below comes from the file.
            LocalUser.ResetCurrentPlayerGroup();
            Player fresh = LocalUser.GetPlayer(aino.playerID);
            Assert.NotSame(aino, fresh);
            Assert.False(fresh.ThumbnailNeedsUpdating);
            // The copy read back has a thumbnail 256 pixels wide and does not ask for another
            // update.
            Assert.Equal(256, fresh.Thumbnail.width);
        }

        // Leaving the selector by its exit button quits the game at once offline; with a logged-in user's player
        // data not yet sent, the exit info shows and the game quits once the data is sent.
        [Fact]
        public void LeavingTheSelectorQuitsOnceTheDataIsSent()
        {
            OpenPlayerSelector();
            GameObject.Find("ExitButton").GetComponent<Button>().Press();
            // With no logged-in user, one press requests the quit at once.
            Assert.True(PlayerLoop.QuitRequested);
            using (new LocalServers())
            {
                ServerScene.StartGame();
                ServerScene.LogInNewUser("opettaja@koulu.fi", "Lukutaito2024!", false);
                Player aino = ServerPlayerDataTests.RegisterPlayer("Aino", null);
                // The coin change is saved to disk but not yet sent, which the next assert
                // confirms.
                aino.progress.ChangeCoinCount(30);
                PlayerDataSaver.Instance.SaveToDisk();
                Assert.True(aino.HasUnsynchedGameData());
                // Forcing a reload makes the opened selector load the players again for the now
                // logged-in user.
                PlayerSelector.ForcePlayersReload();
                var slowServer = new System.Threading.ManualResetEventSlim(); // the game server answers once the exit is pressed
                // The queued call holds the game server's queue until slowServer is set, or for at
                // most 15 seconds. This keeps the unsynched data from being sent before exit is
                // pressed.
                GameServer.Instance.QueueNetworkCall(() => slowServer.Wait(15000));
                PlayerSelector selector = OpenPlayerSelector();
                GameObject exitInfo = (GameObject)Serialized(selector, "exitInfoText");
                GameObject.Find("ExitButton").GetComponent<Button>().Press();
                // The server is released only after the press. One frame later there is no quit
                // yet and the exit info is shown, because the data is still being sent.
                slowServer.Set();
                PlayerLoop.RunFrame();
                Assert.False(PlayerLoop.QuitRequested);
                Assert.True(exitInfo.activeSelf);
                // The quit comes only once sending has finished, and afterwards the player has no
                // unsynched data.
                Assert.True(LocalServers.RunUntil(() => PlayerLoop.QuitRequested));
                Assert.False(LocalUser.GetPlayer(aino.playerID).HasUnsynchedGameData());
            }
        }

        // With more than five players the search field shows; typed text is cleaned and searched, and a search
        // with no match shows the field's exclamation and marks it red.
        [Fact]
        public void SearchFieldCleansTheTextAndMarksANoMatch()
        {
            // Six players, one more than five, so the search field is shown.
            foreach (string name in new[] { "Aino", "Eero", "Iida", "Otto", "Ulla", "Ville" })
                RegisterLocalPlayer(name);
            WaitForFileWrites();
            OpenPlayerSelector();
            PlayerSearchField search = Object.FindObjectOfType<PlayerSearchField>();
            InputField field = search.GetComponentInChildren<InputField>();
            GameObject exclamation = (GameObject)Serialized(search, "exclamation");
            // Setting the text runs the cleaning: the surrounding spaces and the angle brackets
            // go, leaving "Iida", which alone matches.
            field.text = "  Ii<da>  ";
            Assert.Equal("Iida", field.text);
            Assert.Equal(new[] { "Iida" }, ShownPlayers().Select(p => p.playerName.text));
            Assert.False(exclamation.activeSelf);
            // "Pekka" matches nobody, so the exclamation shows, the field's image turns red and no
            // player is listed.
            field.text = "Pekka";
            Assert.True(exclamation.activeSelf);
            Assert.Equal(Color.red, field.image.color);
            Assert.Empty(ShownPlayers());
        }

        /// <summary>
        /// The name of the default level selector type, compared with the active scene's name after
        /// a player is chosen.
        /// </summary>
        static string BaseLevelSelectorScene { get { return QuateVia.levelselector.BaseLevelSelector.DefaultLevelSelectorType.ToString(); } }

        // The test player only after the confirm dialog says yes; a deleted player leaves the selector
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
            // SendMessage calls ShowCurrentPlayerGroupPlayers by name to rebuild the list; three
            // frames let the rebuild settle.
            selector.SendMessage("ShowCurrentPlayerGroupPlayers");
            PlayerLoop.Run(3);
            Assert.Equal(new[] { "Aino", "Eero" }, ShownPlayers().Select(p => p.playerName.text));

            // Deleting the player through PlayerHandler removes its entry within one frame.
            PlayerHandler.DeletePlayer(LocalUser.CurrentGroup.GetPlayer(eero.playerID));
            PlayerLoop.Run(1);
            Assert.Equal(new[] { "Aino" }, ShownPlayers().Select(p => p.playerName.text));

            selector.StartTestPlayer();
            BaseDialog dialog = Object.FindObjectOfType<BaseDialog>();
            // The dialog's last button declines, after which no player is current.
            Button no = dialog.GetComponentsInChildren<Button>().Last();
            no.Press();
            PlayerLoop.Run(1);
            Assert.Null(PlayerHandler.CurrentPlayer);
            selector.StartTestPlayer();
            // The first button confirms. The test player is current at once, and the next frame
            // switches to the level selector.
            Object.FindObjectOfType<BaseDialog>().GetComponentsInChildren<Button>()[0].Press();
            Assert.True(PlayerHandler.CurrentPlayer.IsTestPlayer);
            PlayerLoop.Run(1);
            Assert.Equal(BaseLevelSelectorScene, SceneManager.GetActiveScene().name);
        }

        // The cheat player: a new player with every card the game offers in its inventory, its avatar wearing
        // the wearable cards' items; both are saved.
        [Fact]
        public void CheatPlayerOwnsEveryCardAndWearsTheWearables()
        {
            PlayerSelector selector = OpenPlayerSelector();
            // The cheat player is the only one listed after two frames. Its name is "N " followed
            // by its id.
            selector.CreateCheatPlayer();
            PlayerLoop.Run(2);
            Player cheat = Assert.Single(ShownPlayers()).PlayerData;
            Assert.Equal("N " + cheat.playerID, cheat.playerName);

            var offered = new List<CardInfo>();
            CardsMap.Instance.GetFilteredCardInfoList(ref offered);
            // The expected inventory is every card in the filtered list. The wearable cards' item
            // definitions give the item prefab ids the avatar should wear.
            int[] wearables = offered.Where(c => c.cardCategory == CardCategory.WEARABLE)
                .SelectMany(c => CardsMap.Instance.GetCard(c).GetComponent<WearableItemCard>().itemDefinitions).Select(i => i.prefabID).ToArray();
            // Guards the Subset check below from passing on an empty set.
            Assert.NotEmpty(wearables);
            WaitForFileWrites();
            // The group is reset and local data loaded, so inventory and avatar come from the
            // saved files rather than the object in memory.
            LocalUser.ResetCurrentPlayerGroup();
            Player saved = LocalUser.GetPlayer(cheat.playerID);
            saved.LoadLocalData();
            // Both id lists are sorted, so inventory order does not matter, but each card must
            // appear as often as it is offered.
            Assert.Equal(offered.Select(c => c.prefabID).OrderBy(id => id),
                saved.progress.GetSetting<PlayerInventory>(ProgressID.playerInventory, null).GetCardList().Select(c => c.prefabID).OrderBy(id => id));
            // Subset allows the avatar to wear items beyond the wearable cards' ones.
            Assert.Subset(wearables.ToHashSet(), saved.avatarSettings.EquippedItems.ToHashSet());
        }

        // An expired build stops at the expiry notice and lists no players.
        [Fact]
        public void ExpiredBuildListsNoPlayers()
        {
            RegisterLocalPlayer("Aino");
            // One expiration day makes this build expired: the selector pauses the game, opens a
            // dialog, shows the expiry info and lists nobody.
            GameSettings.ExpirationDays = 1;
            PlayerSelector selector = OpenPlayerSelector();
            Assert.True(Game.Paused);
            Assert.NotNull(Object.FindObjectOfType<BaseDialog>());
            Assert.True(selector.expirationInfo.activeSelf);
            Assert.Empty(ShownPlayers());
        }

        // Choosing another group of the user in the group list shows that group's players.
        [Fact]
        public void SwitchingTheGroupShowsItsPlayers()
        {
            RegisterLocalPlayer("Aino");
            string defaultGroup = LocalUser.CurrentGroup.groupName;
            // Eero is registered while the second group is current, then the default group is
            // loaded back, so the selector opens on Aino's group alone.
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
                // A dropdown change calls GroupChanged, as a change made by the user would.
                g.groupsDropdown.onValueChanged.AddListener(g.GroupChanged);
            });
            PlayerLoop.Run(1);
            // Both of the user's groups are listed, with the default group at index 0 and
            // selected.
            Assert.Equal(new[] { "Default player group", "Luokka 1A" }, groups.groupsDropdown.options.Select(o => o.text));
            Assert.Equal(0, groups.groupsDropdown.value);
            groups.groupsDropdown.value = 1;
            PlayerLoop.Run(1);
            // After the change and one frame, the selector's objects are created again before the
            // new group's players are read.
            CreateSelectorScene();
            Assert.Equal("Luokka 1A", LocalUser.CurrentGroup.groupName);
            Assert.Equal(new[] { "Eero" }, ShownPlayers().Select(p => p.playerName.text));
        }

        // The player manager, as its scene holds it with the shipped card and the expanded card's rows, lists the
        // group's players by name; archiving a selected one writes its id to the user's ArchivedPlayers file, takes its
        // card away and out of the player selector; the archived tab lists it, its expanded card shows its stat rows,
        // and unarchiving brings it back.
        [Fact]
        public void PlayerManagerArchivesPlayersAndExpandsTheirCards()
        {
            Player eero = RegisterLocalPlayer("Eero", Gender.boy);
            RegisterLocalPlayer("Aino");
            WaitForFileWrites();
            // The local function assigns this each time it runs, so after the manager is reopened
            // it refers to the newest expanded card.
            PlayerManagerElement expanded = null;
            PlayerManager OpenPlayerManager()
            {
                GameObject screen = SceneObject<RectTransform>("ExpandedCardScreen").gameObject;
                // The expanded card is an instance of the shipped card prefab, marked as expanded,
                // with its stat area and row prefabs set.
                expanded = Object.Instantiate(Resources.Load<PlayerManagerElement>("playermanager/PlayerCard"), screen.transform);
                Serialized(expanded, "expandedCard", true);
                Serialized(expanded, "statAreaContent", SceneObject<VerticalLayoutGroup>("Stats", null, expanded.transform).transform);
                Serialized(expanded, "statRowPrefab", Resources.Load<GameObject>("playermanager/StatRow"));
                Serialized(expanded, "textRowPrefab", Resources.Load<GameObject>("playermanager/TextRow"));
                Serialized(expanded, "headingPrefab", Resources.Load<GameObject>("playermanager/Heading"));
                PlayerManager manager = SceneObject<PlayerManager>("PlayerManager", m =>
                {
                    m.PlayerListPrefab = Resources.Load<GameObject>("playermanager/PlayerCard");
                    m.scrollRect = SceneObject<ScrollRect>("Scroll");
                    m.PlayersList = SceneObject<VerticalLayoutGroup>("Players", null, m.scrollRect.transform).GetComponent<RectTransform>();
                    m.mainCamera = SceneObjects.MainCamera();
                    m.sortingPanel = new GameObject("SortingPanel");
                    m.actionPanel = new GameObject("ActionPanel");
                    // The click listener is added as a persistent one, the kind a saved scene
                    // holds.
                    m.archiveButton = SceneObject<Button>("Archive", b => UnityEventTools.AddPersistentListener(b.onClick, m.ArchiveSelectedPlayers)).gameObject;
                    m.unarchiveButton = SceneObject<Button>("Unarchive", b => UnityEventTools.AddPersistentListener(b.onClick, m.ArchiveSelectedPlayers)).gameObject;
                    m.resetImmigrantLanguageButton = new GameObject("ResetLanguage");
                    m.firstSort = SceneObject<PlayerManagerSort>("SortByName", s =>
                    {
                        s.manager = m;
                        s.up = SceneObject<Image>("Up", null, s.transform);
                        s.down = SceneObject<Image>("Down", null, s.transform);
                        s.buttonText = SceneObject<TextMeshProUGUI>("Text", null, s.transform);
                    });
                    Serialized(m, "expandedCardScreen", screen);
                    Serialized(m, "expandedCard", expanded);
                });
                PlayerLoop.Run(2);
                return manager;
            }
            PlayerManager manager = OpenPlayerManager();
            // Reads the manager's list again on each call, so it sees cards being removed.
            PlayerManagerElement[] Cards() => manager.PlayersList.GetComponentsInChildren<PlayerManagerElement>();
            // Cards are listed by name, so Aino comes before Eero.
            Assert.Equal(new[] { "Aino", "Eero" }, Cards().Select(c => c.nameText.text));

            // Eero's card is the second one; its toggle selects it before archive is pressed.
            SimulatedInput.ClickUI(Cards()[1].selectionToggle.gameObject);
            Assert.True(SimulatedInput.ClickUI(manager.archiveButton));
            Assert.True(PlayerLoop.RunUntil(() => Cards().Length == 1, 100));
            FileInfo archived = DataStorage.Instance.GetUserGameFile(LocalUser.UserID, "ArchivedPlayers");
            // The archive file holds one id per line, here Eero's id followed by a newline.
            Assert.Equal(eero.playerID + "\n", File.ReadAllText(archived.FullName));
            // Opening the selector switches scenes, so the manager is built again below.
            OpenPlayerSelector();
            Assert.Equal(new[] { "Aino" }, ShownPlayers().Select(p => p.playerName.text));

            manager = OpenPlayerManager();
            // The archived tab lists only Eero, and clicking his card fills the expanded card with
            // these four stat rows.
            manager.ShowArchivedPlayersButtonClicked();
            PlayerManagerElement card = Assert.Single(Cards());
            Assert.Equal("Eero", card.nameText.text);
            SimulatedInput.ClickUI(card.gameObject);
            Assert.Equal(new[] { "Peliaika", "Viimeksi pelattu", "Luotu", "Ei huomioita" },
                expanded.GetComponentsInChildren<PlayerManagerStatRow>().Select(r => r.statName.text));
            SimulatedInput.ClickUI(card.selectionToggle.gameObject);
            Assert.True(SimulatedInput.ClickUI(manager.unarchiveButton));
            // Unarchiving empties the archived tab, and the file is deleted once no player is
            // archived.
            Assert.True(PlayerLoop.RunUntil(() => Cards().Length == 0, 100));
            Assert.False(File.Exists(archived.FullName));
            manager.ShowPlayersButtonClicked();
            Assert.Equal(new[] { "Aino", "Eero" }, Cards().Select(c => c.nameText.text));
        }

        // In the selector of a logged-in user whose server does not answer, the profiles fail to load and the
        // connection warning shows.
        [Fact]
        public void ConnectionWarningShowsWhenTheServerDoesNotAnswer()
        {
            using (var servers = new LocalServers())
            {
                ServerScene.StartGame();
                ServerScene.LogInNewUser("opettaja@koulu.fi", "Lukutaito2024!", false);
                // Disposing the local server leaves the logged-in user's requests unanswered.
                servers.Server.Dispose();
                PlayerSelector.ForcePlayersReload();
                PlayerSelector selector = OpenPlayerSelector();
                ConnectionWarnings warnings = SceneObject<ConnectionWarnings>("ConnectionWarnings",
                    w => w.internetWarning = SceneObject<Image>("InternetWarning", null, w.transform, false).gameObject);
                Assert.True(LocalServers.RunUntil(() => warnings.internetWarning.activeSelf));
                // The selector records the failed profile load alongside the visible warning.
                Assert.True(selector.UnableToLoadPlayerProfilesFromServer);
            }
        }

        // For a new account, whose group has no players on the server: the selector's loading ends, as choosing
        // a player waits for it.
        [Fact]
        public void LoadingEndsWhenTheServerListsNoPlayers()
        {
            using (new LocalServers())
            {
                ServerScene.StartGame();
                ServerScene.LogInNewUser("opettaja@koulu.fi", "Lukutaito2024!", false);
                PlayerSelector.ForcePlayersReload();
                OpenPlayerSelector();
                // The wait ends only when loading reaches Loaded with no game server call still
                // running.
                Assert.True(LocalServers.RunUntil(() => PlayerSelector.loadingStatus == LoadingStatus.Loaded && !GameServer.InstanceProcessing));
            }
        }

        // The registration menus under the selector scene's menu manager, each listing players with the entry prefab.
        static (PlayerAdopter adopter, ForceSync forceSync) RegistrationMenus()
        {
            // One entry prefab is shared by the adoption and force-sync menus.
            AdoptablePlayerEntry entry = Resources.Load<AdoptablePlayerEntry>("playerselector/AdoptablePlayerEntry");
            GameObject menus = SceneObject<RectTransform>("Menus", null, null, false).gameObject;
            PlayerAdopter adopter = ServerScene.Child<PlayerAdopter>(menus, "PlayerAdoption");
            adopter.adoptablePlayerPrefab = entry;
            adopter.playersHolder = SceneObject<RectTransform>("Players", null, adopter.transform);
            ForceSync forceSync = ServerScene.Child<ForceSync>(menus, "ForceSync");
            forceSync.adoptablePlayerPrefab = entry;
            forceSync.playersHolder = SceneObject<RectTransform>("Players", null, forceSync.transform);
            // The menu manager is added and the menus shown only after both child menus have their
            // prefab and holder.
            menus.AddComponent<MenuManager>();
            menus.SetActive(true);
            return (adopter, forceSync);
        }

        // When a user logs in on this device, the selector offers its local players for adoption; the chosen
        // ones are registered into the account, their progress sent, and the selector shows them. Then the force-sync
        // menu's upload and download.
        [Fact]
        public void LocalPlayersAreAdoptedIntoTheAccountAndForceSynced()
        {
            using (new LocalServers())
            {
                ServerScene.StartGame();
                // Aino gets 30 coins and is saved before the login, so she exists only on this
                // device.
                Player local = RegisterLocalPlayer("Aino");
                local.LoadLocalData();
                local.progress.ChangeCoinCount(30);
                PlayerDataSaver.Instance.SaveToDisk();
                WaitForFileWrites();
                ServerScene.LogInNewUser("opettaja@koulu.fi", "Lukutaito2024!", false);
                PlayerSelector.ForcePlayersReload();

                OpenPlayerSelector();
                var menus = RegistrationMenus();
                // The adoption menu activates once the selector finds local players for the
                // logged-in user.
                Assert.True(LocalServers.RunUntil(() => menus.adopter.gameObject.activeSelf));
                AdoptablePlayerEntry entry = Assert.Single(menus.adopter.GetComponentsInChildren<AdoptablePlayerEntry>());
                Assert.Equal("Aino", entry.nameText.text);
                // The only local player is offered already selected.
                Assert.True(entry.toggle.isOn);
                menus.adopter.RegisterSelected();
                // Registering ends with the adopter destroyed, which Unity's null check on a
                // destroyed object reports as false.
                Assert.True(LocalServers.RunUntil(() => !menus.adopter));
                // The selector's objects and menus are created again, and the adopted player then
                // appears as registered.
                CreateSelectorScene();
                menus = RegistrationMenus();
                Assert.True(LocalServers.RunUntil(() => ShownPlayers().Length == 1));
                Player adopted = ShownPlayers()[0].PlayerData;
                Assert.True(adopted.IsRegistered);
                Assert.Equal("Aino", adopted.playerName);
                Assert.True(LocalServers.RunUntil(() => !adopted.HasUnsynchedGameData()));

                // Force sync: a forced upload sends the player's state again; a forced download drops this device's copy
                // of the player and the selector reloads it from the server.
                System.DateTime loaded = adopted.LoadedServerDataTimeStamp;
                MenuManager.Instance.SwitchMenu("ForceSync");
                Assert.Single(menus.forceSync.GetComponentsInChildren<AdoptablePlayerEntry>()).toggle.isOn = true;
                menus.forceSync.ForceUploadSelected();
                // A forced upload sends the state again, which shows as a newer server data
                // timestamp.
                Assert.True(LocalServers.RunUntil(() => adopted.LoadedServerDataTimeStamp > loaded && !GameServer.InstanceProcessing));
                WaitForFileWrites();
                menus.forceSync.ForceDownloadSelected();
                // A forced download deletes this device's player file at once.
                Assert.False(PlayerHandler.GetPlayerFile(adopted.playerID).Exists);
                PlayerLoop.RunFrame();
                // The rebuilt selector reloads from the server and lists the same player id.
                CreateSelectorScene();
                Assert.True(LocalServers.RunUntil(() => PlayerSelector.loadingStatus == LoadingStatus.Loaded && !GameServer.InstanceProcessing && !LogServer.InstanceProcessing));
                Assert.Equal(adopted.playerID, Assert.Single(ShownPlayers()).PlayerData.playerID);
            }
        }
    }
}
