// Stand-in for the Unity engine: UnityEngine.Profiling.Profiler (no native memory to measure: every object reports 0 bytes).
namespace UnityEngine.Profiling
{
	public static class Profiler
	{
		public static int GetRuntimeMemorySize(Object o) => 0;
	}
}
