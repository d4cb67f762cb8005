/*
 * The popup starts on the last game mode used, and the prev and next buttons step through the list
 * of modes. On play, it stores the index as the last mode and saves the mode's name in player
 * prefs when remember is checked. It then requests play now and closes.
 */
using TaldaRio;
using UnityEngine;

/// <summary>
/// Lets the player pick the game mode for play now, and optionally remember it for next time.
/// </summary>
public class PopupPlayNow : Popup
{
	private int gameModeIndex;

	public void Init()
	{
		var gameModes = gameClient.GameModes;
		// The clamp keeps the stored index inside the list; for example, 7 with three modes shows
		// mode 2.
		gameModeIndex = Mathf.Clamp(gameClient.LastGameModeId, 0, gameModes.Count - 1);
		ShowGameMode();

		GetChildButton("ButtonClose").OnTouched = _ => Close();
		GetChildButton("ButtonGameModePrev").OnTouched = _ =>
		{
			gameModeIndex = Utils.Mod(gameModeIndex - 1, gameModes.Count);
			ShowGameMode();
		};
		GetChildButton("ButtonGameModeNext").OnTouched = _ =>
		{
			gameModeIndex = Utils.Mod(gameModeIndex + 1, gameModes.Count);
			ShowGameMode();
		};
		GetChildButton("ButtonPlay").OnTouched = _ =>
		{
			var gameMode = gameModes[gameModeIndex];
			// This stores the list index as LastGameModeId, which Init reads back as an index.
			gameClient.LastGameModeId = gameModeIndex;
			if (GetChildCheckBox("CheckBoxRemember").IsChecked())
			{
				PlayerPrefs.SetString("lobby.playnow.remember", gameMode.Name);
			}
			gameClient.RequestPlayNow(gameMode);
			Close();
		};
	}

	private void ShowGameMode()
	{
		GetChildLabel("LabelMode").text = Locales.GetInstance().Get(gameClient.GameModes[gameModeIndex].LocaleKey);
	}
}
