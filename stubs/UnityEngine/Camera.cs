// Stand-in for the Unity engine: UnityEngine.Camera, an orthographic camera looking down +z (nothing is drawn).
using System.Linq;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		// The first enabled camera tagged "MainCamera", as in Unity.
		public static Camera main => PlayerLoop.SceneObjects().Where(g => g.tag == "MainCamera" && g.activeInHierarchy)
			.Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);

		public float orthographicSize { get; set; } = 5;
		public float aspect => (float)Screen.width / Screen.height;
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public int cullingMask { get; set; } = -1;

		float UnitsPerPixel => orthographicSize * 2 / Screen.height;

		// Screen pixels (origin bottom left; z = distance in front of the camera) to world units.
		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			var eye = transform.position;
			return new Vector3(eye.x + (position.x - Screen.width / 2f) * UnitsPerPixel, eye.y + (position.y - Screen.height / 2f) * UnitsPerPixel, eye.z + position.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			var eye = transform.position;
			return new Vector3((position.x - eye.x) / UnitsPerPixel + Screen.width / 2f, (position.y - eye.y) / UnitsPerPixel + Screen.height / 2f, position.z - eye.z);
		}
	}
}
