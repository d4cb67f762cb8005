namespace TaldaRio
{
	/// A toggle button: a touch flips it, then OnTouched is sent. Its child "Check" shows while it is checked.
	public class CheckBox : Button
	{
		private UnityEngine.Transform check;

		public bool Checked { get; private set; }

		protected override void OnAwake()
		{
			base.OnAwake();
			check = GetChildTransform("Check");
			UpdateCheck();
		}

		public bool IsChecked()
		{
			return Checked;
		}

		/// Sets the state; a disabled check box keeps its state unless forced
		public void SetChecked(bool value, bool force = false)
		{
			if (Disabled && !force)
			{
				return;
			}
			Checked = value;
			UpdateCheck();
		}

		public void Check(bool force = false)
		{
			SetChecked(true, force);
		}

		public void Uncheck(bool force = false)
		{
			SetChecked(false, force);
		}

		protected override void NotifyTouched()
		{
			if (TouchPending)
			{
				SetChecked(!Checked);
			}
			base.NotifyTouched();
		}

		private void UpdateCheck()
		{
			if (check != null)
			{
				check.gameObject.SetActive(Checked);
			}
		}
	}
}
