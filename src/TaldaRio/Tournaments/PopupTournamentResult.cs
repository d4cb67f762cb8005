namespace TaldaRio.Tournaments
{
	/// <summary>
	/// Tells the player how their tournament went: the tournament won, a round won (with the next one) or a round lost.
	/// </summary>
	public class PopupTournamentResult : Popup
	{
		public enum Result
		{
			WinTournament,
			WinRound,
			LoseRound
		}

		protected override void OnAwake()
		{
			base.OnAwake();
			GetChildButton("ButtonClose").OnTouched = _ => Close();
		}

		public void Init(Result result, long nextRound)
		{
			GetChildLabel("LabelText").text = Locales.GetInstance().Get("PopupTournamentResult." + result);
			var labelNextRound = GetChildLabel("LabelNextRound");
			labelNextRound.SetActive(result == Result.WinRound);
			labelNextRound.text = Locales.GetInstance().Get("PopupTournamentResult.NextRound", nextRound + 1);
		}
	}
}
