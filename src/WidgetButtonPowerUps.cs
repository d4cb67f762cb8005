/*
 * On touch, asks the current scene to request power-up items.
 */
using TaldaRio;

public class WidgetButtonPowerUps : TaldaRio.Button
{

	#region Start
	protected override void OnStart()
	{
		base.OnStart();

		OnTouched = (_) =>
		{
			CurrentScene.RequestPowerUpItems();
		} ;
	}
	#endregion Start
}
