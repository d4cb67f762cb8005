// Stand-in for 2D Toolkit: tk2dCamera, over the orthographic Camera on the same object.
using UnityEngine;

public class tk2dCamera : MonoBehaviour
{
	public Camera ScreenCamera => GetComponent<Camera>();

	// The visible area in world units, relative to the camera.
	public Rect ScreenExtents
	{
		get
		{
			var camera = ScreenCamera;
			float height = camera.orthographicSize * 2, width = height * camera.aspect;
			return new Rect(-width / 2, -height / 2, width, height);
		}
	}
}
