using System;
using System.IO;
using QuateVia.player;
using QuateVia.user;
using UnityEngine;
using UnityEngine.StandIn;

namespace QuateVia.Tests
{
    // One run of the game for a test: its own data folder, a fresh stand-in world, the local user, and the
    // game's root object as the first scene holds it (which starts player saving, GameHandler and the levels).
    public abstract class GameRun : IDisposable
    {
        readonly string dataRoot = Path.Combine(Path.GetTempPath(), "qv-run-" + Guid.NewGuid().ToString("N"));
        readonly string oldDataRoot = Folders.DataRoot;
        protected readonly Ekapeli game;

        protected GameRun()
        {
            Folders.DataRoot = dataRoot;
            PlayerLoop.Reset(SceneName.LaunchScreen.ToString());
            UserHandler.CreateInstance();
            game = new GameObject("Game").AddComponent<Ekapeli>();
            PlayerLoop.Run(1);
        }

        protected static User LocalUser { get { return UserHandler.Instance.CurrentUser; } }

        // A player registered as the new-player form registers one (no server: a local player in the current group).
        protected static Player RegisterLocalPlayer(string name, Gender gender = Gender.girl)
        {
            Player player = new Player(PlayerHandler.GetUniqueTempPlayerID());
            player.playerName = name;
            player.gender = gender;
            player.avatarSettings.Gender = gender;
            bool registered = false;
            PlayerHandler.RegisterNewPlayer(player, (result, p, oldID, newID) => registered = result == QuateVia.connection.GraphoStatusCode.OK);
            PlayerLoop.RunUntil(() => registered, 10);
            if (!registered)
                throw new InvalidOperationException("player not registered");
            return player;
        }

        // A scene object as the loaded scene holds it: its fields are set before it wakes (if it is active).
        protected static T SceneObject<T>(string name, Action<T> set = null, Transform parent = null, bool active = true) where T : Component
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            go.transform.SetParent(parent, false);
            if (typeof(T).Namespace == "UnityEngine.UI" || typeof(T).Namespace == "TMPro")
                go.AddComponent<RectTransform>();
            T component = go.AddOrGetComponent<T>();
            set?.Invoke(component);
            go.SetActive(active);
            return component;
        }

        // A private [SerializeField] field set as the scene sets it; a serialized holder class is created when missing.
        protected static object Serialized(object target, string field, object value = null)
        {
            System.Reflection.FieldInfo info = target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
            if (value == null)
                value = info.GetValue(target) ?? Activator.CreateInstance(info.FieldType, true);
            info.SetValue(target, value);
            return value;
        }

        // Player files are written in the background, in the order asked (FileFlags.Async): one more async write
        // that has landed means that those before it have too.
        protected static void WaitForFileWrites()
        {
            FileInfo marker = new FileInfo(Path.Combine(Application.temporaryCachePath, Guid.NewGuid().ToString("N")));
            QuateVia.files.FileOperations.WriteBinaryFileAuto(new byte[] { 1 }, marker, QuateVia.files.FileFlags.Async);
            for (int i = 0; i < 500 && !File.Exists(marker.FullName); i++)
                System.Threading.Thread.Sleep(10);
        }

        // The current player, chosen as the player selector chooses one (its data loaded from disk).
        protected static Player SelectPlayer(Player player)
        {
            PlayerHandler.CurrentPlayer = player;
            player.LoadLocalData();
            return player;
        }

        public virtual void Dispose()
        {
            PlayerHandler.ExitPlayer();
            PlayerLoop.Reset();
            Folders.DataRoot = oldDataRoot;
            try { Directory.Delete(dataRoot, true); } catch (IOException) { }
        }
    }
}
