using TaldaRio;

/// <summary>
/// Short "+N" notice of a currency the player has just received; it does not stop the player and goes away by itself.
/// </summary>
public class PopupCurrencyAdded : Popup
{
	private const float DisplayTime = 2f;

	protected override void OnAwake()
	{
		base.OnAwake();
		EatInput = false;
		applyDim = false;
	}

	public void Init(int amount)
	{
		GetChildLabel("LabelAmount").text = "+" + amount.ToStringLocale();
		Invoke("Close", DisplayTime);
	}
}
