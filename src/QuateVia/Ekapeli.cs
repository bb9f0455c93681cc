using System;
using System.Collections;
using System.IO;
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.ValtaNix.Localization;
using UnityEngine;

namespace QuateVia
{
	/// <summary>
	/// The game itself: the Game that the first scene holds, with the test robot, cheats,
	/// the expiry check and quitting.
	/// </summary>
	public class Ekapeli : Game
	{
		/// <summary>The Lukimat edition of the game (blue default backgrounds).</summary>
		public static bool Lukimat;

		public static bool CheatsEnabled { get; set; }

		public static Ekapeli EkapeliInstance { get { return Instance as Ekapeli; } }

		public bool testRobotActive { get; private set; }

		/// <summary>How much faster than real time the test robot plays.</summary>
		public float robotTimeScale = 1f;

		private GameLevel robotLoopLevel;

		protected override void Awake()
		{
			base.Awake();
			// Each time a scene starts, the robot may restart its loop level.
			SceneStartedEvent += RestartRobotLoopLevel;
		}

		public static void ExitGame()
		{
			Application.Quit();
		}

		public static void ExitGameDelayed(float delaySeconds, bool realTime)
		{
			// Needs the current Game to be an Ekapeli, since the coroutine runs on that instance.
			EkapeliInstance.StartCoroutine(ExitAfter(delaySeconds, realTime));
		}

		static IEnumerator ExitAfter(float delaySeconds, bool realTime)
		{
			if (realTime)
				yield return new WaitForSecondsRealtime(delaySeconds);
			else
				yield return new WaitForSeconds(delaySeconds);
			ExitGame();
		}

		/// <summary>
		/// True when this build is older than the given time: the game is then stopped with the expiry notice.
		/// </summary>
		public static bool CheckExpiration(TimeSpan expirationDuration)
		{
			// Compares local time with the build date; a build still within the duration returns
			// false with no side effects.
			if (DateTime.Now < VersionInfo.Instance.buildDate + expirationDuration)
				return false;
			SetPaused(true, PauseCause.SYSTEM);
			GUIHandler.ShowMessageDialog(null, Language.Get("versionExpired", TK.SHEET_DEFAULT), DialogType.Warning, (sender, args) => ExitGame());
			return true;
		}

		public void ToggleTestRobot()
		{
			SetTestRobotActive(!testRobotActive);
		}

		public void SetTestRobotActive(bool active)
		{
			testRobotActive = active;
			if (!active)
				robotLoopLevel = null;
			GameModule module = GameModule.FindModule();
			if (module != null)
				module.SetTestRobotActive(active);
		}

		/// <summary>The test robot plays this level again each time the game comes back to a level selector.</summary>
		public void SetRobotLevelLoop(GameLevel level)
		{
			SetTestRobotActive(true);
			robotLoopLevel = level;
		}

		void RestartRobotLoopLevel(string sceneName)
		{
			if (robotLoopLevel != null && testRobotActive && sceneName.EndsWith("LevelSelector"))
				GameHandler.Instance.StartLevel(robotLoopLevel.DeepCopy());
		}

		public void TakeScreenShots()
		{
			string folder = Path.Combine(Application.persistentDataPath, "screenshots");
			Directory.CreateDirectory(folder);
			// Names have one-second resolution, so two screenshots in the same second share a
			// file.
			Application.CaptureScreenshot(Path.Combine(folder, DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".png"));
		}

		public bool InternetReachable()
		{
			return Application.internetReachability != NetworkReachability.NotReachable;
		}

		public void DiskSpaceWarning()
		{
			GUIHandler.ShowMessageDialog(null, Language.Get("diskSpaceLow", TK.SHEET_DEFAULT), DialogType.Warning);
		}
	}
}
