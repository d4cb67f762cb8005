/*
 * Displays the player's coin and credit balances and animates changes to them, while the two
 * buttons request the currency packs for each type. On start it subscribes to the player's
 * user-variable update event and sets both counters without animation. On each update it compares
 * the new balances with the last ones stored, shows a signed delta label, may open a
 * currency-added popup and moves the counters. OnDie removes the subscription.
 */
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;

public class UserEconomyInfoWidget : WidgetContainer
{
	/// <summary>
	/// Seconds given to each animated counter change; it is set to 4 in OnStart and is 0 before
	/// that.
	/// </summary>
	float duration;

	
	tk2dTextMesh coinsAddedLabel;
	tk2dTextMesh creditsAddedLabel;
	LabelAnimatedNumber labelCoins;
	LabelAnimatedNumber labelCredits;
	tk2dSprite levelPowerUp;
	/// <summary>
	/// Last balances shown. A value of 0 acts as "not yet known": a change away from 0 snaps the
	/// counter and opens no popup.
	/// </summary>
	long lastCoinAmount = 0;
	long lastCreditAmount = 0;

	#region Awake
	protected override void OnAwake()
	{
		base.OnAwake();
		coinsAddedLabel = GetChildLabel("LabelCoinsAdded");
		creditsAddedLabel = GetChildLabel("LabelCreditsAdded");
		labelCoins = this.GetChildWidget<LabelAnimatedNumber>("LabelNumCoins");
		labelCredits = this.GetChildWidget<LabelAnimatedNumber>("LabelNumCredits");
		levelPowerUp = GetChildSprite("CoinsLevelUpRay");

		// The delta labels start hidden.
		if (coinsAddedLabel)
		{
			coinsAddedLabel.SetActive(false);
		}
		if (creditsAddedLabel)
		{
			creditsAddedLabel.SetActive(false);
		}
	}
	#endregion

	#region Start
	protected override void OnStart()
	{
		base.OnStart();

		#region Buttons
		var buttonCoins = GetChildButton("ButtonCoins");
		var buttonCredits = GetChildButton("ButtonCredits");
		if (buttonCoins)
		{
			buttonCoins.OnTouched = (_) => gameClient.RequestCurrencyPacks(CurrencyType.Coins);
		}
		if (buttonCredits)
		{
			buttonCredits.OnTouched = (_) => gameClient.RequestCurrencyPacks(CurrencyType.Credits);
		}
		#endregion

		#region Euconomy Info Update
		// Removing before adding keeps a repeated start from subscribing the handler twice.
		gameClient.Player.OnUserVariablesUpdated -= OnUserVariablesUpdated;
		gameClient.Player.OnUserVariablesUpdated += OnUserVariablesUpdated;
		//forzing with no animation so it doesn't fail when only we press the button
		{
			lastCoinAmount = gameClient.Player.UserVariables.Coins;
			lastCreditAmount = gameClient.Player.UserVariables.Credits;
			if (labelCoins)
			{
				labelCoins.ForceValue(lastCoinAmount);
			}
			if (labelCredits)
			{
				labelCredits.ForceValue(lastCreditAmount);
			}
		}
		if (levelPowerUp)
		{
			levelPowerUp.gameObject.SetActive(false);
		}
		#endregion

		duration = 4f;
	}
	#endregion Start

	#region Destroy
	protected override void OnDie()
	{

		if (gameClient != null)
		{
			if (gameClient.Player != null)
			{
				gameClient.Player.OnUserVariablesUpdated -= OnUserVariablesUpdated;
			}
		}
		base.OnDie();
	}
	#endregion Destroy

	#region Events Handlers
	public void OnUserVariablesUpdated(bool animate)
	{
		// Nothing happens unless the player has user variables and NotifyVariablesUpdated is set.
		if (gameClient.Player.UserVariables != null && gameClient.Player.NotifyVariablesUpdated)
		{
			if (animate)
			{
				if (lastCoinAmount != gameClient.Player.UserVariables.Coins)
				{
					// Delta from the last shown balance: 1000 to 1250 shows "+250", and 1250 to
					// 1000 shows "-250" because the negative number carries its own sign.
					var toAdd = gameClient.Player.UserVariables.Coins - lastCoinAmount;
					var positive = toAdd >= 0;

					//Animation
					if (positive && lastCoinAmount != 0)
					{
						// The popup opens only when no object named
						// "AnimationCoinsExplosion(Clone)" exists, so an effect already on screen
						// suppresses it; the delta is cast to int.
						var coinfx = GameObject.Find("AnimationCoinsExplosion(Clone)");
						if (coinfx == null)
						{
							gameClient.OpenPopupCurrencyAdded(CurrencyType.Coins, (int) toAdd);
						}
					}

					if (coinsAddedLabel)
					{
						coinsAddedLabel.SetActive(false);
						coinsAddedLabel.text = positive ? "+" + toAdd.ToStringLocale() : toAdd.ToStringLocale();
						var animation = coinsAddedLabel.GetComponent<Animation>();
						// Stopping first restarts the animation from its beginning when a new
						// change arrives while the previous one still plays.
						animation.Stop();
						animation.Play();
					}

					// Snaps the counter when the old balance was 0; the stored amount is replaced
					// only afterwards, so that check still sees the old value.
					UpdatePlayerAttribute(CurrencyType.Coins, lastCoinAmount == 0);
					lastCoinAmount = gameClient.Player.UserVariables.Coins;
				}
				if (lastCreditAmount != gameClient.Player.UserVariables.Credits)
				{
					var toAdd = gameClient.Player.UserVariables.Credits - lastCreditAmount;
					var positive = toAdd >= 0;

					//Animation
					if (positive && lastCreditAmount != 0)
					{
						// The credits popup is guarded by the same coin explosion object name.
						var creditfx = GameObject.Find("AnimationCoinsExplosion(Clone)");
						if (creditfx == null)
						{
							gameClient.OpenPopupCurrencyAdded(CurrencyType.Credits, (int) toAdd);
						}
					}

					if (creditsAddedLabel)
					{
						creditsAddedLabel.SetActive(false);
						creditsAddedLabel.text = positive ? "+" + toAdd.ToStringLocale() : toAdd.ToStringLocale();
						var animation = creditsAddedLabel.GetComponent<Animation>();
						animation.Stop();
						animation.Play();
					}

					UpdatePlayerAttribute(CurrencyType.Credits, lastCreditAmount == 0);
					lastCreditAmount = gameClient.Player.UserVariables.Credits;
				}
			}
			else
			{
				// Without animation, both stored balances and counters jump straight to the
				// current values, and no delta label or popup is shown.
				lastCoinAmount = gameClient.Player.UserVariables.Coins;
				lastCreditAmount = gameClient.Player.UserVariables.Credits;
				if (labelCoins)
				{
					labelCoins.ForceValue(lastCoinAmount);
				}
				if (labelCredits)
				{
					labelCredits.ForceValue(lastCreditAmount);
				}
			}
			if (levelPowerUp)
			{
				levelPowerUp.gameObject.SetActive(false);
			}
			// When MaxCoins is 0, the coin lock button is hidden once and the coins grid is laid
			// out again.
			if (gameClient.Player.UserVariables.MaxCoins == 0)
			{
				var lockCoins = GetChildButton("ButtonLockCoins");
				if (lockCoins && lockCoins.IsActive())
				{
					lockCoins.SetActive(false);
					var gridCoins = this.GetChildWidget<GridLayout>("GridCoins");
					if (gridCoins)
					{
						gridCoins.LayoutLater();
					}
				}
			}
		}
	}
	#endregion Events Handlers

	#region Update Methods
	/// <summary>
	/// Other currency types leave the counter null and do nothing. With forceValue the counter
	/// jumps to the balance; otherwise SetNextValue moves it there over the stored duration.
	/// </summary>
	public void UpdatePlayerAttribute(CurrencyType type, bool forceValue = false)
	{
		LabelAnimatedNumber counter = null;
		switch (type)
		{
			case CurrencyType.Coins:
				counter = this.labelCoins;
				break;
			case CurrencyType.Credits:
				counter = this.labelCredits;
				break;
		}
		if (counter != null)
		{
			counter.Duration = duration;
			if (forceValue)
			{
				counter.ForceValue(type == CurrencyType.Coins ? gameClient.Player.UserVariables.Coins : gameClient.Player.UserVariables.Credits);
			}
			else
			{
				counter.SetNextValue(type == CurrencyType.Coins ? gameClient.Player.UserVariables.Coins : gameClient.Player.UserVariables.Credits);
			}
		}
	}
	#endregion
}
