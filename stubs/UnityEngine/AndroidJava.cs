// Stand-in for the Unity engine: AndroidJavaClass/AndroidJavaObject, as on a device whose only Java class is Unity's player:
// its currentActivity answers every call with the default value; any other class, field or static method is not found.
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
		readonly string className;

		public AndroidJavaObject(string className, params object[] args)
		{
			if (className != UnityPlayerClass && className != "android.app.Activity")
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
			throw new AndroidJavaException("java.lang.NoSuchMethodError: " + methodName);
		}

		public T Call<T>(string methodName, params object[] args)
		{
			if (className == UnityPlayerClass)
				throw new AndroidJavaException("java.lang.NoSuchMethodError: " + methodName);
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
