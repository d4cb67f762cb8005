/*
 * Fills a small card with a friend's level, name and medium avatar, taken either from a Friend
 * object or from a raw level, nickname and id.
 */
using TaldaRio;
using TaldaRio.Extensions;

public class WelcomeFriendWidget : Node
{
	#region Lists
	#endregion

	#region Normal Vars
	tk2dTextMesh labelLevel;
	tk2dTextMesh labelName;
	TaldaRio.AvatarRemoteSprite avatar;
	#endregion

	protected override void OnAwake()
	{
		base.OnAwake();
		labelLevel = GetChildLabel("LabelLevel");
		labelName = GetChildLabel("LabelName");
		// The "Avatar" child sprite must exist here; avatar stays null only when that sprite has
		// no AvatarRemoteSprite.
		avatar = GetChildSprite("Avatar").GetComponent<AvatarRemoteSprite>();
	}

	#region Init
	/// <summary>
	/// A null friend leaves the card unchanged. Level 0 shows an empty label and hides the star.
	/// </summary>
	public void Init(Friend friend = null)
	{
		if (friend != null)
		{
			labelLevel.text = friend.Level != 0 ? friend.Level.ToString() : string.Empty;
			GetChildSprite("SpriteStar").SetVisible(friend.Level > 0);
			labelName.text = friend.GetDisplayName();
			if (avatar != null)
			{
				avatar.SetAvatarSprite(friend.TalsavikId, TaldaRio.AvatarRemoteSprite.AvatarType.MediumAvatar);
			}
		}
	}
	/// <summary>
	/// Shows the level as given, even 0. When the avatar load callback runs, it halves the remote
	/// renderer's scale and shifts it by (5, -5), whatever the success value.
	/// </summary>
	public void Init(int level, string nick, long id)
	{
		labelLevel.text = level.ToString();
		labelName.text = nick;
		if (avatar != null)
			avatar.SetAvatarSprite(id, TaldaRio.AvatarRemoteSprite.AvatarType.MediumAvatar, (success) =>
			{
				if (avatar.RemoteRenderer != null)
				{
					avatar.RemoteRenderer.transform.localScale = new UnityEngine.Vector3(0.5f, 0.5f, 1f);
					avatar.RemoteRenderer.transform.localPosition = new UnityEngine.Vector3(5f, -5f, 0f);
				}
			});
	}

	#endregion
}
