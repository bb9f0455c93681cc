using System;
using QuateVia.connection;
using QuateVia.game;
using QuateVia.game.Logging;
using QuateVia.ingame;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace QuateVia
{
	/// <summary>
	/// The app root: the object of the first scene. Starts the parts of the game that live
	/// for the whole run, keeps the pause state and switches modules (scenes).
	/// </summary>
	[DisallowMultipleComponent]
	public class Game : MonoBehaviour
	{
		public delegate void SceneStartedListener(string sceneName);
		public delegate void PauseListener(bool paused, PauseCause cause);

		public event SceneStartedListener SceneStartedEvent;
		public event Action SceneEndedEvent;
		public event Action QuitEvent;
		public event PauseListener PauseEvent;

		public static Game Instance { get; private set; }
		public static bool Exited { get; protected set; }
		public static bool Paused { get; private set; }

		public static bool IsDebugBuild { get { return Debug.isDebugBuild; } }
		public static bool IsMobile { get { return Application.isMobilePlatform; } }
		public static GameID GameID { get { return LaunchConfig.Instance.gameID; } }
		public static string GameStr { get { return GameID.ToString(); } }

		/// <summary>The object that lives through module switches.</summary>
		public static GameObject PersistentObject { get { return Instance.gameObject; } }

		public SceneName CurrentSceneName { get; private set; }
		public bool IsLoadingNextModule { get; private set; }

		public static bool PersistentObjectExists()
		{
			return Instance != null;
		}

		/// <summary>
		/// PauseEvent is raised only on a change, so setting the same state again notifies no one.
		/// Paused changes even with no Game instance, but then nobody is told.
		/// </summary>
		public static void SetPaused(bool paused, PauseCause cause = PauseCause.Default)
		{
			if (Paused == paused)
				return;
			Paused = paused;
			if (Instance != null && Instance.PauseEvent != null)
				Instance.PauseEvent(paused, cause);
		}

		public static Camera GetGUICamera()
		{
			GameObject cameraObject = GameObject.FindGameObjectWithTag("GUICamera");
			return cameraObject != null ? cameraObject.GetComponent<Camera>() : null;
		}

		protected virtual void Awake()
		{
			// A second root, such as the first scene loaded again, destroys itself so the object
			// kept by DontDestroyOnLoad stays the only Instance.
			if (Instance != null && Instance != this)
			{
				Destroy(gameObject);
				return;
			}
			Instance = this;
			Exited = false;
			DontDestroyOnLoad(gameObject);
			SceneManager.sceneLoaded += SceneLoaded;
			CurrentSceneName = ParseSceneName(SceneManager.GetActiveScene().name);

			// Instance must be set before this: ModuleTime subscribes to Instance's events when it
			// is created.
			StartParts();
		}

		/// <summary>
		/// Starts the parts that live for the whole run: player saving and the disk check, the game handler,
		/// module time, the server clients and the connection check, logging, the cursor and, in debug builds,
		/// the debug hotkeys.
		/// </summary>
		void StartParts()
		{
			EkapeliInitializer.Initialize();
			GameHandler.CreateInstance();
			QuateVia.levels.GameLevels.CreateInstance();
			ModuleTime.CreateInstance();
			// Without servers the server clients are never set up.
			if (GameSettings.useServers)
				GraphoServerConnection.InitServers(LaunchConfig.Instance.gameID);
			CheckConnection.Init();
			GameLogger.CreateInstance();
			GameLogger.instance.SubscribeEvents();
			if (!IsMobile)
				MouseCursorManager.Init();
			if (IsDebugBuild)
				gameObject.AddComponent<Quatevia.debug.DebugCommands>();
		}

		protected virtual void Update()
		{
			KeyboardReader.Instance.AdvanceFrame();
		}

		public bool CurrentModuleIs(SceneName scene)
		{
			return CurrentSceneName == scene;
		}

		/// <summary>
		/// Ends the current module and loads the scene of the next one.
		/// </summary>
		public void ActivateModule(SceneName scene)
		{
			if (SceneEndedEvent != null)
				SceneEndedEvent();
			// Stays true until SceneLoaded sees the next single-mode load.
			IsLoadingNextModule = true;
			SceneManager.LoadScene(scene.ToString());
		}

		void SceneLoaded(Scene scene, LoadSceneMode mode)
		{
			if (mode == LoadSceneMode.Additive)
				return; // a game's background scene, not a module switch
			IsLoadingNextModule = false;
			GInput.inputEnabled = true; // a level's abort and the selector's exit turn input off until the next module
			CurrentSceneName = ParseSceneName(scene.name);
			if (SceneStartedEvent != null)
				SceneStartedEvent(scene.name);
		}

		static SceneName ParseSceneName(string name)
		{
			SceneName scene;
			// Enum.TryParse is case-sensitive, so a scene name that is not a SceneName member
			// exactly gives SceneName.Unknown.
			return Enum.TryParse(name, out scene) ? scene : SceneName.Unknown;
		}

		protected virtual void OnApplicationQuit()
		{
			// Quit listeners run first, then pending important sends are waited for, and only then
			// is Exited set.
			if (QuitEvent != null)
				QuitEvent();
			GraphoServerConnection.WaitForImportantSendsToComplete();
			Exited = true;
		}

		protected virtual void OnDestroy()
		{
			// The duplicate destroyed in Awake must not unsubscribe or clear the root that is
			// kept.
			if (Instance != this)
				return;
			SceneManager.sceneLoaded -= SceneLoaded;
			Instance = null;
		}
	}
}
