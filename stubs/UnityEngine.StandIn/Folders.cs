// The stand-in's own folder settings: where Application's data paths, PlayerPrefs and Resources live.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine.StandIn
{
    public static class Folders
    {
        static string s_DataRoot;

        // Base folder of persistentDataPath, temporaryCachePath, dataPath and the PlayerPrefs file.
        // Default: $QUATEVIA_DATA, else <system temp>/QuateVia.
        public static string DataRoot
        {
            get => s_DataRoot ??= Environment.GetEnvironmentVariable("QUATEVIA_DATA") is string env && env.Length > 0 ? env : Path.Combine(Path.GetTempPath(), "QuateVia");
            set { s_DataRoot = value; PlayerPrefs.Reload(); }
        }

        // Folders searched, in order, by Resources.Load. Default: "Resources" beside the running program, then the folders listed in $QUATEVIA_RESOURCES.
        public static List<string> ResourceRoots { get; } = DefaultResourceRoots();

        static List<string> DefaultResourceRoots()
        {
            var roots = new List<string> { Path.Combine(AppContext.BaseDirectory, "Resources") };
            string env = Environment.GetEnvironmentVariable("QUATEVIA_RESOURCES");
            if (!string.IsNullOrEmpty(env)) roots.AddRange(env.Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries));
            return roots;
        }

        internal static string Sub(string name)
        {
            string p = Path.Combine(DataRoot, name);
            Directory.CreateDirectory(p);
            return p.Replace('\\', '/');
        }
    }
}
