using TaldaRio;
using UnityEngine;

/// <summary>
/// Asks the player to rate the app; shown once per game version.
/// </summary>
public class PopupRate : Popup
{
	protected override void OnAwake()
	{
		base.OnAwake();
		PlayerPrefs.SetInt("popupRateShowed", gameClient.GameVersion);
		GetChildButton("ButtonClose").OnTouched = _ => Close();
		GetChildButton("ButtonRate").OnTouched = _ =>
		{
			Application.OpenURL(Locales.GetInstance().Get("PopupRate.url"));
			Close();
		};
	}
}
