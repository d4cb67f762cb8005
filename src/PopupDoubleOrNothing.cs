using TaldaRio;

/// <summary>
/// After a won game: gamble the prize to double it or lose it, as long as the server offers a next prize.
/// Found by name, so the object keeps the class name.
/// </summary>
public class PopupDoubleOrNothing : Popup
{
	protected override void OnAwake()
	{
		base.OnAwake();
		name = "PopupDoubleOrNothing";
		Closable = false;
		GetChildButton("ButtonPlay").OnTouched = _ => gameClient.RequestDoubleOrNothingExecute(true);
		GetChildButton("ButtonClose").OnTouched = _ => Close();
	}

	public void Init(long nextPrize, long prize)
	{
		GetChildLabel("LabelPrize").text = prize.ToStringLocale();
		GetChildLabel("LabelNextPrize").text = nextPrize.ToStringLocale();
		GetChildLabel("LabelText").text = Locales.GetInstance().Get("PopupDoubleOrNothing.Offer");
	}

	/// <summary>
	/// Shows the outcome of a gamble; a win with a next prize offers to gamble again.
	/// </summary>
	public void HandleResult(bool result, long prize, long nextPrize)
	{
		if (result && nextPrize > 0)
		{
			Init(nextPrize, prize);
			return;
		}
		GetChildLabel("LabelPrize").text = prize.ToStringLocale();
		GetChildLabel("LabelText").text = Locales.GetInstance().Get(result ? "PopupDoubleOrNothing.Won" : "PopupDoubleOrNothing.Lost");
		GetChildButton("ButtonPlay").SetActive(false);
	}
}
