// Shared test helper: one run of the game as the program starts it, for the tests of modules and games.
//   new GameRun(scene, choosePlayer)  a data folder of its own, a fresh world whose first scene holds the game's root
//                          object (QuateVia.Ekapeli), as host/ starts it, but without the launch scene's sponsor
//                          screen and updater (a test opens its modules itself); the parts that start once a run (module
//                          time, logger, player data saver) start again with it; choosePlayer: a local player chosen.
//   Use it with `using`, or derive a test class from it (it is disposed after each test).
//   ChooseNewPlayer()      an offline player created through the game's own classes, chosen in the player selector,
//                          which then opens the level selector, as the program does;
//   Level("Stream:Name")   a level of the shipped catalogue (levels/levels.txt);
//   StartLevel(level, holds[, module])  starts it through GameHandler.StartLevel (a Generic level takes the module
//                          the player picks, as the list level selector sets it); when the module's scene loads,
//                          holds(scene) creates what that scene would hold;
//   WhenSceneLoads(name, holds)  the same for a scene loaded later or additively (a game's background scene);
//   Click(obj)             a player's click on a world object, through the game's input (TouchHandler);
//   RunUntil(condition)    runs frames until the condition holds.
// Example:
//   using (new GameRun()) {
//       GameRun.ChooseNewPlayer();
//       ClassicGame game = null;
//       GameRun.StartLevel(GameRun.Level("Letters:Letters2"), scene => {
//           var camera = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>(); ...
//           var controller = new GameObject("GameController") { tag = "GameController" };
//           controller.AddComponent<SpriteItemFactory>();
//           game = controller.AddComponent<ClassicGame>();
//       });
//       GameRun.RunUntil(() => game != null && game.trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Active);
//       GameRun.Click(game.trialBehaviour.GetTargetAnswerObject().gameObject);
//   }
using System;
using System.IO;
using System.Reflection;
using QuateVia.connection;
using QuateVia.game.Logging;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.levelselector;
using QuateVia.player;
using QuateVia.user;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

namespace QuateVia.Tests
{
    public class GameRun : IDisposable
    {
        public readonly Ekapeli game;
        public readonly Player player;
        /// <summary>
        /// Field initializers run before the constructor body, so this reads the data root before
        /// it is replaced; Dispose restores it.
        /// </summary>
        readonly string oldDataRoot = Folders.DataRoot;
        /// <summary>
        /// A fresh folder for each run, so no run sees another's player files.
        /// </summary>
        readonly string dataRoot = Path.Combine(Path.GetTempPath(), "qv-run-" + Guid.NewGuid().ToString("N"));

        public GameRun(SceneName scene = SceneName.LaunchScreen, bool choosePlayer = false)
        {
            Folders.DataRoot = dataRoot;
            PlayerLoop.Reset(scene.ToString());
            // Static state outlives a test. Handlers and instances left by an earlier run would
            // otherwise act in this one.
            PlayerHandler.PlayerChangedEvent = null;
            StartAgain(typeof(PlayerHandler), "_currentPlayer", null); // an earlier test's player
            StartAgain(typeof(ModuleTime), "instance", null);
            StartAgain(typeof(GameLogger), "instance", null);
            StartAgain(typeof(PlayerDataSaver), "Instance", null);
            // Lets the initializer run again for this run's game.
            StartAgain(typeof(EkapeliInitializer), "initialized", false);
            Game.SetPaused(false);
            UserHandler.CreateInstance();
            game = new GameObject("Game").AddComponent<Ekapeli>();
            // One frame so the new game object wakes and starts.
            PlayerLoop.RunFrame();
            if (choosePlayer)
                PlayerHandler.CurrentPlayer = player = RegisterLocalPlayer("Aino");
        }

        static void StartAgain(Type type, string name, object value)
        {
            // A property is tried first, then a field. If neither exists, GetField gives null and
            // the call throws.
            const BindingFlags flags = BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;
            PropertyInfo property = type.GetProperty(name, flags);
            if (property != null) property.SetValue(null, value);
            else type.GetField(name, flags).SetValue(null, value);
        }

        public static User LocalUser { get { return UserHandler.Instance.CurrentUser; } }

        // A player registered as the new-player form registers one (no server: a local player in the current group).
        public static Player RegisterLocalPlayer(string name, Gender gender = Gender.girl)
        {
            Player player = new Player(PlayerHandler.GetUniqueTempPlayerID());
            player.playerName = name;
            player.gender = gender;
            player.avatarSettings.Gender = gender;
            bool registered = false;
            PlayerHandler.RegisterNewPlayer(player, (result, p, oldID, newID) => registered = result == GraphoStatusCode.OK);
            // Registration answers through its callback; up to 10 frames are allowed for it.
            PlayerLoop.RunUntil(() => registered, 10);
            if (!registered)
                throw new InvalidOperationException("player not registered");
            return player;
        }

        // The current player, chosen as the player selector chooses one (its data loaded from disk).
        public static Player SelectPlayer(Player player)
        {
            PlayerHandler.CurrentPlayer = player;
            player.LoadLocalData();
            return player;
        }

        // A new offline player chosen in the player selector, which then opens the level selector.
        public static Player ChooseNewPlayer(string name = "Tester")
        {
            Game.Instance.ActivateModule(SceneName.PlayerSelector);
            PlayerLoop.Run(2);
            Player player = SelectPlayer(RegisterLocalPlayer(name));
            BaseLevelSelector.StartLevelSelector();
            PlayerLoop.Run(2);
            return player;
        }

        // A scene object as the loaded scene holds it: its fields are set before it wakes (if it is active).
        public static T SceneObject<T>(string name, Action<T> set = null, Transform parent = null, bool active = true) where T : Component
        {
            GameObject go = new GameObject(name);
            // A component added to an inactive object does not wake until the object is turned on,
            // so set runs first.
            go.SetActive(false);
            go.transform.SetParent(parent, false);
            // UI and TextMeshPro objects need a RectTransform in place of the plain Transform.
            if (typeof(T).Namespace == "UnityEngine.UI" || typeof(T).Namespace == "TMPro")
                go.AddComponent<RectTransform>();
            T component = go.AddOrGetComponent<T>();
            set?.Invoke(component);
            go.SetActive(active);
            return component;
        }

        // A private [SerializeField] field (of the class or a base class) set as the scene sets it; a serialized holder
        // class is created when missing.
        public static object Serialized(object target, string field, object value = null)
        {
            FieldInfo info = null;
            // GetField does not return private fields of base classes, so the walk goes up the
            // base types. An unknown name ends at a null type and throws.
            for (Type type = target.GetType(); info == null; type = type.BaseType)
                info = type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            // A null value means a read. If the field is empty, a holder is created, with
            // non-public constructors allowed, and stored so it stays. This call can never set a
            // field to null.
            if (value == null)
                value = info.GetValue(target) ?? Activator.CreateInstance(info.FieldType, true);
            info.SetValue(target, value);
            return value;
        }

        // Player files are written in the background, in the order asked (FileFlags.Async): one more async write
        // that has landed means that those before it have too.
        public static void WaitForFileWrites()
        {
            FileInfo marker = new FileInfo(Path.Combine(Application.temporaryCachePath, Guid.NewGuid().ToString("N")));
            QuateVia.files.FileOperations.WriteBinaryFileAuto(new byte[] { 1 }, marker, QuateVia.files.FileFlags.Async);
            // The wait lasts at most 500 × 10 ms = 5 s and returns quietly if the marker never
            // lands.
            for (int i = 0; i < 500 && !File.Exists(marker.FullName); i++)
                System.Threading.Thread.Sleep(10);
        }

        // The game switches to the module, one frame on.
        public void Switch(SceneName scene)
        {
            game.ActivateModule(scene);
            PlayerLoop.RunFrame();
        }

        public DirectoryInfo UnsynchedLogs { get { return QuateVia.files.DataStorage.Instance.GetUnsynchedLogsDir(player.playerID); } }

        public static GameLevel Level(string fullName)
        {
            GameLevels.CreateInstance();
            return GameLevels.Instance.GetLevel(fullName);
        }

        public static void StartLevel(GameLevel level, Action<Scene> holds, IngameModule? module = null)
        {
            if (module.HasValue) level.settings.SetBaseSettings(module.Value);
            // Registered before the level starts, so the scene load cannot be missed.
            WhenSceneLoads(null, holds);
            GameHandler.Instance.StartLevel(level);
        }

        // holds runs once, when the named scene (or, for null, the next module's scene) has loaded.
        public static void WhenSceneLoads(string sceneName, Action<Scene> holds)
        {
            // Declared first so the handler can remove itself.
            UnityAction<Scene, LoadSceneMode> loaded = null;
            loaded = (scene, mode) =>
            {
                // For a null name, only a Single load counts; additive loads, such as a game's
                // background scene, are skipped.
                if (sceneName == null ? mode != LoadSceneMode.Single : scene.name != sceneName) return;
                // Removed before holds runs, so a scene loaded by holds cannot run it twice.
                SceneManager.sceneLoaded -= loaded;
                holds(scene);
            };
            SceneManager.sceneLoaded += loaded;
        }

        public static void Click(GameObject worldObject) =>
            SimulatedInput.ClickMouse(Camera.main.WorldToScreenPoint(worldObject.transform.position));

        public static bool RunUntil(Func<bool> condition, int maxFrames = 3000) => PlayerLoop.RunUntil(condition, maxFrames);

        public virtual void Dispose()
        {
            PlayerHandler.PlayerChangedEvent = null;
            // Exits the player only when one is current.
            if (PlayerHandler.CurrentPlayer != null) PlayerHandler.ExitPlayer();
            Application.Quit(); // the player quits before it unloads the world (Game.Exited, OnApplicationQuit)
            PlayerLoop.Reset();
            Folders.DataRoot = oldDataRoot;
            // An IO failure while deleting is ignored, so disposing still completes.
            try { Directory.Delete(dataRoot, true); } catch (IOException) { }
        }
    }
}
