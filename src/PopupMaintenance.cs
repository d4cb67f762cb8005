/// @ingroup Popup
/// <summary>
/// Popup used to inform plaayers about scheduled servers maintenance.
/// </summary>

using System;
using TaldaRio;

public class PopupMaintenance : Popup
{
    public void Init(Action retry)
    {
        Closable = false;
        GetChildLabel("LabelText").text = Locales.GetInstance().Get("PopupMaintenance.Text");

        var buttonRetry = GetChildButton("ButtonRetry");
        buttonRetry.OnTouched = x => { retry(); Close(); };

        var buttonExit = GetChildButton("ButtonExit");
        buttonExit.OnTouched = x => GameController.AppExit();
    }
}
