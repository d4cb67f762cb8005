using System.Collections.Generic;
using TaldaRio;

/// <summary>
/// Intro at the start of a game: the seated players face to face (LabelName0, LabelName1...). It closes by itself.
/// </summary>
public class PopupGameDuel : Popup
{
	private const float DisplayTime = 3f;

	public void Init(List<UserVariables> players)
	{
		for (var i = 0; ; i++)
		{
			var labelName = GetChildLabel("LabelName" + i);
			if (labelName == null)
			{
				break;
			}
			labelName.SetActive(i < players.Count);
			if (i < players.Count)
			{
				labelName.text = gameClient.GetNickname(players[i].PlayerId);
			}
		}
		Invoke("Close", DisplayTime);
	}
}
