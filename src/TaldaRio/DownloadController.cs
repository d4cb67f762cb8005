/*
 * Requests enter through DownloadImage, which answers at once from a valid cached texture and
 * otherwise queues the request and calls StartDownloads. StartDownloads moves requests from the
 * front of the queue into Download coroutines while fewer than the limit are running. Each
 * finished download frees its slot, stores a successful texture, calls back and starts more queued
 * requests, so the queue drains without polling. Initialize reads the server content version that
 * every stored image is stamped with and checked against, and it schedules Purge.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TaldaRio {
    /// <summary>
    /// Downloads remote images (a path without scheme is on the CDN), at most MaxActiveDownloads at a time, and keeps the
    /// last MemCacheSize of them in memory: by time (ExpireTime, cacheValue seconds) or while the server's content version
    /// (global property static_content_version) stays the same (Version, VersionMem). Expired ones are purged every PurgeRate seconds.
    /// </summary>
    public class DownloadController : MonoBehaviour {
        /// <summary>
        /// Version of the client's cache, given to the web minigames with the server's one.
        /// </summary>
        public const int CacheVersion = 1;

        /// <summary>
        /// Store only looks for ExpireTime; VersionMem and Version entries get no time limit and
        /// stay until the server version changes or they are evicted.
        /// </summary>
        public enum CacheType {
            VersionMem,
            ExpireTime,
            Version
        }

        /// <summary>
        /// LastUse picks which entry is evicted when the cache grows past MemCacheSize.
        /// </summary>
        private class CachedImage {
            public Texture2D Texture;
            public float ExpireTime;
            public int Version;
            public float LastUse;
        }

        private class Request {
            public string Url;
            public CacheType CacheType;
            /// <summary>
            /// Read only for ExpireTime, as seconds through Convert.ToSingle, so the number 30
            /// keeps the image for 30 seconds.
            /// </summary>
            public object CacheValue;
            public Action<bool, Texture2D> OnFinished;
        }

        /// <summary>
        /// Zero or less still allows one download at a time, because StartDownloads takes at least
        /// 1.
        /// </summary>
        public int MaxActiveDownloads;
        /// <summary>
        /// Zero or less turns periodic purging off.
        /// </summary>
        public float PurgeRate;
        /// <summary>
        /// Zero or less turns eviction by count off.
        /// </summary>
        public int MemCacheSize;

        public int CacheServerVersion { get; private set; }

        private readonly Dictionary<string, CachedImage> cache = new Dictionary<string, CachedImage> ();
        private readonly List<Request> queue = new List<Request> ();
        /// <summary>
        /// Raised when a Download coroutine starts and lowered when its WWW finishes.
        /// </summary>
        private int activeDownloads;

        public void Initialize (string sceneName) {
            CacheServerVersion = GameController.GetGlobalInt ("static_content_version", 0);
            PSLog.L (CommonLogCategories.Core).Invoke (PSLog.Format ("Downloads ready in {0}, content version {1}", sceneName, CacheServerVersion));
            // Cancelling first keeps repeated Initialize calls from stacking several purge
            // schedules.
            CancelInvoke ("Purge");
            if (PurgeRate > 0f) {
                InvokeRepeating ("Purge", PurgeRate, PurgeRate);
            }
        }

        /// <summary>
        /// A highPriority download goes before the queued ones.
        /// </summary>
        public void DownloadImage (string url, CacheType cacheType, object cacheValue, Action<bool, Texture2D> onFinished, bool highPriority = false) {
            if (!url.Contains ("://")) {
                // Trimming both sides joins a base ending in '/' and a path starting with '/' with
                // exactly one slash.
                url = UriUtils.GetCDNUrl ().TrimEnd ('/') + "/" + url.TrimStart ('/');
            }

            CachedImage cached;
            // A hit refreshes LastUse so the entry is evicted later, and the callback runs before
            // DownloadImage returns.
            if (cache.TryGetValue (url, out cached) && IsValid (cached)) {
                cached.LastUse = Time.realtimeSinceStartup;
                onFinished (true, cached.Texture);
                return;
            }

            // Requests for the same URL are not merged, so two requests for an uncached image
            // download it twice.
            queue.Insert (highPriority ? 0 : queue.Count, new Request { Url = url, CacheType = cacheType, CacheValue = cacheValue, OnFinished = onFinished });
            StartDownloads ();
        }

        private bool IsValid (CachedImage cached) {
            // Raising static_content_version and calling Initialize again invalidates every older
            // entry at once.
            return cached.Texture != null && Time.realtimeSinceStartup < cached.ExpireTime && cached.Version == CacheServerVersion;
        }

        private void StartDownloads () {
            // Mathf.Max keeps at least one download running.
            while (queue.Count > 0 && activeDownloads < Mathf.Max (1, MaxActiveDownloads)) {
                activeDownloads++;
                Request request = queue[0];
                queue.RemoveAt (0);
                StartCoroutine (Download (request));
            }
        }

        private IEnumerator Download (Request request) {
            var www = new WWW (request.Url, null, null);
            yield return www;

            // The slot is freed before the callback, so a download requested from the callback is
            // counted correctly.
            activeDownloads--;
            Texture2D texture = string.IsNullOrEmpty (www.error) ? www.texture : null;
            www.Dispose ();
            if (texture == null) {
                PSLog.W (CommonLogCategories.HTTP).Invoke (PSLog.Format ("Image not downloaded: {0}", request.Url));
            } else {
                Store (request, texture);
            }
            // On failure the callback gets false and null, and nothing is cached.
            request.OnFinished (texture != null, texture);
            // Refills the slot this download just freed.
            StartDownloads ();
        }

        private void Store (Request request, Texture2D texture) {
            cache[request.Url] = new CachedImage {
                Texture = texture,
                ExpireTime = request.CacheType == CacheType.ExpireTime ? Time.realtimeSinceStartup + Convert.ToSingle (request.CacheValue) : float.MaxValue,
                Version = CacheServerVersion,
                LastUse = Time.realtimeSinceStartup
            };
            // Each pass removes the least recently used entry: with MemCacheSize 2 and A used at 5
            // s and B at 9 s, storing C drops A.
            while (MemCacheSize > 0 && cache.Count > MemCacheSize) {
                cache.Remove (cache.OrderBy (pair => pair.Value.LastUse).First ().Key);
            }
        }

        private void Purge () {
            // ToList takes the keys first, because removing from a Dictionary while enumerating it
            // throws.
            foreach (string url in cache.Where (pair => !IsValid (pair.Value)).Select (pair => pair.Key).ToList ()) {
                cache.Remove (url);
            }
        }
    }
}
