// Stand-in for the Unity engine: UnityEngine.CrashLog.CrashReporting (no crash service: reports stay local).
namespace UnityEngine.CrashLog
{
	public static class CrashReporting
	{
		public static void Init(string cloudProjectId, string appVersion, string userId) => Debug.Log("CrashReporting: " + cloudProjectId + " " + appVersion + " " + userId);
	}
}
