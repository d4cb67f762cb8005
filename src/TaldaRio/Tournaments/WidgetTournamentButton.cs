/*
 * Keeps a button's view of the current tournament in sync with the server and opens a tournament
 * popup when touched. On start it requests tournament data. Server replies for info, next and join
 * rebuild the tournament and player flags, then UpdateTournamentInfo recomputes the next round and
 * refreshes an open info popup. Each frame, Update watches the next round's start or end time and
 * requests fresh data once that time passes. The tournamentDataRequested flag is set by each
 * request and cleared by each refresh, so the request is not repeated every frame.
 */
using Sfs2X.Entities.Data;

namespace TaldaRio.Tournaments
{
    public class WidgetTournamentButton : Button
    {
        private Tournament activeTournament;
        private bool joined;
        private bool playing;
        private bool winner;
        private bool free;

        /// <summary>
        /// Index into activeTournament.Rounds of the round being tracked; -1 means none, and Update
        /// ignores any value outside 0 to Rounds.Count - 1.
        /// </summary>
        private int nextRound = -1;
        /// <summary>
        /// True from a request until the next UpdateTournamentInfo; while it is set, Update sends
        /// no further request.
        /// </summary>
        private bool tournamentDataRequested = false;

        protected override void OnStart()
        {
            base.OnStart();
            // A touch only opens a popup; it does not request data itself.
            OnTouched = _ => OpenTournamentPopup();
            RequestTournamentData();
        }

        protected override void RegisterServerCommands()
        {
            base.RegisterServerCommands();

            SubscribeToServerEvent("tournament.info", OnTournamentInfo);
            SubscribeToServerEvent("tournament.next", OnTournamentNext);
            SubscribeToServerEvent("tournament.join", OnTournamentJoin);
            SubscribeToServerEvent("tournament.loseRound", OnTournamentLoseRound);
            SubscribeToServerEvent("tournament.winRound", OnTournamentWinRound);
            SubscribeToServerEvent("tournament.winTournament", OnTournamentWinTournament);
        }

        public void Update()
        {
            OnUpdate();

            long timeToUpdate = 0;
            // Every check must hold: a scene that supports tournament timing, a tournament, a
            // valid round index and no request already pending.
            if (Node.CurrentScene != null && Node.CurrentScene.HasTournamentNext && activeTournament != null && nextRound > -1 && nextRound < activeTournament.Rounds.Count && !tournamentDataRequested)
            {
                // Counts down to the round's End while it is active, otherwise to its Start.
                // Example: an inactive round with Start 1000 and adjusted server time 990 gives
                // 10, so nothing is sent; at time 1000 or later the result is 0 or less and data
                // is requested.
                timeToUpdate = activeTournament.Rounds[nextRound].Active ? activeTournament.Rounds[nextRound].End - gameClient.AdjustedServerTime : activeTournament.Rounds[nextRound].Start - gameClient.AdjustedServerTime;
                if (timeToUpdate <= 0)
                {
                    RequestTournamentData();
                }
            }
        }

        private void RequestTournamentData()
        {
            // Set before sending, so the following Update frames see the request as pending.
            tournamentDataRequested = true;
            Node.CurrentScene.RequestTournamentData();
        }

        private void OpenTournamentPopup()
        {
            // The popup is not opened twice; an info popup that is already open is refreshed by
            // UpdateTournamentInfo instead.
            if (IsPopupOpen<PopupTournamentInfo>())
            {
                return;
            }

            if (activeTournament != null)
            {
                // The popup receives the current flags and next round index as they are at this
                // moment.
                OpenPopup<PopupTournamentInfo>(p => p.Init(activeTournament, joined, playing, winner, free, nextRound));
            }
            else
            {
                OpenPopup<PopupGeneric>(p => p.Init(Locales.Instance.Get("PopupTournamentInfo.Tournaments"), Locales.Instance.Get("PopupTournamentInfo.NoTournamentActive"), PopupGeneric.Button.Ok));
            }
        }

        #region Server Callbacks

        private void OnTournamentNext(ServerCommand command)
        {
            SFSObject rawData = command.SmartFoxEvent.Params["params"] as SFSObject;
            ISFSObject rawTournamentData = rawData.GetSFSObject("tournament");
            // A next message without a tournament is ignored entirely, so the old tournament and
            // flags stay in place.
            if (rawTournamentData == null)
            {
                return;
            }

            if (rawTournamentData != null)
            {
                activeTournament = new Tournament(rawTournamentData);
            }

            // Unlike the info and join handlers, this handler also sets winner and free.
            joined = rawData.GetBool("joined");
            playing = rawData.GetBool("playing");
            winner = rawData.GetBool("winner");
            free = rawData.GetBool("free");

            UpdateTournamentInfo();
        }

        private void OnTournamentInfo(ServerCommand command)
        {
            SFSObject rawData = command.SmartFoxEvent.Params["params"] as SFSObject;
            ISFSObject rawTournamentData = rawData.GetSFSObject("tournament");

            // An info message without a tournament clears it, so a touch then shows the
            // no-tournament popup; the player flags keep their old values.
            if (rawTournamentData != null)
            {
                activeTournament = new Tournament(rawTournamentData);
            }
            else
            {
                activeTournament = null;
            }

            UpdateTournamentInfo();
        }

        private void OnTournamentJoin(ServerCommand command)
        {
            SFSObject rawData = command.SmartFoxEvent.Params["params"] as SFSObject;
            UnityEngine.Debug.LogWarning("Tournament.join" + rawData.GetDump());

            ISFSObject rawTournamentData = rawData.GetSFSObject("tournament");

            if (rawTournamentData != null)
            {
                activeTournament = new Tournament(rawTournamentData);
            }
            else
            {
                activeTournament = null;
            }

            // Only joined and playing are updated here; winner and free keep their earlier values.
            joined = rawData.GetBool("joined");
            playing = rawData.GetBool("playing");

            UpdateTournamentInfo();
        }

        private void OnTournamentLoseRound(ServerCommand command)
        {
            SFSObject rawData = command.SmartFoxEvent.Params["params"] as SFSObject;
            UnityEngine.Debug.LogWarning("Tournament.loseRound" + rawData.GetDump());
            // The payload is only logged; a new request is sent instead of reading it.
            RequestTournamentData();
        }

        private void OnTournamentWinRound(ServerCommand command)
        {
            SFSObject rawData = command.SmartFoxEvent.Params["params"] as SFSObject;
            UnityEngine.Debug.LogWarning("Tournament.winRound" + rawData.GetDump());
            RequestTournamentData();
        }

        private void OnTournamentWinTournament(ServerCommand command)
        {
            SFSObject rawData = command.SmartFoxEvent.Params["params"] as SFSObject;
            UnityEngine.Debug.LogWarning("Tournament.winTournament" + rawData.GetDump());
        }

        private void UpdateTournamentInfo()
        {
            // Clearing the flag lets the timer check in Update run again for the newly computed
            // round.
            tournamentDataRequested = false;
            // GameClient derives the next round index from the tournament, which may be null at
            // this point.
            nextRound = GameClient.GetTournamentNextRound(activeTournament);
            if (IsPopupOpen<PopupTournamentInfo>())
            {
                PopupTournamentInfo popup = Node.CurrentScene.FindPopup<PopupTournamentInfo>();
                popup.Init(activeTournament, joined, playing, winner, free, nextRound);
            }
        }
        #endregion
    }
}
