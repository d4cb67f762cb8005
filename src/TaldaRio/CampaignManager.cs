/*
 * Runs server-driven campaigns at named moments in the app, called decision points, such as login,
 * game end or exit, and purchase outcomes. A knocked decision point passes a feature flag and an
 * A/B gate, then asks CampaignApiRequests for a campaign. Points knocked while a campaign object
 * is held, or while an ad may be showing, go into a FIFO queue. That queue is drained one entry at
 * a time when the campaign ends or the ad state clears. A received campaign is wrapped in a
 * Campaign model and may first open an HTML webview. Its action decisions are then processed in
 * turn until the model returns none, and EndCampaign restores the scene and resumes the queue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TalsaVik.Actors.Campaign;
using TaldaRio.Events;
using TaldaRio.Extensions;
using TaldaRio.FacebookSDK;
using TaldaRio.Model.Campaign;
using UnityEngine;
using static TaldaRio.Scene;

namespace TaldaRio
{
    public class CampaignManager : PersistentSingleton<CampaignManager, ShowInHierarchy>
    {
        /// <summary>
        /// The only values the LastGameResult setter keeps; any other value is stored as NONE.
        /// </summary>
        static readonly CampaignManager.DecisionPoint[] LastGameResultAvailableDecisions =
        {
            DecisionPoint.GAME_EXIT_NOT_STARTED,
            DecisionPoint.GAME_EXIT_WIN,
            DecisionPoint.GAME_EXIT_LOSE,
            DecisionPoint.GAME_LEAVE
        };

        static readonly System.Enum LOG_CATEGORY = CommonLogCategories.Campaigns;

        /// <summary>
        /// Names of global flags read through GameController.GetGlobalFlag to gate the whole
        /// campaign feature.
        /// </summary>
        public static readonly string V2Property = "game.conf.uses_campaigns_v2";
        public static readonly string TestABProperty = "game.conf.testab_campaigns_v2";

        /// <summary>
        /// True only when the V2 flag is on and the player passes the A/B gate. For example, V2 on
        /// with the A/B flag off gives true, while V2 on with the A/B flag on and a player not in
        /// group A gives false.
        /// </summary>
        public static bool GameFeaturesV2Campaigns
        {
            get
            {
                return GameController.GetGlobalFlag(V2Property) && EntersTestAB;
            }
        }

        private static bool EntersTestAB
        {
            get
            {
                bool testAB = GameController.GetGlobalFlag(TestABProperty);
                // With the A/B flag off every player enters. With it on, a GameClient instance
                // must exist and its player must be in group A.
                return !testAB || (GameClient.Instance && GameClient.Instance.Player.UserVariables.TestABIsPlayerA());
            }
        }

        /// <summary>
        /// Raised just before the campaign request is sent.
        /// </summary>
        public class CampaignStarted: IEvent
        {}

        /// <summary>
        /// Raised by EndCampaign only when no queued decision point is waiting to run next.
        /// </summary>
        public class CampaignFinished: IEvent
        {}

        /// <summary>
        /// Values are explicit, so NONE keeps 30 despite its position. KnockDecisionPoint rejects
        /// NONE, and LastGameResult uses it to mean no recorded result.
        /// </summary>
        public enum DecisionPoint
        {
            LOGIN = 0,
            LINK = 1,
            GAME_JOIN = 2,
            GAME_JOIN_LONG_WAIT = 3,
            GAME_START = 4,
            GAME_EXIT = 5,
            GAME_EXIT_NOT_STARTED = 6,
            GAME_EXIT_ENDED = 7,
            GAME_EXIT_WIN = 8,
            GAME_EXIT_LOSE = 9,
            GAME_LEAVE = 10,
            GAME_END = 11,
            GAME_END_WIN = 12,
            GAME_END_LOSE = 13,
            GAME_RUNNING = 14,
            GAME_RUNNING_OTHER_TURN = 15,
            GAME_RUNNING_CHANCE_TO_WIN = 16,
            NO_COINS = 17,
            NO_CREDITS = 18,
            MAX_COINS = 19,
            OPEN_COINS_STORE = 20,
            OPEN_CREDITS_STORE = 21,
            OPEN_OFFERS_LOBBY = 22,
            CLOSE_COINS_STORE = 23,
            CLOSE_CREDITS_STORE = 24,
            AFTER_BUY = 25,
            AFTER_BUY_OK = 26,
            AFTER_BUY_CANCEL = 27,
            AFTER_BUY_ERROR = 28,
            DISCOUNT_CODE = 29,
            NESTED_STORE_COINS = 31,
            NESTED_STORE_CREDITS = 32,
            NESTED_STORE_COINS_LEAVE = 33,
            NESTED_STORE_CREDITS_LEAVE = 34,
            NONE = 30
        }

        CampaignManager.DecisionPoint _lastGameResult;
        public CampaignManager.DecisionPoint LastGameResult
        {
            get { return _lastGameResult; }
            // For example, setting GAME_END_WIN stores NONE, while GAME_EXIT_WIN is kept as is.
            set { _lastGameResult = LastGameResultAvailableDecisions.Contains(value) ? value : CampaignManager.DecisionPoint.NONE; }
        }

        /// <summary>
        /// Decision points deferred while a campaign is held or ads are pending, each with the
        /// client data it was knocked with, replayed in arrival order.
        /// </summary>
        readonly Queue<Pair<CampaignManager.DecisionPoint, Hashtable>> queuedDecisions = 
            new Queue<Pair<CampaignManager.DecisionPoint, Hashtable>>();

        /// <summary>
        /// Non-null while a campaign is held; any knock in that state is queued instead of
        /// requested.
        /// </summary>
        Campaign campaign;

        /// <summary>
        /// Set by StartCampaign's polling and used by ProcessHtmlActionDecision; closed and cleared
        /// by EndCampaign and by scene travel.
        /// </summary>
        PopupCampaignWebview popupWebview;

        /// <summary>
        /// Mirrors the last ad event's IsTryingToShowAd; while true, knocks are queued.
        /// </summary>
        bool shouldWaitForAds;

        protected override void OnAwake()
        {
            base.OnAwake();
            RegisterEvents();
        }

        private void RegisterEvents()
        {
            GlobalEventManager.AddListener<StoreControllerOnPurchaseSuccessEvent>(OnStoreControllerPurchaseSuccess);
            GlobalEventManager.AddListener<StoreControllerOnPurchaseFailedEvent>(OnStoreControllerPurchaseFailed);
            GlobalEventManager.AddListener<StoreControllerOnPurchaseCancelledEvent>(OnStoreControllerPurchaseCancelled);
            GlobalEventManager.AddListener<AdController.AdControllerEvent>(OnAdControllerEvent);
            GlobalEventManager.AddListener<AppLifeCycleTravelOutroCompletedEvent>(OnTravelOutroComplete);
        }

        private void OnStoreControllerPurchaseSuccess(StoreControllerOnPurchaseSuccessEvent e)
        {
            // Purchases with zone NONE or TICKET_RECOVER produce no decision point.
            if (e.PaymentZone == PaymentZone.NONE || e.PaymentZone == PaymentZone.TICKET_RECOVER) return;

            KnockDecisionPoint(DecisionPoint.AFTER_BUY_OK, BuildAfterBuyClientData(e.PaymentZone));
        }

        private void OnStoreControllerPurchaseFailed(StoreControllerOnPurchaseFailedEvent e)
        {
            if (e.PaymentZone == PaymentZone.NONE || e.PaymentZone == PaymentZone.TICKET_RECOVER) return;

            KnockDecisionPoint(DecisionPoint.AFTER_BUY_ERROR, BuildAfterBuyClientData(e.PaymentZone));
        }

        private void OnStoreControllerPurchaseCancelled(StoreControllerOnPurchaseCancelledEvent e)
        {
            if (e.PaymentZone == PaymentZone.NONE || e.PaymentZone == PaymentZone.TICKET_RECOVER) return;

            KnockDecisionPoint(DecisionPoint.AFTER_BUY_CANCEL, BuildAfterBuyClientData(e.PaymentZone));
        }

        private void OnAdControllerEvent(AdController.AdControllerEvent e)
        {
            // The flag is updated before the resume attempt, so an event that clears it lets the
            // queue move at once.
            shouldWaitForAds = e.IsTryingToShowAd;
            TryToResumeDecisionPointQueu();
        }

        /// <summary>
        /// Dequeues at most one entry. If that knock starts a campaign, the remaining entries wait
        /// for EndCampaign.
        /// </summary>
        private void TryToResumeDecisionPointQueu()
        {
            if (queuedDecisions.Count > 0 && !shouldWaitForAds)
            {
                Pair<CampaignManager.DecisionPoint, Hashtable> decisionInfo = queuedDecisions.Dequeue();
                KnockDecisionPoint(decisionInfo.First, decisionInfo.Second);
            }
        }

        /// <summary>
        /// Static entry point that works on the singleton instance. The order of checks is NONE,
        /// then the feature gate, then the busy check, so rejected points are logged and never
        /// queued. A successful response goes to ParseCampaign and a failed one to EndCampaign,
        /// which also resumes the queue.
        /// </summary>
        public static void KnockDecisionPoint(CampaignManager.DecisionPoint decisionPoint, Hashtable clientData = null)
        {
            if (decisionPoint == CampaignManager.DecisionPoint.NONE)
            {
                PSLog.W(CampaignManager.LOG_CATEGORY)($"({decisionPoint}) Tryied to knock an unsuported decision point.");
                return;
            }

            if (!GameFeaturesV2Campaigns)
            {
                PSLog.W(CampaignManager.LOG_CATEGORY)($"({decisionPoint}) Game does not feature campaignsV2. Check {V2Property} property.");
                return;
            }

            // Queued entries are replayed later through this same method, so they pass the gates
            // again at that time.
            if (PersistentSingleton<CampaignManager, ShowInHierarchy>.Instance.campaign != null || 
                PersistentSingleton<CampaignManager, ShowInHierarchy>.Instance.shouldWaitForAds)
            {
                PersistentSingleton<CampaignManager, ShowInHierarchy>.Instance.queuedDecisions
                    .Enqueue(new Pair<CampaignManager.DecisionPoint, Hashtable>(decisionPoint, clientData));
                return;
            }

            // Undone by UnfreezeCamera and ShowMiniGame in EndCampaign, which both the error path
            // and every finished campaign reach.
            FreezeCam();
            HideMiniGame();

            GlobalEventManager.TriggerEvent<CampaignManager.CampaignStarted>(new CampaignManager.CampaignStarted());
            CampaignApiRequests.GetCampaign(decisionPoint, clientData,
                (string result) =>
                {
                    PersistentSingleton<CampaignManager, ShowInHierarchy>.Instance.ParseCampaign(result, clientData);
                },
                (string error) =>
                {
                    PersistentSingleton<CampaignManager, ShowInHierarchy>.Instance.EndCampaign();
                    PSLog.W(CampaignManager.LOG_CATEGORY)($"({decisionPoint}) Failed to request campaign. Error: {error}");
                });
        }

        /// <summary>
        /// Records the matching exit result for a later KnockGameExitDecisionPoint, then knocks the
        /// end point. For example, imWinner true stores GAME_EXIT_WIN and knocks GAME_END_WIN.
        /// </summary>
        public static void KnocGameEndDecisionPoint(bool imWinner, Hashtable clientData = null)
        {
            CampaignManager campaignManager = PersistentSingleton<CampaignManager, ShowInHierarchy>.Instance;
            campaignManager.LastGameResult = imWinner ? CampaignManager.DecisionPoint.GAME_EXIT_WIN : CampaignManager.DecisionPoint.GAME_EXIT_LOSE;

            CampaignManager.DecisionPoint decisionPoint = imWinner ? CampaignManager.DecisionPoint.GAME_END_WIN : CampaignManager.DecisionPoint.GAME_END_LOSE;
            KnockDecisionPoint(decisionPoint, clientData);
        }

        public static void KnockGameExitDecisionPoint(Hashtable clientData = null)
        {
            CampaignManager campaignManager = PersistentSingleton<CampaignManager, ShowInHierarchy>.Instance;
            // Read and then reset to NONE, so a recorded result is knocked once. A second exit
            // knocks NONE, which KnockDecisionPoint logs and drops.
            CampaignManager.DecisionPoint decisionPoint = campaignManager.LastGameResult;
            campaignManager.LastGameResult = CampaignManager.DecisionPoint.NONE;

            KnockDecisionPoint(decisionPoint, clientData);
        }

        public static void KnockLoginDecisionPoint()
        {
            // A present deep link turns the login point into LINK.
            CampaignManager.DecisionPoint login = FacebookController.DeepLink != null ? CampaignManager.DecisionPoint.LINK : CampaignManager.DecisionPoint.LOGIN;
            KnockDecisionPoint(login);
        }

        /// <summary>
        /// Needs a held campaign. It posts the decision for the action found by id, then asks the
        /// model for the next action. A null result ends the campaign; anything else is processed
        /// in turn.
        /// </summary>
        public void DecisionWasMade(int idActionDecision, ActionDecisionType decisionType, Hashtable decisionData = null)
        {
            CampaignApiRequests.PostDecision(campaign.FindActionDecisionById(idActionDecision), decisionType);

            ActionDecision actionDecision = campaign.DecisionWasMade(decisionType, decisionData);
            if (actionDecision != null)
            {
                ProcessActionDecision(actionDecision);
            }
            else
            {
                EndCampaign();
            }
        }

        void ParseCampaign(string text, Hashtable clientData)
        {
            PSLog.D(CampaignManager.LOG_CATEGORY)($"Received campaign data: {text}");

            // An exact "{}" reply means the server has no campaign for this point, and it ends the
            // campaign so the scene is restored and the queue resumes.
            if (text == "{}")
            {
                PSLog.D(CampaignManager.LOG_CATEGORY)($"DecisionPoint came empty.");
                EndCampaign();
                return;
            }

            Hashtable data = text.FromJSONString();
            // The client data sent with the request is kept in the model alongside the parsed
            // campaign data.
            campaign = new Campaign(SFSObjectWrapper<CampaignData>.CreateOrNull(data), clientData);

            // Run as a coroutine because HTML setup may take several frames.
            StartCoroutine(StartCampaign(campaign));
        }

        /// <summary>
        /// When the campaign has HTML decisions, it opens the HTML campaign and polls once per end
        /// of frame until the webview can be retrieved. After that, it processes the current
        /// decision.
        /// </summary>
        IEnumerator StartCampaign(Campaign campaign)
        {
            // Check if setup is needed
            if (campaign.HasHtmlActionDecisions)
            {
                Utils.OpenHtmlCampaign(campaign.HtmlActionDecisions);

                while (popupWebview == null)
                {
                    popupWebview = Utils.RetrieveHtmlCampaignWebview();
                    yield return new WaitForEndOfFrame();
                }
            }

            // Get first action decision callback
            ActionDecision currentDecision = campaign.CurrentDecision;
            ProcessActionDecision(currentDecision);
        }

        /// <summary>
        /// The campaign is cleared before the next queued point is knocked, so that point is
        /// requested instead of being queued again, unless ads are pending.
        /// </summary>
        void EndCampaign()
        {
            UnfreezeCamera();
            ShowMiniGame();

            campaign = null;
            if (popupWebview != null)
            {
                popupWebview.Close();
                popupWebview = null;
            }

            if (queuedDecisions.Count > 0)
            {
                Pair<CampaignManager.DecisionPoint, Hashtable> decisionInfo = queuedDecisions.Dequeue();
                KnockDecisionPoint(decisionInfo.First, decisionInfo.Second);
            }
            else
            {
                GlobalEventManager.TriggerEvent<CampaignManager.CampaignFinished>(new CampaignManager.CampaignFinished());
            }
        }

        /// <summary>
        /// A type matching none of the listed cases does nothing here, and the campaign stays held.
        /// </summary>
        void ProcessActionDecision(ActionDecision actionDecision)
        {
            PSLog.W(CampaignManager.LOG_CATEGORY)($"Processing new decisionPoint. Id: {actionDecision.Id}, Type: {actionDecision.Type}.");
            switch (actionDecision.Type)
            {
                case ActionType.NATIVE: ProcessNativeActionDecision(actionDecision); break;
                case ActionType.HTML: ProcessHtmlActionDecision(actionDecision); break;
                case ActionType.COMMAND: ProcessCommandActionDecision(actionDecision); break;
                case ActionType.UNDEFINED: EndCampaign(); break;
            }
        }

        /// <summary>
        /// Native actions are rejected at once, moving straight on to the next action.
        /// </summary>
        void ProcessNativeActionDecision(ActionDecision actionDecision)
        {
            DecisionWasMade(actionDecision.Id, ActionDecisionType.REJECT);
        }

        void ProcessHtmlActionDecision(ActionDecision actionDecision)
        {
            // On true the show is only reported, and the chain advances when DecisionWasMade is
            // called later. On false the action is rejected at once.
            popupWebview.ShowActionDecision(actionDecision, (bool result) =>
            {
                if (result == true)
                {
                    CampaignApiRequests.PostShow(actionDecision);
                }
                else
                {
                    DecisionWasMade(actionDecision.Id, ActionDecisionType.REJECT);
                }
            });
        }

        void ProcessCommandActionDecision(ActionDecision actionDecision)
        {
            // Command actions are accepted at once.
            DecisionWasMade(actionDecision.Id, ActionDecisionType.ACCEPT);
        }

        #region Automatic Decision Points

        /// <summary>
        /// After a scene change, arriving in the Lobby from Login or Entry knocks the login point,
        /// and arriving from Game knocks the exit point. Any other pair knocks nothing.
        /// </summary>
        void OnTravelOutroComplete(AppLifeCycleTravelOutroCompletedEvent e)
        {
            Scene.SceneType previousSceneType = GameController.Instance.PreviousSceneType;
            Scene currentScene = GameController.GetCurrentScene();

            if (currentScene == null)
            {
                return;
            }

            Scene.SceneType sceneType = currentScene.GetSceneType();
            if (previousSceneType == Scene.SceneType.Login || previousSceneType == Scene.SceneType.Entry)
            {
                if (sceneType == Scene.SceneType.Lobby)
                {
                    CampaignManager.KnockLoginDecisionPoint();
                }
            }
            else if (previousSceneType == Scene.SceneType.Game)
            {
                if (sceneType == Scene.SceneType.Lobby)
                {
                    CampaignManager.KnockGameExitDecisionPoint();
                }
            }
        }

        #endregion

        protected Hashtable BuildGameClientData(string roomName)
        {
            Hashtable clientData = new Hashtable();
            clientData.Add("roomName", roomName);

            return clientData;
        }

        protected Hashtable BuildAfterBuyClientData(PaymentZone zone)
        {
            // The enum member name is lowercased, so a zone member named FOO gives
            // buy_started_from = "foo".
            string zoneName = System.Enum.GetName(typeof(PaymentZone), zone).ToLower();

            Hashtable clientData = new Hashtable();
            clientData.Add("buy_started_from", zoneName);

            return clientData;
        }

        /// <summary>
        /// Parses and logs campaign JSON without starting a campaign or touching the queue.
        /// </summary>
        void TestModel(string text)
        {
            PSLog.W(CampaignManager.LOG_CATEGORY)($"Testing campaign model: {text}");

            Hashtable data = text.FromJSONString();
            CampaignData campaignData = SFSObjectWrapper<CampaignData>.CreateOrNull(data);
            PSLog.W(CampaignManager.LOG_CATEGORY)($"{campaignData.ToString()}");
        }

        /// <summary>
        /// Drops the webview and campaign without calling EndCampaign. No queued point is replayed,
        /// the camera and minigame are not restored, and CampaignFinished is not raised here.
        /// </summary>
        protected override void OnTravelToSceneStarted(string prevScene, string newScene)
        {
            base.OnTravelToSceneStarted(prevScene, newScene);

            if (popupWebview != null)
            {
                popupWebview.Close();
            }

            popupWebview = null;
            campaign = null;
        }
    }
}
