/*
 * Builds the picture quad as a child on first call and reuses it after that. Every call places and
 * scales the quad, sets its layer and starts the download of the player's avatar onto it.
 * SetBorderSprite changes the frame sprite on this object, and does nothing if there is none.
 */
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;

/// A player's picture fitted into this object's frame sprite: downloaded onto a child quad at the given offset and size
public class Avatar : Node
{
	private GameObject image;

	public void InitImage(long talsavikId, float scaleX, float scaleY, float z, Vector3 offset, string sortingLayer = null, int sortingOrder = 0)
	{
		if (image == null)
		{
			image = new GameObject("AvatarImage");
			image.transform.parent = transform;
			RenderUtils.ConvertToQuadMesh(image, false);
		}
		image.transform.localPosition = new Vector3(offset.x, offset.y, z);
		image.transform.localScale = new Vector3(scaleX, scaleY, 1f);
		var renderer = image.GetComponent<Renderer>();
		renderer.sortingLayerName = sortingLayer ?? this.GetSortingLayer();
		// With no layer given, the picture takes this object's layer at one order lower, so it
		// draws under the frame.
		renderer.sortingOrder = sortingLayer != null ? sortingOrder : this.GetSortingOrder() - 1;
		DownloadImage(AvatarRemoteSprite.GetAvatarPath(talsavikId, AvatarRemoteSprite.AvatarType.Auto), image,
			DownloadController.CacheType.ExpireTime, null, new Vector2(scaleX, scaleY));
	}

	public void SetBorderSprite(string spriteName)
	{
		var frame = GetComponent<tk2dBaseSprite>();
		if (frame != null)
		{
			frame.SetSprite(spriteName);
		}
	}
}
