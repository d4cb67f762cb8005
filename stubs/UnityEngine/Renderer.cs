// Stand-in for the Unity engine: Renderer, MeshRenderer, SpriteRenderer, MeshFilter and Mesh. Nothing is drawn: the bounds are
// a blank placeholder of the object's view size (1x1 world unit by default) times its scale.
namespace UnityEngine
{
	public class Renderer : Component
	{
		Material instance;

		public bool enabled { get; set; } = true;
		public int sortingOrder { get; set; }
		public string sortingLayerName { get; set; } = "Default";
		public Material material => instance ?? (instance = new Material());

		public Bounds bounds
		{
			get
			{
				var scale = transform.lossyScale;
				var size = gameObject.viewSize;
				return new Bounds(transform.position, new Vector3(Mathf.Abs(size.x * scale.x), Mathf.Abs(size.y * scale.y), 0));
			}
		}
	}

	public class MeshRenderer : Renderer { }

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
	}

	public class Mesh : Object
	{
		public Vector3[] vertices { get; set; }
		public Vector2[] uv { get; set; }
		public int[] triangles { get; set; }
		public Bounds bounds { get; set; }
	}

	public class MeshFilter : Component
	{
		Mesh mesh;

		public Mesh sharedMesh
		{
			get { return mesh ?? new Mesh { bounds = new Bounds(Vector3.zero, new Vector3(gameObject.viewSize.x, gameObject.viewSize.y, 0)) }; }
			set { mesh = value; }
		}
	}
}
