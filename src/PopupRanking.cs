using System;
using TaldaRio;

/// <summary>
/// The player's ranking and the reward of the next ranking position.
/// </summary>
public class PopupRanking : Popup
{
	protected override void OnAwake()
	{
		base.OnAwake();
		GetChildButton("ButtonClose").OnTouched = _ => Close();
	}

	public void Init(long nextRanking, Benefit nextBenefit)
	{
		var left = TimeSpan.FromMilliseconds(Math.Max(0L, nextRanking - gameClient.AdjustedServerTime));
		GetChildLabel("LabelNextRanking").text = left.ToString(@"d\.hh\:mm\:ss");
		var labelReward = GetChildLabel("LabelNextReward");
		labelReward.SetActive(nextBenefit != null);
		if (nextBenefit != null)
		{
			labelReward.text = nextBenefit.GetLocalText();
		}
	}
}
