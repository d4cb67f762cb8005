// Stand-in for the Unity engine: Material (keeps its texture; nothing is drawn).
namespace UnityEngine
{
	public class Material : Object
	{
		public Texture mainTexture { get; set; }
	}
}
