using TaldaRio;

/// <summary>
/// Confirms leaving the game room; leaving a running game gives it up.
/// </summary>
public class PopupExitGame : Popup
{
	public void Init(bool gameStopped)
	{
		GetChildLabel("LabelText").text = Locales.GetInstance().Get(gameStopped ? "PopupExitGame.Leave" : "PopupExitGame.Abandon");
		GetChildButton("ButtonClose").OnTouched = _ => Close();
		GetChildButton("ButtonCancel").OnTouched = _ => Close();
		GetChildButton("ButtonExit").OnTouched = _ =>
		{
			PersistentSingleton<CampaignManager, ShowInHierarchy>.Instance.LastGameResult =
				gameStopped ? CampaignManager.DecisionPoint.GAME_EXIT_NOT_STARTED : CampaignManager.DecisionPoint.GAME_LEAVE;
			gameClient.RequestExitRoom(gameStopped);
			Close();
		};
	}
}
