/*
 * Runs an automated play session in batch-mode editor runs and turns its outcome into a JSON
 * report and a process exit code. RobotBatchRunner sets up the run in Start and captures log
 * output through LogHandler into a bounded queue. The run ends through Exit, which is reached from
 * an unfiltered error or exception or from the watchdog timeout. Exit fills in the shared static
 * RobotReport, writes it with RobotReport.Serialize under the cache path chosen in Awake, and
 * schedules the application to quit. RobotReportJSONSerializer maps a report to and from
 * JSONObject, storing times as tick strings, and RobotReport.ToHTML renders one for reading.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Reflection;
using System.IO;
using System.Text;
using System.Net;
using Debug = UnityEngine.Debug;
using LogType = UnityEngine.LogType;

namespace QuateVia.RobotRunner {
public class RobotBatchRunner : MonoBehaviour {

	/// <summary>
	/// Upper bound on how many log entries the report keeps; older ones are dropped first.
	/// </summary>
	private const int LOG_ENTRY_QUEUE_SIZE = 10;
	private const string REPORT_DIRECTORY_NAME = "report_cache";
	public const string SERIALIZED_REPORT_FILE_EXTENSION = ".json";
	/// <summary>
	/// Watchdog timeout in seconds: 60 × 60 = 3600, one hour.
	/// </summary>
	private const float maxPlayingTime = 60*60f;

	private static Queue<LogEntry> lastLogEntries = new Queue<LogEntry>(LOG_ENTRY_QUEUE_SIZE);  // Keeps the latest log entries saved.

	/// <summary>
	/// Shared by the static Exit and LogHandler; created in Start and null until a run begins.
	/// </summary>
	private static RobotReport currentReport = null;
	
	private static string reportExportPath = string.Empty;

	/// <summary>
	/// Set once a run starts so later Start calls on any instance do not begin another run.
	/// </summary>
	public static bool isRunning = false;

	/// <summary>
	/// Makes Exit do its work at most once, and keeps Start from beginning a new run after an exit.
	/// </summary>
	private static bool exitRequested = false;

	/// <summary>
	/// Exact message texts that are logged as errors but must not fail the run; LogHandler compares
	/// the whole string.
	/// </summary>
	private static readonly HashSet<string> filterList = new HashSet<string>() {
		"Asynchronous Background loading is only supported in Unity Pro.\nPlease use Application.LoadLevel or Application.LoadLevelAdditive instead.",
	};

	void Awake () {
		// The path is static, so only the first instance computes it and creates the directory.
		if (string.IsNullOrEmpty(reportExportPath)) {
			var tempDir = Application.temporaryCachePath;
			var systemParentDir = Path.Combine(tempDir, "temp");
			// Reports go to <temporaryCachePath>/temp/report_cache.
			reportExportPath = Path.Combine(systemParentDir, REPORT_DIRECTORY_NAME);
			Debug.Log("Robot report will be saved to: " + reportExportPath);

			var reportFileDir = new DirectoryInfo(reportExportPath);
			if (!reportFileDir.Exists) {
				reportFileDir.Create();
			}
		}
	}

	void Start () {
		bool isInBatchMode = IsBatchMode();
		// A run only starts inside the editor, in batch mode, and only when none has started or
		// ended yet.
		if (Application.isEditor && isInBatchMode && !isRunning && !exitRequested) {
			isRunning = true;
			// dataPath ends in the Assets folder, so the segment before it is the project folder
			// name; for ".../MyGame/Assets" that is "MyGame".
			var projectPathFolders = Application.dataPath.Split('/');
			var projectName = projectPathFolders[projectPathFolders.Length - 2];
			currentReport = new RobotReport {
				startTime = DateTime.Now,
				projectPath = Application.dataPath,
				projectName = projectName,
				runTime = new TimeSpan(0, 0, (int) Time.realtimeSinceStartup)
			};
			GameObjectExtensions.alwaysVisibleToPlayer = true;
			LogCallbackHandler.RegisterLogCallback(LogHandler);
			ErrorLog.sendInEditor = true;
			ErrorLog.notifyDevelopersOfErrors = true;
			if (Ekapeli.EkapeliInstance.testRobotActive) {
				Ekapeli.EkapeliInstance.ToggleTestRobot();
			}

			Watchdog watchdog = Game.PersistentObject.AddOrGetComponent<Watchdog>();
			watchdog.name = "Global Watchdog";
			watchdog.timeoutValue = maxPlayingTime;
			// Reaching the timeout ends the run with success = true, so a session that simply
			// plays for an hour passes.
			watchdog.WatchdogTimeoutListeners += HandleWatchdogTimeout;
		}
	}

	private void HandleWatchdogTimeout(Watchdog watchdog)
	{
		Exit(true);
	}

	static bool IsBatchMode() {
		// UnityEditor is looked up by reflection because it is only loaded in the editor; when the
		// type is not found the method returns false.
		Type unityEditorInternal = Type.GetType("UnityEditorInternal.InternalEditorUtility, UnityEditor, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null", false);
		if (unityEditorInternal == null) return false;
		PropertyInfo isBatchMode = unityEditorInternal.GetProperty("inBatchMode");
		return (bool) isBatchMode.GetValue(null, null);
	}
	
	public static void Exit(bool success) {
		if (!exitRequested) {
			// Set first so any later call, from the watchdog or another error, does nothing.
			exitRequested = true;
			// Unregistering stops log output produced during shutdown from reaching LogHandler.
			LogCallbackHandler.UnregisterLogCallback(LogHandler);
			if (!success) {
				ErrorLog.LogError("RobotRunner failed!");
			}

			currentReport.succeeded = success;
			currentReport.endTime = DateTime.Now;
			currentReport.runTime = new TimeSpan(0, 0, (int) Time.realtimeSinceStartup);

			// Copies the queue so the report holds a snapshot of at most the last ten entries.
			currentReport.logEntries = new List<LogEntry>(lastLogEntries);
			SaveSerializedReportTo(currentReport, reportExportPath);
			
			// Exit code 0 for success and 1 for failure; exitAlsoEditor is set and the game exit
			// is scheduled five seconds later.
			ApplicationExit.exitCode = success ? 0 : 1;
            ApplicationExit.exitAlsoEditor = true;
			Ekapeli.ExitGameDelayed(5.0f, true);
		}
	}

	private static void SaveSerializedReportTo(RobotReport report, string targetDirectoryPath) {
		// Skips writing when there is no report or no target directory.
		if (report != null && !string.IsNullOrEmpty(targetDirectoryPath)) {
			// The file is named after the project, e.g. "MyGame.json"; a null name gives just
			// ".json".
			string reportFilename = (report.projectName ?? string.Empty) + SERIALIZED_REPORT_FILE_EXTENSION;
			currentReport.Serialize(Path.Combine(targetDirectoryPath, reportFilename));
		}	
	}
	
	/// <summary>
	/// Registered as the log callback while a run is active; every message is recorded first, then
	/// errors may end the run.
	/// </summary>
	public static void LogHandler(string logString, string stackTrace, LogType type) {
		LogEntry logEntry = new LogEntry
		{
			type = type,
			message = logString,
			stackTrace = stackTrace,
			timeStamp = DateTime.Now
		};
		AddLogEntry(logEntry);
		// Only Error and Exception types end the run, and only when the message is not in
		// filterList; warnings and asserts are only recorded.
		if ((type == LogType.Exception || type == LogType.Error) && !filterList.Contains(logString)) {
			Exit(false);
			// Logged after Exit has already unregistered this handler, so this message is not seen
			// by it.
			ErrorLog.LogInfo("About to exit the application due an error.");
		}		
	}

	public static void AddLogEntry(LogEntry logEntry) {
		// Drops the oldest entries until there is room, so the 11th entry pushes out the 1st.
		while (lastLogEntries.Count >= LOG_ENTRY_QUEUE_SIZE) {
			lastLogEntries.Dequeue();
		}
		lastLogEntries.Enqueue(logEntry);
	}
}

[Serializable]
public class RobotReport {
	public bool succeeded = false;
	public DateTime startTime;
	public DateTime endTime;
	public TimeSpan runTime;
	public string projectPath;
	public string projectName;
	public List<LogEntry> logEntries;

	/// <summary>
	/// Returns the report as UTF-8 bytes of the JSON text built by RobotReportJSONSerializer.
	/// </summary>
	public byte[] Serialize() {
		JSONObject jsonReport = RobotReportJSONSerializer.Serialize(this);
		var jsonString = jsonReport.ToString(true);

		return Encoding.UTF8.GetBytes(jsonString);
	}

	public void Serialize(string filePath) {
		FileInfo exportFile = new FileInfo(filePath);
		// Any existing report at the path is deleted first so the new file replaces it.
		if (exportFile.Exists) {
			exportFile.Delete();
		}

		byte[] byteBuffer = Serialize();
		using (MemoryStream memoryStream = new MemoryStream(byteBuffer, 0, byteBuffer.Length)) {
			Debug.Log("Serializigin robot report \"" + projectName + "\" to " + exportFile.FullName);
			using (FileStream fileStream = exportFile.Create()) {
				memoryStream.Seek(0, SeekOrigin.Begin);
				CopyStream(memoryStream, fileStream);	
			}
		}
	}

	/// <summary>
	/// Builds an HTML fragment: a heading with name and result, a paragraph with path and times,
	/// and one table row per log entry. Name, path, message and stack trace are HTML-encoded; times
	/// and type are appended in their default string form. A null logEntries gives an empty table.
	/// </summary>
	public string ToHTML() {
		StringBuilder html = new StringBuilder();
		html.Append("<h2>").Append(WebUtility.HtmlEncode(projectName)).Append(succeeded ? " succeeded" : " FAILED").Append("</h2>\n");
		html.Append("<p>").Append(WebUtility.HtmlEncode(projectPath)).Append("<br/>Started ").Append(startTime).Append(", ended ").Append(endTime).Append(", run time ").Append(runTime).Append("</p>\n");
		html.Append("<table>\n");
		if (logEntries != null) {
			foreach (var entry in logEntries) {
				html.Append("<tr><td>").Append(entry.timeStamp).Append("</td><td>").Append(entry.type).Append("</td><td><pre>")
					.Append(WebUtility.HtmlEncode(entry.message)).Append("\n").Append(WebUtility.HtmlEncode(entry.stackTrace)).Append("</pre></td></tr>\n");
			}
		}
		html.Append("</table>");
		return html.ToString();
	}

	/// <summary>
	/// Copies in 32 KB chunks until Read returns 0.
	/// </summary>
	public static void CopyStream(System.IO.Stream input, System.IO.Stream output) {
		byte[] buffer = new byte[32768];
		int bytesRead;
		while ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0) {
			   output.Write(buffer, 0, bytesRead);
		}
	}

	/// <summary>
	/// Returns null when the file does not exist; the outcome is logged either way.
	/// </summary>
	public static RobotReport Deserialize(string path) {
		FileInfo importFile = new FileInfo(path);
		RobotReport deserializedReport = null;
		if (importFile.Exists) {
			using (StreamReader reader = new StreamReader(importFile.OpenRead(), Encoding.UTF8)) {
				var jsonString = reader.ReadToEnd();
				reader.Close();
				var jsonReport = new JSONObject(jsonString);
				deserializedReport = RobotReportJSONSerializer.Deserialize(jsonReport);
			}
		}

		Debug.Log("Deserializigin robot report from " + importFile.FullName + (deserializedReport != null ? " succeeded" : " failed"));
		return deserializedReport;
	}
}

public static class RobotReportJSONSerializer {
	/// <summary>
	/// DateTime and TimeSpan values are written as their tick count in a string, and the log type
	/// as its integer value; a 90-second run time becomes "900000000".
	/// </summary>
	public static JSONObject Serialize(RobotReport report) {
		JSONObject jsonRoot = new JSONObject(JSONObject.Type.OBJECT);
		jsonRoot.AddField("succeeded", report.succeeded);

		jsonRoot.AddField("startTime", report.startTime.Ticks.ToString());
		jsonRoot.AddField("endTime", report.endTime.Ticks.ToString());
		jsonRoot.AddField("runTime", report.runTime.Ticks.ToString());
		jsonRoot.AddField("projectPath", report.projectPath);
		jsonRoot.AddField("projectName", report.projectName);

		JSONObject logEntryJsonArray = new JSONObject(JSONObject.Type.ARRAY);
		foreach (var entry in report.logEntries) {
			JSONObject jsonEntry = new JSONObject(JSONObject.Type.OBJECT);
			jsonEntry.AddField("type", (int)entry.type);
			jsonEntry.AddField("timeStamp", entry.timeStamp.Ticks.ToString());
			jsonEntry.AddField("message", entry.message);
			jsonEntry.AddField("stackTrace", entry.stackTrace);
			logEntryJsonArray.Add(jsonEntry);
		}
		jsonRoot.AddField("logEntries", logEntryJsonArray);

		return jsonRoot;
	}

	/// <summary>
	/// Reads a string field, parses it as a long and builds T through its constructor taking one
	/// long, which DateTime and TimeSpan both have. If the field is missing or not a number, target
	/// is left unchanged and false is returned.
	/// </summary>
	private static bool GetFromLongField<T>(JSONObject jsonObject, ref T target, string fieldName) where T : new() {
		string longStr = null;
		
		if (jsonObject.GetField(ref longStr, fieldName)) {

			long longValue = 0;
			if (Int64.TryParse(longStr, out longValue)) {

				target = (T) Activator.CreateInstance(typeof(T), new object[]{longValue});
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Rebuilds a report from the JSON written by Serialize; scalar fields that are missing keep
	/// their defaults.
	/// </summary>
	public static RobotReport Deserialize(JSONObject jsonReport) {
		RobotReport report = new RobotReport();
		jsonReport.GetField(ref report.succeeded, "succeeded");
		jsonReport.GetField(ref report.projectPath, "projectPath");
		jsonReport.GetField(ref report.projectName, "projectName");
	
		GetFromLongField<DateTime>(jsonReport, ref report.startTime, "startTime");
		GetFromLongField<DateTime>(jsonReport, ref report.endTime, "endTime");
		GetFromLongField<TimeSpan>(jsonReport, ref report.runTime, "runTime");
		
		var logEntryJsonArray = jsonReport.GetField("logEntries");
		report.logEntries = new List<LogEntry>(logEntryJsonArray.Count);
		foreach (var jsonEntry in logEntryJsonArray.list) {
			LogEntry entry = new LogEntry();
			jsonEntry.GetField(ref entry.message, "message");
			jsonEntry.GetField(ref entry.stackTrace, "stackTrace");
			GetFromLongField<DateTime>(jsonEntry, ref entry.timeStamp, "timeStamp");

			int fieldInt = 0;
			jsonEntry.GetField(ref fieldInt, "type");
			// The integer written by Serialize is cast back to LogType.
			entry.type = (LogType)fieldInt;
			report.logEntries.Add(entry);
		}

		return report;
	}
}
}
