/*
 * Moves the client through a connect: platform credentials, then the server configuration from the
 * game host, then the SmartFox socket and login. A quick reconnect or host migration skips the
 * credentials step and reuses what the client already has. Progress lives in runningJob with its
 * jobDone callback, in afterDisconnect for a connect waiting on a socket close, and in
 * sessionActive after a login. SetupCallbacks must run before any job, because the SmartFox events
 * it subscribes to are what advance and finish connect jobs.
 */
using System;
using System.Collections;
using Sfs2X.Core;
using TaldaRio.Connection;
using TaldaRio.Extensions;
using XUPorterJSON;

namespace TaldaRio {
    /// <summary>
    /// Drives the connection to the game: global properties, platform credentials, server configuration, SmartFox connect
    /// and login, quick reconnect, host migration and disconnection. One job runs at a time; each is reported to ConnectionUI
    /// and to GameController.OnConnectionJobChanged.
    /// </summary>
    public class TalsavikConnection {
        public enum LoginType {
            Anonymous,
            Facebook,
            TalsaVik,
            AccountKit,
            GooglePlus
        }

        public enum JobType {
            Connect,
            QuickReconnect,
            MigrateHost,
            Disconnect,
            SfsDisconnect
        }

        /// <summary>
        /// Null means no job is running. Every entry point that starts a job checks this first,
        /// except ForceDisconnect, which finishes the current job before starting its own.
        /// </summary>
        private JobType? runningJob;
        /// <summary>
        /// The caller's callback for the current job. FinishJob calls it once with the result,
        /// after the job state is cleared.
        /// </summary>
        private Action<bool> jobDone;
        /// <summary>
        /// Set when a connected socket must close before connecting again. OnConnectionLost then
        /// runs it instead of treating the loss as a failure, and FinishJob clears it so a finished
        /// job's pending connect never starts.
        /// </summary>
        private Action afterDisconnect;
        /// <summary>
        /// Becomes true when a login completes a job. It is cleared by ForceDisconnect and by a
        /// login error. Only an active session is reconnected automatically when the connection
        /// drops.
        /// </summary>
        private bool sessionActive;
        /// <summary>
        /// Set only after a successful load, so a failed request is retried on the next call.
        /// </summary>
        private bool globalPropertiesLoaded;
        /// <summary>
        /// The credentials from the last successful credentials step. MigrateHost refuses to run
        /// without them, and ConnectWith gives them to the client on every connect.
        /// </summary>
        private TalsavikCredentials credentials;

        public LoginType CurrentLoginType { get; private set; }
        public DeepLink CurrentDeepLink { get; private set; }

        private static GameClient Client {
            get { return GameClient.Instance; }
        }

        public void SetupCallbacks () {
            Client.SubscribeToServerEvent (this, SFSEvent.CONNECTION, OnConnection);
            Client.SubscribeToServerEvent (this, SFSEvent.CONNECTION_LOST, OnConnectionLost);
            Client.SubscribeToServerEvent (this, SFSEvent.LOGIN, OnLogin);
            Client.SubscribeToServerEvent (this, SFSEvent.LOGIN_ERROR, OnLoginError);
        }

        public bool IsConnectionReady () {
            return Client != null && Client.IsConnected && Client.IsLoggedIn;
        }

        public bool HasRunningJob () {
            return runningJob.HasValue;
        }

        public void UpdateDeepLink () {
            CurrentDeepLink = DeepLink.GetCurrent ();
        }

        /// <summary>
        /// Loads the global properties from the game host, unless they were loaded already and forceReload is false.
        /// onLoaded runs once they are in; onFailed if the host could not give them (the saved ones stay).
        /// </summary>
        public void TryRequestGlobalProperties (Action onLoaded, Action onFailed, bool forceReload) {
            // Cached case: onLoaded runs at once, with no request.
            if (globalPropertiesLoaded && !forceReload) {
                onLoaded ();
                return;
            }

            Req.RequestGlobalProperties (properties => {
                // Null means either the request failed or the answer had no "properties" list.
                if (properties == null) {
                    onFailed ();
                    return;
                }
                PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.OnReceivedGlobalProperties (properties);
                globalPropertiesLoaded = true;
                onLoaded ();
            });
        }

        /// <summary>
        /// Tells whether the platform has a signed-in account to connect with, without asking the user anything.
        /// </summary>
        public void Status (LoginType loginType, Action<bool> ready) {
            switch (loginType) {
                case LoginType.Facebook:
                    // The SDK is initialized first; ready gets true only if initialization
                    // succeeded and an account is ready.
                    FacebookAuthentication.WithInitializedSDK (ok => ready (ok && FacebookAuthentication.IsFacebookReady ()));
                    break;
                case LoginType.TalsaVik:
                    TalsavikAuthentication.Status (ready);
                    break;
                case LoginType.AccountKit:
                    AccountKitAuthentication.Status (ready);
                    break;
                case LoginType.GooglePlus:
                    GPlusAuthentication.Status (ready);
                    break;
                default:
                    // Anonymous has no platform to ask, so it is never ready.
                    ready (false);
                    break;
            }
        }

        /// <summary>
        /// CurrentLoginType is whatever the last RunConnect set. Before any connect it is
        /// Anonymous, the enum's default, so this call fails with the "No login platform" error.
        /// </summary>
        public void Retry () {
            Retry (CurrentLoginType);
        }

        /// <summary>
        /// Connects and logs in with the account of the platform: credentials, configuration, SmartFox connect and login.
        /// </summary>
        public void Retry (LoginType loginType) {
            // There is no caller callback here, so the outcome is only shown through ConnectionUI.
            RunConnect (loginType, (onSuccess, onError) => RequestCredentials (loginType, onSuccess, onError), null);
        }

        /// <summary>
        /// Links the current account with Facebook and reconnects with it.
        /// </summary>
        public void MatchFacebookAccount (Action<bool> done) {
            // The current account's token is read before the job starts and is sent with the
            // Facebook token to the match request. The credentials that request returns then
            // follow the normal connect path.
            string talsavikToken = Client.TalsavikToken;
            RunConnect (LoginType.Facebook, (onSuccess, onError) => FacebookAuthentication.WithLoggedInAccount (
                token => FacebookAuthentication.MatchFacebookAccount (token, talsavikToken, onSuccess, onError), onError), done);
        }

        /// <summary>
        /// Reconnects with the same credentials to another server.
        /// </summary>
        public void MigrateHost (HostItem host, Action<bool> done = null) {
            // A migration needs credentials from an earlier connect and cannot start while another
            // job runs. In either case done gets false at once.
            if (HasRunningJob () || credentials == null) {
                if (done != null) {
                    done (false);
                }
                return;
            }

            PSLog.L (CommonLogCategories.Connection).Invoke (PSLog.Format ("Migrating to {0} ({1}:{2})", host.RoomName, host.Host, host.Port));
            StartJob (JobType.MigrateHost, done);
            // Only host and port change; the zone is taken from the client before the new
            // configuration replaces it.
            ConnectWith (new TalsavikConfiguration (host.Host, host.Port, Client.Zone));
        }

        /// <summary>
        /// Something suggests the connection is gone (lag monitor, a request that could not be sent, the network):
        /// a logged-in session reconnects quickly with what it has.
        /// </summary>
        public void HintConnectionLost () {
            // Only an idle, logged-in session reacts, so repeated hints during a reconnect are
            // ignored.
            if (HasRunningJob () || !sessionActive) {
                return;
            }

            PSLog.W (CommonLogCategories.Connection).Invoke (PSLog.Format ("Connection lost, reconnecting"));
            StartJob (JobType.QuickReconnect, null);
            // Reconnects with the client's current credentials and configuration; the credentials
            // and configuration requests are not repeated.
            Reconnect ();
        }

        public void ForceDisconnect (DisconnectionFlag flags) {
            PSLog.L (CommonLogCategories.Connection).Invoke (PSLog.Format ("Disconnecting: {0}", flags));
            // Cleared first so that the CONNECTION_LOST caused by this disconnect does not start a
            // quick reconnect.
            sessionActive = false;
            // A running job ends as failed, and its done gets false. This also drops any pending
            // afterDisconnect connect.
            FinishJob (false);

            if ((flags & DisconnectionFlag.ClearToken) != 0) {
                // The token cleared belongs to the last platform used to connect.
                ClearToken (CurrentLoginType);
            }
            if ((flags & DisconnectionFlag.GoToLogin) != 0) {
                PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene.Map (s => {
                    if (!s.IsLogin) {
                        string loginScene = ProjectSettings.GetInstance ().SceneSettings.LoginSceneName;
                        // This is skipped when already on the login scene. An empty LoginSceneName
                        // falls back to "LoginScene".
                        s.TravelToScene (string.IsNullOrEmpty (loginScene) ? "LoginScene" : loginScene);
                    }
                });
            }

            // When connected, a Disconnect job waits for CONNECTION_LOST to finish with true. When
            // not connected, no event will come, so GameController is told now.
            if (Client.IsConnected) {
                StartJob (JobType.Disconnect, null);
                Client.Disconnect ();
            } else {
                PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.OnConnectionJobChanged ();
            }
        }

        /// <summary>
        /// requestCredentials is given a success and an error callback. This lets Retry and
        /// MatchFacebookAccount differ only in how credentials are obtained.
        /// </summary>
        private void RunConnect (LoginType loginType, Action<Action<TalsavikCredentials>, Action<TalsavikCredentials.Error>> requestCredentials, Action<bool> done) {
            if (HasRunningJob ()) {
                PSLog.W (CommonLogCategories.Connection).Invoke (PSLog.Format ("Not connecting with {0}: job {1} is running", loginType, runningJob));
                if (done != null) {
                    done (false);
                }
                return;
            }

            // Set before the credentials arrive, so Retry() and ClearToken use this platform even
            // when the connect fails.
            CurrentLoginType = loginType;
            StartJob (JobType.Connect, done);
            requestCredentials (newCredentials => {
                credentials = newCredentials;
                // On success the configuration goes straight to ConnectWith. On failure the UI
                // receives a Maintenance value when the servers are down, else null, after the job
                // is closed.
                Req.RequestConfiguration (ConnectWith, maintenance => Fail (() => ConnectionUI.NotifyConfigurationFailed (maintenance)));
            }, error => {
                PSLog.W (CommonLogCategories.Connection).Invoke (PSLog.Format ("Credentials failed for {0}: {1}", loginType, error.DebugText ()));
                Fail (() => ConnectionUI.NotifyCredentialsFailed (loginType, error));
            });
        }

        private static void RequestCredentials (LoginType loginType, Action<TalsavikCredentials> onSuccess, Action<TalsavikCredentials.Error> onError) {
            switch (loginType) {
                case LoginType.Facebook:
                    FacebookAuthentication.WithLoggedInAccount (token => FacebookAuthentication.RequestCredentials (token, onSuccess, onError), onError);
                    break;
                case LoginType.TalsaVik:
                    TalsavikAuthentication.RequestCredentials (onSuccess, onError);
                    break;
                case LoginType.AccountKit:
                    AccountKitAuthentication.RequestCredentials (onSuccess, onError);
                    break;
                case LoginType.GooglePlus:
                    GPlusAuthentication.RequestCredentials (onSuccess, onError);
                    break;
                default:
                    // This covers Anonymous and any type without a platform.
                    onError (TalsavikCredentials.Error.PlatformError ("No login platform"));
                    break;
            }
        }

        private static void ClearToken (LoginType loginType) {
            switch (loginType) {
                case LoginType.Facebook:
                    FacebookAuthentication.DestroyToken ();
                    break;
                case LoginType.TalsaVik:
                    TalsavikAuthentication.ClearToken ();
                    break;
                case LoginType.AccountKit:
                    AccountKitAuthentication.ClearToken ();
                    break;
                case LoginType.GooglePlus:
                    // Anonymous and unlisted types have nothing to clear.
                    GPlusAuthentication.Disconnect ();
                    break;
            }
        }

        private void ConnectWith (TalsavikConfiguration configuration) {
            // Credentials and configuration are set before the connect so the following login uses
            // them.
            Client.SetCredentials (credentials);
            Client.SetConfiguration (configuration);
            Reconnect ();
        }

        // A connected socket is closed first; the connect follows its CONNECTION_LOST.
        private void Reconnect () {
            if (Client.IsConnected) {
                afterDisconnect = Client.Connect;
                Client.Disconnect ();
            } else {
                Client.Connect ();
            }
        }

        /// <summary>
        /// Overwrites any current job without finishing it, so callers must check HasRunningJob or
        /// finish the job first.
        /// </summary>
        private void StartJob (JobType jobType, Action<bool> done) {
            PSLog.L (CommonLogCategories.Connection).Invoke (PSLog.Format ("Job {0} started", jobType));
            runningJob = jobType;
            jobDone = done;
            ConnectionUI.OpenLoadingPopup (jobType);
            PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.OnConnectionJobChanged ();
        }

        /// <summary>
        /// This does nothing when idle, so done can never run twice for one job. State is cleared
        /// before done runs, so done may start a new job.
        /// </summary>
        private void FinishJob (bool ok) {
            if (!runningJob.HasValue) {
                return;
            }

            PSLog.L (CommonLogCategories.Connection).Invoke (PSLog.Format ("Job {0} finished, ok:{1}", runningJob, ok));
            Action<bool> done = jobDone;
            runningJob = null;
            jobDone = null;
            afterDisconnect = null;
            ConnectionUI.JobFinished ();
            PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.OnConnectionJobChanged ();
            if (done != null) {
                done (ok);
            }
        }

        private void Fail (Action notify) {
            FinishJob (false);
            // The job is closed before the UI is notified.
            notify ();
        }

        private void OnConnection (ServerCommand command) {
            // Connection events outside a job are ignored.
            if (!HasRunningJob ()) {
                return;
            }

            // A successful socket goes straight to login, and the job stays open until OnLogin or
            // OnLoginError.
            if ((bool)command.SmartFoxEvent.Params["success"]) {
                Client.SendLogin ();
            } else if (runningJob == JobType.QuickReconnect) {
                // A failed quick reconnect is reported as a lost connection; a failed connect or
                // migration is reported as a network error.
                Fail (ConnectionUI.NotifyConnectionLost);
            } else {
                Fail (() => ConnectionUI.NotifyNetworkError ());
            }
        }

        private void OnLogin (ServerCommand command) {
            if (HasRunningJob ()) {
                sessionActive = true;
                // Logins outside a job are ignored, and sessionActive is left unchanged.
                FinishJob (true);
            }
        }

        private void OnLoginError (ServerCommand command) {
            if (!HasRunningJob ()) {
                return;
            }

            // SmartFox gives the code as a short.
            short errorCode = (short)command.SmartFoxEvent.Params["errorCode"];
            sessionActive = false;
            // The job is failed before the disconnect, so the CONNECTION_LOST that follows finds
            // no job and an inactive session, and nothing more happens.
            Fail (() => ConnectionUI.NotifySFSLoginError (errorCode));
            Client.Disconnect ();
        }

        private void OnConnectionLost (ServerCommand command) {
            // The order matters. A planned close goes first, then the end of a Disconnect job,
            // then the failure of any other running job. Last, an idle session that was logged in
            // starts a quick reconnect.
            if (afterDisconnect != null) {
                Action next = afterDisconnect;
                afterDisconnect = null;
                next ();
            } else if (runningJob == JobType.Disconnect) {
                FinishJob (true);
            } else if (HasRunningJob ()) {
                Fail (() => ConnectionUI.NotifyNetworkError ());
            } else if (sessionActive) {
                HintConnectionLost ();
            }
        }

        /// <summary>
        /// Requests to the game host's platform API: GET {GameHost}/api/platform/{resource}/{gameName}/{environment} with the
        /// BaseAuthentication.ExtraParams.
        /// </summary>
        public static class Req {
            public static void RequestMaintenanceStatus (Action<TalsavikConfiguration.Maintenance?> onResult) {
                // Maintenance has no fields: any parsed answer gives a value, and a failed request
                // gives null.
                Get ("maintenance", hash => onResult (hash == null ? (TalsavikConfiguration.Maintenance?)null : new TalsavikConfiguration.Maintenance ()));
            }

            /// <summary>
            /// Answer {"host","port","zone"}, or the Maintenance error {"errorCode":4,"errorMessage"} while the servers are down.
            /// </summary>
            public static void RequestConfiguration (Action<TalsavikConfiguration> onSuccess, Action<TalsavikConfiguration.Maintenance?> onError) {
                Get ("configuration", hash => {
                    // Any answer with a "host" counts as a configuration. A missing port becomes 0
                    // and a missing zone becomes empty.
                    if (hash != null && hash.ContainsKey ("host")) {
                        onSuccess (new TalsavikConfiguration (hash.Get<string> ("host", string.Empty), hash.Get<int> ("port", 0), hash.Get<string> ("zone", string.Empty)));
                    } else {
                        // Only errorCode 4 (Maintenance) gives a value; other errors and no answer
                        // give null.
                        bool maintenance = hash != null && hash.Get<int> ("errorCode", 0) == (int)TalsavikCredentials.ErrorCode.Maintenance;
                        onError (maintenance ? new TalsavikConfiguration.Maintenance () : (TalsavikConfiguration.Maintenance?)null);
                    }
                });
            }

            /// <summary>
            /// Answer {"properties":[{"code":string,"value":string of JSON}, ...]}.
            /// </summary>
            public static void RequestGlobalProperties (Action<ArrayList> onResult) {
                Get ("properties", hash => onResult (hash == null ? null : hash["properties"] as ArrayList));
            }

            private static void Get (string resource, Action<Hashtable> onResult) {
                string uri = string.Format ("{0}/api/platform/{1}/{2}/{3}", PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.GameHost,
                    resource, BaseAuthentication.ExtraParams.GameName, BaseAuthentication.ExtraParams.Environment);
                HTTPClient.Instance.Get (BaseAuthentication.ExtraParams.AddToUrl (uri), response => {
                    Hashtable hash = null;
                    // An HTTP error and an answer that is not JSON both give onResult null, so
                    // callers cannot tell them apart.
                    if (response.HasError) {
                        PSLog.E (CommonLogCategories.Connection).Invoke (PSLog.Format ("Request {0} failed: {1}", resource, response.Error));
                    } else {
                        try {
                            hash = MiniJsonExtensions.hashtableFromJson (response.Data);
                        } catch (Exception e) {
                            PSLog.E (CommonLogCategories.Connection).Invoke (PSLog.Format ("Request {0} gave no JSON: {1}", resource, e.Message));
                        }
                    }
                    onResult (hash);
                }, GameController.PS_WWW_TIMEOUT);
            }
        }
    }
}
