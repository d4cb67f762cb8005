/*
 * Focus is one static shared by every field: a touch ending on a field takes it, and each update
 * the focused field folds the characters Unity reports as typed that frame into its text, ending
 * focus and calling OnDoneDelegate on return.
 */
using UnityEngine;
using TaldaRio.UI.UITypes;

namespace TaldaRio
{
	/// A text entry box: tapping it gives it the keyboard; typed text goes to its label until the text is confirmed (return)
	public class TextField : Widget
	{
		public delegate void OnDoneDelegateType(TextField textField);

		public OnDoneDelegateType OnDoneDelegate;

		/// <summary>
		/// Null when no field has the keyboard; a touch sets it and return clears it.
		/// </summary>
		private static TextField focused;
		private tk2dTextMesh label;
		private string text = string.Empty;

		protected override void OnAwake()
		{
			base.OnAwake();
			label = GetComponentInChildren<tk2dTextMesh>();
			GameController.RegisterUpdateCallback(this);
		}

		public string GetText()
		{
			return text;
		}

		public void SetText(string value)
		{
			text = value ?? string.Empty;
			if (label != null)
			{
				label.text = text;
			}
		}

		public void Clear()
		{
			SetText(string.Empty);
		}

		public override void OnTouchBegan(InputData input)
		{
			base.OnTouchBegan(input);
			BreakInputChain();
		}

		public override void OnTouchEnded(InputData input)
		{
			base.OnTouchEnded(input);
			focused = this;
		}

		protected override void OnUpdate()
		{
			base.OnUpdate();
			if (focused != this || string.IsNullOrEmpty(Input.inputString))
			{
				return;
			}
			var value = text;
			foreach (var c in Input.inputString)
			{
				if (c == '\b')
				{
					// Backspace drops the last character; on an empty value it does nothing.
					value = value.Length > 0 ? value.Substring(0, value.Length - 1) : value;
				}
				else if (c == '\n' || c == '\r')
				{
					// Return or newline commits the text, and any characters after it in the same
					// frame are dropped.
					SetText(value);
					focused = null;
					if (OnDoneDelegate != null)
					{
						OnDoneDelegate(this);
					}
					return;
				}
				else
				{
					value += c;
				}
			}
			SetText(value);
		}
	}
}
