// Stand-in for UnityEngine's Application: data folders (under StandIn.Folders.DataRoot), platform facts, Quit, URLs and the log event.
using System;
using System.IO;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

namespace UnityEngine
{
    /// <summary>
    /// Data paths are built with Folders.Sub, isPlaying follows PlayerLoop.QuitRequested, and Quit
    /// either sets s_QuitPending for the frame loop or calls PlayerLoop.FinishQuit at once,
    /// depending on whether it is called inside a frame.
    /// </summary>
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        internal static bool s_QuitPending;

        public static event LogCallback logMessageReceived;
        public static event Action quitting;

        public static string persistentDataPath => Folders.Sub("persistent");
        public static string temporaryCachePath => Folders.Sub("cache");
        public static string dataPath => Folders.Sub("data");
        public static string streamingAssetsPath => dataPath + "/StreamingAssets";

        public static RuntimePlatform platform { get; set; } = OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
        public static bool isEditor => false;
        public static bool isMobilePlatform => platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer;
        public static bool isPlaying => !PlayerLoop.QuitRequested;
        public static string version { get; set; } = "1.0";
        public static string productName { get; set; } = "QuateVia";
        public static string companyName { get; set; } = "QuateVia";
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;

        // Quit takes effect at the end of the current frame: quitting and OnApplicationQuit are raised and the loop stops.
        public static void Quit()
        {
            Debug.Log("[application] Quit");
            if (PlayerLoop.InFrame) s_QuitPending = true;
            else PlayerLoop.FinishQuit();
        }
        /// <summary>
        /// The exit code is ignored.
        /// </summary>
        public static void Quit(int exitCode) => Quit();
        internal static void RaiseQuitting() => World.Safe(() => quitting?.Invoke());

        /// <summary>
        /// Only logged; no browser is opened, unlike Unity.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("[application] OpenURL " + url);

        // Rendering is not rebuilt, so no screenshot is written.
        public static void CaptureScreenshot(string filename) => Debug.Log("[application] CaptureScreenshot " + filename + " (not written: rendering is not rebuilt)");
        public static void CaptureScreenshot(string filename, int superSize) => CaptureScreenshot(filename);

        // Legacy level API, forwarded to SceneManager.
        public static string loadedLevelName => SceneManager.GetActiveScene().name;
        public static void LoadLevel(string name) => SceneManager.LoadScene(name, LoadSceneMode.Single);
        public static void LoadLevel(int index) => SceneManager.LoadScene(index, LoadSceneMode.Single);
        public static void LoadLevelAdditive(string name) => SceneManager.LoadScene(name, LoadSceneMode.Additive);
        public static void LoadLevelAdditive(int index) => SceneManager.LoadScene(index, LoadSceneMode.Additive);
        public static bool CanStreamedLevelBeLoaded(string levelName) { int i = -1; return SceneManager.Resolve(ref levelName, ref i); }
        public static bool CanStreamedLevelBeLoaded(int levelIndex) { string n = null; return SceneManager.Resolve(ref n, ref levelIndex); }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            try { logMessageReceived?.Invoke(condition, stackTrace, type); }
            catch (Exception e) { Console.Error.WriteLine("[exception in a log handler] " + e); }
        }

        internal static void ResetState() => s_QuitPending = false;
    }
}
