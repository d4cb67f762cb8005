/*
 * Runs a sign-up popup that takes an email or all-digit phone number, a name and an optional
 * gender choice. On create, SignUp copies the widgets into fields, and Validate,
 * BeforeRegisterPlayer and RegisterPlayer then work only from those fields. For a phone number, a
 * country code is fetched asynchronously and prefixed before registering. RegisterPlayer saves the
 * values to PlayerPrefs and asks the game controller's connection to retry its login. Each
 * validation or lookup failure opens a PopupError with localized text.
 */
using System.Linq;
using TaldaRio.Extensions;

public class PopupSignUp : TaldaRio.Popup {
    
	private bool male;
	private bool isPhone;
	private string emailOrPhone = string.Empty;
	private string username = string.Empty;

	protected override void OnStart()
	{
		base.OnStart();
		this.GetChildButton("ButtonClose").OnTouched = delegate(TaldaRio.Button x)
		{
			this.Close();
		};
		this.GetChildButton("ButtonCreate").OnTouched = delegate(TaldaRio.Button x)
		{
			this.SignUp();
		};
		this.GetChildButton("ButtonEula").OnTouched = delegate(TaldaRio.Button x)
		{
			UnityEngine.Application.OpenURL(TaldaRio.Singleton<TaldaRio.Locales, TaldaRio.SingletonNoFeatures>.GetInstance().Get("PopupSignUp.legalUrl", new object[0]));
		};
		this.GetChildWidget<TaldaRio.TextField>("TextFieldMail").OnDoneDelegate = delegate(TaldaRio.TextField x)
		{
			string email = this.GetChildWidget<TaldaRio.TextField>("TextFieldMail").GetText();
			this.GetChildWidget<TaldaRio.TextField>("TextFieldName").SetText(PopupSignUp.ParseNameFromMail(email));
		};
		TaldaRio.CheckBox checkBoxFemale = this.GetChildWidget<TaldaRio.CheckBox>("CheckBoxFemale");
		// Female starts checked, so male reads as false unless the player touches the male box.
		checkBoxFemale.SetChecked(true, true);
		TaldaRio.CheckBox checkBoxMale = this.GetChildWidget<TaldaRio.CheckBox>("CheckBoxMale");
		// The two boxes act as a radio pair: touching either one unchecks the other and rechecks
		// itself, so a second touch on the same box keeps it checked.
		checkBoxFemale.OnTouched = delegate(TaldaRio.Button x)
		{
			checkBoxMale.SetChecked(false, true);
			checkBoxFemale.SetChecked(true, true);
		};
		checkBoxMale.OnTouched = delegate(TaldaRio.Button x)
		{
			checkBoxFemale.SetChecked(false, true);
			checkBoxMale.SetChecked(true, true);
		};
		// Hidden boxes keep their state, and female stays checked, so SignUp then always stores
		// male as false.
		if (!this.ShouldShowGender())
		{
			checkBoxFemale.SetActive(false);
			checkBoxMale.SetActive(false);
		}
	}

	private bool ShouldShowGender()
	{
		return !TaldaRio.GameController.ExludeFromReview();
	}

	/// <summary>
	/// Validation and registration read the fields set here, not the widgets, so these reads must
	/// come first.
	/// </summary>
	private void SignUp()
	{
		this.emailOrPhone = this.GetChildWidget<TaldaRio.TextField>("TextFieldMail").GetText();
		this.username = this.GetChildWidget<TaldaRio.TextField>("TextFieldName").GetText();
		this.male = this.GetChildWidget<TaldaRio.CheckBox>("CheckBoxMale").IsChecked();
		if (this.Validate())
		{
			this.BeforeRegisterPlayer();
		}
	}

	private bool Validate()
	{
		// Reset on every attempt so an earlier phone attempt does not mark a later email as a
		// phone.
		this.isPhone = false;
		if (this.LooksLikePhone())
		{
			this.isPhone = true;
		}
		else if (!this.ValidateMail())
		{
			this.OpenErrorPopup(TaldaRio.Singleton<TaldaRio.Locales, TaldaRio.SingletonNoFeatures>.GetInstance().Get("SignUpErrors.mail", new object[0]));
			return false;
		}
		// The name is checked for both phone and email input; only the first failing check shows
		// an error.
		if (!this.ValidateUsername())
		{
			this.OpenErrorPopup(TaldaRio.Singleton<TaldaRio.Locales, TaldaRio.SingletonNoFeatures>.GetInstance().Get("SignUpErrors.name", new object[0]));
			return false;
		}
		return true;
	}

	private bool LooksLikePhone()
	{
		// "600123456" counts as a phone, but "+34600" does not because '+' is not a digit; empty
		// input is not a phone and then fails the mail pattern.
		return this.emailOrPhone.Length > 0 && this.emailOrPhone.ToCharArray().All((char c) => char.IsDigit(c));
	}

	private void BeforeRegisterPlayer()
	{
		// Every path below ends by closing this loading popup through CloseLoadingPopup, keyed
		// "PopupSignupLoading".
		this.ShowLoading("PopupSignUp.feedback", "PopupSignupLoading", null, null, null, true);
		if (this.isPhone)
		{
			TaldaRio.PSLog.L(TaldaRio.CommonLogCategories.AccountKitAuth, true).Invoke(TaldaRio.PSLog.Format("################## isPhone!", new object[0]));
			TaldaRio.PhoneUtils.GetUsersCountryCode(delegate(string error, string countryCode)
			{
				if (!string.IsNullOrEmpty(error))
				{
					this.CloseLoadingPopup();
					this.OpenErrorPopup(TaldaRio.Singleton<TaldaRio.Locales, TaldaRio.SingletonNoFeatures>.GetInstance().Get("PSLoginError.error5", new object[0]));
					return;
				}
				TaldaRio.PSLog.L(TaldaRio.CommonLogCategories.AccountKitAuth, true).Invoke(TaldaRio.PSLog.Format("################## emailOrPhone: " + this.emailOrPhone, new object[0]));
				// Country code "34" and number "600123456" give "34-600123456". The prefix does
				// not stack on retries because SignUp re-reads the raw widget text.
				this.emailOrPhone = string.Format("{0}-{1}", countryCode, this.emailOrPhone);
				TaldaRio.PSLog.L(TaldaRio.CommonLogCategories.AccountKitAuth, true).Invoke(TaldaRio.PSLog.Format("################## emailOrPhone: " + this.emailOrPhone, new object[0]));
				this.RegisterPlayer();
			});
		}
		else
		{
			this.RegisterPlayer();
		}
	}

	private void RegisterPlayer()
	{
		// The gender and phone flags are stored as 1 or 0 alongside the contact and name strings.
		UnityEngine.PlayerPrefs.SetString("savedEmailOrPhone", this.emailOrPhone);
		TaldaRio.PSLog.L(TaldaRio.CommonLogCategories.AccountKitAuth, true).Invoke(TaldaRio.PSLog.Format("################## saved emailOrPhone: " + this.emailOrPhone, new object[0]));
		UnityEngine.PlayerPrefs.SetInt("savedMale", (!this.male) ? 0 : 1);
		UnityEngine.PlayerPrefs.SetInt("savedIsPhone", (!this.isPhone) ? 0 : 1);
		UnityEngine.PlayerPrefs.SetString("savedUsername", this.username);
		// The loading popup is closed as soon as Retry returns, without waiting for any outcome
		// handled here.
		TaldaRio.PersistentSingleton<TaldaRio.GameController, TaldaRio.ShowInHierarchyNoSpawn>.Instance.Connection.Retry(TaldaRio.TalsavikConnection.LoginType.AccountKit);
		this.CloseLoadingPopup();
	}

	private void CloseLoadingPopup()
	{
		this.CloseLoading("PopupSignupLoading");
	}

	private bool ValidateMail()
	{
		return new System.Text.RegularExpressions.Regex("^[A-Z0-9a-z._%+-]+@[A-Za-z0-9.-]+\\.[A-Za-z]{2,}$").IsMatch(this.emailOrPhone);
	}

	private bool ValidateUsername()
	{
		// A name needs at least two characters, and spaces count toward that.
		return this.username.Length > 1;
	}

	private static string ParseNameFromMail(string email)
	{
		// Without this guard IndexOf would return -1 and Substring(0, -1) would throw.
		if (!email.Contains("@"))
		{
			return string.Empty;
		}
		return email.Substring(0, email.IndexOf('@'));
	}

	private static void ClearFields(params TaldaRio.TextField[] fields)
	{
		foreach (TaldaRio.TextField textField in fields)
		{
			textField.Clear();
		}
	}

	private void OpenErrorPopup(string errMsg)
	{
		// The message is captured by the delegate and applied to the popup once it is opened.
		this.OpenPopup<PopupError>(delegate(PopupError p)
		{
			p.SetText(errMsg);
		}, null, null, null);
	}
}
