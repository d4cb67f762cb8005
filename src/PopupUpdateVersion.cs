using TaldaRio;
using UnityEngine;

/// <summary>
/// Tells the player the app is too old for the server and sends them to the store to update it.
/// </summary>
public class PopupUpdateVersion : Popup
{
	public void Init()
	{
		Closable = false;
		GetChildLabel("LabelText").text = Locales.GetInstance().Get("PopupUpdateVersion.Text");
		GetChildButton("ButtonUpdate").OnTouched = _ => Application.OpenURL(Locales.GetInstance().Get("PopupUpdateVersion.url"));
	}
}
