// Stand-in for UnityEngine's Screen, Resolution, Cursor, QualitySettings and SystemInfo: settable display facts (default 1280x720 at 96 dpi) and facts of the real machine.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }

    public static class Screen
    {
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
        public static float dpi { get; set; } = 96f;
        public static bool fullScreen { get; set; }
        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
        /// <summary>
        /// The list is fixed here; Unity returns the modes the connected display actually supports.
        /// </summary>
        public static Resolution[] resolutions => new[] { (800, 600), (1024, 768), (1280, 720), (1366, 768), (1600, 900), (1920, 1080) }
            .Select(r => new Resolution { width = r.Item1, height = r.Item2, refreshRate = 60 }).ToArray();

        // Resizes the screen: overlay canvases are re-laid over it and UI behaviours hear OnRectTransformDimensionsChange.
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            bool changed = width != Screen.width || height != Screen.height;
            Screen.width = width; Screen.height = height; fullScreen = fullscreen;
            if (!changed) return;
            foreach (Canvas c in Object.FindObjectsOfType<Canvas>()) c.renderMode = c.renderMode;
            World.Broadcast("OnRectTransformDimensionsChange", b => b.m_Awoken && b.enabled && b.transform is RectTransform);
        }
        /// <summary>
        /// The preferred refresh rate is ignored here, while Unity passes it on to the display
        /// mode.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate) => SetResolution(width, height, fullscreen);
    }

    public enum CursorMode { Auto = 0, ForceSoftware = 1 }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        internal static Texture2D s_Texture;
        /// <summary>
        /// Only the texture is kept, and the hotspot and cursor mode are ignored; Unity uses both
        /// when it draws the cursor.
        /// </summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { s_Texture = texture; }
    }

    public static class QualitySettings
    {
        static int s_Level = 5;
        public static string[] names { get; } = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        public static int GetQualityLevel() => s_Level;
        public static void SetQualityLevel(int index) => SetQualityLevel(index, true);
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) => s_Level = Math.Max(0, Math.Min(index, names.Length - 1));
    }

    public static class SystemInfo
    {
        public static string deviceName => Environment.MachineName;
        public static string deviceModel => System.Runtime.InteropServices.RuntimeInformation.OSArchitecture + " PC";
        public static string operatingSystem => System.Runtime.InteropServices.RuntimeInformation.OSDescription;
        public static string processorType => ReadCpuName() ?? System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString();
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        /// <summary>
        /// The graphics name and memory are fixed values here, while Unity reports the GPU it is
        /// running on.
        /// </summary>
        public static string graphicsDeviceName => "Null Device";
        public static int graphicsMemorySize => 0;

        static string ReadCpuName()
        {
            try
            {
                if (!File.Exists("/proc/cpuinfo")) return null;
                string line = File.ReadLines("/proc/cpuinfo").FirstOrDefault(l => l.StartsWith("model name"));
                return line?.Substring(line.IndexOf(':') + 1).Trim();
            }
            catch { return null; }
        }
    }
}
