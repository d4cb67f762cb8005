/*
 * On touch, toggles the full view of the "GameChat" widget found at start, if any.
 */
using TaldaRio;

public class WidgetButtonChat : ChatNotificationButton
{
	#region Start

	protected override void OnStart()
	{
		base.OnStart();

		var chat = this.GetWidget<WidgetChat>("GameChat");

		OnTouched = (_) =>
		{
			if (chat != null)
			{
				chat.RequestToggleFullChat();
			}
		};
	}
	#endregion Start
}
