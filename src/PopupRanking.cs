using System;
using Sfs2X.Entities.Data;
using TaldaRio;
using UnityEngine;

/// <summary>
/// The player's ranking and the reward of the next ranking position.
/// </summary>
public class PopupRanking : Popup
{
	public GameObject RankingPlayerWidget;

	protected override void OnAwake()
	{
		base.OnAwake();
		GetChildButton("ButtonClose").OnTouched = _ => Close();
	}

	protected override void RegisterServerCommands()
	{
		base.RegisterServerCommands();
		SubscribeToServerExtension("ranking.ranking", OnReceivedRanking);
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
		gameClient.RequestRankingRanking();
	}

	/// A row a player, best first, in "Players" (named "Position" and the place); a row's avatar opens the player's profile
	private void OnReceivedRanking(ISFSObject ranking)
	{
		var players = GetChildGameObject("Players");
		var rows = ranking.GetSFSArray("r");
		for (int i = 0; i < rows.Size(); i++)
		{
			var player = new Friend(rows.GetSFSArray(i));
			var row = InstantiateObject(RankingPlayerWidget, players.transform);
			row.name = "Position" + (i + 1);
			row.GetComponent<RankingPlayerWidget>().Init(player, defaultZ, true, i);
			row.GetComponent<Button>().OnTouched = _ => gameClient.RequestUserProfile(player.TalsavikId);
		}
		players.GetComponent<GridLayout>().Layout();
	}
}
