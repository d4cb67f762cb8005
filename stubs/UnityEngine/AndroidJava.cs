// Stand-in for the Unity engine: AndroidJavaClass/AndroidJavaObject, as on a device whose only Java classes are Unity's player,
// Android's Intent and TelephonyManager (a SIM of the United States) and Google Play services' AdvertisingIdClient (a fixed
// advertising id): an intent keeps its action and extras, and createChooser wraps it in a chooser intent; the currentActivity
// records the intents it is asked to start, gives the phone service and answers every other call with the default value; any
// other class, field or static method is not found.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class AndroidJavaException : Exception
	{
		public AndroidJavaException(string message) : base(message) { }
	}

	public class AndroidJavaObject
	{
		const string UnityPlayerClass = "com.unity3d.player.UnityPlayer";
		const string AdvertisingIdClass = "com.google.android.gms.ads.identifier.AdvertisingIdClient";
		const string AdvertisingId = "00000000-0000-4000-8000-000000000001";
		const string IntentClass = "android.content.Intent";
		const string TelephonyManagerClass = "android.telephony.TelephonyManager";
		const string SimCountryIso = "us";
		readonly string className;

		public AndroidJavaObject(string className, params object[] args)
		{
			if (className != UnityPlayerClass && className != "android.app.Activity" && className != IntentClass && className != TelephonyManagerClass
				&& !className.StartsWith(AdvertisingIdClass))
				throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
			this.className = className;
			if (className == IntentClass && args.Length > 0)
				Action = (string)args[0];
		}

		// The intents the game asked the device to start, in order (a share: its chooser).
		public static List<AndroidJavaObject> StartedActivities { get; } = new List<AndroidJavaObject>();

		// An intent's action and extras (a chooser's: android.intent.extra.INTENT and android.intent.extra.TITLE).
		public string Action { get; }
		public Dictionary<string, object> Extras { get; } = new Dictionary<string, object>();

		public T GetStatic<T>(string fieldName)
		{
			if (className == UnityPlayerClass && fieldName == "currentActivity")
				return (T)(object)new AndroidJavaObject("android.app.Activity");
			throw new AndroidJavaException("java.lang.NoSuchFieldError: " + fieldName);
		}

		public T CallStatic<T>(string methodName, params object[] args)
		{
			if (className == AdvertisingIdClass && methodName == "getAdvertisingIdInfo")
				return (T)(object)new AndroidJavaObject(AdvertisingIdClass + "$Info");
			if (className == IntentClass && methodName == "createChooser")
			{
				var chooser = new AndroidJavaObject(IntentClass, "android.intent.action.CHOOSER");
				chooser.Extras["android.intent.extra.INTENT"] = args[0];
				chooser.Extras["android.intent.extra.TITLE"] = args[1];
				return (T)(object)chooser;
			}
			throw new AndroidJavaException("java.lang.NoSuchMethodError: " + methodName);
		}

		public T Call<T>(string methodName, params object[] args)
		{
			if (className == UnityPlayerClass)
				throw new AndroidJavaException("java.lang.NoSuchMethodError: " + methodName);
			if (className == AdvertisingIdClass + "$Info" && methodName == "getId")
				return (T)(object)AdvertisingId;
			if (className == IntentClass)
			{
				if (methodName == "putExtra")
					Extras[(string)args[0]] = args[1];
				return (T)(object)this;
			}
			if (className == TelephonyManagerClass && methodName == "getSimCountryIso")
				return (T)(object)SimCountryIso;
			if (methodName == "getSystemService" && (string)args[0] == "phone")
				return (T)(object)new AndroidJavaObject(TelephonyManagerClass);
			if (methodName == "startActivity")
				StartedActivities.Add((AndroidJavaObject)args[0]);
			return default(T);
		}

		public void Call(string methodName, params object[] args)
		{
			Call<object>(methodName, args);
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}
