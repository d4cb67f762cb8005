using TaldaRio;

/// <summary>
/// Short feedback message, styled by the kind of result it reports.
/// </summary>
public class PopupError : Popup
{
	public enum FeedbackType
	{
		Error,
		Neutral,
		Success,
		Ok
	}

	protected override void OnAwake()
	{
		base.OnAwake();
		GetChildButton("ButtonClose").OnTouched = _ => Close();
	}

	public void SetText(string text)
	{
		GetChildLabel("LabelText").text = text;
	}

	public void SetFeedback(FeedbackType type)
	{
		GetChildLabel("LabelTitle").text = Locales.GetInstance().Get("PopupError.Title." + type);
	}
}
