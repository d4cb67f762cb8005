namespace TaldaRio.Widgets
{
	/// The lobby's main buttons: play now, create game (locked below the level that allows it), buy coins, the inbox and the quiz
	public class NewLobbyWidget : Node
	{
		public void InitButtons(bool lockCreateButton)
		{
			GetChildButton("ButtonPlayNow").Map(button => button.OnTouched = b => CurrentScene.OnPlayNowRequest());
			GetChildButton("ButtonCreateGame").Map(button =>
			{
				button.Enable(!lockCreateButton);
				button.OnTouched = b => gameClient.RequestCreateGame();
			});
			GetChildButton("ButtonBuyCoins").Map(button => button.OnTouched = b => gameClient.RequestCurrencyPacks(CurrencyType.Coins));
			GetChildButton("ButtonInbox").Map(button => button.OnTouched = b => CurrentScene.OpenInbox());
		}

		/// The quiz is ready: show its button
		public void UpdateButtonQuizz()
		{
			GetChildButton("ButtonQuizz").Map(button => button.SetActive(true));
		}
	}
}
