/*
 * On touch, opens a single game info popup with the room's fast, pairs and bag-coin settings, read
 * at the moment of the touch.
 */
using TaldaRio;

public class WidgetButtonInfo : TaldaRio.Button
{
	/// <summary>
	/// Represents the current round
	/// </summary>
	public static int NumRound = 1;

	#region Start
	protected override void OnStart()
	{
		base.OnStart();

		OnTouched = (_) =>
		{
			var fast = gameClient.GetRoomFast();
			var pairs = gameClient.GetRoomPairs();
			var bag = gameClient.GetRoomBagCoins();
			this.OpenPopupUnique<PopupGameInfo>((p) => p.Init(fast, pairs, bag));
		} ;
	}
	#endregion Start
}
