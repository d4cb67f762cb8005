using TaldaRio;

/// <summary>
/// The kind of the current game room and its bag of coins.
/// </summary>
public class PopupGameInfo : Popup
{
	protected override void OnAwake()
	{
		base.OnAwake();
		GetChildButton("ButtonClose").OnTouched = _ => Close();
	}

	public void Init(bool fast, bool pairs, long bag)
	{
		GetChildLabel("LabelType").text = Locales.GetInstance().Get(pairs ? "PopupGameInfo.Pairs" : fast ? "PopupGameInfo.Fast" : "PopupGameInfo.Individual");
		GetChildLabel("LabelBag").text = bag.ToStringLocale();
	}
}
