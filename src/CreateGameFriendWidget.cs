using TaldaRio;

/// A friend row of the create-game popup: name, level and a check box to invite the friend (online friends only)
public class CreateGameFriendWidget : Node
{
	private Friend friend;
	private CheckBox checkBox;

	public void Init(Friend friend, int defaultZ)
	{
		this.friend = friend;
		this.defaultZ = defaultZ;
		GetChildLabel("LabelName").Map(label => label.text = friend.GetDisplayName());
		GetChildLabel("LabelLevel").Map(label => label.text = friend.Level.ToString());
		checkBox = GetChildCheckBox("CheckBox");
		if (checkBox != null)
		{
			checkBox.SetChecked(false, true);
			checkBox.Enable(friend.Online);
		}
		UpdateSortingOrder();
	}

	public bool IsSelected()
	{
		return checkBox != null && checkBox.IsChecked();
	}

	public string GetNickname()
	{
		return friend.Nickname;
	}
}
