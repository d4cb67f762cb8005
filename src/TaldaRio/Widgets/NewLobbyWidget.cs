namespace TaldaRio.Widgets
{
	/// The lobby's main buttons: play now, create game (locked below the level that allows it), buy coins, and the quiz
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
		}

		/// The quiz is ready: show its button
		public void UpdateButtonQuizz()
		{
			GetChildButton("ButtonQuizz").Map(button => button.SetActive(true));
		}
	}
}
