/*
 * Login popup that takes an email or phone number from one text field, decides which it is, and
 * starts an account login with it. On start the field is filled from the value saved in
 * PlayerPrefs. A phone number first gets a country code, fetched asynchronously, and is then saved
 * and passed to the connection retry. Failed checks or lookups open an error popup.
 */
using System.Text.RegularExpressions;
using TaldaRio;
using UnityEngine;
using System.Linq;
using Button = TaldaRio.Button;

public class PopupLogin : Popup
{
    private bool isPhone;
    private string emailOrPhone = string.Empty;

    protected override void OnStart()
    {
        base.OnStart();

        SetInitialFieldValue();

        GetChildButton("ButtonClose").OnTouched = x => Close();
        GetChildButton("ButtonLogin").OnTouched = x => Login();

        Closable = false;
    }

    private void SetInitialFieldValue()
    {
        MakeInitialFieldValue();
        var tfPhone = GetChildWidget<TextField>("TextFieldMail");
        tfPhone.SetText(emailOrPhone);
    }

    private void MakeInitialFieldValue()
    {
        emailOrPhone = PlayerPrefs.GetString("savedEmailOrPhone", string.Empty);
        // A saved phone has the form "code-number", so only the part after the first dash is
        // shown; for example "44-7700" displays "7700".
        if (IsNotEmpty() && emailOrPhone.Contains("-") && !ValidateMail())
        {
            var phoneParts = emailOrPhone.Split('-');
            emailOrPhone = phoneParts[1];
        }
    }

    private bool IsNotEmpty()
    {
        return !string.IsNullOrEmpty(emailOrPhone);
    }

    private void Login()
    {
        emailOrPhone = GetChildWidget<TextField>("TextFieldMail").GetText();
        // The phone check runs first: an all-digit entry is a phone, and anything else must match
        // the email pattern.
        if (LooksLikePhone())
        {
            isPhone = true;
            BeforeLoginPlayer();
        }
        else if (ValidateMail())
        {
            isPhone = false;
            BeforeLoginPlayer();
        }
        else
        {
            OpenErrorPopup(Locales.GetInstance().Get("SignUpErrors.badLogin"));
        }
    }

    private bool LooksLikePhone()
    {
        // The emptiness check matters because All returns true for an empty string.
        return IsNotEmpty() && emailOrPhone.All(char.IsDigit);
    }

    private void BeforeLoginPlayer()
    {
        ShowLoading("PopupLoading.connecting", "PopupLoginLoading");

        if (isPhone)
        {
            PhoneUtils.GetUsersCountryCode((error, countryCode) =>
            {
                if (!string.IsNullOrEmpty(error))
                {
                    CloseLoadingPopup();
                    OpenErrorPopup(Locales.GetInstance().Get("PSLoginError.error"));
                    return;
                }
                // Builds the "code-number" form that MakeInitialFieldValue splits apart again.
                emailOrPhone = $"{countryCode}-{emailOrPhone}";
                LoginPlayer();
            });
        }
        else
        {
            LoginPlayer();
        }
    }

    private void LoginPlayer()
    {
        // This stored value is what MakeInitialFieldValue reads the next time the popup starts.
        PlayerPrefs.SetString("savedEmailOrPhone", emailOrPhone);
        PlayerPrefs.SetInt("savedIsPhone", isPhone ? 1 : 0);

        PersistentSingleton<GameController>.Instance.Connection.Retry(TalsavikConnection.LoginType.AccountKit);
        CloseLoadingPopup();
    }

    private bool ValidateMail()
    {
        var regEx = new Regex(@"^[A-Z0-9a-z._%+-]+@[A-Za-z0-9.-]+\.[A-Za-z]{2,}$");
        return regEx.IsMatch(emailOrPhone);
    }

    private void CloseLoadingPopup()
    {
        CloseLoading("PopupLoginLoading");
    }

    private void OpenErrorPopup(string errMsg)
    {
        this.OpenPopup<PopupError>(p =>
        {
            p.SetText(errMsg);
        });
    }

    private void OpenPasswordErrorPopup(string errMsg)
    {
        this.OpenPopup<PopupPasswordError>(p =>
        {
            p.SetText(errMsg);
        });
    }
}
