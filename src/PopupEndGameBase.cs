using TaldaRio;

/// <summary>
/// End-of-game popup: won, lost or draw, with the bet and the bag; the player plays again or leaves.
/// </summary>
public class PopupEndGameBase : Popup
{
	protected override void OnAwake()
	{
		base.OnAwake();
		Closable = false;
	}

	protected void InitCommon(bool imWinner, long bet, long bag, bool multiWinnerOrTie)
	{
		CustomInit(imWinner, bet, bag, multiWinnerOrTie);
		CampaignManager.KnocGameEndDecisionPoint(imWinner);
	}

	protected virtual void CustomInit(bool imWinner, long bet, long bag, bool isTie = false)
	{
		GetChildLabel("LabelBet").Map(label => label.text = bet.ToStringLocale());
		GetChildLabel("LabelBag").Map(label => label.text = bag.ToStringLocale());
	}

	/// <summary>
	/// Experience shown for a player: the points the game gave (pl) go to the winners.
	/// </summary>
	protected static long GetPoints(bool winner, long pl, long bet, int numPlayers)
	{
		return winner ? pl : 0;
	}

	protected void ExitGame()
	{
		gameClient.RequestExitRoom(true);
		Close();
	}

	protected void RepeatGame()
	{
		gameClient.RequestRepeat();
		Close();
	}
}
