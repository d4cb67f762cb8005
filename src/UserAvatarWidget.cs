/*
 * Shows the current player's name and avatar thumbnail, refreshing both each time the client's
 * player name differs from the last one seen.
 */
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;

public class UserAvatarWidget : WidgetContainer
{
	protected Avatar AvatarThumb;
	protected tk2dTextMesh AvatarName;

	/// <summary>
	/// Starts empty, so the first frame that finds a non-empty name fills in the label and the
	/// avatar.
	/// </summary>
	protected string prevName = string.Empty;

	#region Behaviours
	protected override void OnStart()
	{
		base.OnStart();
		AvatarThumb = GetAvatar("ImagePlayerAvatar");
		AvatarName = GetLabel("LabelPlayerName");
	}

	protected override void OnUpdate()
	{
		var nameChanged = prevName != GameController.GetInstance().Client.GetPlayerName();
		if (nameChanged)
		{
			if (AvatarName)
				AvatarName.text = GameController.GetInstance().Client.GetPlayerName();

			if (AvatarThumb)
				SetAvatar();

			prevName = GameController.GetInstance().Client.GetPlayerName();
		}
	}

	protected virtual void SetAvatar()
	{
		float width;
		float height;
		width = AvatarThumb.GetComponent<Renderer>().bounds.size.x;
		height = AvatarThumb.GetComponent<Renderer>().bounds.size.y;

		// The offset is 5% of the thumbnail's rendered width and 5.5% of its height (bounds of
		// 200×100 give 10, 5.5, 0), and the image sorts one order below the thumbnail.
		AvatarThumb.InitImage(GameController.GetInstance().Client.GetPlayerTalsavikId(), 0.56f, 0.56f, 0, new Vector3(width * 0.05f, height * 0.055f, 0), "UI", AvatarThumb.GetComponent<Renderer>().sortingOrder - 1);
	}

	#endregion Behaviours

}
