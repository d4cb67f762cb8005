/*
 * Runs a store popup for one of two currencies: coins when storeType is 0, credits when it is 1.
 * OnAwake decides whether the offerwall and Fortumo purchase buttons are shown and where they sit.
 * Init turns server parameters into pack bands through DrawBands, which also sets storeType, then
 * knocks campaign decision points on entry and on close. OnStart subscribes to player-variable
 * updates and sets up the balance label and the promotional-code area; OnDie unsubscribes.
 * OnUserVariablesUpdated switches the title, balance and currency icon to match storeType.
 */
using System;
using Fortumo;
using TaldaRio.Extensions;
using Sfs2X.Entities.Data;
using UnityEngine;

public class PopupStore : TaldaRio.Popup
{
    /// <summary>
    /// Prefab cloned once for each pack drawn in DrawBands.
    /// </summary>
    public GameObject StoreBandWidget;
    public TaldaRio.Button ButtonBuyFortumo;
    /// <summary>
    /// Stays 0 until DrawBands sets it from pack data, so a Fortumo touch or a redraw made before
    /// Init acts as coins.
    /// </summary>
    private int storeType;
    private tk2dTextMesh labelCode;
    private GameObject promotionalLayer;

    protected override void OnAwake()
    {
        base.OnAwake();

        TaldaRio.Button buttonClose = this.GetChildButton("ButtonClose");
        if (buttonClose)
        {
            buttonClose.OnTouched = delegate(TaldaRio.Button x) { Close(); };
        }

        var buttonBuyTrialPay = this.GetChildButton("ButtonBuyTrialPay");
        this.ButtonBuyFortumo = this.GetChildButton("ButtonBuyFortumo");

        this.promotionalLayer = this.GetChildGameObject("PromotionalLayer");

        var tp = TaldaRio.PersistentSingleton<TaldaRio.AdController, TaldaRio.ShowInHierarchy>
            .Instance.Find<TaldaRio.TrialPayProvider>();

        // The offerwall button is offered only when the button exists, the provider is found and
        // passes InitCheck, and the client allows offerwalls.
        var tpAvailable = (buttonBuyTrialPay != null && tp != null && tp.InitCheck
                           && TaldaRio.PersistentSingleton<TaldaRio.GameController, TaldaRio.ShowInHierarchyNoSpawn>
                               .Instance.Client.ShowOfferwalls);
        var fortumoAvailable = this.ButtonBuyFortumo != null && FortumoPlugin.Initialized;

        // True when at most one purchase route is available; that button then moves to the shared
        // virtual slot at unit scale. When neither route is available, both buttons stay hidden.
        var onlyOneApproachAvailable = !fortumoAvailable || !tpAvailable;

        if (buttonBuyTrialPay)
        {
            buttonBuyTrialPay.gameObject.SetActive(tpAvailable);
        }

        if (tpAvailable)
        {
            // Added with += rather than assigned, and the provider is looked up again when
            // touched; a failed open is only logged.
            buttonBuyTrialPay.OnTouched += _ =>
            {

                TaldaRio.PersistentSingleton<TaldaRio.AdController, TaldaRio.ShowInHierarchy>.Instance
                        .Find<TaldaRio.TrialPayProvider>().ShowAd("coins", false, null, (bool ok) =>
                        {
                            if (!ok)
                            {
                                Debug.LogWarning("Error opening TrialPay offerwall");
                            }
                        });


            };

            if (onlyOneApproachAvailable)
            {
                var trialPayPosition = this.GetChildTransform("VirtualPositionTrialPay");
                if (trialPayPosition)
                {
                    buttonBuyTrialPay.transform.localPosition = trialPayPosition.localPosition;
                    buttonBuyTrialPay.transform.localScale = Vector3.one;
                }
            }
        }

        if (this.ButtonBuyFortumo)
        {
            this.ButtonBuyFortumo.gameObject.SetActive(fortumoAvailable);
        }

        if (fortumoAvailable)
        {
            this.ButtonBuyFortumo.OnTouched = delegate (TaldaRio.Button x)
            {
                // The zone is chosen when the button is touched, so it follows the storeType set
                // by DrawBands after OnAwake.
                var zone = storeType == 0 ?
                    TaldaRio.PaymentZone.Coins : TaldaRio.PaymentZone.Credits;

                TaldaRio.PersistentSingleton<TaldaRio.FortumoPayments, TaldaRio.HideInHierarchy>.Instance
                    .BeginPurchase(new TaldaRio.FortumoPayments.Coins(), zone, (res, receipt) =>
                    {
                        // Only a "completed" result closes the store; any other result leaves it
                        // open.
                        if (res.Equals("completed"))
                        {
                            Close();
                        }
                    });
            };

            if (onlyOneApproachAvailable)
            {
                var fortumoPosition = this.GetChildTransform("VirtualPositionTrialPay");
                if (fortumoPosition)
                {
                    this.ButtonBuyFortumo.transform.localPosition = fortumoPosition.localPosition;
                    this.ButtonBuyFortumo.transform.localScale = Vector3.one;
                }
            }
        }
    }
    
    protected override void OnStart()
    {
        base.OnStart();

        // Removing before adding keeps a single subscription even if OnStart runs more than once.
        gameClient.Player.OnUserVariablesUpdated -= OnUserVariablesUpdated;
        gameClient.Player.OnUserVariablesUpdated += OnUserVariablesUpdated;

        OnUserVariablesUpdated(false);

        if (!TaldaRio.PersistentSingleton<TaldaRio.GameController, TaldaRio.ShowInHierarchyNoSpawn>
            .Instance.Client.ShowPubli)
        {
            this.GetChildLabel("LabelAds").Map(label => label.gameObject.SetActive(false));
        }

        var balanceValue = this.GetChildWidget<LabelAnimatedNumber>("LabelActualBalanceValue");
        // The balance is set directly here with ForceValue, while later updates go through
        // SetNextValue.
        balanceValue.Map(obj => obj.ForceValue(this.storeType == 0 ?
            gameClient.Player.UserVariables.Coins : gameClient.Player.UserVariables.Credits));

        if (TaldaRio.GameController.GetGlobalFlag("game.conf.enable_promotional_code"))
        {
            this.labelCode = this.GetChildLabel("PromotionalCodeLabel");
            var buttonApplyCode = this.GetChildButton("ButtonApplyCode");
            if (buttonApplyCode)
            {
                buttonApplyCode.OnTouched = (_) =>
                {
                    // The typed code and "coins" or "credits" are sent to the discount-code
                    // decision point; what happens next is decided by the campaign manager.
                    var storeTypeKey = this.storeType == 0 ? "coins" : "credits";

                    var campaignData = new System.Collections.Hashtable();
                    campaignData.Add("code", this.labelCode.text);
                    campaignData.Add("storeType", storeTypeKey);
                    TaldaRio.CampaignManager.KnockDecisionPoint(TaldaRio.CampaignManager.DecisionPoint.DISCOUNT_CODE, campaignData);
                };
            }
        }
        else if (this.promotionalLayer != null)
        {
            // With promotional codes disabled, the ads label takes the hidden promo layer's
            // vertical position.
            this.GetChildLabel("LabelAds").transform.localPosition = new Vector3(0, this.promotionalLayer.transform.localPosition.y, 0);
            this.promotionalLayer.SetActive(false);
        }
    }

    protected override void OnDie()
    {
        gameClient.Player.OnUserVariablesUpdated -= OnUserVariablesUpdated;
        base.OnDie();
    }

    /// <summary>
    /// Shows the title and balance for the current currency and hides the other currency's icon.
    /// Store type 1 also hides the Fortumo button, and any value other than 0 or 1 leaves
    /// everything unchanged.
    /// </summary>
    private void OnUserVariablesUpdated(bool animate)
    {
        var balanceValue = this.GetChildWidget<LabelAnimatedNumber>("LabelActualBalanceValue");
        if (this.storeType == 0)
        {
            tk2dTextMesh labelTitle = this.GetChildLabel("LabelTitle");
            if (labelTitle)
            {
                labelTitle.text = TaldaRio.Singleton<TaldaRio.Locales, TaldaRio.SingletonNoFeatures>.GetInstance().Get("PopupStore.title1");
            }
            if (balanceValue)
            {
                balanceValue.SetNextValue(gameClient.Player.UserVariables.Coins);
            }
            tk2dSprite spriteBalanceCredits = this.GetChildSprite("SpriteActualBalanceIconCredits");
            if (spriteBalanceCredits)
            {
                spriteBalanceCredits.gameObject.SetActive(false);
            }
        }
        else if (storeType == 1)
        {
            if (this.ButtonBuyFortumo)
            {
                this.ButtonBuyFortumo.gameObject.SetActive(false);
            }
            this.GetChildLabel("LabelTitle").text = TaldaRio.Singleton<TaldaRio.Locales, TaldaRio.SingletonNoFeatures>.GetInstance().Get("PopupStore.title2");
            if (balanceValue)
            {
                balanceValue.SetNextValue(gameClient.Player.UserVariables.Credits);
            }
            tk2dSprite spriteBalanceCoins = this.GetChildSprite("SpriteActualBalanceIconCoins");
            if (spriteBalanceCoins)
            {
                spriteBalanceCoins.gameObject.SetActive(false);
            }
        }
    }

    public virtual void Init(ISFSObject parameters)
    {
        // Missing "pcmp" or "cp" arrays default to empty arrays, so no bands are drawn, and a
        // missing "pm" passes null on to each band.
        string paymentMethod = parameters.GetString("pm", null);
        var paymentMethods = parameters.GetArray("pcmp", new SFSArray());
        var packs = parameters.GetArray("cp", new SFSArray());
        DrawBands(paymentMethod, paymentMethods, packs);
        CampaignsLogic();
    }

    protected void CampaignsLogic()
    {
        TaldaRio.CampaignManager.KnockDecisionPoint(
            this.storeType == 0 ?
                TaldaRio.CampaignManager.DecisionPoint.NESTED_STORE_COINS :
                TaldaRio.CampaignManager.DecisionPoint.NESTED_STORE_CREDITS
        );
        // Each call adds another close handler, and the leave point is picked from storeType at
        // close time.
        this.OnClosed += _ => TaldaRio.CampaignManager.KnockDecisionPoint(
            this.storeType == 0 ?
                TaldaRio.CampaignManager.DecisionPoint.NESTED_STORE_COINS_LEAVE :
                TaldaRio.CampaignManager.DecisionPoint.NESTED_STORE_CREDITS_LEAVE
        );
    }

    private void DrawBands(string paymentMethod, ISFSArray paymentMethods, ISFSArray packs)
    {
        this.storeType = 0;
        int count = 0;

        // One band is placed per child slot until the packs run out; any extra slots stay empty,
        // and packs beyond the slot count are not drawn.
        foreach (Transform bandPosition in base.transform.FindChild("VirtualBandsList"))
        {
            if (packs.Size() > count)
            {
                GameObject bandClone = InstantiateObject(StoreBandWidget, bandPosition.transform);
                bandClone.transform.position = bandPosition.gameObject.transform.position;
                var bandScript = bandClone.GetComponent<StoreBandWidget>();
                // Packs fill the slots in reverse order: with 3 packs, slot 0 gets pack 2 and slot
                // 2 gets pack 0, numbered 1 to 3.
                var reverseIndex = packs.Size() - count - 1;
                var packData = packs.GetSFSObject(reverseIndex);
                bandScript.Init(paymentMethod, paymentMethods, packData, count + 1);
                count++;
                // Overwritten for each band, so the last pack drawn decides the currency; with no
                // packs it stays 0.
                storeType = packData.GetByte("currencyType");
            }
        }
        // The refresh runs after storeType is known, so the title and icons match the drawn packs.
        OnUserVariablesUpdated(false);
    }
}
