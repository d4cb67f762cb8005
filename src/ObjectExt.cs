using System;

/// <summary>
/// Null-aware helpers for any reference (destroyed Unity objects count as null).
/// </summary>
public static class ObjectExt
{
	/// <summary>
	/// Runs the action on the receiver when it is there, and returns the receiver.
	/// </summary>
	public static T Map<T>(this T self, Action<T> action) where T : class
	{
		if (!IsNull(self))
		{
			action(self);
		}
		return self;
	}

	/// <summary>
	/// Projects the receiver, or gives the default of the result when the receiver is not there.
	/// </summary>
	public static TResult NullChain<T, TResult>(this T self, Func<T, TResult> projection) where T : class
	{
		return IsNull(self) ? default(TResult) : projection(self);
	}

	private static bool IsNull(object self)
	{
		var unityObject = self as UnityEngine.Object;
		return self == null || (unityObject is UnityEngine.Object && !unityObject);
	}
}
