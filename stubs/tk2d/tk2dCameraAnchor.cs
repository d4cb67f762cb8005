// Stand-in for 2D Toolkit: tk2dCameraAnchor. It keeps its camera and pixel offset; nothing is drawn, so it does not
// move its object to the screen edge (the view's positions stay as written).
using UnityEngine;

public class tk2dCameraAnchor : MonoBehaviour
{
	[SerializeField] Vector2 anchorOffsetPixels;
	[SerializeField] Camera anchorCamera;

	public Vector2 AnchorOffsetPixels { get { return anchorOffsetPixels; } set { anchorOffsetPixels = value; } }

	public Camera AnchorCamera { get { return anchorCamera; } set { anchorCamera = value; } }
}
