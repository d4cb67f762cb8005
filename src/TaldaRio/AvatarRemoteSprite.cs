using System;

namespace TaldaRio
{
	/// A user's avatar picture, downloaded by Talsavik id
	public class AvatarRemoteSprite : RemoteSprite
	{
		public enum AvatarType
		{
			Auto,
			MediumAvatar
		}

		/// CDN path of a user's avatar; Auto leaves the size to the server
		public static string GetAvatarPath(long talsavikId, AvatarType type)
		{
			return type == AvatarType.Auto
				? string.Format("static/avatars/{0}.png", talsavikId)
				: string.Format("static/avatars/{0}_medium.png", talsavikId);
		}

		public void SetAvatarSprite(long talsavikId, AvatarType type, Action<bool> onDone = null)
		{
			CacheType = DownloadController.CacheType.ExpireTime;
			SetSprite(GetAvatarPath(talsavikId, type), onDone);
		}
	}
}
