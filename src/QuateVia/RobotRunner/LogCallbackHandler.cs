using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.RobotRunner
{
	/// <summary>
	/// Hands each message of Unity's log to every registered callback, with the log type as a RobotRunner LogType
	/// (same order of values).
	/// </summary>
	public static class LogCallbackHandler
	{
		public delegate void LogCallback(string logString, string stackTrace, LogType type);

		private static readonly List<LogCallback> callbacks = new List<LogCallback>();

		public static void RegisterLogCallback(LogCallback callback)
		{
			lock (callbacks)
			{
				if (callbacks.Contains(callback))
					return;
				// Unity's log is hooked only while at least one callback is registered.
				// Registering the same callback twice is ignored.
				if (callbacks.Count == 0)
					Application.logMessageReceived += HandleLog;
				callbacks.Add(callback);
			}
		}

		public static void UnregisterLogCallback(LogCallback callback)
		{
			lock (callbacks)
			{
				if (callbacks.Remove(callback) && callbacks.Count == 0)
					Application.logMessageReceived -= HandleLog;
			}
		}

		private static void HandleLog(string logString, string stackTrace, UnityEngine.LogType type)
		{
			LogCallback[] current;
			lock (callbacks)
			{
				// A copy is called outside the lock, so a callback may register or unregister
				// without deadlock and without changing the list during the loop.
				current = callbacks.ToArray();
			}
			foreach (LogCallback callback in current)
				callback(logString, stackTrace, (LogType)type);
		}
	}
}
