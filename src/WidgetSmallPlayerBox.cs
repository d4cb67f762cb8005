using TaldaRio;
using UnityEngine;

/// A compact player box: avatar ("Avatar"), points ("LabelNumPoints") and the pot marker ("SpritePot")
public class WidgetSmallPlayerBox : WidgetTimerPlayerBox
{
	protected Avatar avatar;
	protected tk2dTextMesh labelPoints;
	// The player whose avatar the box shows, until the game state is cleared
	private long? avatarTalsavikId;

	public override void Init(GameScene currentGameScene)
	{
		base.Init(currentGameScene);
		avatar = GetChildAvatar("Avatar");
		labelPoints = GetChildLabel("LabelNumPoints");
		UpdatePot(false);
	}

	public override void UpdateUserVariables(UserVariables userVariables, bool pairs, int order = -1)
	{
		base.UpdateUserVariables(userVariables, pairs, order);
		// Reloads the avatar only when the player changes. The first update always loads it, as
		// the id starts null.
		if (avatarTalsavikId != userVariables.TalsavikId)
		{
			avatarTalsavikId = userVariables.TalsavikId;
			InitAvatar(userVariables.TalsavikId);
		}
	}

	protected virtual void InitAvatar(long talsavikId)
	{
		avatar.Map(a => a.InitImage(talsavikId, 0.72f, 1f, 0f, Vector3.zero));
	}

	/// Shows whether the player holds the pot
	public void UpdatePot(bool hasPot)
	{
		GetChildSprite("SpritePot").Map(sprite => sprite.SetActive(hasPot));
	}

	public override void ClearGameState()
	{
		base.ClearGameState();
		// So the next update reloads the avatar even for the same player.
		avatarTalsavikId = null;
		UpdatePot(false);
	}
}
