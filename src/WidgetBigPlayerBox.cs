/*
 * Extends the timer player box with name, level, achievement and coin labels and an avatar image,
 * filled from a player's UserVariables. Init must run before UpdateUserVariables, because
 * InitComponents looks up the child labels, avatar and default avatar sprite that the update
 * writes to.
 */
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;

public class WidgetBigPlayerBox : WidgetTimerPlayerBox
{	
	protected tk2dTextMesh labelName;
	protected tk2dTextMesh labelLevel;
	protected tk2dTextMesh labelAchievements;
	protected tk2dTextMesh labelCoins;
	protected Avatar avatar;
	protected tk2dSprite defaultAvatar;
	
	public override void Init(GameScene currentGameScene)
	{
		base.Init(currentGameScene);
		InitComponents();
	}
	
	private void InitComponents()
	{
		labelName = GetChildLabel("LabelName");
		labelLevel = GetChildLabel("LabelLevel");
		labelAchievements = GetChildLabel("LabelAchievements");
		labelCoins = GetChildLabel("LabelCoins");
		
		// Falls back to GetAvatar when no child avatar named SpriteBox is found.
		avatar = GetChildAvatar("SpriteBox");
		if(avatar == null)
		{
			avatar = GetAvatar("SpriteBox");
		}
		defaultAvatar = GetChildSprite("DefaultAvatar") ?? GetChildSprite("Avatar_default");
	}
	
	public override void UpdateUserVariables(UserVariables userVariables, bool pairs, int order = -1)
	{
		base.UpdateUserVariables(userVariables, pairs, order);
		
		// Name and level labels are written without checks, while achievements and coins are
		// optional.
		labelName.text = gameClient.GetNickname(userVariables.PlayerId);
		labelLevel.text = userVariables.Level.ToStringLocale();
		if(labelAchievements)
		{
			labelAchievements.text = userVariables.AchievementsWon.ToStringLocale();
		}
		if(labelCoins)
		{
			labelCoins.text = userVariables.Coins.ToStringLocale();
		}
		if(avatar != null)
		{
			if(defaultAvatar != null)
			{
				// Sizes the image from the default avatar sprite at 0.89 of its scale, so a scale
				// of (1, 1) gives (0.89, 0.89), and places it at that sprite's local position.
				avatar.InitImage(userVariables.TalsavikId, defaultAvatar.scale.x * 0.89f, defaultAvatar.scale.y * 0.89f, 0.0f, defaultAvatar.transform.localPosition);
			}
			else
			{
				avatar.InitImage(userVariables.TalsavikId, 0.72f, 1f, 0.0f, new Vector3(2f, 5f, 0f));
			}
		}		
	}
}
