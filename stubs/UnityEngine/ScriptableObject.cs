// Stand-in for the Unity engine: UnityEngine.ScriptableObject, the base of data kept as assets (none are kept here).
namespace UnityEngine
{
	public class ScriptableObject : Object
	{
	}
}
