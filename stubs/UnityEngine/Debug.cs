// Stand-in for the Unity engine: UnityEngine.Debug and StackTraceUtility, writing to the console (and to Application.logMessageReceived).
using System;

namespace UnityEngine
{
	public static class Debug
	{
		/// <summary>
		/// Always true here; in Unity it is false in a player built without the development build
		/// option.
		/// </summary>
		public static bool isDebugBuild => true;

		public static void Log(object message) => Write(LogType.Log, message, null);
		public static void LogWarning(object message) => Write(LogType.Warning, message, null);
		public static void LogWarning(object message, Object context) => Write(LogType.Warning, message, null);
		public static void LogError(object message) => Write(LogType.Error, message, null);
		public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args), null);
		public static void LogException(Exception exception) => Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace);

		static void Write(LogType type, object message, string stackTrace)
		{
			string condition = message?.ToString() ?? "Null";
			Console.WriteLine(type == LogType.Log ? condition : type + ": " + condition + (stackTrace == null ? "" : "\n" + stackTrace));
			Application.ReportLog(condition, stackTrace ?? (type == LogType.Log ? "" : StackTraceUtility.ExtractStackTrace()), type);
		}
	}

	public static class StackTraceUtility
	{
		public static string ExtractStackTrace() => new System.Diagnostics.StackTrace(1, true).ToString();
	}
}
