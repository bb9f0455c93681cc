/*
 * Serializable record of one log message: its type, time, text and stack trace.
 */
using System;

namespace QuateVia.RobotRunner
{
	[Serializable]
	public struct LogEntry
	{
		public LogType type;
		public DateTime timeStamp;
		public string message;
		public string stackTrace;
	}
}
