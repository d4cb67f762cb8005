/*
 * Runs scene changes one at a time from a queue. Each request becomes a coroutine that waits out
 * any reconnect and plays an intro (loading popup and colour fade). It then holds while pre-travel
 * callbacks object, loads the scene, waits for GameController to report the new scene, runs that
 * scene's travel-complete tasks and plays an outro. The head of the queue is the travel in
 * progress; when its worker ends, that entry is dequeued and the next one starts. A static
 * interrupt flag, set by Interrrupt or by a forcing request, cuts the waits short and skips the
 * outro, and is cleared after each worker.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TaldaRio.Extensions;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TaldaRio
{
    public class Traveler : PersistentSingleton<Traveler, ShowInHierarchy>
    {
        public enum TravelState
        {
            Intro,
            Outro
        }
        /// <summary>
        /// Each subscriber is asked every frame before loading; any one returning true holds the
        /// travel for another frame.
        /// </summary>
        public delegate bool PreTravelBlockedDelegate(TravelConfig travelData);

        public class TravelStyle
        {
            /// <summary>
            /// Duration handed to the fade-in and fade-out node actions; zero or less means no dim
            /// object is created.
            /// </summary>
            public readonly int          FadeTime;
            public readonly Color        FadeColor;
            public readonly bool         ShowLoading;
            /// <summary>
            /// Left writable so SetMessage can replace it after construction; a null or empty
            /// argument falls back to the localized default loading text.
            /// </summary>
            public          string       LoadingMsg;

            public TravelStyle(int fadeTime, Color fadeColor, bool showLoading, string loadingMsg = null)
            {
                FadeTime    = fadeTime;
                FadeColor   = fadeColor;
                ShowLoading = showLoading;
                LoadingMsg  = !string.IsNullOrEmpty(loadingMsg) ? loadingMsg : Singleton<Locales, SingletonNoFeatures>.Instance.Get(DEFAULT_LOADING_MSG);
            }
        }

        public class TravelConfig
        {
            public readonly string SceneName;
            public readonly bool   WaitForGlobalServices;
            public readonly TravelStyle Style;
            public readonly Action OnFinished;
            /// <summary>
            /// When true and a travel is already queued, TravelToScene raises the static interrupt
            /// flag.
            /// </summary>
            public readonly bool Interrupt;

            private TravelConfig(string sceneName, Action onFinished, bool waitForGlobalServices, TravelStyle style, bool interrupt = false)
            {
                SceneName             = sceneName;
                WaitForGlobalServices = waitForGlobalServices;
                Style                 = style;
                OnFinished            = onFinished;
                Interrupt             = interrupt;
            }

            private TravelConfig(string sceneName, Action onFinished, bool waitForGlobalServices, bool interrupt = false)
            {
                SceneName             = sceneName;
                WaitForGlobalServices = waitForGlobalServices;
                Style                 = new TravelStyle(fadeTime:1, fadeColor:Color.black, showLoading:true);
                OnFinished            = onFinished;
                Interrupt             = interrupt;
            }

            /// <summary>
            /// Overwrites this config's loading text with the localized, formatted string and
            /// returns the same config for chaining; an empty key keeps the current text. Each
            /// factory builds its own TravelStyle, so other configs are not affected.
            /// </summary>
            public TravelConfig SetMessage(string localeKey, params object[] args)
            {
                if (!string.IsNullOrEmpty(localeKey))
                    Style.LoadingMsg = Singleton<Locales, SingletonNoFeatures>.Instance.Get(localeKey, args);
                return this;
            }

            private static Color DefaultColor(Color? color)
            {
                return !color.HasValue ? Color.black : color.Value;
            }

            public static TravelConfig Default(string     sceneName,
                                               Action     onFinsihed             = null,
                                               bool       waitForGlobalServices  = true,
                                               Color?      fadeColor              = null)
            {
                return new TravelConfig(sceneName, onFinsihed, waitForGlobalServices, new TravelStyle(fadeTime:1, fadeColor:DefaultColor(fadeColor), showLoading:true));
            }

            public static TravelConfig Transparent(string sceneName,Action onFinsihed             = null,bool   waitForGlobalServices  = false)
            {
                // No fade and no popup, so PerformIntro subtracts both intro tasks up front and
                // finishes at once.
                return new TravelConfig(sceneName, onFinsihed, waitForGlobalServices, new TravelStyle(fadeTime:0, fadeColor:Color.black, showLoading:false));
            }

            public static TravelConfig Force(string     sceneName,
                                             Action     onFinsihed             = null,
                                             bool       waitForGlobalServices  = false,
                                             Color?      fadeColor              = null)
            {
                return new TravelConfig(sceneName, onFinsihed, waitForGlobalServices, new TravelStyle(fadeTime:1, fadeColor:DefaultColor(fadeColor), showLoading:true), true);
            }

            public static TravelConfig Fade(string     sceneName,
                                             Action     onFinsihed             = null,
                                             bool       waitForGlobalServices  = false,
                                             Color?      fadeColor              = null)
            {
                return new TravelConfig(sceneName, onFinsihed, waitForGlobalServices, new TravelStyle(fadeTime:1, fadeColor:DefaultColor(fadeColor), showLoading: false));
            }
        }

        public const string LOADING_POPUP_TAG = "Game.Travel.LoadingPopup";
        public const string DEFAULT_LOADING_MSG = "PopupLoading.loading";

        /// <summary>
        /// The head entry stays queued while its worker runs, so a Count of 1 means only the
        /// current travel is pending.
        /// </summary>
        private readonly Queue<TravelConfig> pendingTravels = new Queue<TravelConfig>(2);

        /// <summary>
        /// Set to Outro once a worker's intro has played; each worker resets it to Intro at its
        /// start.
        /// </summary>
        private TravelState travelState;

        /// <summary>
        /// Static so the static entry points can set it. It ends the waits for the new scene and
        /// its setup, suppresses the outro if still set when checked, and is cleared when the
        /// current worker finishes.
        /// </summary>
        private static bool interrupt;

        public static event PreTravelBlockedDelegate OnPreTravelBlocked;

        /// <summary>
        /// Set when the intro begins; cleared after the outro or by Interrrupt. It stays true when
        /// a worker skips the outro.
        /// </summary>
        public static bool IsTraveling { get; private set; }
        /// <summary>
        /// True while the new scene's travel-complete tasks run, until the queue drains or
        /// Interrrupt is called.
        /// </summary>
        public static bool IsPreparingScene { get; private set; }

        /// <summary>
        /// Style of the last intro, kept so HideLoadingDim fades out over the same time it faded
        /// in.
        /// </summary>
        private TravelStyle introStyle;
        private PopupLoading loadingPopup;
        private GameObject loadingDim;

        public static void TravelToScene(TravelConfig travelData)
        {
            if (Instance != null)
            {
                // A forcing request only interrupts when something is already queued, meaning a
                // travel is in progress.
                if(travelData.Interrupt && Instance.pendingTravels.Count > 0)
                    interrupt = true;
                PSLog.D(CommonLogCategories.Traveler, true)(PSLog.Format("TravelToScene: {0}", travelData.SceneName));
                Instance.TravelTo(travelData);
            }
        }
        public static void Interrrupt(bool clearUI = false)
        {
            if (Instance != null)
            {
                // The queue is left alone: the running worker still reaches its completion
                // callback and moves on, but skips the outro and OnFinished if the flag is still
                // set when it checks.
                interrupt = true;
                IsTraveling = false;
                IsPreparingScene = false;
                if (clearUI)
                    Instance.ClearUI();
            }
        }

        private void TravelTo(TravelConfig travelData)
        {
            pendingTravels.Enqueue(travelData);
            // Only the first entry starts processing; later entries wait until the current
            // worker's callback dequeues the head and recurses.
            if (pendingTravels.Count == 1)
                ProcessTravelQueue();
        }

        private void ProcessTravelQueue()
        {
            PSLog.D(CommonLogCategories.Traveler, true)(PSLog.Format("Processing Queue: {0}", pendingTravels.Count > 0 ? pendingTravels.Peek().SceneName : "End"));
            if (pendingTravels.Count == 0)
            {
                IsPreparingScene = false;
                // With the queue empty, GameClient is told to process its pending reconnect.
                GameClient.Instance.ProcessPendingReconnect();
                return;
            }
            // Peek, not Dequeue, so the running travel keeps Count at one or more and TravelTo
            // does not start a second worker.
            StartCoroutine(TravelToWorker(pendingTravels.Peek(), () =>
                                                                 {
                                                                     interrupt = false;
                                                                     pendingTravels.Dequeue();
                                                                     ProcessTravelQueue();
                                                                 }));
        }

        private IEnumerator TravelBlocked()
        {
            while (GameClient.Instance.IsReconnecting)
                yield return null;
        }

        private IEnumerator TravelToWorker(TravelConfig travelData, Action onTravelFinished)
        {
            // Initial check, to see if we neeed to wait for our ping pong to finish
            yield return StartCoroutine(TravelBlocked());

            var prevScene = SceneManager.GetActiveScene().name;
            GameController go = GameController.Instance;

            // client's TravelComplete didn't call this function through the outro dispatcher, so
            // that means outro never was palyed. In this case, treat travel as an intro traveller
            if (travelState == TravelState.Outro)
                travelState = TravelState.Intro;

            if (travelState == TravelState.Intro)
            {
                if (go != null)
                    go.NotifyTravelStart(prevScene, travelData.SceneName);
                IsTraveling = true;
                PSLog.D(CommonLogCategories.Traveler, true)(PSLog.Format("Performing Travel Into"));
                yield return StartCoroutine(PerformIntro(travelData));
                travelState = TravelState.Outro;
            }

            PSLog.L(CommonLogCategories.Traveler, true)(PSLog.Format("Loading scene: {0}", travelData.SceneName));

            {
                bool isTravelBlocked;
                // Each pass walks the subscribers in order and stops at the first that blocks; the
                // whole list is rechecked next frame until none does.
                do
                {
                    isTravelBlocked = false;
                    if(OnPreTravelBlocked != null)
                        foreach (PreTravelBlockedDelegate callback in OnPreTravelBlocked.GetInvocationList())
                        {
                            if (callback(travelData))
                            {
                                isTravelBlocked = true;
                                break;
                            }
                        }
                    if(isTravelBlocked)
                        yield return null; // A single frame will be wasted, but because this is all async, it is much better, performance wise
                } while (isTravelBlocked);
            }

            if (go != null)
            {
                // Cleared so the wait after loading can tell when a CurrentScene is set for the
                // new scene.
                go.CurrentScene = null;
                go.NotifyTravelPreLoadScene(prevScene, travelData.SceneName);
            }
            // Unused assets are released and a collection runs before the single-mode load
            // replaces the scene; the collection runs again after the load.
            Resources.UnloadUnusedAssets();
            GC.Collect();
            yield return Redirector.LoadSceneAsync(travelData.SceneName, LoadSceneMode.Single);
            GC.Collect();

            // Without a GameController there is nothing to wait on; otherwise frames pass until
            // CurrentScene is set again or an interrupt arrives.
            while (go != null && (go.CurrentScene == null && !interrupt))
                yield return null;

            yield return new WaitForSeconds(0.1f);

            PSLog.L(CommonLogCategories.Traveler, true)(PSLog.Format("Scene Loaded: {0}", travelData.SceneName));

            // Setup and outro run only when no other travel is queued behind this one. Otherwise
            // the worker goes straight to its callback, leaving the popup, the dim and IsTraveling
            // as they are for the next travel, whose intro creates a new dim.
            if (pendingTravels.Count == 1 && travelState == TravelState.Outro && go)
            {
                IsPreparingScene = true;
                if (go)
                    go.NotifyTravelNewSceneLoaded(prevScene, travelData.SceneName);
                // this is where the magic happens
                bool  sceneSetupFinished = false;
                // The completion callback runs the scene's transition-finished step and consumes
                // the initial connection. It logs any exception instead of rethrowing, and always
                // sets sceneSetupFinished so the loop below can exit.
                go.CurrentScene.Map(scene => scene.StartTravelCompleteTasks(() =>
                {
                    try
                    {
                        if (go && go.CurrentScene != null)
                        {
                            go.CurrentScene.TravelTransitionFinished();
                            go.ConsumeInitialConnection();
                        }
                    }
                    catch (Exception e)
                    {
                        PSLog.F(CommonLogCategories.Traveler, true, e)(PSLog.Format("Scene travel finished with errors: {0}", e));
                    }
                    sceneSetupFinished = true;
                }));

                // Waits for that callback or an interrupt, whichever comes first.
                while (!sceneSetupFinished && !interrupt)
                    yield return null;
                Resources.UnloadUnusedAssets();
                GC.Collect();

                // When interrupted, the notifications, the outro, the IsTraveling reset and
                // OnFinished are all skipped; the loading UI stays unless Interrrupt was called
                // with clearUI.
                if (!interrupt)
                {
                    if (go)
                        go.NotifyTravelComplete(prevScene, travelData.SceneName);
                    PSLog.D(CommonLogCategories.Traveler, true)(PSLog.Format("Performing Travel Outro"));
                    yield return StartCoroutine(PerformOutro());
                    if (go)
                        go.NotifyTravelOutroComplete(prevScene, travelData.SceneName);
                    IsTraveling = false;
                    if (travelData.OnFinished != null)
                        travelData.OnFinished();
                }
            }

            // Reached on every path, including interrupted runs and runs that skipped setup, so
            // the queue always advances.
            onTravelFinished();
            yield return null;
        }

        private IEnumerator PerformIntro(TravelConfig travelData)
        {
            introStyle = travelData.Style;
            // Counts the two intro steps, popup shown and dim faded in; a step that is not used is
            // subtracted up front. Example: a Fade config has ShowLoading false, so the count
            // drops to 1 and the loop ends when the dim's fade-in callback fires.
            int introTasks = 2;

            if (introStyle.ShowLoading)
                ShowLoadingPopup(() => { introTasks--; }, introStyle.LoadingMsg, introStyle.FadeTime <= 0); // If there is no fade time, go ahead and just dim in here
            else
                introTasks -= 1;

            if (introStyle.FadeTime > 0)
                ShowLoadingDim(() => { introTasks--; }, introStyle);
            else
                introTasks -= 1;

            while (introTasks > 0 && !(travelData.WaitForGlobalServices && ! GameController.GetInstance().globalSerivicesStarted))
                yield return null;
            Popup.ResetDepth();
        }

        private IEnumerator PerformOutro()
        {
            var outroTasks = 1;
            // Only the popup's close is awaited; the dim fades out and destroys itself on its own.
            HideLoadingPopup(() => { outroTasks--; });
            HideLoadingDim();
            while (outroTasks > 0)
                yield return null;
        }

        public void ShowLoadingPopup(Action onFinished,
                                     string message      = null,
                                     bool applyDim     = true)
        {
            Scene currentScene = GameController.Instance ? GameController.Instance.CurrentScene : null;
            // If there is no current scene or ShowLoading returns false, onFinished is called at
            // once so the intro counter still drops.
            if (currentScene == null ||
                !currentScene.ShowLoading(message ?? Singleton<Locales, SingletonNoFeatures>.Instance.Get(DEFAULT_LOADING_MSG), LOADING_POPUP_TAG,
                                          popup =>
                                          {
                                              popup.SetDim(applyDim);
                                              // Kept across the scene load and stored so
                                              // HideLoadingPopup can close it later.
                                              DontDestroyOnLoad(popup.gameObject);
                                              loadingPopup = popup;
                                          },
                                          popup => onFinished(),
                                          null,
                                          false))
                onFinished();
        }

        public void HideLoadingPopup(Action onFinished = null)
        {
            if (loadingPopup)
            {
                // onFinished fires from the popup's OnPreDestroy event, not right after Close.
                loadingPopup.OnPreDestroy += popup =>
                {
                    if (onFinished != null)
                        onFinished();
                };
                loadingPopup.Close();
                // The reference is dropped immediately, so a second call takes the else branch and
                // invokes its callback at once.
                loadingPopup = null;
            }
            else if (onFinished != null)
                onFinished();
        }

        public void ShowLoadingDim(Action onFinished, TravelStyle style)
        {
            // Any earlier dim is destroyed first; the finally clears the reference even if Destroy
            // throws.
            try
            {
                if (loadingDim != null)
                {
                    Destroy(loadingDim);
                    loadingDim = null;
                }
            }
            finally
            {
                loadingDim = null;
            }

            // A 1x1 texture in FadeColor becomes a sprite at one pixel per unit, so the object's
            // scale equals its world size.
            Texture2D tex = new Texture2D(1, 1);
            tex.SetPixel(0, 0, style.FadeColor);
            tex.Apply();

            loadingDim      = new GameObject("TravelerLoadingDim");
            loadingDim.tag  = "TransitionManager";
            loadingDim.transform.parent = transform;

            SpriteRenderer renderer = loadingDim.AddComponent<SpriteRenderer>();
            Rect rect = new Rect(0,0,tex.width, tex.height);
            Sprite sprite = Sprite.Create(tex, rect, new Vector2(0.5f,0.5f), 1);

            renderer.sortingLayerName = "System popups";
            renderer.sortingOrder     = 0;
            renderer.material.mainTexture = tex;
            renderer.sprite           = sprite;

            // Starts fully transparent in FadeColor; the fade-in action raises the alpha.
            Color clear = style.FadeColor;
            clear.a = 0;
            renderer.color            = clear;

            Vector3 pos = new Vector3(0, 0, 0);
            loadingDim.transform.position  = pos;

            tk2dCamera tkCam = GameObject.Find("GameCamera").GetComponent<tk2dCamera>();
            // Covers the camera's screen extents plus 16 units of width and height. This needs an
            // object named GameCamera with a tk2dCamera component; otherwise Find returns null and
            // this line throws.
            loadingDim.transform.localScale = new Vector3(tkCam.ScreenExtents.width + 16, tkCam.ScreenExtents.height + 16, 1);

            Node node   = loadingDim.AddComponent<Node>();
            NodeAction act  = new NodeActionFadeIn(style.FadeTime, null);
            // onFinished runs when the fade-in ends, completing the dim's intro task.
            node.RunAction(act.OnFinish(a => onFinished()));
        }

        public void HideLoadingDim(Action onFinished = null)
        {
            if (loadingDim != null)
            {
                Node node = loadingDim.GetComponent<Node>();

                // Fades out over the intro's FadeTime, then destroys the dim object, then calls
                // onFinished if given.
                NodeAction fadeOut = new NodeActionFadeOut(introStyle.FadeTime, null);
                NodeAction destroy = new NodeActionInvoke(() =>
                {
                    Destroy(loadingDim);
                });

                node.RunAction(new NodeActionSequence(fadeOut, destroy).OnFinish(a =>
                                                                                  {
                                                                                      if (onFinished != null)
                                                                                          onFinished();
                                                                                  }));
            } else if (onFinished != null)
                onFinished();
        }

        public void ClearUI()
        {
            // Destroys the dim and the popup immediately with no fade, each only when
            // ValidGameObject returns true for it.
            if(loadingDim.ValidGameObject())
                Destroy(loadingDim);
            if(loadingPopup.ValidGameObject())
                Destroy(loadingPopup.gameObject);
        }
    }
}
