// Stand-in for UnityEngine's Debug log (engine not rebuilt): writes to the console and raises Application.logMessageReceived.
using System;

namespace UnityEngine
{
	public enum LogType { Error, Assert, Warning, Log, Exception }

	public static class Debug
	{
		public static void Log(object message) => Write(LogType.Log, message, null);
		/// <summary>
		/// The context object is ignored here, unlike Unity, which links the message to that object
		/// so the editor can highlight it when the message is selected.
		/// </summary>
		public static void Log(object message, Object context) => Write(LogType.Log, message, null);
		public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args), null);
		public static void LogWarning(object message) => Write(LogType.Warning, message, null);
		public static void LogWarning(object message, Object context) => Write(LogType.Warning, message, null);
		public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args), null);
		public static void LogError(object message) => Write(LogType.Error, message, null);
		public static void LogError(object message, Object context) => Write(LogType.Error, message, null);
		public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args), null);
		public static void LogException(Exception exception) => Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace);
		public static void LogException(Exception exception, Object context) => LogException(exception);

		static void Write(LogType type, object message, string stackTrace)
		{
			string text = message?.ToString() ?? "Null";
			if (Application.logToConsole)
			{
				string prefix = type == LogType.Log ? "" : "[" + type + "] ";
				Console.Error.WriteLine(prefix + text + (stackTrace != null ? Environment.NewLine + stackTrace : ""));
			}
			Application.RaiseLog(text, stackTrace ?? "", type);
		}
	}
}
