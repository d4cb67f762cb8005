// Stand-in for 2D Toolkit: tk2dBaseSprite, tk2dSprite and tk2dSlicedSprite. Nothing is drawn: a sprite keeps its
// collection, sprite name, colour and scale; its MeshRenderer and MeshFilter are the placeholders that give it bounds.
using UnityEngine;

[RequireComponent(typeof(MeshRenderer)), RequireComponent(typeof(MeshFilter))]
public class tk2dBaseSprite : MonoBehaviour
{
	[SerializeField] tk2dSpriteCollectionData collection;
	[SerializeField] string _spriteName;
	[SerializeField] Color _color = Color.white;
	[SerializeField] Vector3 _scale = Vector3.one;

	public tk2dSpriteCollectionData Collection => collection ?? (collection = tk2dSpriteCollectionData.Placeholder);

	public tk2dSpriteDefinition CurrentSprite => string.IsNullOrEmpty(_spriteName) ? null : Collection.GetDefinition(_spriteName);

	public Color color { get { return _color; } set { _color = value; } }

	public Vector3 scale { get { return _scale; } set { _scale = value; } }

	public int SortingOrder => GetComponent<Renderer>().sortingOrder;

	public bool SetSprite(string spriteName)
	{
		Collection.GetSpriteIdByName(spriteName);
		_spriteName = spriteName;
		return true;
	}

	public bool SetSprite(tk2dSpriteCollectionData newCollection, string spriteName)
	{
		collection = newCollection;
		return SetSprite(spriteName);
	}
}

public class tk2dSprite : tk2dBaseSprite
{
}

public class tk2dSlicedSprite : tk2dBaseSprite
{
}
