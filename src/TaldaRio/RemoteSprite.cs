using System;
using UnityEngine;

namespace TaldaRio
{
	/// Shows a picture downloaded from the CDN (a path such as "graphicsResources/mobile/...") in place of this object's
	/// own sprite, on a child renderer made for it (RemoteRenderer)
	public class RemoteSprite : MonoBehaviour
	{
		public ProjectSettings.SpinnerType Spinner { get; set; }
		public DownloadController.CacheType CacheType { get; set; }
		public Renderer RemoteRenderer { get; private set; }

		private string requestedPath;

		public void SetSprite(string path, Action<bool> onLoaded = null)
		{
			requestedPath = path;
			GameController.GetInstance().DownloadController.DownloadImage(path, CacheType, 60 * 60, (success, texture) =>
			{
				// Destroyed meanwhile, or asked for another picture since
				if (!this || requestedPath != path)
				{
					return;
				}
				if (success)
				{
					ShowTexture(texture);
				}
				if (onLoaded != null)
				{
					onLoaded(success);
				}
			});
		}

		/// The picture made for the player's language: path_<locale code>
		public void SetSpriteLocale(string path)
		{
			SetSprite(string.Format("{0}_{1}", path, Locales.GetInstance().LocaleCode));
		}

		private void ShowTexture(Texture2D texture)
		{
			if (RemoteRenderer == null)
			{
				var holder = new GameObject("RemoteRenderer");
				holder.transform.parent = transform;
				holder.transform.localPosition = Vector3.zero;
				holder.transform.localRotation = Quaternion.identity;
				holder.transform.localScale = Vector3.one;
				RenderUtils.ConvertToQuadMesh(holder, false);
				RemoteRenderer = holder.GetComponent<Renderer>();
				var ownRenderer = GetComponent<Renderer>();
				if (ownRenderer != null)
				{
					RemoteRenderer.sortingLayerName = ownRenderer.sortingLayerName;
					RemoteRenderer.sortingOrder = ownRenderer.sortingOrder;
					ownRenderer.enabled = false;
				}
			}
			RenderUtils.CreateSpriteFromTexture(texture, RemoteRenderer);
		}
	}
}
