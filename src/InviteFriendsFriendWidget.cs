using TaldaRio;
using TaldaRio.FacebookSDK;

/// A Facebook friend row of the invite popup: its check box selects the friend for the invitation
public class InviteFriendsFriendWidget : Node
{
	private FacebookFriend friend;
	private CheckBox checkBox;

	protected override void OnAwake()
	{
		base.OnAwake();
		checkBox = GetChildCheckBox("CheckBox");
		checkBox.OnTouched += button => friend.Select(checkBox.IsChecked());
	}

	/// index: the friend's place in the whole list
	public void Init(FacebookFriend friend, int defaultZ, int index)
	{
		this.friend = friend;
		this.defaultZ = defaultZ;
		name = "Friend" + index;
		checkBox.SetChecked(friend.selected, true);
		UpdateSortingOrder();
	}

	public void Select(bool select)
	{
		checkBox.SetChecked(select, true);
		if (friend != null)
		{
			friend.Select(select);
		}
	}
}
