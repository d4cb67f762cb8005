/*
 * Touching the button asks the client to mark the player manually absent.
 */
using TaldaRio;
public class WidgetButtonAway : TaldaRio.Button
{
	protected override void OnAwake()
	{
		base.OnAwake();

		OnTouched = (_) =>
		{
			gameClient.RequestManualAbsent(true);
		} ;
	}
}
