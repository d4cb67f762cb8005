/*
 * Ask opens the popup on the current scene and fills it in. Each option button closes the popup
 * and then runs its own callback. The close button runs neither callback.
 */
using System;
using TaldaRio;

/// <summary>
/// Asks which of two payment methods to pay with.
/// </summary>
public class PopupPaymentMethod : Popup
{
	public static void Ask(string title, string optionA, string optionB, Action onA, Action onB, string optionAInfo, string optionBInfo)
	{
		Node.CurrentScene.OpenPopup<PopupPaymentMethod>(p => p.Init(title, optionA, optionB, onA, onB, optionAInfo, optionBInfo));
	}

	/// <summary>
	/// Init is private, so the popup can only be filled in through Ask.
	/// </summary>
	private void Init(string title, string optionA, string optionB, Action onA, Action onB, string optionAInfo, string optionBInfo)
	{
		GetChildLabel("LabelTitle").text = title;
		GetChildLabel("LabelInfoA").text = optionAInfo;
		GetChildLabel("LabelInfoB").text = optionBInfo;
		GetChildButton("ButtonClose").OnTouched = _ => Close();
		var buttonA = GetChildButton("ButtonA");
		buttonA.SetLabel(optionA);
		buttonA.OnTouched = _ =>
		{
			Close();
			onA();
		};
		var buttonB = GetChildButton("ButtonB");
		buttonB.SetLabel(optionB);
		buttonB.OnTouched = _ =>
		{
			Close();
			onB();
		};
	}
}
