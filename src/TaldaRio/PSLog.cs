/*
 * Category-filtered logging front end over UnityEngine.Debug. A caller first picks a severity and
 * category through a selector such as L or E. The selector returns the matching Unity log delegate
 * or a no-op, and records the choice in static fields. A Format overload then builds the message,
 * reading those fields to add the category prefix and, for fatal entries, to log an exception as
 * well. Debug and Log entries pass only for enabled categories, which are the keys of
 * logCategories and are filled from project settings by InitCategories. Enum categories become
 * cached strings through ToLogHash before any lookup.
 */
using TaldaRio.Extensions;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace TaldaRio
{
	// Log Category
	public abstract class LogCatProvider : ILogCatProvider
	{
		public abstract System.Type GetCategories();
		/// <summary>
		/// Returns false for every category unless a subclass overrides it.
		/// </summary>
		public virtual bool IsDefaultEnabled(Enum category) { return false; }
	}

	/// <summary>
	/// Serializable settings entry for one category. Equals and GetHashCode use only Category, so
	/// two items with the same Category but different Enabled or FriendlyName count as equal in
	/// sets and dictionaries.
	/// </summary>
	[Serializable]
	public class LogCatItem : ICopyable<LogCatItem>
	{
		public bool Enabled;
		public string Category;
		public string FriendlyName;

		public LogCatItem(bool enabled, string category, string friendlyName)
		{
			this.Enabled = enabled;
			this.Category = category;
			this.FriendlyName = friendlyName;
		}

		public override bool Equals(object obj)
		{
			LogCatItem objLogCat = obj as LogCatItem;
			return objLogCat != null && this.Category.Equals(objLogCat.Category);
		}

		public override int GetHashCode()
		{
			return Category.GetHashCode();
		}

		public LogCatItem GenerateCopy()
		{
			return new LogCatItem(Enabled, Category.Copy(), FriendlyName.Copy());
		}
	}

	public static class PSLog
	{
		public delegate void DebugLogger(string message);

		public enum ELogType {
			Debug,
			Log,
			Warn,
			Error,
			Fatal
		}

		/// <summary>
		/// Returned by the selectors when nothing should be written; it discards whatever it is
		/// given.
		/// </summary>
		static DebugLogger noop = logNoop;
		static Dictionary<ELogType, DebugLogger> loggermap = new Dictionary<ELogType, DebugLogger> { 
			{ELogType.Debug, UnityEngine.Debug.Log}, {ELogType.Log, UnityEngine.Debug.Log}, {ELogType.Warn, UnityEngine.Debug.LogWarning}, {ELogType.Error, UnityEngine.Debug.LogError}, {ELogType.Fatal, UnityEngine.Debug.LogError}
		};

		static Dictionary<string, bool> logCategories = new Dictionary<string, bool>();

		static GameClient cachedGameClient;

		/// <summary>
		/// enumLUT maps an enum's combined hash to its category string. hashReadableName maps that
		/// string to the readable name used in the message prefix.
		/// </summary>
		static Dictionary<int, string> enumLUT = new Dictionary<int, string>();
		static Dictionary<string, string> hashReadableName = new Dictionary<string, string>();
		static HashSet<string> alwaysEnabledCategories = new HashSet<string>();

		/// <summary>
		/// Set by each call to the private Log selector and read by the next Format call. All
		/// callers share these fields, so no other selection may come between a selector call and
		/// its Format call. fatalException is set only by Fatal.
		/// </summary>
		static bool willLog = false;
		static bool willBeFatal = false;
		static Exception fatalException = null;
		static string nextLogCat = null;
		public static string ToLogHash(Enum logCat)
		{
			string logCatString;
			// Mixing in the type's hash gives values with the same number in different enum types
			// different keys, unless the hashes happen to collide.
			int enumHash = logCat.GetHashCode() ^ logCat.GetType().GetHashCode();
			// On first sight of a value, both Name forms are computed and cached; later calls are
			// a single dictionary lookup.
			if (!enumLUT.TryGetValue(enumHash, out logCatString))
			{
				logCatString = logCat.Name(true, true);
				enumLUT[enumHash] = logCatString;
				hashReadableName[logCatString] = logCat.Name(false, false);
			}
			return logCatString;
		}
		#region init

		/// <summary>
		/// Rebuilds the enabled set from scratch. A category enabled earlier through EnableLogCat
		/// is dropped unless the project's log settings list it and AdminLogMenu.IsEnabledPref
		/// accepts it. Null settings leave the set empty.
		/// </summary>
		public static void InitCategories()
		{
			logCategories.Clear();

			ProjectSettings.LogSettingsEntry logSettings = BaseSettings<ProjectSettings>.GetInstance().GameSettings.LogSettings;
			if (logSettings != null)
			{
				foreach (var logCatItem in logSettings.LogCategories)
				{
					if (AdminLogMenu.IsEnabledPref(logCatItem)) {
						// The Category string is used as is. For enum-based checks to find it, it
						// must equal what ToLogHash returns for that enum value.
						EnableLogCat(logCatItem.Category);
					}
				}
			}
		}
		#endregion
		#region helpers
		static bool IsAdmin()
		{
			// Retries GameClient.Instance on each call until it returns non-null, then keeps that
			// instance.
			if (cachedGameClient == null) { cachedGameClient = GameClient.Instance; }
			return cachedGameClient != null && cachedGameClient.IsPlayerAdmin();
		}

		static string FormatInternal(string logCat, string message, object[] args)
		{
			logCat = GetFormatLogCat(logCat);
			// The message is formatted only when a log will be written, giving ":Net: text" or,
			// for fatal, ":FATAL:Net: text". Otherwise null is returned, and the no-op delegate
			// ignores it.
			return PostFormat( willLog ? string.Format(":{0}: {1}", willBeFatal ? string.Format("FATAL:{0}", logCat) : logCat , message.Format(args)) : null );
		}

		public static string Format(Enum logCat, string message, params object[] args)
		{
			return FormatInternal(logCat.ToString(), message, args);
		}

		public static string Format(Enum logCat, string message, System.Func<object[]> args)
		{
			// args() runs here, before FormatInternal, so the delegate is invoked even when
			// nothing will be logged.
			return FormatInternal(logCat.ToString(), message, args());
		}

		static string PostFormat(string message) {
			if ( willLog && willBeFatal ) {
				// A fatal entry is written twice: once here as a LoggedException carrying
				// fatalException, and again as an error when the caller invokes the selected
				// delegate with the returned string.
				DebugUtils.LogException( message , fatalException );
			}
			return message;
		}

		/// <summary>
		/// Picks the category shown in the prefix. An explicit one from the Enum overloads of
		/// Format wins. Otherwise it uses the category recorded by the last selector, mapped to its
		/// readable name when ToLogHash produced it. With neither, it returns null or empty, and
		/// the line reads ":: text".
		/// </summary>
		static string GetFormatLogCat(string logCat)
		{
			if (!willLog)
				return null;

			if (!string.IsNullOrEmpty(logCat))
				return logCat;

			if (string.IsNullOrEmpty(nextLogCat))
				return logCat;

			string readable;
			if (!hashReadableName.TryGetValue(nextLogCat, out readable))
				readable = nextLogCat;

			return readable;
		}

		public static string Format(string message, params object[] args)
		{
			return FormatInternal(null, message, args);
		}

		public static string Format(string message, System.Func<object[]> args)
		{
			return FormatInternal(null, message, args());
		}
		#endregion
		#region generation

		static void logNoop(string Message) { }

		private static DebugLogger Log(ELogType logType, string logCat = null, bool cond = true)
		{
			// cond is checked first, so a false condition never reaches the category check. Every
			// ELogType value appears in loggermap, so ContainsKey passes for any defined value.
			if (cond && CanLog(logType, logCat) && loggermap.ContainsKey(logType))
			{
				willLog = true;
				willBeFatal = logType == ELogType.Fatal;
				nextLogCat = logCat;
				// Debug and Log both return UnityEngine.Debug.Log, and Fatal returns LogError.
				// They differ only in filtering and in the FATAL prefix.
				return loggermap[logType];
			}
			else
			{
				willLog = false;
				willBeFatal = false;
				nextLogCat = null;
				return noop;
			}
		}

		/// <summary>
		/// Each severity has a full-name selector and a one-letter selector, each taking a string
		/// or an Enum category. The Enum forms go through ToLogHash first.
		/// </summary>
		public static DebugLogger Debug(string logCat = null, bool cond = true) { return Log(ELogType.Debug, logCat, cond); }
		public static DebugLogger Debug(Enum logCat, bool cond = true) { return Debug(ToLogHash(logCat), cond); }
		public static DebugLogger D(string logCat = null, bool cond = true) { return Debug(logCat, cond); }
		public static DebugLogger D(Enum logCat, bool cond = true) { return Debug(ToLogHash(logCat), cond); }

		/// <summary>
		/// Admin variants fold IsAdmin() into cond, so for a non-admin player every severity,
		/// including Error and Fatal, returns the no-op.
		/// </summary>
		public static DebugLogger DebugA(string logCat = null, bool cond = true) { return Debug(logCat, IsAdmin() && cond); }
		public static DebugLogger DebugA(Enum logCat, bool cond = true) { return DebugA(ToLogHash(logCat), cond); }
		public static DebugLogger DA(string logCat = null, bool cond = true) { return DebugA(logCat, cond); }
		public static DebugLogger DA(Enum logCat, bool cond = true) { return DebugA(ToLogHash(logCat), cond); }

		public static DebugLogger Log(string logCat = null, bool cond = true) { return Log(ELogType.Log, logCat, cond); }
		public static DebugLogger Log(Enum logCat, bool cond = true) { return Log(ToLogHash(logCat), cond); }
		public static DebugLogger L(string logCat = null, bool cond = true) { return Log(logCat, cond); }
		public static DebugLogger L(Enum logCat, bool cond = true) { return Log(ToLogHash(logCat), cond); }

		public static DebugLogger LogA(string logCat = null, bool cond = true) { return Log(logCat, IsAdmin() && cond); }
		public static DebugLogger LogA(Enum logCat, bool cond = true) { return LogA(ToLogHash(logCat), cond); }
		public static DebugLogger LA(string logCat = null, bool cond = true) { return LogA(logCat, cond); }
		public static DebugLogger LA(Enum logCat, bool cond = true) { return LogA(ToLogHash(logCat), cond); }

		public static DebugLogger Warn(string logCat = null, bool cond = true) { return Log(ELogType.Warn, logCat, cond); }
		public static DebugLogger Warn(Enum logCat, bool cond = true) { return Warn(ToLogHash(logCat), cond); }
		public static DebugLogger W(string logCat = null, bool cond = true) { return Warn(logCat, cond); }
		public static DebugLogger W(Enum logCat, bool cond = true) { return Warn(ToLogHash(logCat), cond); }

		public static DebugLogger WarnA(string logCat = null, bool cond = true) { return Warn(logCat, IsAdmin() && cond); }
		public static DebugLogger WarnA(Enum logCat, bool cond = true) { return WarnA(ToLogHash(logCat), cond); }
		public static DebugLogger WA(string logCat = null, bool cond = true) { return WarnA(logCat, cond); }
		public static DebugLogger WA(Enum logCat, bool cond = true) { return WarnA(ToLogHash(logCat), cond); }

		public static DebugLogger Error(string logCat = null, bool cond = true) { return Log(ELogType.Error, logCat, cond); }
		public static DebugLogger Error(Enum logCat, bool cond = true) { return Error(ToLogHash(logCat), cond); }
		public static DebugLogger E(string logCat = null, bool cond = true) { return Error(logCat, cond); }
		public static DebugLogger E(Enum logCat, bool cond = true) { return Error(ToLogHash(logCat), cond); }

		public static DebugLogger ErrorA(string logCat = null, bool cond = true) { return Error(logCat, IsAdmin() && cond); }
		public static DebugLogger ErrorA(Enum logCat, bool cond = true) { return ErrorA(ToLogHash(logCat), cond); }
		public static DebugLogger EA(string logCat = null, bool cond = true) { return ErrorA(logCat, cond); }
		public static DebugLogger EA(Enum logCat, bool cond = true) { return ErrorA(ToLogHash(logCat), cond); }

		/// <summary>
		/// fatalException is stored before selection and stays set until the next Fatal call;
		/// PostFormat attaches it to the logged exception.
		/// </summary>
		public static DebugLogger Fatal(string logCat = null, bool cond = true, Exception e = null) { fatalException = e; return Log(ELogType.Fatal, logCat, cond); }
		public static DebugLogger Fatal(Enum logCat, bool cond = true, Exception e = null) { return Fatal(ToLogHash(logCat), cond, e); }
		public static DebugLogger F(string logCat = null, bool cond = true, Exception e = null) { return Fatal(logCat, cond, e); }
		public static DebugLogger F(Enum logCat, bool cond = true, Exception e = null) { return Fatal(ToLogHash(logCat), cond, e); }

		public static DebugLogger FatalA(string logCat = null, bool cond = true, Exception e = null) { return Fatal(logCat, IsAdmin() && cond, e); }
		public static DebugLogger FatalA(Enum logCat, bool cond = true, Exception e = null) { return FatalA(ToLogHash(logCat), cond, e); }
		public static DebugLogger FA(string logCat = null, bool cond = true, Exception e = null) { return FatalA(logCat, cond, e); }
		public static DebugLogger FA(Enum logCat, bool cond = true, Exception e = null) { return FatalA(ToLogHash(logCat), cond, e); }

		/// <summary>
		/// Prefixes every split line of the current stack trace except the first and last with the
		/// category's ToString, then logs the block at Log level, so it appears only when the
		/// category is enabled. It bypasses Format, so no ":cat:" prefix is added.
		/// </summary>
		public static void StackTrace(Enum logCat)
		{
			string stackTraceString = StackTraceUtility.ExtractStackTrace();
			StringBuilder logMessage = new StringBuilder();
			string[] stackTraceStrings = stackTraceString.Split('\n');
			for (int i = 1; i < stackTraceStrings.Length - 1; ++i)
			{
				logMessage.AppendLine(string.Format("{0}: {1}", logCat.ToString(), stackTraceStrings[i]));
			}
			Log(logCat, true).Invoke(logMessage.ToString());
		}
		#endregion

		#region status

		public static bool CanLog(ELogType logType, string logCat)
		{
			// Warn, Error and Fatal always pass. Debug and Log need an enabled category, and a
			// null or empty category counts as enabled.
			return logType == ELogType.Error || logType == ELogType.Fatal || logType == ELogType.Warn || IsEnabled(logCat);
		}

		public static bool CanLog(ELogType logType, Enum logCat) { return CanLog(logType, ToLogHash(logCat)); }
		/// <summary>
		/// Only the presence of the key matters; the stored value is always true.
		/// </summary>
		public static bool IsEnabled(string logCat) { return string.IsNullOrEmpty(logCat) || logCategories.ContainsKey(logCat); }
		public static bool IsEnabled(Enum logCat) { return IsEnabled(ToLogHash(logCat)); }
		public static void EnableLogCat(string logCat)
		{
			if (!string.IsNullOrEmpty(logCat))
				logCategories[logCat] = true;
		}
		public static void EnableLogCat(Enum logCat)
		{
			EnableLogCat(ToLogHash(logCat));
		}
		public static void SuppressLogCat(string logCat)
		{
			// Removing the key turns Debug and Log entries off for this category until
			// EnableLogCat or InitCategories adds it back.
			if (!string.IsNullOrEmpty(logCat) && logCategories.ContainsKey(logCat))
				logCategories.Remove(logCat);
		}
		public static void SuppressLogCat(Enum logCat)
		{
			SuppressLogCat(ToLogHash(logCat));
		}
		#endregion
	}
}
