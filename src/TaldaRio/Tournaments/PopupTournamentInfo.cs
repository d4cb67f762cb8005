/*
 * Fills the tournament popup from the round index given: round number, player state, a countdown
 * and the join and play buttons that apply; each Init re-reads everything.
 */
using System;

namespace TaldaRio.Tournaments
{
	/// <summary>
	/// The current tournament: the next round, when it starts or ends, and joining it or playing it.
	/// Init again to refresh an open popup.
	/// </summary>
	public class PopupTournamentInfo : Popup
	{
		protected override void OnAwake()
		{
			base.OnAwake();
			GetChildButton("ButtonClose").OnTouched = _ => Close();
		}

		public void Init(Tournament tournament, bool joined, bool playing, bool winner, bool free, int nextRound)
		{
			var locales = Locales.GetInstance();
			var rounds = tournament.Rounds;
			// An index outside the rounds, such as -1 or Count, gives no round, which hides the
			// time label and both buttons.
			var round = nextRound >= 0 && nextRound < rounds.Count ? rounds[nextRound] : null;

			// The 1-based round is capped at the count: nextRound 5 of 5 rounds passes 5 and 5.
			GetChildLabel("LabelRound").text = locales.Get("PopupTournamentInfo.Round", Math.Min(nextRound + 1, rounds.Count), rounds.Count);
			GetChildLabel("LabelState").text = locales.Get(winner ? "PopupTournamentInfo.Winner"
				: joined ? "PopupTournamentInfo.Joined"
				: free ? "PopupTournamentInfo.JoinFree" : "PopupTournamentInfo.Join");

			var labelTime = GetChildLabel("LabelTime");
			labelTime.SetActive(round != null);
			if (round != null)
			{
				// An active round counts down to its end, and an upcoming one to its start, never
				// below zero; 90,000,000 ms left shows "1.01:00:00".
				var left = TimeSpan.FromMilliseconds(Math.Max(0L, (round.Active ? round.End : round.Start) - gameClient.AdjustedServerTime));
				labelTime.text = locales.Get(round.Active ? "PopupTournamentInfo.EndsIn" : "PopupTournamentInfo.StartsIn", left.ToString(left.Days > 0 ? @"d\.hh\:mm\:ss" : @"hh\:mm\:ss"));
			}

			var buttonJoin = GetChildButton("ButtonJoin");
			buttonJoin.SetActive(!joined && round != null);
			buttonJoin.OnTouched = _ => gameClient.RequestTournamentJoin();

			var buttonPlay = GetChildButton("ButtonPlay");
			buttonPlay.SetActive(joined && !playing && round != null && round.Active);
			buttonPlay.OnTouched = _ =>
			{
				gameClient.RequestRoomPlayTournament();
				Close();
			};
		}
	}
}
