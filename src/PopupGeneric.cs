using TaldaRio;
using UnityEngine;

/// <summary>
/// Title and message dialog with accept, cancel and close buttons. Each button closes the popup until the caller
/// wires it.
/// </summary>
public class PopupGeneric : Popup
{
	/// <summary>
	/// Button layouts, given as the number of answer buttons.
	/// </summary>
	public static class ButtonsLayout
	{
		public const int AcceptCancel = 2;
	}

	public static class Type
	{
		public const int TwoButtons = 2;
	}

	public static class Button
	{
		public const int Ok = 1;
	}

	public enum ResultCode
	{
		Accept,
		Cancel,
		Close,
		Ok = Accept // the answer of the accept button, as the dialogs' callers test it
	}

	public TaldaRio.Button buttonAccept;
	public TaldaRio.Button buttonCancel;
	public TaldaRio.Button buttonClose;

	protected override void OnAwake()
	{
		base.OnAwake();
		Closable = false;
		buttonAccept = GetChildButton("ButtonAccept");
		buttonCancel = GetChildButton("ButtonCancel");
		buttonClose = GetChildButton("ButtonClose");
		buttonAccept.OnTouched = buttonCancel.OnTouched = buttonClose.OnTouched = _ => Close();
	}

	/// <param name="buttons">1: accept only, 2: accept and cancel.</param>
	/// <param name="acceptKey">Locale key of the accept button text.</param>
	/// <param name="cancelKey">Locale key of the cancel button text.</param>
	public void Init(string title, string message, int buttons, string acceptKey = null, string cancelKey = null)
	{
		GetChildLabel("LabelTitle").text = title;
		GetChildLabel("LabelText").text = message;
		if (acceptKey != null)
		{
			buttonAccept.SetLabel(Locales.GetInstance().Get(acceptKey));
		}
		if (cancelKey != null)
		{
			buttonCancel.SetLabel(Locales.GetInstance().Get(cancelKey));
		}
		if (buttons < 2)
		{
			buttonCancel.SetActive(false);
			buttonAccept.transform.localPosition = new Vector2(0f, buttonAccept.transform.localPosition.y);
		}
	}
}
