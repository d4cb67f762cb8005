/*
 * Builds one store entry from a currency pack that arrives as an SFS object, and starts its
 * purchase. Init chooses the badge, image and value labels from pos and the pack's fields, sets
 * the price text for the payment method and hooks the entry's button to BeginPurchase.
 * BeginPurchase sends the purchase to BoaCompra or to the platform store. For the default stores
 * it may first ask the server for BoaCompra packs, tagged with the zone built in
 * SetupPurchaseParameters, and let the user choose. A purchase that reports "completed" makes the
 * widget request the packs of the same currency type again.
 */
using System;
using System.Linq;
using System.Text;
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;
using Sfs2X.Entities.Data;
using CurrencyPack = TaldaRio.BoaCompraPayments.CurrencyPack;
using GenericProduct = TaldaRio.PlatformPayments.GenericProduct;

public class StoreBandWidget : WidgetContainer
{
	/// <summary>
	/// Zone tag sent with the BoaCompra packs request and compared against replies, so each widget
	/// takes only its own answer; the tag differs per payment method and position.
	/// </summary>
	string boacompraRequestZone;
	private byte type;
	
	public virtual void Init(string paymentMethod, ISFSArray paymentMethods, ISFSObject pack, int pos)
	{
		SetupPurchaseParameters(paymentMethod, pos);

		GetChildSprite("SpriteGiftBg").gameObject.SetActive(false);
		
		// Position 1 gets the best-offer badge, position 3 the top-seller badge, and all others
		// hide the badge.
		if (pos == 1)
		{
			GetChildSprite("SpriteBestValue").SetSprite("estrella_mejor-oferta");
			GetChildLabel("LabelBestValue").text = Locales.GetInstance().Get("PopupStore.bestOffer");
		}
		else if (pos == 3)
		{
			GetChildSprite("SpriteBestValue").SetSprite("estrella_mas-vendido");
			GetChildLabel("LabelBestValue").text = Locales.GetInstance().Get("PopupStore.topSeller");
		}
		else
			GetChildSprite("SpriteBestValue").gameObject.SetActive(false);
		
		type = pack.GetByte("currencyType");
		
		// Currency type 0 uses "monedas" plus pos as the sprite name; any other type uses
		// "creditos" plus pos.
		GetChildSprite("SpriteImage").SetSprite(((type == 0) ? "monedas" : "creditos") + pos);
		
		int amount = pack.GetInt("amount");
		// bonus starts as the full amount and, when there is a discount, becomes the amount minus
		// the discount share; amount minus bonus is shown as the free extra.
		int bonus = amount;
		int discount = pack.ContainsKey("discount") ? pack.GetShort("discount") : 0;
		
		tk2dTextMesh labelFreeValue = GetChildLabel("LabelFreeValue");

		if (discount == 0)
			labelFreeValue.gameObject.SetActive(false);
		else
		{
			// This is integer math, and bonuses of 1000 or more are rounded to two significant
			// digits. For example, amount 2500 with discount 33 gives 825 off and bonus 1675.
			// Log10 is 3.22, which rounds to 3, so roundTo is 100 and 16.75 rounds to 17, giving
			// bonus 1700. The free label then shows "+ 800".
			bonus -= amount * discount / 100;
			
			if (bonus >= 1000)
			{
				int roundTo = Convert.ToInt32(Mathf.Pow(10, (Mathf.RoundToInt(Mathf.Log10(bonus)) -1)));
				bonus = Mathf.RoundToInt((float)bonus / roundTo) * roundTo;
			}
			
			int total = amount - bonus;
			
			labelFreeValue.text = "+ " + total.ToStringLocale();
		}

		// A missing or zero multiplier shows the plain value panel. Otherwise the new-value panel
		// shows bonus, and the old value is bonus divided by the multiplier.
		float multiplier = pack.ContainsKey("multiplierf") ? pack.GetFloat("multiplierf", 0f) : 0f;
		
		tk2dTextMesh LabelOldValue = GetChildLabel("LabelOldValue");
		
		if (multiplier == 0)
		{
			var newValuePanel = GetChildGameObject("NewValuePanel");
			newValuePanel.SetActive(false);
				
			GetChildLabel(@"NormalValuePanel/LabelValue").text = bonus.ToStringLocale();
			
			GetChildSprite("Sprite2x1").gameObject.SetActive(false);
		}
		else
		{
			var normalValuePanel = GetChildGameObject("NormalValuePanel");
			normalValuePanel.SetActive(false);
			
			GetChildLabel(@"NewValuePanel/LabelValue").text = bonus.ToStringLocale();
			
			float value = bonus / multiplier;
			
			LabelOldValue.text = value.ToStringLocale(0);
			
			// A whole multiplier such as 2 shows "2X1". A fractional one shows the gain: for
			// example, bonus 1500 with multiplier 1.5 gives an old value of 1000 and "+50%".
			if (multiplier % 1f == 0f)
				GetChildLabel("Label2x1").text = @multiplier.ToString("####") + "X1";
			else
			{
				float valuePercent = (bonus - value) / value * 100;
				GetChildLabel("Label2x1").text = "+" + valuePercent.ToString("####") + "%";
			}
				
		}
		
		// BUTTONS
		
		Button btn = GetComponent<Button>() as Button;
		tk2dTextMesh labelPrice = btn.GetChildLabel("LabelPrice");
		labelPrice.text = GetLabelPriceText(paymentMethod, pack);
		
		// Assigning the handler, rather than adding it, keeps only one purchase handler if Init
		// runs again.
		btn.OnTouched = (_) => BeginPurchase(paymentMethod, paymentMethods, pack);
	}
	
	protected void SetupPurchaseParameters(string paymentMethod, int pos)
	{
		boacompraRequestZone = string.Format("StoreBandWidget.BoaCompraCurrencyPacksRequest_{0}_{1}", paymentMethod, pos);
	}
	
	protected string GetLabelPriceText(string paymentMethod, ISFSObject pack)
	{
		// BoaCompra packs are priced from their own data. Other packs need a "paymentUid" and are
		// priced by the platform store; without one, an error is logged and "???" is shown.
		if (paymentMethod == "BOACOMPRA")
		{
			var boaCompraPack = new CurrencyPack(pack);
			return boaCompraPack.FormatPrice;
		}
		else if (pack.ContainsKey("paymentUid"))
		{
			string paymentUid = pack.GetUtfString("paymentUid");
			GenericProduct platformProduct = new GenericProduct(paymentUid);
			return PlatformPayments.Instance.GetProductPriceLabel(platformProduct);
		}
		else
		{
			Debug.LogError("StoreBandWidget: Unknown payment method (" + paymentMethod + ")");
			return "???";
		}
	}
	
	/**
	 * Called when the user presses the Buy button.
	 * Asks the user what payment method he wants if he can chose and redicts the purchase to that payment method.
	 */
	protected void BeginPurchase(string paymentMethod, ISFSArray paymentMethods, ISFSObject pack)
	{
		// The country is read at the time of the touch and passed on to OnPurchase.
		var country = GameController.Instance.Client.Player.UserVariables.Country;
		
		StoreController.StorePurchaseCallback callback = delegate(string result, PaymentReceipt receipt) {
			OnPurchase(paymentMethod, paymentMethods, country, pack, result);
		};
		
		// Currency type 0 buys in the XP zone; any other value buys in the Cash zone.
		PaymentZone z = (pack.GetByte("currencyType") == 0) ? PaymentZone.XP : PaymentZone.Cash;
		
		// A non-BoaCompra pack without a "paymentUid" starts no purchase.
		if (paymentMethod == "BOACOMPRA")
		{
			var boaCompraPack = new CurrencyPack(pack);
			BoaCompraPayments.Instance.BeginPurchase(boaCompraPack, z, callback);
			
		} else if (pack.ContainsKey("paymentUid")) {
			
			string paymentUid = pack.GetUtfString("paymentUid");
			GenericProduct platformProduct = new GenericProduct(paymentUid);
			
			// The choice is offered only for PLAYSTORE or ITUNES, and only when the server lists
			// BoaCompra for the player's country.
			if (ShouldShowPaymentMethodOptionsBeforePurchase(paymentMethod, paymentMethods, country)) {
				// Show option to choose payment method when on GooglePlay and BoaCompra is available to the user
				RequestBoaCompraProduct(country, pack).MapCont(boaCompraProduct => {
					// This runs once the chained requests finish after Run. Each of the popup's
					// two options starts its own purchase with the same callback, and a failed
					// lookup falls back to the platform store.
					if (boaCompraProduct != null)
					{
						string title = Locales.GetInstance().Get("PopupPaymentMethod.ChoosePaymentMethod");
						string optionAStore = Locales.GetInstance().GetDefault("PopupPaymentMethod.GooglePlay", "Google Play");
						string optionBStore = Locales.GetInstance().GetDefault("PopupPaymentMethod.BoaCompra", "BoaCompra");
						string optionAStoreInfo = Locales.GetInstance().GetDefault("PopupPaymentMethod.GooglePlayInfo", string.Empty);
						string optionBStoreInfo = Locales.GetInstance().GetDefault("PopupPaymentMethod.BoaCompraMoreInfo", string.Empty);
						PopupPaymentMethod.Ask(
							title,
							optionAStore,
							optionBStore,
							() => { PlatformPayments.Instance.BeginPurchase(platformProduct, z, callback); },
							() => { BoaCompraPayments.Instance.BeginPurchase(boaCompraProduct, z, callback); },
							optionAStoreInfo,
							optionBStoreInfo);
					}
					else 
					{
						Debug.LogWarning("StoreBandWidget: Could not find matching BoaCompra currency pack");
						PlatformPayments.Instance.BeginPurchase(platformProduct, z, callback);
					}
				}).Run();
			} else {
				PlatformPayments.Instance.BeginPurchase(platformProduct, z, callback);
			}
		}
	}
	
	/**
	 * Called when a purchase completes so we can refresh our information.
	 */
	void OnPurchase(string paymentMethod, ISFSArray paymentMethods, string country, ISFSObject pack, string result)
	{
		PSLog.L(CommonLogCategories.Store)(PSLog.Format("StoreBandWidget: OnPurchase " + result));
		
		// Only "completed" triggers a refresh, using the currency type stored by Init.
		if (result.Equals("completed"))
		{
			gameClient.RequestCurrencyPacks((type == 0) ? CurrencyType.XP : CurrencyType.Cash);
		}
	}
	
	private static bool IsDefaultStore(string paymentMethod)
	{
		return paymentMethod == "PLAYSTORE" || paymentMethod == "ITUNES";
	}
	
	private static bool ShouldShowPaymentMethodOptionsBeforePurchase(string paymentMethod, ISFSArray paymentMethods, string country)
	{
		return IsDefaultStore(paymentMethod) && IsBoaCompraAvailable(paymentMethods, country);
	}
	
	private static bool IsBoaCompraAvailable(ISFSArray paymentMethods, string country)
	{
		// Entries are checked in order and the first usable BoaCompra entry wins. An entry with a
		// "country" key counts only if its iso code equals the player's country; one without that
		// key counts for any country.
		foreach (ISFSObject paymentMethod in paymentMethods) {
			
			string uid = paymentMethod.GetObject("method", null).NullChain(obj => obj.GetString("uid", string.Empty));
			
			if (uid == "BOACOMPRA") {
				
				if (paymentMethod.ContainsKey("country") &&
				    country != paymentMethod.GetObject("country", null).NullChain(co => co.GetString("iso", string.Empty)))
				{
					continue;
				}
				
				PSLog.L(CommonLogCategories.Store)(PSLog.Format("StoreBandWidget: BoaCompra is available"));
				return true;
			}
		}
		
		PSLog.L(CommonLogCategories.Store)(PSLog.Format("StoreBandWidget: BoaCompra not available"));
		return false;
	}
	
	/**
	 * Requests the list of BoaCompra available packs to the server.
	 */
	Cont.ContT<ISFSArray> RequestBoaCompraPacks(string country, TaldaRio.CurrencyType currencyType)
	{
		// The listener is registered before the request is sent. Replies with another zone are
		// ignored and leave the listener in place. The first reply with the matching zone
		// unregisters it and yields the "cp" array (empty if absent), or null when its "pm" is not
		// BOACOMPRA.
		return new Cont.ContT<ISFSArray>((callback) => {
			SubscribeToServerExtension("currency.packs", (parameters) => {
				
				if (!parameters.ContainsKey("zone") || parameters.GetString("zone", string.Empty) != @boacompraRequestZone)
				{
					return;
				}
				
				GameController.Instance.Client.UnregisterServerListener(this, "currency.packs");
				
				if (parameters.GetString("pm", string.Empty) == "BOACOMPRA")
				{
					PSLog.L(CommonLogCategories.Store)(PSLog.Format("Received BOACOMPRA packs"));
					ISFSArray packs = parameters.GetArray("cp",  new SFSArray());
					callback(packs);
				}
				else
				{
					PSLog.W(CommonLogCategories.Store)(PSLog.Format("Received currency.packs with zone " + @boacompraRequestZone + " but pm is not BOACOMPRA"));
					callback(null);
				}
			});
			
			GameController.Instance.Client.RequestCurrencyPacks(currencyType, "BOACOMPRA", country, @boacompraRequestZone);
			
		});
	}

	/**
	 * Requests the currency pack from BoaCompra that is more similar to the given one.
	 */
	Cont.ContT<TaldaRio.BoaCompraPayments.CurrencyPack> RequestBoaCompraProduct(string country, ISFSObject pack)
	{
		// A missing amount reads as -1. An unknown currency type resolves at once with null, and
		// no request is sent.
		int packAmount = pack.GetInt("amount", -1);
		var packCurrencyType = TaldaRio.CurrencyTypeConv.FromInt(pack.GetInt("currencyType", -1)); 
		
		if (!packCurrencyType.HasValue)
			return new Cont.ContT<TaldaRio.BoaCompraPayments.CurrencyPack>(k => k(null));
		
		var requestPacks = RequestBoaCompraPacks(country, packCurrencyType.Value);
		
		// Picks the server pack whose amount differs least from this one. For example, for 1000
		// against packs of 900 and 1200, the differences are 100 and 200, so the 900 pack is
		// chosen. A null reply, or no pack at all, yields null.
		var result = requestPacks.MapCont(packs => {
			
			if (packs == null)
				return null;
			
			// Find pack with the closest amount or return null if there are none
			return packs.Cast<ISFSObject>()
				        .MinOnOrDef(null, otherPack => Math.Abs(packAmount - otherPack.GetInt("amount", -1)))
				        .NullChain(p => new CurrencyPack(p)); 
			
		});
		
		return result;
	}
}
