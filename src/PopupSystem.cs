/*
 * A modal message popup that shows a text, a title, an optional remember checkbox and one action
 * button whose behaviour is chosen by an integer type code. OnAwake wires the close button once,
 * while Init sets up labels, button handlers and visibility on each call. Init stores the accept
 * callback in a field that the button handlers read when touched. The callback receives (accepted,
 * rememberChecked): the close button passes (false, false) and the other buttons pass true plus
 * the checkbox state.
 */
using System;
using TaldaRio.Extensions;

public class PopupSystem : TaldaRio.Popup
{
	private PopupLoading popupLoading;

	private TaldaRio.CheckBox checkBoxRemember;

	private Action<bool, bool> onAcceptAction;

	protected override void OnAwake()
	{
		base.OnAwake();
		Closable = false;
		this.checkBoxRemember = this.GetChildCheckBox("CheckBoxRemember");
		TaldaRio.Button buttonClose = this.GetChildButton("ButtonClose");
		// Registered once, so a close always reports a decline through whichever callback the
		// latest Init stored.
		buttonClose.OnTouched += delegate (TaldaRio.Button Button)
		{
			if (this.onAcceptAction != null)
			{
				this.onAcceptAction(false, false);
			}
			this.Close();
		};
	}

	public void Init(string text, int type = -1, string title = null, bool remember = false, Action<bool, bool> onAccept = null, bool hasButton = true, TaldaRio.ShaderPreset buttonPreset = null, bool autoClose = false)
	{
		// 27 is folded into 2 so it takes the coins branch below.
		if(type == 27) 
        {
            type = 2;
        }

		this.CloseLoading(null);
		// Handlers read this field when touched, not when they are added, so they use the callback
		// from the latest Init.
		this.onAcceptAction = onAccept;

		tk2dTextMesh labelTitle = this.GetChildLabel("LabelTitle");
		// An empty or null title falls back to the localized "PopupSystem.Title" text.
		labelTitle.text = ((!string.IsNullOrEmpty(title)) ? title :
            TaldaRio.Singleton<TaldaRio.Locales, TaldaRio.SingletonNoFeatures>.GetInstance().Get("PopupSystem.Title"));
        if (this.checkBoxRemember != null)
        {
            // The checkbox is shown only when remember is requested, and starts checked in that
            // case.
            this.checkBoxRemember.SetActive(remember);
            this.checkBoxRemember.SetChecked(remember, false);
        }

		tk2dTextMesh labelText = this.GetChildLabel("LabelText");
		bool showTitle = true;
		bool showButton = true;
		bool showFacebookButton = false;
		TaldaRio.Button buttonBuy = this.GetChildButton("ButtonBuy");
		// With no button the text moves down to y -4.3 to fill the space; with a button it sits at
		// y 46.
		if (!hasButton)
		{
			showButton = false;
			labelText.transform.localPosition = new UnityEngine.Vector3(0f, -4.3f, 0f);
		}
		else
		{
			labelText.transform.localPosition = new UnityEngine.Vector3(0f, 46f, 0f);
			if (buttonPreset != null)
			{
				buttonBuy.GetComponent<CustomShader>().Preset = buttonPreset;
			}
		}
		labelText.text = text;
		if (type == 2)
		{
			// Coins branch: the button requests coin packs, reports acceptance with the checkbox
			// state, then closes.
			buttonBuy.OnTouched += delegate (TaldaRio.Button _)
			{
				base.gameClient.RequestCurrencyPacks(TaldaRio.CurrencyType.Coins, null, null, null);
				if (this.onAcceptAction != null)
				{
					this.onAcceptAction(true, this.checkBoxRemember != null && this.checkBoxRemember.Checked);
				}
				this.Close();
			};
			TaldaRio.Scene currentScene = TaldaRio.GameController.GetCurrentScene();
			if (currentScene != null)
			{
				// Campaigns run only when a current scene exists, but the decision point is
				// knocked either way.
				this.StartCoroutine(currentScene.ShowCampaigns(TaldaRio.Scene.CampaignZone.NoCoins, false));
			}
            TaldaRio.CampaignManager.KnockDecisionPoint(TaldaRio.CampaignManager.DecisionPoint.NO_COINS);
            this.GetChildLabel("ButtonBuyText").text = TaldaRio.Singleton<TaldaRio.Locales, TaldaRio.SingletonNoFeatures>.GetInstance().Get("PopupSystem.ButtonBuy.Coins");
		}
		else if (type == 15)
		{
			// Credits branch, the same pattern as coins but for credit packs and the no-credits
			// zone.
			buttonBuy.OnTouched += delegate (TaldaRio.Button _)
			{
				base.gameClient.RequestCurrencyPacks(TaldaRio.CurrencyType.Credits, null, null, null);
				if (this.onAcceptAction != null)
				{
					this.onAcceptAction(true, this.checkBoxRemember != null && this.checkBoxRemember.Checked);
				}
				this.Close();
			};
			TaldaRio.Scene currentScene = TaldaRio.GameController.GetCurrentScene();
			if (currentScene != null)
			{
				this.StartCoroutine(currentScene.ShowCampaigns(TaldaRio.Scene.CampaignZone.NoCredits, false));
			}
            TaldaRio.CampaignManager.KnockDecisionPoint(TaldaRio.CampaignManager.DecisionPoint.NO_CREDITS);
            this.GetChildLabel("ButtonBuyText").text = TaldaRio.Singleton<TaldaRio.Locales, TaldaRio.SingletonNoFeatures>.GetInstance().Get("PopupSystem.ButtonBuy.Credits");
		}
		else
		{
			// Stays false only for the Facebook reminder; for example the default type -1 matches
			// no enum member and gets the generic Accept button.
			bool AcceptBtnTxt = false;
			if (type != (int)PopupSystem.CustomType.FacebookLoginReminer)
			{
				if (type != (int)PopupSystem.CustomType.GrantPromo)
				{
					if (type != (int)PopupSystem.CustomType.SimpleMessage)
					{
						AcceptBtnTxt = true;
					}
					else
					{
						// SimpleMessage hides the title unless a non-empty title was passed.
						showTitle = !string.IsNullOrEmpty(title);
						AcceptBtnTxt = true;
					}
				}
				else
				{
					this.GetChildLabel("LabelTitle").text = TaldaRio.Singleton<TaldaRio.Locales, TaldaRio.SingletonNoFeatures>.GetInstance().Get("PopupSystem.PSPromoTitle");
					AcceptBtnTxt = true;
				}
			}
			else
			{
				// The Facebook reminder hides the buy button and shows the Facebook one, whose
				// handler closes the popup before matching the account.
				showFacebookButton = true;
				showButton = false;
				this.GetChildLabel("LabelTitle").text = TaldaRio.Singleton<TaldaRio.Locales, TaldaRio.SingletonNoFeatures>.GetInstance().Get("PopupSystem.FacebookTitle");
				this.GetChildButton("ButtonFacebook").OnTouched += delegate (TaldaRio.Button _)
				{
					if (this.onAcceptAction != null)
					{
						this.onAcceptAction(true, this.checkBoxRemember != null && this.checkBoxRemember.Checked);
					}
					this.Close();
					TaldaRio.PersistentSingleton<TaldaRio.GameController, TaldaRio.ShowInHierarchyNoSpawn>.Instance.Connection.MatchFacebookAccount(null);
				};
				this.GetChildLabel("ButtonBuyText").text = string.Empty;
			}
			if (AcceptBtnTxt)
			{
				buttonBuy.OnTouched += delegate (TaldaRio.Button _)
				{
					if (this.onAcceptAction != null)
					{
						this.onAcceptAction(true, this.checkBoxRemember != null && this.checkBoxRemember.Checked);
					}
					this.Close();
				};
				this.GetChildLabel("ButtonBuyText").text = TaldaRio.Singleton<TaldaRio.Locales, TaldaRio.SingletonNoFeatures>.GetInstance().Get("Generic.Accept");
			}
		}
		// Visibility is applied only after all branches have set their flags.
		labelTitle.gameObject.SetActive(showTitle);
		buttonBuy.gameObject.SetActive(showButton);
		TaldaRio.Button buttonFacebook = this.GetChildButton("ButtonFacebook");
		buttonFacebook.gameObject.SetActive(showFacebookButton);
		if (autoClose)
		{
			// Close runs after 5 seconds unless the popup is closed sooner by a button.
			base.Invoke("Close", 5f);
		}
	}

	public void Init(string text, PopupSystem.CustomType customType, string title = null, bool remember = false, Action<bool, bool> onAccept = null, bool hasButton = true, TaldaRio.ShaderPreset buttonPreset = null, bool autoClose = false)
	{
		this.Init(text, (int)customType, title, remember, onAccept, hasButton, buttonPreset, autoClose);
	}

	/// <summary>
	/// Implicit values make these -100, -99 and -98.
	/// </summary>
	public enum CustomType
	{
		FacebookLoginReminer = -100,
		SimpleMessage,
		GrantPromo
	}
}
