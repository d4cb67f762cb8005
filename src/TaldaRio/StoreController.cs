/*
 * Coordinates in-app purchases, from store setup through server receipt validation to the final
 * result shown to the player. After login it fetches product definitions, then starts the UnityIAP
 * wrapper and the Fortumo and platform payment systems. Each purchase goes through BeginPurchase.
 * On success a pending receipt is recorded and posted to the game server. A verified or failed
 * outcome always ends in OnPurchaseFinished, which shows a popup, raises a global event and calls
 * the per-product callback and the OnStorePurchase event. Unconfirmed receipts are kept in memory
 * with persisted day timestamps, retried through VerifyPendingReceipts, and confirmed and dropped
 * once they pass the configured number of days.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TaldaRio.Events;
using TaldaRio.Extensions;
using UnityEngine;
using UnityEngine.Purchasing;
using XUPorterJSON;
namespace TaldaRio
{
    public class StoreController : PersistentSingleton<StoreController, ReuseGameObject>
    {
        private const CommonLogCategories LOG_CATEGORY = CommonLogCategories.Store;
        /// <summary>
        /// Stays null until InitBilling creates it. Later code such as GetProductPriceLabel and
        /// ClearExpiredReceipts dereferences it, so those calls assume billing has started.
        /// </summary>
        public UnityIAP unityIap = null;
        /// <summary>
        /// Static and set only in OnStoreInitialized, never cleared. It gates BeginPurchase, price
        /// lookups and the travel blocker.
        /// </summary>
        public static bool IsInitialized { get; private set; }
        /// <summary>
        /// Result is one of RESULT_COMPLETED, RESULT_FAILED or RESULT_CANCELED. The receipt may be
        /// null when a purchase fails before reaching a payment system.
        /// </summary>
        public delegate void StorePurchaseCallback(string Result, PaymentReceipt receipt);
        private StoreController.StorePurchaseCallback onStorePurchase;
        public event StoreController.StorePurchaseCallback OnStorePurchase
        {
            // Lock-free subscribe: it combines with a snapshot of the field and retries while
            // CompareExchange reports that another thread changed the field in between.
            add
            {
                StoreController.StorePurchaseCallback storePurchaseCallback = this.onStorePurchase;
                StoreController.StorePurchaseCallback storePurchaseCallback2;
                do
                {
                    storePurchaseCallback2 = storePurchaseCallback;
                    storePurchaseCallback = global::System.Threading.Interlocked.CompareExchange<StoreController.StorePurchaseCallback>(ref this.onStorePurchase, (StoreController.StorePurchaseCallback)global::System.Delegate.Combine(storePurchaseCallback2, value), storePurchaseCallback);
                }
                while ((object)storePurchaseCallback != (object)storePurchaseCallback2);
            }
            // Same compare-and-swap retry loop as add, using Delegate.Remove so concurrent
            // unsubscribes don't lose updates.
            remove
            {
                StoreController.StorePurchaseCallback storePurchaseCallback = this.onStorePurchase;
                StoreController.StorePurchaseCallback storePurchaseCallback2;
                do
                {
                    storePurchaseCallback2 = storePurchaseCallback;
                    storePurchaseCallback = global::System.Threading.Interlocked.CompareExchange<StoreController.StorePurchaseCallback>(ref this.onStorePurchase, (StoreController.StorePurchaseCallback)global::System.Delegate.Remove(storePurchaseCallback2, value), storePurchaseCallback);
                }
                while ((object)storePurchaseCallback != (object)storePurchaseCallback2);
            }
        }

        /// <summary>
        /// One pending callback per product. It is filled by RegisterCallback and emptied by
        /// InvokeAndRemoveCallback when a completed or failed result arrives.
        /// </summary>
        private Dictionary<IProduct, StoreController.StorePurchaseCallback> registeredCallbacks = new Dictionary<IProduct, StoreController.StorePurchaseCallback>();
        /// <summary>
        /// False while VerifyPendingReceipts is working through receipts, true once the sequential
        /// check in CheckPendingReceipts runs out of receipts.
        /// </summary>
        public bool ShowStartupVerify { get; private set; }
        public static bool IsPurchasingPopupOpen { get; private set; }
        /// <summary>
        /// Reads as true only for admin players whose pref is 1, so the setter has no effect for
        /// other players. When true, every ValidateReceiptWithServer call fails and
        /// HasPendingReceipt reports false.
        /// </summary>
        public bool FailValidation
        {
            get
            {
                return PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.IsPlayerAdmin() && PlayerPrefs.GetInt(StoreController.FailValidationKey,0) == 1;
            }
            set
            {
                PlayerPrefs.SetInt(StoreController.FailValidationKey, (!value) ? 0 : 1);
               
            }
        }

        public bool BreakSignatureValidation
        {
            get
            {
                return PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.IsPlayerAdmin() && PlayerPrefs.GetInt(StoreController.BreakSignatureValidationKey, 0) == 1;
            }
            set
            {
                PlayerPrefs.SetInt(StoreController.BreakSignatureValidationKey, (!value) ? 0 : 1);

            }
        }
        /// <summary>
        /// -1 until a startup verification begins. It is reset to 0 there and counts receipts the
        /// server accepted during that pass.
        /// </summary>
        private int verifiedStartupReceipts = -1;

        public const string ERROR_ITEM_NOT_FOUND = "PopupError.PurchaseItemNotFound";
        public const string ERROR_PENDING_RECEIPT_FOR_ITEM = "PopupError.PurchasePendingReceiptForItem";
        public const string ERROR_VERIFICATION_FAILED = "PopupError.PurchaseVerificationFailed";


        /// <summary>
        /// Global config key for how many whole days a receipt may wait before IsReceiptExpired
        /// treats it as expired; the default there is 5.
        /// </summary>
        public const string RECEIPT_EXPIRE_TIME_DROP = "game.store.receiptexpiretime";
        private string pendingReceiptsPath = null;
        /// <summary>
        /// In-memory list of purchases that were successful at the store but not yet confirmed. It
        /// is appended in AddPendingReceipts and trimmed by RemovePendingReceipts and
        /// ClearExpiredReceipts.
        /// </summary>
        private List<PaymentReceipt> pendingReceiptsList = new List<PaymentReceipt>();
        private const string RECEIPT_KEY = "ps.store.receipttimestamps";
        /// <summary>
        /// Maps transaction id to the Unix millisecond time of the day the receipt was first added.
        /// It is written back to Prefs under RECEIPT_KEY on every change, so ages survive restarts.
        /// </summary>
        private Hashtable receiptsTimestamps = new Hashtable();

        /// <summary>
        /// Zone of the purchase in flight. It is set by BeginPurchase, reported in the result
        /// events, and reset to NONE after each finish.
        /// </summary>
        private PaymentZone currentZone = PaymentZone.NONE;

        private const string RECEIP_LIST_KEY = "receipts";
        public const string RESULT_COMPLETED = "completed";
        public const string RESULT_FAILED = "failed";
        public const string RESULT_CANCELED = "canceled";
        //customizable messages
        private static string customCompleteKey = null;
        /// <summary>
        /// Static message keys set per purchase by BeginPurchase. BeginPurchase,
        /// SetVerificationError and ShowVerifyPurchaseDialog's caller overwrite the failed key, and
        /// OnPurchaseFinished reads both keys to choose its popup text.
        /// </summary>
        private static string customFailedKey = null;
        
        //gui debugging
        public const string FailValidationKey = "game.config.store.debug.fail";
        public const string BreakSignatureValidationKey = "game.config.store.debug.breaksignature";


        /// <summary>
        /// Subscribes to login here so billing setup starts only after the player is logged in.
        /// </summary>
        protected override void OnAwake() {
			base.OnAwake ();
            RegisterToOnLoginCompleted();
		}
		protected override void OnShutdown() {
			base.OnShutdown ();
			// GameController may already be destroyed during shutdown, so the unsubscribe is
			// skipped in that case.
			if (GameController.Instance != null) {
				GameController.Instance.OnLoginCompleted -= OnLoginCompleted;
			}
		}

		private void RegisterToOnLoginCompleted() {
			// Only the live singleton subscribes. Removing before adding keeps repeated Awake
			// calls from stacking duplicate handlers.
			if (StoreController.Instance == this) {
				GameController.Instance.OnLoginCompleted -= OnLoginCompleted;
				GameController.Instance.OnLoginCompleted += OnLoginCompleted;
			}
		}
        /// <summary>
        /// Runs on every completed login but sets up billing only until the store reports
        /// initialized. It blocks travel and requests the device's product definitions, whose
        /// arrival triggers InitBilling.
        /// </summary>
        private void OnLoginCompleted()
        {
            if(IsInitialized)
            {
                return;
            }
            
            AddTravelBlocker();
            StoreSKUManager.RequestDevicePayments(OnDevicePaymentsReceived);
        }

        private void AddTravelBlocker()
        {
            Traveler.OnPreTravelBlocked += TravelBlockerHandler;
        }

        /// <summary>
        /// Returns true while the store is not initialized and false afterwards. Registered in
        /// Traveler.OnPreTravelBlocked by AddTravelBlocker.
        /// </summary>
        private bool TravelBlockerHandler(TaldaRio.Traveler.TravelConfig data) {
            return IsInitialized ? false : true;
        }

        /// <summary>
        /// Starts all payment systems whatever the success flag says. PlatformPayments gets
        /// unityIap only after InitBilling has created it, so this order matters.
        /// </summary>
        private void OnDevicePaymentsReceived(StoreSKUManager.StoreProductDefinition[] productDefinitions, bool success)
        {
            InitBilling(productDefinitions);
            PersistentSingleton<FortumoPayments, HideInHierarchy>.Instance.Init();
            PersistentSingleton<PlatformPayments, HideInHierarchy>.Instance.Init(unityIap);
        }


        public void InitBilling(StoreSKUManager.StoreProductDefinition[] productDefinitions)
        {
            // Restores transaction timestamps first so that expiry checks on receipts work from
            // the start.
            receiptsTimestamps = Prefs.Get(StoreController.RECEIPT_KEY, new Hashtable(), true);
            if (receiptsTimestamps == null)
            {
                PSLog.W(CommonLogCategories.Store, true)(PSLog.Format("receiptsTimestamps is NULL after loading it from Prefs. Creating new Hashtable.\nValue read: {0}",
                    Prefs.Get<string>(StoreController.RECEIPT_KEY, "NO_KEY", true)));
                receiptsTimestamps = new Hashtable();
            }

            unityIap = new UnityIAP();
            // Handlers are attached before Init so they are in place for results that Init
            // produces.
            unityIap.OnPurchaseComplete = OnPurchaseComplete;
            unityIap.OnStoreInitialized = OnStoreInitialized;
            unityIap.Init(productDefinitions);
        }

        /// <summary>
        /// Marks the store ready, which lifts the travel block and lets BeginPurchase proceed, then
        /// queues a global initialized event.
        /// </summary>
        private void OnStoreInitialized(Product[] products)
        {
            IsInitialized = true;
            TaldaRio.Events.GlobalEventManager.QueueEvent(new StoreControllerInitializedEvent());
        }

        /// <summary>
        /// Static helper that uses the singleton for timing. Any open purchasing popup is closed
        /// first so only one exists. A positive timeout closes it after 10 frames plus
        /// timeoutSeconds, for example 10 frames plus 5 seconds for a validation retry; zero or
        /// less keeps it open until ClosePurchasingPopup.
        /// </summary>
        private static void OpenPurchasingPopup(float timeoutSeconds)
        {
            Scene scene = GameController.GetCurrentScene();

            if (scene != null)
            {
                ClosePurchasingPopup();
                scene.ShowLoading("PopupLoading.purchasing", "PurchasingPopup");
                IsPurchasingPopupOpen = true;

                if (timeoutSeconds > 0)
                {
                    PersistentSingleton<StoreController, ReuseGameObject>.Instance.WaitForFramesAndExec(10, (param) => {
                        PersistentSingleton<StoreController, ReuseGameObject>.Instance.WaitForSecondsAndExec(timeoutSeconds, ClosePurchasingPopup);
                    });
                }
            }
        }

        private static void ClosePurchasingPopup()
        {
            Scene scene = GameController.GetCurrentScene();
            if (scene != null)
            {
                scene.CloseLoading("PurchasingPopup");
                IsPurchasingPopupOpen = false;
            }
        }

        /// <summary>
        /// Offers a retry or support contact for a purchase whose receipt could not be verified.
        /// Without a current scene or a receipt nothing is shown.
        /// </summary>
        private static void ShowVerifyPurchaseDialog(string messageKey, PaymentReceipt receipt)
        {
            Scene scene = GameController.GetCurrentScene();
            if (scene != null && receipt != null)
            {
                scene.ShowDialog("PopupError.PurchaseVerification", messageKey, (r) =>
                {
                    switch (r)
                    {
                        // A retry posts the same receipt to the server again and routes the result
                        // through FinishPurchase, which ends in OnPurchaseFinished once more.
                        case PopupGeneric.ResultCode.Accept:
                            OpenPurchasingPopup(5f);
                            PersistentSingleton<StoreController, ReuseGameObject>.Instance.ValidateReceiptWithServer(receipt, PersistentSingleton<StoreController, ReuseGameObject>.Instance.FinishPurchase);
                            break;
                        case PopupGeneric.ResultCode.Cancel:
                            Utils.SendPurchaseValidationFailedSupportMail(receipt);
                            break;
                    }
                }, true, true, "PurchaseVerification", "PopupError.Button.VerifyPurchase", "PopupError.Button.ContactSupport");

            }
        }

        /// <summary>
        /// Single exit point for every purchase outcome. It closes the loading popup, triggers the
        /// event matching the reason and resets the zone. For non-cancelled results it shows a
        /// popup, then calls the registered product callback and finally the OnStorePurchase
        /// subscribers. Reasons other than the three RESULT_ constants raise no event.
        /// </summary>
        public static void OnPurchaseFinished(string reason, PaymentReceipt receipt) {
            ClosePurchasingPopup();

            switch (reason) {
                case RESULT_COMPLETED :
                    GlobalEventManager.TriggerEvent(new StoreControllerOnPurchaseSuccessEvent(receipt, PersistentSingleton<StoreController, ReuseGameObject>.Instance.currentZone));
                    break;
                case RESULT_CANCELED :
                    GlobalEventManager.TriggerEvent(new StoreControllerOnPurchaseCancelledEvent(receipt, PersistentSingleton<StoreController, ReuseGameObject>.Instance.currentZone));
                    break;
                case RESULT_FAILED :
                    GlobalEventManager.TriggerEvent(new StoreControllerOnPurchaseFailedEvent(receipt, PersistentSingleton<StoreController, ReuseGameObject>.Instance.currentZone));
                    break;
            }

            PersistentSingleton<StoreController, ReuseGameObject>.Instance.currentZone = PaymentZone.NONE;

            // Cancelled purchases show no popup. Other results need a current scene.
            if (!reason.Equals(RESULT_CANCELED)) {
                Scene scene = GameController.GetCurrentScene();
                if (scene != null) {
                    if (!string.IsNullOrEmpty(customFailedKey)) {
                        // These two keys mean a receipt exists but was not verified, so the player
                        // gets the retry dialog instead of a plain message. The key is cleared so
                        // the next failure does not reuse it.
                        if (customFailedKey.Equals(ERROR_PENDING_RECEIPT_FOR_ITEM) || customFailedKey.Equals(ERROR_VERIFICATION_FAILED)) {
                            ShowVerifyPurchaseDialog(customFailedKey, receipt);
                            customFailedKey = null;
                        } else {
                            scene.OpenPopup<PopupError>((p) => {
                                // Completed shows customCompleteKey or the generic completed text;
                                // anything else shows customFailedKey or the generic failed text.
                                // For example, with reason failed and customFailedKey
                                // ERROR_ITEM_NOT_FOUND, the popup shows that key's localized text.
                                p.SetText(Locales.GetInstance().Get(reason.Equals(RESULT_COMPLETED) ? !string.IsNullOrEmpty(customCompleteKey) ? customCompleteKey : "PopupError.PurchaseGenericCompleted" : !string.IsNullOrEmpty(customFailedKey) ? customFailedKey : "PopupError.PurchaseGenericFailed"));
                                p.SetFeedback(reason.Equals(RESULT_COMPLETED) ? PopupError.FeedbackType.Success : PopupError.FeedbackType.Error);
                            }, null, "PurchaseConfirm");
                        }
                    } else {
                        scene.OpenPopup<PopupError>((p) => {
                            p.SetText(Locales.GetInstance().Get(reason.Equals(RESULT_COMPLETED) ? !string.IsNullOrEmpty(customCompleteKey) ? customCompleteKey : "PopupError.PurchaseGenericCompleted" : !string.IsNullOrEmpty(customFailedKey) ? customFailedKey : "PopupError.PurchaseGenericFailed"));
                            p.SetFeedback(reason.Equals(RESULT_COMPLETED) ? PopupError.FeedbackType.Success : PopupError.FeedbackType.Error);
                        }, null, "PurchaseConfirm");
                    }
                }
            }

            PersistentSingleton<StoreController, ReuseGameObject>.Instance.InvokeAndRemoveCallback(reason, receipt);
            if (PersistentSingleton<StoreController, ReuseGameObject>.Instance.onStorePurchase != null)
            {
                PersistentSingleton<StoreController, ReuseGameObject>.Instance.onStorePurchase(reason, receipt);
            }
        }

        /// <summary>
        /// Cancelled results and null receipts leave the callback registered, so it stays until a
        /// later result for the product or an overwrite by RegisterCallback.
        /// </summary>
        private void InvokeAndRemoveCallback(string reason, PaymentReceipt receipt)
        {
            if (reason == RESULT_CANCELED)
            {
                PSLog.W(CommonLogCategories.Store, true)(PSLog.Format("Cannot invoke callback of a cancelled purchase"));
                return;
            }

            if (receipt == null)
            {
                return;
            }

            // Builds a fresh GenericProduct from the receipt's product id as the lookup key.
            // Matching therefore depends on IProduct equality comparing the id rather than the
            // instance.
            PlatformPayments.GenericProduct product = new PlatformPayments.GenericProduct(receipt.PendingProduct.definition.id);
            StoreController.StorePurchaseCallback callback;
            if (this.registeredCallbacks.TryGetValue(product, out callback))
            {
                // Removed before invoking, so a throwing callback is still unregistered. A
                // callback that registers a new one for the same product is also not erased.
                this.registeredCallbacks.Remove(product);
                try
                {
                    callback(reason, receipt);
                }
                catch (Exception e)
                {
                    PSLog.E(CommonLogCategories.Store, true)(PSLog.Format("Failed to invoke store callback: {0}", e));
                }
            }
        }

        /// <summary>
        /// UnityIAP result handler. A store success is not final: it opens a 5 second popup,
        /// records a pending receipt and waits for server validation. Failures go straight to
        /// OnPurchaseFinished with a receipt built from the failure reason.
        /// </summary>
        private void OnPurchaseComplete(bool success, Product product, PurchaseFailureReason reason)
        {
            PSLog.L(CommonLogCategories.Store, true)(PSLog.Format("OnPurchaseComplete: Result: {0} Error; {1}", success, reason));

            if (success)
            {
                OpenPurchasingPopup(5f);
                FinishPurchaseWithServer(product, FinishPurchase);
            }
            else
            {
                // If it's a canceled purchase don't show error popup
                if (reason == PurchaseFailureReason.UserCancelled)
                {
                    OnPurchaseFinished(StoreController.RESULT_CANCELED, new PaymentReceipt(product, PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.IdUser, 0, reason.ToString()));
                }
                else
                {
                    OnPurchaseFinished(StoreController.RESULT_FAILED, new PaymentReceipt(product, PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.IdUser, 0, reason.ToString()));
                }
            }
                
        }

        /// <summary>
        /// An empty result means the server accepted the receipt. Campaigns are refreshed in every
        /// case. A non-empty result reports RESULT_FAILED, and because SetVerificationError has set
        /// customFailedKey, OnPurchaseFinished then offers the verify dialog.
        /// </summary>
        private void FinishPurchase(string result, PaymentReceipt receipt)
        {
            PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.RequestCampaignList();
            if (!string.IsNullOrEmpty(result))
            {
                // purchase completed, however verification failed; show verification failed error, removing generic error popup that was opened as result of verification failure                
                Scene scene = GameController.GetCurrentScene();
                if (scene != null)
                {
                    // Replaces any error popup already open with the generic failure popup.
                    scene.ClosePopup<PopupError>();
                    scene.OpenPopup<PopupError>((p) => {
                        p.SetText(Locales.GetInstance().Get("PopupError.PurchaseGenericFailed"));
                        p.SetFeedback(PopupError.FeedbackType.Error);
                    }, null, "ValidationFailed");

                }
                Debug.LogError(string.Format("Failed to verify purchase: {0}", result));
            }
            StoreController.OnPurchaseFinished(!string.IsNullOrEmpty(result) ? StoreController.RESULT_FAILED : StoreController.RESULT_COMPLETED, receipt);
        }

        /// <summary>
        /// Adds the receipt to the pending list before validation, so a receipt the server rejects
        /// stays pending for later retries.
        /// </summary>
        private void FinishPurchaseWithServer(Product product, System.Action<string, PaymentReceipt> onVerifed)
        {
            ValidateReceiptWithServer(AddPendingReceipts(product), onVerifed);
        }


        /// <summary>
        /// Returns the store's localized price, or "??" when the store isn't initialized, the
        /// product is unknown or it has no price string. BeginPurchase treats "??" from
        /// PlatformPayments as item not found.
        /// </summary>
        public string GetProductPriceLabel(string itemId)
        {
            PSLog.D(CommonLogCategories.Store, true)(PSLog.Format("GetProductPriceLabel for item '{0}'", itemId));

            if (IsInitialized)
            {
                Product product = unityIap.GetProduct(itemId);
                if (product != null && !string.IsNullOrEmpty(product.metadata.localizedPriceString))
                {
                    return product.metadata.localizedPriceString;
                }
            }
            
            PSLog.W(CommonLogCategories.Store, true)(PSLog.Format("Failed to acquire info for store item '{0}'", itemId));
            return "??";
        }

        /// <summary>
        /// Always false while FailValidation is on, so in that debug mode a purchase can start even
        /// with an unverified receipt for the same item.
        /// </summary>
        public static bool HasPendingReceipt(string itemId) {
            return (!PersistentSingleton<StoreController, ReuseGameObject>.Instance.FailValidation && PersistentSingleton<StoreController, ReuseGameObject>.Instance.FindPendingReceiptById(itemId) != null);
        }

        /// <summary>
        /// Starts a purchase. If the store is not initialized it returns silently with no callback
        /// or event. Zone, callback and message keys are stored before any failure check so that
        /// early failures still go through OnPurchaseFinished with them.
        /// </summary>
        public void BeginPurchase<TPaymentSystem,TProduct>(TPaymentSystem paySystem,
            TProduct product, PaymentZone z, StoreController.StorePurchaseCallback callback = null, string customCompleteKey = null, string customFailedKey= null, bool showNotification = true)
			where TPaymentSystem : IPaymentSystem<TPaymentSystem,TProduct>
			where TProduct : IProduct<TPaymentSystem,TProduct>
        {

            if (!IsInitialized)
            {
                return;
            }
            currentZone = z;
            RegisterCallback(product, callback);
            StoreController.customCompleteKey = customCompleteKey;
			StoreController.customFailedKey = customFailedKey;

            // A player id of 0 fails the purchase with a null receipt. The registered callback is
            // not invoked and stays registered.
            if (PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.GetPlayerTalsavikId() == 0)
            {
                OnPurchaseFinished(StoreController.RESULT_FAILED, null);
                return;
            }

            // Opens the popup with a 10 second timeout. Early failure paths below close it again
            // through OnPurchaseFinished.
            if (showNotification)
            {
				OpenPurchasingPopup (10f);
            }

            if (paySystem is PlatformPayments)
            {
                if (product is PlatformPayments.GenericProduct)
                {
                    PlatformPayments.GenericProduct genericProduct = (PlatformPayments.GenericProduct)(object)product;
                    string itemId = genericProduct.sku;
                    
                    string price = PersistentSingleton<PlatformPayments, HideInHierarchy>.Instance.GetProductPriceLabel(genericProduct);
                    // "??" is the sentinel for an unknown product or missing price.
                    if (price.Equals("??"))
                    {
                        StoreController.customFailedKey = StoreController.ERROR_ITEM_NOT_FOUND;
                        OnPurchaseFinished(StoreController.RESULT_FAILED, null);
                        return;
                    }
                    else
                    {
                        // Refuses to buy an item that still has an unverified receipt. The pending
                        // key makes OnPurchaseFinished show the verify dialog, so the player can
                        // validate the existing purchase instead of paying twice.
                        if (StoreController.HasPendingReceipt(itemId))
                        {
                            StoreController.customFailedKey = StoreController.ERROR_PENDING_RECEIPT_FOR_ITEM;
                            OnPurchaseFinished(StoreController.RESULT_FAILED, FindPendingReceiptById(itemId));
                            return;
                        }
                    }
                }
                // The platform path gets a no-op callback. In this class the outcome arrives
                // through the UnityIAP handlers set in InitBilling, which lead to
                // OnPurchaseFinished.
                paySystem.BeginPurchase(product, z, (result, receipt) => { });

            }
            else
            {
                // Other payment systems report directly into OnPurchaseFinished.
                paySystem.BeginPurchase(product, z, OnPurchaseFinished);
            }
        }

        /// <summary>
        /// A null callback is ignored. A second registration for the same product replaces the
        /// first, and only the newest one is called.
        /// </summary>
        private void RegisterCallback(IProduct product, StoreController.StorePurchaseCallback Callback)
        {
            if (Callback == null) {
				return;
			}

            if (registeredCallbacks.ContainsKey(product))
            {
                PSLog.E(CommonLogCategories.Store, true)(PSLog.Format("Trying to register a callback for a product ID that already has a registered callback. Previous callback will be overwritten!"));
            }
            registeredCallbacks[product] = Callback;
        }

        /// <summary>
        /// Records only the first time a transaction is seen, so a receipt's age is counted from
        /// when it was first added. It stores midnight of the current day, so ages are in whole
        /// days.
        /// </summary>
        private void CreateTransactionTimeStamp(string transactionId)
        {
            if (!string.IsNullOrEmpty(transactionId) && !receiptsTimestamps.ContainsKey(transactionId))
            {
                receiptsTimestamps[transactionId] = TimeUtils.GetUnixTimestampMilliseconds(DateTime.Today);
                Prefs.Set(StoreController.RECEIPT_KEY, receiptsTimestamps, true);
            }
        }

        /// <summary>
        /// Drops a transaction's timestamp and persists the map. Unknown or empty ids are ignored.
        /// </summary>
        private void ClearTransactionTimeStamp(string transactionId)
        {
            if (!string.IsNullOrEmpty(transactionId) && receiptsTimestamps.ContainsKey(transactionId))
            {
                receiptsTimestamps.Remove(transactionId);
                Prefs.Set(StoreController.RECEIPT_KEY, receiptsTimestamps, true);
            }
        }

        /// <summary>
        /// Creates a receipt for the current user from the store product. It appends the receipt to
        /// the pending list and starts its age timestamp. The caller gets the receipt to validate.
        /// </summary>
        public PaymentReceipt AddPendingReceipts(Product product) {
            PaymentReceipt receipt = new PaymentReceipt(product,PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.IdUser, 0, String.Empty);
            PSLog.L(CommonLogCategories.StoreReceipt, true)(PSLog.Format("Adding new receipt: [{0}] {1} ",receipt.Id, receipt.Receipt));
            pendingReceiptsList.Add(receipt);
            CreateTransactionTimeStamp(receipt.TransactionID);
            return receipt;
        }

        /// <summary>
        /// A receipt expires when whole days since its stored timestamp reach the configured limit,
        /// default 5. For example, a timestamp from midnight five days ago gives Days = 5 at any
        /// time today, so it has expired. Receipts without an id, a timestamp or a positive value
        /// never expire.
        /// </summary>
        private bool IsReceiptExpired(PaymentReceipt receipt)
        {
            if (receipt != null && !string.IsNullOrEmpty(receipt.TransactionID) && receiptsTimestamps.ContainsKey(receipt.TransactionID))
            {
                long timestamp = receiptsTimestamps.Get<long>(receipt.TransactionID, 0);
                if (timestamp > 0)
                {
                    // The comparison uses the Days component, so partial days are not counted.
                    if((DateTime.Now - TimeUtils.DateTimeFromUnixTimestampMilliseconds(timestamp)).Days >= GameController.GetGlobalInt(RECEIPT_EXPIRE_TIME_DROP, 5))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Scans from the end and removes only the first match. It clears the timestamp of the
        /// receipt passed in, not of the list entry.
        /// </summary>
        private bool RemovePendingReceipts(PaymentReceipt receipt) {
            for (int i = pendingReceiptsList.Count - 1; i >= 0; --i) {
                //for memory Address equality
                if (pendingReceiptsList[i].PendingProduct == receipt.PendingProduct) {
                    ClearTransactionTimeStamp(receipt.TransactionID);
                    pendingReceiptsList.RemoveAt(i);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Scans from the end, so the most recently added match wins. The id compare is
        /// case-insensitive. Expired receipts and receipts for other users are skipped.
        /// </summary>
        private PaymentReceipt FindPendingReceiptById(string id) {
            for (int i = pendingReceiptsList.Count - 1; i >= 0; --i) {
                if (pendingReceiptsList[i].PendingProduct.definition.id.EqualsIgnoreCase(id) && !IsReceiptExpired(pendingReceiptsList[i]) && pendingReceiptsList[i].IsValidUser) {
                    return pendingReceiptsList[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Expired receipts are confirmed with UnityIAP and dropped without server approval. The
        /// backward loop keeps indices valid while removing.
        /// </summary>
        private void ClearExpiredReceipts()
        {
            for (int i = pendingReceiptsList.Count - 1; i >= 0; --i)
            {
                if (IsReceiptExpired(pendingReceiptsList[i]))
                {
                    unityIap.ConfirmPendingPurchase(pendingReceiptsList[i].PendingProduct);
                    ClearTransactionTimeStamp(pendingReceiptsList[i].TransactionID);
                    pendingReceiptsList.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Returns a new filtered list of receipts for the current user that have not expired.
        /// Callers may shrink it without touching the pending list.
        /// </summary>
        public List<PaymentReceipt> GetPendingReceipts() {
            if (pendingReceiptsList == null) {
                return null;
            }

            List<PaymentReceipt> validList = new List<PaymentReceipt>();
            for (int i = 0; i < pendingReceiptsList.Count; ++i) {
                if (pendingReceiptsList[i].IsValidUser && !IsReceiptExpired(pendingReceiptsList[i])) {
                    validList.Add(pendingReceiptsList[i]);
                }
            }

            return validList;
        }
            
        /// <summary>
        /// Startup retry of unverified receipts. With none, ShowStartupVerify and the counter stay
        /// unchanged. Otherwise player notifications stay off until CheckPendingReceipts has
        /// processed every receipt.
        /// </summary>
        public void VerifyPendingReceipts()
        {
            List<PaymentReceipt> pendingList = GetPendingReceipts();
            if (pendingList != null && pendingList.Count > 0)
            {
                ShowStartupVerify = false;
                verifiedStartupReceipts = 0;
                PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Player.DisableNotifications();
                CheckPendingReceipts(pendingList);
            }

        }

        /// <summary>
        /// Validates one receipt at a time. Each server reply removes that entry from the local
        /// list and recurses, so the next request starts only after the previous one answers. An
        /// empty list ends the pass.
        /// </summary>
        private void CheckPendingReceipts(List<PaymentReceipt> pendingList)
        {
            if (pendingList != null && pendingList.Count > 0)
            {
                //always removing the last one, to respect Remove Pending function
                PaymentReceipt receipt = pendingList[pendingList.Count-1];

                // The entry is dropped whether or not validation passed, so a rejected receipt is
                // not retried in this pass. It stays in pendingReceiptsList. For example, with
                // three receipts where two pass, the counter ends at 2.
                ValidateReceiptWithServer(receipt, (result, processedReceipt) => {

                    if (pendingList.Count > 0)
                    {
                        pendingList.RemoveAt(pendingList.Count - 1);
                    }

                    {
                        if (String.IsNullOrEmpty(result))
                        {
                            verifiedStartupReceipts++;
                        }
                        else
                        {
                            PSLog.W(CommonLogCategories.StoreReceipt, true)(PSLog.Format("Failed to verify pending purchase: {0}. Will retry next startup.", result));
                        }
                    }

                    CheckPendingReceipts(pendingList);


                });
            }
            else
            {
                // Reached after the last reply, or right away for an empty list. It flags the pass
                // as done, clears accumulated user values and turns notifications back on.
                ShowStartupVerify = true;

                PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Player.UserVariables.ClearAccumValues();
                PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Player.EnableNotifications(false, false);
            }
        }


        /// <summary>
        /// Common failure path. Setting ERROR_VERIFICATION_FAILED makes the next OnPurchaseFinished
        /// show the verify dialog. The receipt's attempt count is raised with the error. Expired
        /// receipts are purged only after the callback has run.
        /// </summary>
        private void SetVerificationError(string error, PaymentReceipt receipt, System.Action<string, PaymentReceipt> onVerifed)
        {
            PSLog.E(CommonLogCategories.StoreReceipt, true)(PSLog.Format("VALIDATION ERROR: {0}", error));
            customFailedKey = ERROR_VERIFICATION_FAILED;
            receipt.IncrementAttempts(error);
            if (onVerifed != null)
            {
                onVerifed(error, receipt);
            }

            this.ClearExpiredReceipts();
        }
        /// <summary>
        /// Reports through onVerifed with string.Empty on success or an error text on failure. On
        /// server success the receipt is removed from pending and confirmed with UnityIAP. Empty
        /// receipt data and the debug fail switch fail before any request is sent.
        /// </summary>
        private void ValidateReceiptWithServer(PaymentReceipt receipt, System.Action<string, PaymentReceipt> onVerifed) {

            if (string.IsNullOrEmpty(receipt.PendingProduct.receipt))
            {
                SetVerificationError(string.Format("Empty or null receipt"), receipt, onVerifed);
                return;
            }

            if(FailValidation)
            {
                SetVerificationError("DEBUG: Failing Validations on purpose", receipt, onVerifed);
                return;
            }

            // In the Windows and macOS editors the receipt is treated as verified without a
            // request. It leaves the pending list but is not confirmed with UnityIAP.
            switch (Application.platform) {
                case RuntimePlatform.WindowsEditor:
                case RuntimePlatform.OSXEditor:
                    this.RemovePendingReceipts(receipt);

                    if (onVerifed != null)
                    {
                        onVerifed(string.Empty, receipt);
                    }
                    return;
            }

            // Endpoint is host/api/payment-endpoint/game-name/, and the form carries the raw
            // receipt, the user id and the transaction id.
            string url = string.Format("{0}/api/{1}/{2}/", ProjectSettings.GetGameHost(), ProjectSettings.GetPaymentEndpoint(), ProjectSettings.GetGameName());
            Debug.Log("url: "+url);
            Dictionary<string, string> dlg = new Dictionary<string, string>();
            dlg.Add("data", receipt.Receipt);
            dlg.Add("idUser", receipt.UserId.ToString());
            dlg.Add("transactionId", receipt.TransactionID);

            HTTPClient.GetInstance().SendForm(url, dlg, null, (response) => {
                if (response.HasData) {

                    Hashtable jsonResponse = MiniJsonExtensions.hashtableFromJson(response.Data);
                    // Only a "consume" value of true counts as verified. Any other reply fails
                    // with the reply's "error" field, or with the raw body when that field is
                    // absent.
                    if (jsonResponse != null && jsonResponse.Get<bool>("consume")) {
                        PSLog.D(CommonLogCategories.StoreReceipt, true)(PSLog.Format("Response Data: {0}", response.Data));

                        // verified with server, should consume
                        this.RemovePendingReceipts(receipt);
                        PSLog.L(CommonLogCategories.StoreReceipt, true)(PSLog.Format("Confirming product: {0}", receipt.PendingProduct.receipt));
                        unityIap.ConfirmPendingPurchase(receipt.PendingProduct);

                        if (onVerifed != null) {
                            onVerifed(string.Empty, receipt);
                        }
                    } else {

                        SetVerificationError(jsonResponse.Get<string>("error",response.Data), receipt, onVerifed);
                    }
                } else {

                    // Failures with no response data also go through SetVerificationError. The
                    // receipt stays pending for later retries.
                    SetVerificationError(response.Error, receipt, onVerifed);
                }
            }, 60f);
        }
    }
}
