// Stand-in for 2D Toolkit: tk2dTextMesh. Nothing is drawn: a label keeps its text and colour; its MeshRenderer and MeshFilter are the
// placeholders that give it bounds.
using UnityEngine;

[RequireComponent(typeof(MeshRenderer)), RequireComponent(typeof(MeshFilter))]
public class tk2dTextMesh : MonoBehaviour
{
	[SerializeField] string _text = "";
	[SerializeField] Color _color = Color.white;

	public string text { get { return _text; } set { _text = value; } }

	public Color color { get { return _color; } set { _color = value; } }
}
