using System.Collections.Generic;
using System.IO;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using QuateVia.avatar;
using QuateVia.avatar.items;
using QuateVia.files;
using QuateVia.game;
using QuateVia.levelselector.map;
using QuateVia.player;
using QuateVia.sound;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace QuateVia.Tests
{
    public class AvatarTests : GameRun
    {
        // Settings file: the avatar settings are saved with the player and read back as the selector reads
        // them; a corrupt file is renamed .bak and the player gets default settings of its gender.
        [Fact]
        public void AvatarSettingsAreReadBackAndACorruptFileIsRenamed()
        {
            Player aino = SelectPlayer(RegisterLocalPlayer("Aino"));
            aino.avatarSettings.EquipItem(4);
            aino.avatarSettings.HairColorPrefabID = AvatarColors.DEFAULT_HAIR_COLOR_IDS[2];
            aino.avatarSettings.SkinColor = new Color(0.8f, 0.6f, 0.4f, 1f);
            PlayerDataSaver.Instance.SaveToDisk();

            Player loaded = new Player(aino.playerID);
            loaded.LoadLocalAvatarSettings();
            Assert.Equal(Gender.girl, loaded.avatarSettings.Gender);
            Assert.Equal(new[] { 4 }, loaded.avatarSettings.EquippedItems);
            Assert.Equal(AvatarColors.DEFAULT_HAIR_COLOR_IDS[2], loaded.avatarSettings.HairColorPrefabID);
            // Compared as 8-bit channels, so float rounding in the saved colour does not fail it.
            Assert.Equal((Color32)aino.avatarSettings.SkinColor, (Color32)loaded.avatarSettings.SkinColor);

            FileInfo file = PlayerAvatarSettings.GetFile(aino.playerID);
            // Four bytes that are not a settings file.
            File.WriteAllBytes(file.FullName, new byte[] { 9, 9, 9, 9 });
            // The player is loaded again, so the corrupt file is read.
            LocalUser.ResetCurrentPlayerGroup();
            Player reloaded = LocalUser.GetPlayer(aino.playerID);
            reloaded.LoadLocalAvatarSettings();
            // The .bak keeps the corrupt bytes as they were.
            Assert.Contains(file.Directory.GetFiles("*.bak"), bak => File.ReadAllBytes(bak.FullName).SequenceEqual(new byte[] { 9, 9, 9, 9 }));
            // Defaults mean no equipped items, while the player's gender is kept.
            Assert.Null(reloaded.avatarSettings.EquippedItems);
            Assert.Equal(Gender.girl, reloaded.avatarSettings.Gender);
            Assert.Equal(Gender.girl, PlayerAvatarSettings.LoadFromFile(aino.playerID).Gender);
        }

        // Expressions: happiness shows as the smile or the sad face of the head and fades back to neutral,
        // unless the expression is held.
        [Fact]
        public void ExpressionsShowHappinessAndFade()
        {
            AvatarExpressions expressions = Object.Instantiate(Resources.Load<AvatarExpressions>("avatar/Avatar"));
            // One frame runs the avatar's start-up.
            PlayerLoop.Run(1);
            SkinnedMeshRenderer head = TransformExtensions.FindTransformInChildren(expressions.transform, "HeadModel").GetComponent<SkinnedMeshRenderer>();
            // Happiness is clamped to 1, which is the full blend shape weight of 100.
            expressions.Happiness = 2f;
            Assert.Equal(1f, expressions.Happiness);
            Assert.Equal(100f, head.GetBlendShapeWeight((int)BaseAvatar.Morphs.Happy));
            expressions.HoldExpressionFor = 1f;
            // Held for 1 s: still full at 0.5 s, only partly faded 2 s later.
            PlayerLoop.RunSeconds(0.5f);
            Assert.Equal(1f, expressions.Happiness);
            PlayerLoop.RunSeconds(2f);
            Assert.InRange(expressions.Happiness, 0.6f, 0.9f);

            expressions.Happiness = -0.5f;
            // -0.5 shows as the sad shape at half weight, and the smile goes to 0.
            Assert.Equal(50f, head.GetBlendShapeWeight((int)BaseAvatar.Morphs.Sad), 3);
            Assert.Equal(0f, head.GetBlendShapeWeight((int)BaseAvatar.Morphs.Happy));
            PlayerLoop.RunSeconds(1.5f);
            // 1.5 s after the unheld change happiness is back at neutral.
            Assert.Equal(0f, expressions.Happiness);
        }

        // Animation audio: the walk animation's footsteps play the step sounds in turn, never over each other,
        // at a volume that follows the walking speed.
        [Fact]
        public void FootstepsPlayInTurnAtTheWalkingSpeed()
        {
            // 4410 samples at 44100 Hz make a 0.1 s clip.
            AudioClip left = AudioClip.Create("left", 4410, 1, 44100, false), right = AudioClip.Create("right", 4410, 1, 44100, false);
            GameObject model = new GameObject("AvatarModel");
            model.AddComponent<Animator>().SetFloat("Speed", 0.5f);
            AvatarAnimationAudio audio = model.AddComponent<AvatarAnimationAudio>();
            audio.footStepAudio = new[] { left, right };
            audio.footStepVolume = 0.8f;
            PlayerLoop.Run(1);

            audio.FootStepBegin(0);
            // A step that begins while another plays is dropped.
            audio.FootStepBegin(1);
            AudioSource[] playing = Object.FindObjectsOfType<AudioSource>().Where(s => s.isPlaying).ToArray();
            Assert.Equal(new[] { left }, playing.Select(s => s.clip));
            // 0.8 volume times the 0.5 walking speed gives 0.4.
            Assert.Equal(0.4f, playing[0].volume, 3);
            PlayerLoop.RunSeconds(0.2f);
            // After 0.2 s the 0.1 s clip has ended; the next step is "right" in turn, whatever
            // index is passed.
            audio.FootStepBegin(0);
            Assert.Equal(new[] { right }, Object.FindObjectsOfType<AudioSource>().Where(s => s.isPlaying).Select(s => s.clip));
        }

        // AI path: the avatar walks its path to the target, the path's end is told to the listener, and its
        // speed grows with its scale.
        [Fact]
        public void AvatarWalksItsPathAndItsSpeedFollowsItsScale()
        {
            // Paths are found only with an AstarPath object in the scene.
            new GameObject("A*").AddComponent<AstarPath>();
            GameObject avatar = new GameObject("Avatar", typeof(CharacterController), typeof(Seeker));
            AvatarAIPath path = avatar.AddComponent<AvatarAIPath>();
            int paths = 0;
            path.PathFinishedListener += p => paths++;
            path.target = new GameObject("Target").transform;
            path.target.position = new Vector3(3f, 0f, 0f);
            path.speed = 2f;
            // At speed 2 the 3 units take 1.5 s, so 2 s is enough.
            PlayerLoop.RunSeconds(2f);
            Assert.True(paths > 0);
            Assert.True(Vector3.Distance(path.target.position, avatar.transform.position) <= 0.2f);

            avatar.transform.localScale = new Vector3(2f, 2f, 2f);
            PlayerLoop.RunSeconds(0.3f);
            // Scale 2 doubles the speed of 2 to 4.
            Assert.Equal(4f, path.speed, 3);
        }

        // Click-to-walk: a click on the ground puts the avatar's target (the shipped highlight) where the click
        // meets the ground, the highlight turns green for a reachable target, and the avatar walks there.
        [Fact]
        public void AvatarWalksToTheClickedPoint()
        {
            new GameObject("A*").AddComponent<AstarPath>();
            Camera camera = SceneObjects.MainCamera();
            camera.transform.position = new Vector3(0f, 10f, 0f);
            camera.transform.rotation = Quaternion.Euler(90f, 0f, 0f); // looking down at the ground
            SceneObject<BoxCollider>("Ground", g => { g.size = new Vector3(10f, 1f, 10f); g.center = new Vector3(0f, -0.5f, 0f); });
            AvatarInputMonitor avatar = SceneObject<AvatarInputMonitor>("Avatar", m => m.highlightPrefab = Resources.Load<ClickHighlighter>("avatar/ClickHighlight"));
            Vector3 point = new Vector3(2f, 0f, 3f);
            // The click lands at the screen point of the chosen ground point.
            SimulatedInput.ClickMouse(camera.WorldToScreenPoint(point));
            PlayerLoop.RunSeconds(3f);
            Assert.True(Vector3.Distance(point, avatar.transform.position) <= 0.2f);
            Assert.Equal(Color.green, avatar.GetComponent<AvatarAIPath>().target.GetComponent<Renderer>().material.color); // reachable
        }

        // The player's avatar as a scene holds it (the map's, a game's): an instance of the shipped avatar prefab, tagged
        // Player before it wakes.
        static GameObject SceneAvatar()
        {
            GameObject scene = new GameObject("Scene");
            // Children instantiated under an inactive parent do not wake until it is activated, so
            // the tag is in place by then.
            scene.SetActive(false);
            GameObject avatar = Object.Instantiate(Resources.Load<GameObject>("avatar/Avatar"), scene.transform);
            avatar.tag = "Player";
            scene.SetActive(true);
            return avatar;
        }

        // Colours and wearables: a colour card, acquired as the shop hands it over, unlocks its colour for the
        // player, and the avatar shows an unlocked colour chosen for its hair; a wearable card puts its item on the
        // avatar's bone and in the saved settings, and used again takes it off for the default.
        [Fact]
        public void ColourCardsUnlockColoursAndWearableCardsDressTheAvatar()
        {
            Player player = SelectPlayer(RegisterLocalPlayer("Aino"));
            PlayerAvatar avatar = SceneAvatar().GetComponent<PlayerAvatar>();
            var offered = new List<CardInfo>();
            CardsMap.Instance.GetFilteredCardInfoList(ref offered);
            // A colour still locked, so that unlocking it shows.
            CardInfo hairColour = offered.First(c => (c.features & CardFeature.AvatarHair) != 0 && !player.avatarColors.IsHairColorUnlocked(c.prefabID));
            Assert.True(new PlayerInventory().AddCard(ColorsMap.Instance.CreateCardInstance(hairColour)));
            PlayerDataSaver.Instance.SaveToDisk();
            Player saved = new Player(player.playerID);
            saved.LoadLocalData();
            ColorUnlock unlocked = saved.avatarColors.GetHairColors().Single(c => c.prefabID == hairColour.prefabID);
            player.avatarSettings.HairColorUnlock = unlocked;
            Renderer hair = avatar.GetComponentsInChildren<WearableItem>().Single(i => i.slot == AvatarSlot.hair).GetComponentInChildren<MeshRenderer>();
            // The hair material shows the unlocked card's colour.
            Assert.Equal(ColorsMap.Instance.GetColor(hairColour.prefabID), hair.material.GetColor("_HairColor"));

            Card cap = Object.Instantiate(CardsMap.Instance.GetCard(offered.First(c => c.cardCategory == CardCategory.WEARABLE)));
            // The id of the one item the cap card puts on.
            int capID = cap.GetComponent<WearableItemCard>().itemDefinitions.Single().prefabID;
            Assert.True(cap.Use());
            WearableItem worn = avatar.GetComponentsInChildren<WearableItem>().Single(i => i.prefabID == capID);
            Assert.Equal(avatar.GetBone(worn.slot).transform, worn.transform.parent);
            Assert.Contains(capID, player.avatarSettings.EquippedItems);
            Assert.True(cap.Use());
            // Destroying an object takes effect at the end of the frame, so one frame runs before
            // checking.
            PlayerLoop.Run(1);
            Assert.DoesNotContain(avatar.GetComponentsInChildren<WearableItem>(), i => i.prefabID == capID);
            Assert.DoesNotContain(capID, player.avatarSettings.EquippedItems);
        }

        // TimedAvatarScaler: an avatar scaler card makes the player's avatar big for its minutes of play; the
        // effect is kept in the progress, so that after a restart the player's avatar is big again at once; when the
        // time is up the avatar returns to its size.
        [Fact]
        public void ScalerCardScalesTheAvatarForItsTime()
        {
            Player player = SelectPlayer(RegisterLocalPlayer("Aino"));
            GameObject avatar = SceneAvatar();
            Card card = new GameObject("ScalerCard").AddComponent<AvatarScalerCardBehaviour>().GetComponent<Card>();
            AvatarScalerCardBehaviour scaler = card.GetComponent<AvatarScalerCardBehaviour>();
            scaler.targetBodyPart = AvatarBodyPart.Body;
            // 0.05 minutes is 3 s; the 0.5 s transition is over after 0.6 s.
            scaler.durationInMinutes = 0.05f;
            scaler.transitionDuration = 0.5f;
            PlayerLoop.Run(1);

            Assert.True(card.Use());
            // The card cannot be used again while its effect lasts.
            Assert.False(card.CanUse());
            Assert.NotNull(player.progress.GetSetting<QuateVia.Protobuf.ProtoTimedAvatarScaler>(ProgressID.avatarScalerData));
            PlayerLoop.RunSeconds(0.6f);
            Assert.Equal(new Vector3(2f, 2f, 2f), avatar.transform.localScale);

            // The quit, a frame and the file writes save the progress before the restart.
            Application.Quit();
            PlayerLoop.RunFrame();
            WaitForFileWrites();
            ServerScene.StartGame();
            PlayerAvatar.restoreScalerEffect = true; // (a new run's static, which the player selector turns off and on)
            player = SelectPlayer(new Player(player.playerID));
            avatar = SceneAvatar();
            Assert.NotNull(Object.FindObjectOfType<TimedAvatarScaler>());
            Assert.Equal(new Vector3(2f, 2f, 2f), avatar.transform.localScale);
            // 3 s more outlast the 3 s effect, so the avatar is back to its size.
            PlayerLoop.RunSeconds(3f);
            Assert.Equal(Vector3.one, avatar.transform.localScale);
            Assert.Null(Object.FindObjectOfType<TimedAvatarScaler>());
            // An ended effect is removed from the progress.
            Assert.False(player.progress.Contains(ProgressID.avatarScalerData));
        }

        // Profile exporter: the debug export asks for a folder and zips the players' data there.
        [Fact]
        public void ProfileExporterZipsThePlayersData()
        {
            Player aino = RegisterLocalPlayer("Aino");
            // The player's files must be on disk before the export zips them.
            WaitForFileWrites();
            ProfileExporter.ExportProfiles();
            GameObject browser = GameObject.Find("FileBrowser");
            // Choosing a folder in the browser starts the zip.
            browser.GetComponentsInChildren<Button>().Single(b => b.name == "Button Choose").Press();

            FileInfo zip = DataStorage.Instance.GetPublicDir("ExportedProfiles").GetFiles("*.zip").Single();
            using (ZipFile archive = new ZipFile(zip.FullName))
            {
                // Each player's files go under players/<id>/ in the zip.
                string playerFile = "players/" + aino.playerID + "/" + PlayerHandler.GetPlayerFileName(aino.playerID);
                Assert.NotNull(archive.GetEntry(playerFile));
            }
            // A dialog is left open once the zip is written.
            Assert.NotNull(Object.FindObjectOfType<BaseDialog>());
        }
    }
}
