using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TaldaRio.Extensions;
using TalsaVikParser;
using UnityEngine;
using Object = UnityEngine.Object;

namespace TaldaRio {
    public class HTTPClient : PersistentSingleton<HTTPClient, ReuseGameObject> {
        // WWW wont report timeout
        private static Dictionary<WWW, RequestData> activeRequests = new Dictionary<WWW, RequestData>();

        public delegate void OnConnectionChangedDelegate(bool connected);

        public delegate void RequestSuccessBundle(AssetBundle bundle);

        public delegate void RequestUpdate(float progress);

        /// <summary>
        /// Connection-check settings: seconds between rounds in StartConnectionChecker, seconds
        /// each ping may take in PingSomebody, and the address that is pinged.
        /// </summary>
        public readonly float ConnectionCheckerRate = 10f;
        public readonly float ConnectionCheckerTimeout = 2f;
        public readonly string ConnectionCheckerTarget = "8.8.8.8";

        private OnConnectionChangedDelegate _onConnectionChanged;
        private Dictionary<string, string> _defaultHeaders;
        /// <summary>
        /// When true, each request method throws right after the WWW is created and registered. The
        /// request then goes through the normal failure path, and the callback gets the exception
        /// text, which contains ERROR_FORCED.
        /// </summary>
        public bool ForceConnectionError;


        /// <summary>
        /// Starts true in OnAwake and changes only in StartConnectionChecker, which raises
        /// OnConnectionChanged only when the value actually flips.
        /// </summary>
        public bool IsConnected { get; private set; }

        public event OnConnectionChangedDelegate OnConnectionChanged {
            add { _onConnectionChanged += value; }
            remove { _onConnectionChanged -= value; }
        }

        protected override void OnAwake() {
            base.OnAwake();
            IsConnected = true;
            // Polls deadlines every MIN_TIMEOUT (1 second), so an expired request is noticed up to
            // about a second after its deadline.
            InvokeRepeating("CheckTimeOut", MIN_TIMEOUT, MIN_TIMEOUT);
        }

        /// <summary>
        /// Entries with Timeout -1 (requested with timeout &lt;= 0) never expire. Example: a
        /// request made at Time.time 100 with timeout 30 gets deadline 130 and is removed on the
        /// first poll after 130. Any exception is logged and swallowed.
        /// </summary>
        void CheckTimeOut() {
            try {
                lock (activeRequests) {
                    // Expired entries are collected first because removing from the dictionary
                    // while enumerating it would throw.
                    var timeouts = new List<RequestData>();

                    foreach (var pair in activeRequests) {
                        if (pair.Value.Timeout > 0) {
                            if (Time.time > pair.Value.Timeout) {
                                timeouts.Add(pair.Value);
                            }
                        }
                    }

                    foreach (var requestData in timeouts) {
                        if (activeRequests.ContainsKey(requestData.Request)) {
                            if (activeRequests.Remove(requestData.Request)) {
                                DisposeSafe(requestData.Request);
                            }
                        }

                        if (requestData.OnFinished != null) {
                            // The lock is still held here, and the entry is already gone, so a
                            // later WaitForRequest finds nothing to remove and stays silent.
                            requestData.OnFinished(ResponseData.CreateError(ERROR_TIMEOUT));
                        }
                    }
                }
            } catch (Exception ex) {
                PSLog.E(CommonLogCategories.HTTP).Invoke(PSLog.Format("CheckTimeOut failed with error: {0}", ex));
            }
        }

        /// <summary>
        /// The default identification headers are built once and cached. Each call copies them into
        /// a new dictionary and then merges the caller's headers into that copy, so the cached
        /// defaults are never changed by per-request headers.
        /// </summary>
        Dictionary<string, string> GenerateHeaders(Dictionary<string, string> headers = null) {
            var result = new Dictionary<string, string>();

            if (_defaultHeaders == null) {
                _defaultHeaders = new Dictionary<string, string> {
                                                                     {"ps.gameversion", ProjectSettings.GetGameVersion().ToString()},
                                                                     {"ps.gamename", ProjectSettings.GetGameName()},
                                                                     {"ps.platform", ProjectSettings.GetPlatformLabel()},
                                                                     {"ps.agent", "UNITY"},
                                                                 };
            }

            result.Merge(_defaultHeaders);

            if (headers != null) {
                result.Merge(headers);
            }

            return result;
        }

        public WWW Get(string url, Action<ResponseData> onFinished, float timeout = 30) {
            return Get(url, null, onFinished, timeout);
        }

        /// <summary>
        /// Returns the live WWW, or null if anything failed. On failure onFinished has already been
        /// called with the exception text.
        /// </summary>
        public WWW Get(string url, Dictionary<string, string> urlParams, Action<ResponseData> onFinished, float timeout = 30, Dictionary<string, string> headers = null) {
            WWW newWWW = null;

            try {
                url = url.BuildURL(urlParams);

                PSLog.D(CommonLogCategories.HTTPVerbose).Invoke(PSLog.Format("GET request url:{0}", () => new object[] {url}));

                newWWW = new WWW(url, null, Instance.GenerateHeaders(headers));

                lock (activeRequests) {
                    // The deadline is absolute game time, floored to MIN_TIMEOUT. At Time.time 50,
                    // timeout 0.2 gives 51, timeout 30 gives 80, and timeout 0 or less gives -1
                    // (no deadline).
                    activeRequests.Add(newWWW, new RequestData(newWWW, url, timeout > 0 ? Time.time + Mathf.Max(MIN_TIMEOUT, timeout) : -1, onFinished));
                }

                // Because this check comes after registration, a forced error is cleaned up
                // exactly like a real failure.
                if (ForceConnectionError) {
                    throw new Exception(ERROR_FORCED);
                }

                StartCoroutine(WaitForRequest(newWWW, onFinished));

                return newWWW;
            } catch (Exception ex) {
                // newWWW is still null if building the URL or the WWW threw. Only a request that
                // was actually registered is removed and disposed.
                lock (activeRequests) {
                    if (newWWW != null && activeRequests.ContainsKey(newWWW)) {
                        if (activeRequests.Remove(newWWW)) {
                            PersistentSingleton<HTTPClient, ReuseGameObject>.Instance.DisposeSafe(newWWW);
                        }
                    }
                }

                // The URL appears in the log only when verbose HTTP logging is enabled; otherwise
                // "<hidden>" is written.
                PSLog.E(CommonLogCategories.HTTP).Invoke(PSLog.Format(
                    "Failed to execute GET request error:{0}, url:{1}",
                    () => new object[] {ex, !PSLog.IsEnabled(CommonLogCategories.HTTPVerbose) ? "<hidden>" : url}));

                onFinished(ResponseData.CreateError(ex.ToString()));

                return null;
            }
        }

        /// <summary>
        /// Encodes the string body as UTF-8 and defers to the byte overload.
        /// </summary>
        public WWW Post(string url, Action<ResponseData> onFinished, string data, Dictionary<string, string> headers, Dictionary<string, string> extraParams = null, float timeout = 60f) {
            return Post(url, onFinished, Encoding.UTF8.GetBytes(data), headers, extraParams, timeout);
        }

        /// <summary>
        /// Same flow as Get, except that data is sent as the request body and the default timeout
        /// is 60 seconds.
        /// </summary>
        public WWW Post(string url, Action<ResponseData> onFinished, byte[] data, Dictionary<string, string> headers, Dictionary<string, string> extraParams = null, float timeout = 60f) {
            WWW newWWW = null;

            try {
                url = url.BuildURL(extraParams);

                PSLog.D(CommonLogCategories.HTTPVerbose).Invoke(PSLog.Format("POST request url:{0}", () => new object[] {url}));

                newWWW = new WWW(url, data, Instance.GenerateHeaders(headers));

                lock (activeRequests) {
                    activeRequests.Add(newWWW, new RequestData(newWWW, url, timeout > 0 ? Time.time + Mathf.Max(MIN_TIMEOUT, timeout) : -1, onFinished));
                }

                if (ForceConnectionError) {
                    throw new Exception(ERROR_FORCED);
                }

                StartCoroutine(WaitForRequest(newWWW, onFinished));

                return newWWW;
            } catch (Exception ex) {
                lock (activeRequests) {
                    if (newWWW != null && activeRequests.ContainsKey(newWWW)) {
                        if (activeRequests.Remove(newWWW)) {
                            PersistentSingleton<HTTPClient, ReuseGameObject>.Instance.DisposeSafe(newWWW);
                        }
                    }
                }

                PSLog.E(CommonLogCategories.HTTP).Invoke(PSLog.Format(
                    "Failed to execute POST request error:{0}, url:{1}",
                    () => new object[] {ex, !PSLog.IsEnabled(CommonLogCategories.HTTPVerbose) ? "<hidden>" : url}));

                onFinished(ResponseData.CreateError(ex.ToString()));

                return null;
            }
        }

        /// <summary>
        /// The default and caller headers are added as form fields, not HTTP headers, since the WWW
        /// is built from the form alone. A null formData throws inside the try and is reported
        /// through onFinished, which may be null here.
        /// </summary>
        public WWW SendForm(string url, Dictionary<string, string> formData, Dictionary<string, string> headers = null, Action<ResponseData> onFinished = null,
            float timeout = 60f) {
            WWW newWWW = null;

            try {
                var form = new WWWForm();

                foreach (var pair in formData) {
                    form.AddField(pair.Key, pair.Value);
                }

                headers = Instance.GenerateHeaders(headers);

                if (headers != null) {
                    foreach (var pair in headers) {
                        form.AddField(pair.Key, pair.Value);
                    }
                }

                url = url.BuildURL();

                PSLog.L(CommonLogCategories.HTTPVerbose).Invoke(PSLog.Format("FORM request url:{0}", () => new object[] {url}));

                newWWW = new WWW(url, form);

                lock (activeRequests) {
                    activeRequests.Add(newWWW, new RequestData(newWWW, url, timeout > 0 ? Time.time + Mathf.Max(MIN_TIMEOUT, timeout) : -1, onFinished));
                }

                if (ForceConnectionError) {
                    throw new Exception(ERROR_FORCED);
                }

                StartCoroutine(WaitForRequest(newWWW, onFinished));

                return newWWW;
            } catch (Exception ex) {
                lock (activeRequests) {
                    if (newWWW != null && activeRequests.ContainsKey(newWWW)) {
                        if (activeRequests.Remove(newWWW)) {
                            PersistentSingleton<HTTPClient, ReuseGameObject>.Instance.DisposeSafe(newWWW);
                        }
                    }
                }

                PSLog.E(CommonLogCategories.HTTP).Invoke(PSLog.Format(
                    "Failed to execute FORM request error:{0}, url:{1}",
                    () => new object[] {ex, !PSLog.IsEnabled(CommonLogCategories.HTTPVerbose) ? "<hidden>" : url}));

                if (onFinished != null) {
                    onFinished(ResponseData.CreateError(ex.ToString()));
                }

                return null;
            }
        }

        public WWW DownloadAssetBundle(string url, int version, Dictionary<string, string> urlParams = null, Action<ResponseData> onFinished = null, RequestUpdate onUpdate = null) {
            WWW newWWW = null;

            try {
                // For local file URLs nothing is appended. For other URLs a bundle_version query
                // parameter is added, so version 3 adds bundle_version=3.
                if (!url.Contains("file://")) {
                    if (urlParams == null) {
                        urlParams = new Dictionary<string, string>();
                    }

                    // Copies the caller's dictionary so the added version key never leaks back
                    // into it.
                    urlParams = new Dictionary<string, string>(urlParams) { ["bundle_version"] = version.ToString() };

                    url = url.BuildURL(urlParams);
                } else {
                    url = url.BuildURL();
                }

                PSLog.L(CommonLogCategories.HTTPVerbose).Invoke(PSLog.Format("AssetBundle request url:{0}", () => new object[] {url}));

                // The same version number is also the cache version passed to
                // LoadFromCacheOrDownload.
                newWWW = WWW.LoadFromCacheOrDownload(url, version);

                if (ForceConnectionError) {
                    throw new Exception(ERROR_FORCED);
                }

                StartCoroutine(WaitForBundle(newWWW, url, version, onFinished, onUpdate));

                return newWWW;
            } catch (Exception ex) {
                // If the WWW was never created, the null dereference inside DisposeSafe is
                // swallowed.
                DisposeSafe(newWWW);

                PSLog.E(CommonLogCategories.HTTP).Invoke(PSLog.Format(
                    "Failed to execute DownloadAssetBundle request error:{0}, version:{1}, url:{2}",
                    () => new object[] {ex, version, !PSLog.IsEnabled(CommonLogCategories.HTTPVerbose) ? "<hidden>" : url}));

                if (onFinished != null) {
                    onFinished(ResponseData.CreateError(ex.ToString()));
                }

                return null;
            }
        }

        /// <summary>
        /// ResponseData lower-cases header keys, so looking up "location" finds a "Location"
        /// header.
        /// </summary>
        static string GetLocation(Dictionary<string, string> headers, string defaultValue = null) {
            return GetHeader(headers, "location", defaultValue);
        }

        /// <summary>
        /// Both a missing key and a null dictionary throw inside the try, so either case returns
        /// defaultValue.
        /// </summary>
        static string GetHeader(Dictionary<string, string> headers, string key, string defaultValue = null) {
            try {
                return headers[key];
            } catch {
                return defaultValue;
            }
        }

        static IEnumerator WaitForBundle(WWW www, string bundleName, int version, Action<ResponseData> onFinished, RequestUpdate onUpdate = null) {
            try {
                while (!www.isDone) {
                    if (onUpdate != null) {
                        onUpdate(www.progress);
                    }

                    yield return null;
                }

                yield return www;

                if (www.error == null && onFinished != null) {
                    onFinished(ResponseData.CreateSuccess(www.assetBundle, www.responseHeaders, www.url));
                } else if (onFinished != null) {
                    PSLog.E(CommonLogCategories.HTTP).Invoke(PSLog.Format(
                        "Request failed error:{0}, url:{1}",
                        () => new object[] {www.error, !PSLog.IsEnabled(CommonLogCategories.HTTPVerbose) ? "<hidden>" : www.url}));

                    onFinished(ResponseData.CreateError(www.error, www.text, www.url));
                }
            } finally {
                PersistentSingleton<HTTPClient, ReuseGameObject>.Instance.DisposeSafe(www);
            }
        }

        /// <summary>
        /// Reports only if the entry can still be removed. If CheckTimeOut already timed the
        /// request out, Remove returns false and no second callback is made.
        /// </summary>
        static IEnumerator WaitForRequest(WWW www, Action<ResponseData> onFinished = null) {
            yield return www;

            lock (activeRequests) {
                if (activeRequests.Remove(www)) {
                    if (www.error == null && onFinished != null) {
                        onFinished(ResponseData.CreateSuccess(www.text, www.responseHeaders, www.url));
                    } else if (onFinished != null) {
                        PSLog.E(CommonLogCategories.HTTP).Invoke(PSLog.Format(
                            "Request failed error:{0}, url:{1}",
                            () => new object[] {www.error, !PSLog.IsEnabled(CommonLogCategories.HTTPVerbose) ? "<hidden>" : www.url}));

                        onFinished(ResponseData.CreateError(www.error, www.text, www.url));
                    }

                    PersistentSingleton<HTTPClient, ReuseGameObject>.Instance.DisposeSafe(www);
                }
            }
        }

        void DisposeSafe(WWW www) {
            try {
                www.Dispose();
            } catch {
            }
        }

        /// <summary>
        /// Runs as a loop that reschedules itself: run CheckConnectionState, update IsConnected,
        /// wait ConnectionCheckerRate seconds, then start again unless IsDead. It refuses to start
        /// when the rate is not positive, or when there is neither a positive timeout nor a target.
        /// </summary>
        [Obsolete("See GameClient.LastPingPongTime and TalsavikConnection.HintConnectionLost")]
        void StartConnectionChecker() {
            if (ConnectionCheckerRate <= 0 || (ConnectionCheckerTimeout <= 0 && string.IsNullOrEmpty(ConnectionCheckerTarget))) {
                PSLog.L(CommonLogCategories.HTTP).Invoke(PSLog.Format("Could not start connection checker"));
                return;
            }

            CheckConnectionState(isConnected => {
                if (IsConnected != isConnected) {
                    IsConnected = isConnected;

                    if (_onConnectionChanged != null) {
                        _onConnectionChanged(isConnected);
                    }
                }

                this.WaitForSecondAndExec(ConnectionCheckerRate, finish => {
                    if (!IsDead) {
                        // ping the next instance only when not dead
                        StartConnectionChecker();
                    }
                }
                );
            }
            );
        }

        /// <summary>
        /// Sends pings one after another, up to five, and reports the final result through
        /// onFinished. consistency counts how many results in a row were equal. Results true,
        /// false, false end after the third ping with false. Results true, true end after the
        /// second ping with true. Alternating results run all five pings and report the last one.
        /// </summary>
        public void CheckConnectionState(Action<bool> onFinished = null) {
            var fun = onFinished.Defaulting();
            // Wraps the callback so the final result is logged before it is delivered.
            onFinished = fun.Precompose(ok =>
                                        PSLog.L(CommonLogCategories.HTTP).Invoke(PSLog.Format("Check result: " + ok))
                                       );
            int consistency = 0;
            bool? wasConnected = null;

            Cont.Run(
                Cont.MapCont(
                    Cont.For(0, 5, i =>
                        Cont.MapCont(
                            new Cont.ContT<bool>(DoPingSomebody),
                            isConnected => {
                                // Since wasConnected is non-null here, this reduces to "the result
                                // changed". The first ping leaves consistency at 1.
                                if (wasConnected != null && (isConnected != wasConnected || wasConnected == null)) {
                                    consistency = 0;
                                }

                                ++consistency;
                                PSLog.L(CommonLogCategories.HTTP).Invoke(PSLog.Format("Check #{0} was:{1} is:{2} consistency:{3}", i, wasConnected, isConnected, consistency));
                                wasConnected = isConnected;

                                // Returning false ends the loop, as the inline note says. That
                                // happens once two equal results in a row have been seen.
                                return
                                    !(consistency >= 2); // ok here we are consistent => break the loop
                            })),
                    _ => onFinished(wasConnected.Value)
                    )
                )
                ;
        }

        void DoPingSomebody(Action<bool> onFinished) {
            StartCoroutine(PingSomebody(onFinished));
        }

        /// <summary>
        /// Counts as connected whenever the ping finishes within ConnectionCheckerTimeout seconds;
        /// the round-trip time is not looked at. The timeout is measured with Time.time, which is
        /// scaled game time.
        /// </summary>
        IEnumerator PingSomebody(Action<bool> onFinished) {
            var ping = new Ping(ConnectionCheckerTarget);

            {
                float startTime = Time.time;

                while (!ping.isDone) {
                    if (Time.time - startTime > ConnectionCheckerTimeout) {
                        onFinished(false);
                        yield break;
                    }

                    yield return null;
                }
            }

            onFinished(true);
        }


        public static void ResolveUrl(string url, Action<string> onResolve, float timeout = GameController.PS_WWW_TIMEOUT) {
            var lowerUrl = url.ToLowerInvariant();

            if (!lowerUrl.StartsWith("http://") && !lowerUrl.StartsWith("https://")) {
                onResolve(url);
                return;
            }

            using (var client = new PSWebClient(timeout: timeout)) {
                PSLog.L(CommonLogCategories.HTTPVerbose).Invoke(PSLog.Format(CommonLogCategories.HTTPVerbose, "ResolveUrl request url:{0}", () => new object[] {url}));
                client.Get(url, response => {
                               var resp = response.IsError ? ResponseData.CreateError(response.Error, response.Result) : ResponseData.CreateSuccess(response.Result, response.Headers, response.RequestUrl);
                               onResolve(GetLocation(resp.Headers, resp.RequestUrl));
                           }
                          );
            }
        }

        /// <summary>
        /// The static wrappers discard the WWW returned by the instance methods.
        /// </summary>
        public static void GetStatic(string url, Action<ResponseData> onFinished, float timeout = 30) {
            GetStatic(url, null, onFinished, timeout);
        }

        public static void GetStatic(string url, Dictionary<string, string> urlParams, Action<ResponseData> onFinished, float timeout = 30, Dictionary<string, string> headers = null) {
            Instance.Get(url, urlParams, onFinished, timeout, headers);
        }

        public static void PostStatic(string url, Action<ResponseData> onFinished, string data, Dictionary<string, string> headers,
            Dictionary<string, string> extraParams = null, float timeout = 60f) {
            PostStatic(url, onFinished, Encoding.UTF8.GetBytes(data), headers, extraParams, timeout);
        }

        public static void PostStatic(string url, Action<ResponseData> onFinished, byte[] data, Dictionary<string, string> headers,
            Dictionary<string, string> extraParams = null, float timeout = 60f) {
            Instance.Post(url, onFinished, data, headers, extraParams, timeout);
        }

        /// <summary>
        /// Note that onFinished comes before headers here, the reverse of the order in SendForm.
        /// </summary>
        public static void SendFormStatic(string url, Dictionary<string, string> formData, Action<ResponseData> onFinished = null, Dictionary<string, string> headers = null,
            float timeout = 60f) {
            Instance.SendForm(url, formData, headers, onFinished, timeout);
        }

        #region Inner classes

        /// <summary>
        /// Serves both as the timeout poll interval and as the smallest allowed deadline, in
        /// seconds.
        /// </summary>
        public const float MIN_TIMEOUT = 1f;
        public const float NORMAL_RATE = 10f;
        public const float RETRY_RATE = 2f;


        /// <summary>
        /// This is the Error text that CheckTimeOut delivers for an expired request, so callers can
        /// compare against it.
        /// </summary>
        public const string ERROR_TIMEOUT = "ERROR_TIME_OUT";
        public const string ERROR_FORCED = "ERROR_FORCED";

        /// <summary>
        /// Data and Error are never null, and an empty string means absent. HasError therefore
        /// means a non-empty Error. Header keys are lower-cased, so keys that differ only in case
        /// collapse, and the later value wins.
        /// </summary>
        public struct ResponseData {
            public readonly string Data;
            public readonly string Error;
            public readonly string RequestUrl;
            public readonly AssetBundle Bundle;

            public Dictionary<string, string> Headers;

            public ResponseData(string data, string error, Dictionary<string, string> responseHeaders, string requestUrl) {
                Headers = new Dictionary<string, string>();
                RequestUrl = requestUrl;

                Data = data ?? string.Empty;
                Error = error ?? string.Empty;
                Bundle = null;

                if (responseHeaders != null) {
                    foreach (var pair in responseHeaders) {
                        Headers[pair.Key.ToLowerInvariant()] = pair.Value;
                    }
                }
            }

            public ResponseData(AssetBundle bundle, Dictionary<string, string> responseHeaders, string requestUrl) {
                Headers = new Dictionary<string, string>();
                RequestUrl = requestUrl;
                
                Data = string.Empty;
                Error = string.Empty;
                Bundle = bundle;
                
                if (responseHeaders != null) {
                    foreach (var pair in responseHeaders) {
                        Headers[pair.Key.ToLowerInvariant()] = pair.Value;
                    }
                }
            }

            public bool HasError { get { return !string.IsNullOrEmpty(Error); } }
            public bool HasData { get { return !string.IsNullOrEmpty(Data); } }
            public bool HasBundle { get { return Bundle != null; } }

            /// <summary>
            /// An empty Error or Data is shown as blank, for example "Error: ERROR_TIME_OUT - Data:
            /// ".
            /// </summary>
            public string DisplayError {
                get { return string.Format("Error: {0} - Data: {1}", HasError ? Error : string.Empty, HasData ? Data : string.Empty); }
            }

            public static ResponseData CreateSuccess(AssetBundle bundle, Dictionary<string, string> responseHeaders, string requestUrl) {
                return new ResponseData(bundle, responseHeaders, requestUrl);
            }

            public static ResponseData CreateSuccess(string data, Dictionary<string, string> responseHeaders, string requestUrl) {
                return new ResponseData(data, string.Empty, responseHeaders, requestUrl);
            }

            /// <summary>
            /// Error responses carry no headers. RequestUrl stays null unless it is given.
            /// </summary>
            public static ResponseData CreateError(string error, string data = "", string requestUrl = default(string)) {
                return new ResponseData(data, error, null, requestUrl);
            }

            public override string ToString() {
                return string.Format("Data: {0}, Error: {1}", Data, Error);
            }
        }

        /// <summary>
        /// The per-request entry in activeRequests. Timeout is an absolute Time.time deadline, or
        /// -1 when there is none.
        /// </summary>
        struct RequestData {
            public readonly Action<ResponseData> OnFinished;
            public float Timeout;
            public WWW Request;
            public string URL;

            public RequestData(WWW request, string url, float timeout, Action<ResponseData> onFinished) {
                OnFinished = onFinished;
                Timeout = timeout;
                Request = request;
                URL = url;
            }
        }

        #endregion
    }
}
