// Stand-in for the Unity engine: AndroidJavaClass/AndroidJavaObject, as on a device whose only Java classes are Unity's player
// and Google Play services' AdvertisingIdClient (a fixed advertising id): the currentActivity answers every call with the
// default value; any other class, field or static method is not found.
using System;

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
		readonly string className;

		public AndroidJavaObject(string className, params object[] args)
		{
			if (className != UnityPlayerClass && className != "android.app.Activity" && !className.StartsWith(AdvertisingIdClass))
				throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
			this.className = className;
		}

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
			throw new AndroidJavaException("java.lang.NoSuchMethodError: " + methodName);
		}

		public T Call<T>(string methodName, params object[] args)
		{
			if (className == UnityPlayerClass)
				throw new AndroidJavaException("java.lang.NoSuchMethodError: " + methodName);
			if (className == AdvertisingIdClass + "$Info" && methodName == "getId")
				return (T)(object)AdvertisingId;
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
