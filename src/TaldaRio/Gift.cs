using System;
using System.Collections.Generic;
using TaldaRio.Extensions;
using Sfs2X.Entities.Data;

namespace TaldaRio
{
    public class Gift : SFSObjectWrapper<Gift>
    {
        /// <summary>
        /// List of supported reasons.
        /// </summary>
        public enum ReasonType
        {
            Unkown = -1,
            Admin = 0,
            LevelUp,
            Affiliate,
            Server,
            FriendBuy,
            FriendPayment,
            FriendInventory,
            RankWeekWinner,
            BingoCardGift,
            RequestGift,
            RestaurantSlotsFreeSpins,
            TournamentWinner,
            Subscription,
            FastPromo,
            LuckyBallWin,
            Action,
            MiniGameWin,
            WOFMysteryPrize,
            LocoSlotsFreeSpins
        }

        public ReasonType Reason
        {
            get;
            private set;
        }

        /// <summary>
        /// Reason sent by server. might not be a member of <see cref="ReasonType"/> and should me mapped to
        /// <see cref="ReasonType.Unkown"/>.
        /// </summary>
        public string ReasonRaw
        {
            get { return GetString("r", string.Empty); }
        }

        /// <summary>
        /// Check if the gift was already used.
        /// </summary>
        public bool IsUsed
        {
            get;
            private set;
        }

        /// <summary>
        /// Callback when is accepted.
        /// </summary>
        public Action OnAccepted;

        /// <summary>
        /// Callback when it gets rejected.
        /// </summary>
        public Action OnRejected;

        // Cached data
        private Benefit cachedBenefit;
        private RankExtract cachedSender;

        public Gift(Object obj)
            : base(obj)
        {
        }

        public override void UpdateObject()
        {
            base.UpdateObject();

            switch (ReasonRaw.ToLowerInvariant())
            {
                case "give.admin":
                    Reason = ReasonType.Admin;
                    break;
                case "give.levelup":
                    Reason = ReasonType.LevelUp;
                    break;
                case "give.affiliate":
                    Reason = ReasonType.Affiliate;
                    break;
                case "give.server":
                    Reason = ReasonType.Server;
                    break;
                case "give.friend.buy":
                    Reason = ReasonType.FriendBuy;
                    break;
                case "give.friend.payment":
                    Reason = ReasonType.FriendPayment;
                    break;
                case "give.friend.inventary":
                    Reason = ReasonType.FriendInventory;
                    break;
				case "give.rankweek.winner":
					Reason = ReasonType.RankWeekWinner;
					break;
                case "bingo.card.gift":
                    Reason = ReasonType.BingoCardGift;
                    break;
                case "give.request":
                    Reason = ReasonType.RequestGift;
                    break;
                case "restaurant.freespin":
                    Reason = ReasonType.RestaurantSlotsFreeSpins;
                    break;
				case "give.tournament.winner":
					Reason = ReasonType.TournamentWinner;
					break;
                case "give.subscription":
                    Reason = ReasonType.Subscription;
                    break;
                case "give.fastpromo":
                    Reason = ReasonType.FastPromo;
                    break;
                case "give.luckyball":
                    Reason = ReasonType.LuckyBallWin;
                    break;
                case "give.action":
                    Reason = ReasonType.Action;
                    break;
                case "give.minigame":
                    Reason = ReasonType.MiniGameWin;
                    break;
                case "wof.mysteryprize":
                    Reason = ReasonType.WOFMysteryPrize;
                    break;
                case "locoslots.free.spins":
                    Reason = ReasonType.LocoSlotsFreeSpins;
                    break;
                default:
                    Reason = ReasonType.Unkown;
                    break;
            }
        }

        public long GetId()
        {
            return GetLong("id", -1);
        }

        public Benefit GetBenefit()
        {
            if (cachedBenefit == null)
            {
                cachedBenefit = SFSObjectWrapper<Benefit>.CreateOrNull(GetObject("b"));
            }

            return cachedBenefit;
        }

        public string GetLocalDescription()
        {
            // custom message
            var message = GetMessage();
            if (!string.IsNullOrEmpty(message))
            {
                return message;
            }

            // benefit custom text?
            var benefit = GetBenefit();
            if (benefit != null)
            {
                var benefitText = benefit.GetLocalText();
                if (!string.IsNullOrEmpty(benefitText))
                {
                    return benefitText;
                }
            }

            // reason based description
            string description;
            if (Singleton<Locales, SingletonNoFeatures>.Instance
                    .TryGet(string.Format("Gifts.Description.{0}", ReasonRaw), out description))
            {
                return description;
            }

            // fallback to generic description
            return Singleton<Locales, SingletonNoFeatures>.Instance.Get("Gifts.Benefit.Generic");
        }

        private string GetLocalTitleInternal()
        {
            // benefit custom text?
            var benefit = GetBenefit();
            if (benefit != null)
            {
                var benefitText = benefit.GetLocalTitleText();
                if (!string.IsNullOrEmpty(benefitText))
                {
                    return benefitText;
                }
            }

            // reason based description
            string title;
            if (Singleton<Locales, SingletonNoFeatures>.Instance.TryGet(string.Format("Gifts.Title.{0}", ReasonRaw), out title))
            {
                return title;
            }

            // fallback to generic title
            return Singleton<Locales, SingletonNoFeatures>.Instance.Get("Gifts.TitleGeneric");
        }

        public string GetLocalTitle()
        {
            var str = GetLocalTitleInternal();
            if (GetAmount() > 1)
                str = String.Format("{0} (x{1})", str, GetAmount());
            return str;
        }

        public string GetMessage()
        {
            return GetString("m", string.Empty);
        }

        public int GetAmount()
        {
            return GetInt("ag", -1);
        }

        public long GetExpirationDate()
        {
            return GetLong("d", -1);
        }

        public RankExtract GetSender()
        {
            if (cachedSender == null)
            {
                // grab the first sender in the list, empty means reward from server
#if !UNITY_WEBGL
                var data = GetCollection("f", null) as SFSArray;
#else
                var data = GetCollection("f", null) as SFSArrayWeb;
#endif

                if (data != null)
                {
                    cachedSender = data.GetArray(0, null).NullChain(senderData => new RankExtract(senderData));
                }
            }

            return cachedSender;
        }

        public bool IsPetition()
        {
            return GetBool("rq", false);
        }

        /// <summary>
        /// Check if server didn't send the request flag and the gift does not need to be shown to the user.
        /// </summary>
        public bool IsAutoAccept()
        {
            // do not accept petitions
            return !IsPetition()
                // and special Bingo AoC
                   && !((Reason == ReasonType.BingoCardGift
                        || Reason == ReasonType.WOFMysteryPrize
                        || Reason == ReasonType.LocoSlotsFreeSpins
                        || Reason == ReasonType.Unkown) && GetAmount() > 0);
        }

        /// <summary>
        /// Accept gift. Server will then process the winning.
        /// </summary>
        public void Accept()
        {
            var gameClient = GameClient.Get();
            if (gameClient != null)
            {
                PSLog.L(CommonLogCategories.Gifts).Invoke(PSLog.Format("Accepting gift:{0}", this));
                gameClient.RequestAcceptGift(GetId(), true);
                if (OnAccepted != null)
                {
                    OnAccepted();
                }

                GameController.GetInstance().GiftController.NotifyGiftAccepted(this);

                IsUsed = true;
            }
        }

        /// <summary>
        /// Accept gift and chains message with another pending method if any pending.
        /// </summary>
        public void AcceptChain()
        {
            var scene = GameController.Instance == null ? null : GameController.Instance.CurrentScene;
            if (IsUsed || scene == null)
            {
                return;
            }

            scene.ShowMessage(GetLocalDescription(), GetLocalTitle(), delegate(bool accept)
            {
                if (accept)
                {
                    Accept();
                }

                if (IsUsed
                        && GameController.Instance != null
                        && GameController.Instance.GiftController != null
                        && GameController.Instance.GiftController.PendingGifts.Count > 0)
                {
                    GameController.Instance.GiftController.PendingGifts[0].AcceptChain();
                }
            });
        }

        /// <summary>
        /// Accept gift when user clicks in OK and nothing more.
        /// </summary>
        public void AcceptWithDialog()
        {
            var scene = GameController.Instance == null ? null : GameController.Instance.CurrentScene;
            if (IsUsed || scene == null)
            {
                return;
            }

            scene.ShowMessage(GetLocalDescription(), GetLocalTitle(), delegate(bool accept)
            {
                if (accept)
                {
                    Accept();
                }
            });
        }

        /// <summary>
        /// Reject gift and remove it from list.
        /// </summary>
        public void Reject()
        {
            var gameClient = GameClient.Get();
            if (gameClient != null)
            {
                PSLog.L(CommonLogCategories.Gifts).Invoke(PSLog.Format("Rejecting gift:{0}", this));
                gameClient.RequestAcceptGift(GetId(), false);
                if (OnRejected != null)
                {
                    OnRejected();
                }

                GameController.GetInstance().GiftController.NotifyGiftRejected(this);

                IsUsed = true;
            }
        }

        /// <summary>
        /// Accept gift if it's "auto"
        /// </summary>
        /// <returns></returns>
        public bool TryToAutoAccept()
        {
            if (IsAutoAccept())
            {
                Accept();
                return true;
            }

            return false;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            return GetType() == obj.GetType() && GetId() == ((Gift)obj).GetId();
        }

        public override int GetHashCode()
        {
            return (int)GetId();
        }

        public override string ToString()
        {
            return String.Format("<{0} ID:{1}, IsUsed:{2}, ReasonRaw:{3}, IsPetition:{4}>",
                                 GetType(),
                                 GetId(),
                                 IsUsed,
                                 ReasonRaw,
                                 IsPetition());
        }
    }
}
