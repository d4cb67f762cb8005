/*
 * Toast data that names a friend by id and nickname, for the duration the caller gives.
 */
using TaldaRio;

public class FriendToastData : ToastManager.ToastData
{
	public readonly long friendId;
	public readonly string friendNickname;

	public FriendToastData(long friendId, string friendNickname, float duration) : base(duration)
	{
		this.friendId = friendId;
		this.friendNickname = friendNickname;
	}
}
