using System;
using System.IO;
using UnityEngine;

namespace MiroRix.Utils
{
	/// <summary>
	/// Keeps the session's log file (attached to bug reports). Entries are appended through
	/// ManualLog; a game's end starts a new section.
	/// </summary>
	public class LogReporter : ResourceSingleton<LogReporter>
	{
		private const string LOG_FOLDER = "Logs";
		private const string LOG_FILE = "log.txt";

		private string logFilePath;

		public string GetLogFilePath()
		{
			if (logFilePath == null)
			{
				string folder = Path.Combine(Application.persistentDataPath, LOG_FOLDER);
				Directory.CreateDirectory(folder);
				logFilePath = Path.Combine(folder, LOG_FILE);

				// One file per session.
				File.WriteAllText(logFilePath, "Log started " + DateTime.UtcNow.ToString("u") + "\n");
			}

			return logFilePath;
		}

		public void ManualLog(string condition, string stackTrace, LogType type)
		{
			try
			{
				File.AppendAllText(GetLogFilePath(), "[" + type + "] " + condition + "\n" + stackTrace + "\n");
			}
			catch (IOException)
			{
				// The log is best effort; a locked file must not break the caller.
			}
		}

		public void UnInitGame()
		{
			ManualLog("---- Game ended ----", "", LogType.Log);
		}
	}
}
