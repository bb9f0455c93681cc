using System;
using UnityEngine;

namespace QuateVia
{
	/// <summary>
	/// The exit code the application ends with. When the application quits, exitCode becomes the process's exit code;
	/// in the editor, exitAlsoEditor makes the quit end the editor process too.
	/// </summary>
	public static class ApplicationExit
	{
		public static int exitCode;
		public static bool exitAlsoEditor;

		static ApplicationExit()
		{
			// A static constructor runs only on first use of the class, so quitting is hooked only
			// once a field has been set or read.
			Application.quitting += OnQuitting;
		}

		private static void OnQuitting()
		{
			Environment.ExitCode = exitCode;
			if (exitAlsoEditor && Application.isEditor)
				Environment.Exit(exitCode);
		}
	}
}
