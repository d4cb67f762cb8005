using System;
using System.Collections.Generic;
using Sfs2X.Entities.Data;
using TaldaRio.Extensions;
using TaldaRio.UI.UITypes;
using PriroVio;
using UnityEngine;

namespace TaldaRio
{
    public class GiftController : MonoBehaviour, IUpdateHandler
    {
        /// <summary>
        /// Gift list callback.
        /// </summary>
        /// <param name="gifts"></param>
        public delegate void GiftListDelegate(List<Gift> gifts);

        /// <summary>
        /// Single gift callback.
        /// </summary>
        /// <param name="gift"></param>
        public delegate void GiftDelegate(Gift gift);

        protected GameClient gameClient;

        // Outside call backs when gifts are received from SFS
        public GiftListDelegate OnGiftsReceived;
        /// <summary>
        /// Invoked when gift is accepted, just after the SFS request to the server.
        /// </summary>
        public GiftDelegate OnGiftAccepted;
        /// <summary>
        /// Invoked when gift is rejected, just after the SFS request to the server.
        /// </summary>
        public GiftDelegate OnGiftRejected;

        // Flag to avoid resending the request.
        private bool refreshing;

        private bool refreshPending = false;

        public List<Gift> PendingGifts = new List<Gift>();

        /// <summary>
        /// Asks the server to send the gifts list again.
        /// </summary>
        private void RefreshGifts()
        {
            refreshPending = true;
        }

        /// <summary>
        /// Asks the server to send the gifts list again.
        /// </summary>
        private void RefreshGiftsWorker()
        {
            // if request is not already sent, then send it
            if (!refreshing)
            {
                // activate blocking flag
                refreshing = true;

                if (gameClient != null)
                {
                    gameClient.RequestStoreGifts();
                }
            }
        }

        void Awake()
        {
            DontDestroyOnLoad(this);
        }

        void Start()
        {
            gameClient = GameClient.Get();
            GameController.RegisterUpdateCallback(this, true);
        }

        void OnDestroy()
        {
            GameController.UnregisterUpdateCallback(this, true);
        }

        public void HandleUpdate()
        {}

        public void HandleLateUpdate()
        {
            if (!refreshPending || refreshing)
            {
                return;
            }

            var scene = GameController.Instance == null ? null : GameController.Instance.CurrentScene;
            if (scene == null || scene.IsLogin || scene.IsPopupOpen<PopupSystem>() || scene.IsLoadingShown())
            {
                return;
            }
            refreshPending = false;

            RefreshGiftsWorker();
        }

        public virtual int GetUpdateOrder()
        {
            return 0;
        }

        public virtual bool CanUpdate()
        {
            return isActiveAndEnabled;
        }
        /// <summary>
        /// Asks to refresh the gifts if there are pending gifts on the server side.
        /// </summary>
        /// <param name="numPendingGifts"></param>
        public void CheckForGifts(int numPendingGifts)
        {
            if (refreshing)
            {
                return;
            }

            // have new pending gifts?
            if (numPendingGifts > 0 && numPendingGifts != PendingGifts.Count)
            {
                RefreshGifts();
            }
        }

        /// <summary>
        /// Callback when the store gifts message comes back from server.
        /// </summary>
        public void HandlePendingGifts(long sendTime, List<Gift> pendingGifts)
        {
            // clear blocking flag
            refreshing = false;

            PendingGifts.Clear();

            for (var i = pendingGifts.Count - 1; i >= 0; i--)
            {
                var gift = pendingGifts[i];

                // skip gifts that are auto accepted
                if (gift.TryToAutoAccept())
                {
                    continue;
                }

                // add to list
                PendingGifts.Add(gift);
            }

            if (PendingGifts.Count > 0)
            {
                for (var i = 0; i < PendingGifts.Count; i++)
                {
                    VelteVioController.Instance.InboxController.AddMessage(new InboxController.InboxMessage(
                        new GiftMessage(PendingGifts[i])));
                }

                if (OnGiftsReceived != null)
                {
                    OnGiftsReceived(PendingGifts);
                }
            }
        }

        /// <summary>
        /// Removes the accepted gift from the inbox and the pending list.
        /// </summary>
        public void NotifyGiftAccepted(Gift gift)
        {
            VelteVioController.Instance.InboxController.RemoveMessage(string.Format("GIFT:{0}", gift.GetId()));
            PendingGifts.Remove(gift);

            if (OnGiftAccepted != null)
            {
                OnGiftAccepted(gift);
            }
        }

        /// <summary>
        /// Removes the rejected gift from the inbox and the pending list.
        /// </summary>
        /// <param name="gift"></param>
        public void NotifyGiftRejected(Gift gift)
        {
            VelteVioController.Instance.InboxController.RemoveMessage(string.Format("GIFT:{0}", gift.GetId()));
            PendingGifts.Remove(gift);

            if (OnGiftRejected != null)
            {
                OnGiftRejected(gift);
            }
        }
    }
}
