using TaldaRio;

/// <summary>
/// Ways to earn coins for free: watching a video or inviting friends.
/// </summary>
public class PopupFreeCoins : Popup
{
	protected override void OnAwake()
	{
		base.OnAwake();
		GetChildButton("ButtonClose").OnTouched = _ => Close();
		GetChildButton("ButtonVideo").OnTouched = _ =>
		{
			PersistentSingleton<AdController, ShowInHierarchy>.Instance.ConditionallyPlayAd("freecoins", true, ok => { });
			Close();
		};
		GetChildButton("ButtonInvite").OnTouched = _ =>
		{
			Node.CurrentScene.OpenPopup<PopupInviteFriends>(p => p.Init());
			Close();
		};
	}
}
