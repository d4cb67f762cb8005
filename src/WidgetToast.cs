/*
 * Displays one toast and keeps it in Data, which ToastManager reads to know a toast is up. Show
 * activates it, builds the layout object once and picks the layout by the toast's type. Hide
 * clears Data and deactivates it.
 */
using TaldaRio;
using TaldaRio.UI.Extensions;
using TaldaRio.UI.UITypes;

/// The toast banner: one layout per kind of toast (WidgetToastLayout); a tap on a message toast runs its action
public class WidgetToast : WidgetContainer
{
	private WidgetToastLayout layout;

	public object Data { get; private set; }

	protected override void OnAwake()
	{
		base.OnAwake();
		EatInput = false;
		AlwaysOnTop = true;
	}

	public void Show(ToastManager.ToastData data)
	{
		Data = data;
		gameObject.SetActive(true);
		if (layout == null)
		{
			layout = new WidgetToastLayout(this);
		}
		// A toast matching none of the three types leaves the layout as it was.
		if (data is AchievementToastData)
		{
			layout.InitAchievementLayout();
		}
		else if (data is MessageToastData)
		{
			layout.InitMessageLayout();
		}
		else if (data is FriendToastData)
		{
			layout.InitFriendLayout();
		}
		EnableInput(true);
	}

	public void Hide()
	{
		EnableInput(false);
		Data = null;
		gameObject.SetActive(false);
	}

	protected override void OnTouchEnded(InputData input)
	{
		base.OnTouchEnded(input);
		var message = Data as MessageToastData;
		// A tap counts only when it ends inside the banner's bounds and the toast is a message
		// toast with an OnTap action.
		if (message != null && message.OnTap != null && gameObject.GetMaxBounds().Contains2D(input.TouchPos))
		{
			message.OnTap(this);
		}
	}
}
