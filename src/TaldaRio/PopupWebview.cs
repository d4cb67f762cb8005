/*
 * Shows a web page in a popup and hides the web view while the page has failed to load, while
 * other tracked popups cover it, or while the app is paused. Init configures the popup and the
 * widget, then loads the URL. Load completion, static popup-visibility events and resume all feed
 * the covering list and the loadFailed flag into ChangeVisibility, which applies the result after
 * an optional delay. The close button and travel start destroy the widget before closing, and
 * OutroTween releases the static event subscriptions before destroying the object.
 */
using System.Collections.Generic;
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;
using WebViewSDK = TaldaRio.WebViewSDK;

namespace TaldaRio
{
    public class PopupWebview : Popup
    {
        public const CommonLogCategories LOG_CATEGORY = CommonLogCategories.WebView;
        public const CommonLogCategories LOG_CATEGORY_VERBOSE = CommonLogCategories.WebViewVerbose;
        protected Transform boundsBox;
        /// <summary>
        /// Popups currently obscuring the web view. The popup itself is added during configuration,
        /// so a load that completes before IntroTween clears the list stays hidden. Add doesn't
        /// check for duplicates, and Remove drops one entry at a time.
        /// </summary>
        private readonly List<Popup> covering = new List<Popup>();
        /// <summary>
        /// Set from the last load result so that resuming or uncovering doesn't reveal a failed
        /// page.
        /// </summary>
        private bool loadFailed;

        public string CurrentUrl
        {
            get { return widgetWebview.CurrentUrl; }
            // Setting the URL starts a load, and its completion reruns the visibility decision.
            set	{ widgetWebview.LoadUrl(value); }
        }
        public WidgetWebview widgetWebview { get; protected set;}

        protected override void OnAwake()
        {
            base.OnAwake();

            // Unsubscribing first keeps each handler attached once even if OnAwake runs again. The
            // OnPreDestroy handler removes both static subscriptions so that a destroyed popup is
            // no longer called.
            Node.OnPopupVisibilityChanged -= OnPopupNewVisibilityChanged;
            Node.OnPopupVisibilityChanged += OnPopupNewVisibilityChanged;

            GameController.OnTravelStart -= OnTravelStart;
            GameController.OnTravelStart += OnTravelStart;

            OnPreDestroy += delegate(Popup _)
            {
                GameController.OnTravelStart -= OnTravelStart;
                Node.OnPopupVisibilityChanged -= OnPopupNewVisibilityChanged;
            };
        }

        public void Init(string url, Transform box = null, bool transparent = false, bool showDim = true, bool showCloseButton = true, OnPopupDelegate onClosed = null, bool initialVisibility = true)
        {
            PSLog.L(CommonLogCategories.WebView)(PSLog.Format(":PopupWebview Init:"));
            PSLog.L(CommonLogCategories.WebViewVerbose)(PSLog.Format(CommonLogCategories.WebViewVerbose, "Init params: [{0},{1},{2},{3}]", url,
                box == null? "null": box.name,
                showDim,
                showCloseButton));
            boundsBox = box;
            // Input is eaten only when both the dim and the close button are shown, though
            // ChangeVisibility later overwrites EatInput.
            ConfigurePopupSettings(showDim, showCloseButton, showDim && showCloseButton, onClosed);
            ConfigureWidgetWebview(box, transparent);

            widgetWebview.ShowSpinnerWhenLoading = true;
            // Visibility is applied before LoadUrl, and the load-complete handler recomputes it
            // once the page finishes.
            ChangeVisibility(initialVisibility);
            widgetWebview.LoadUrl(url);
        }

        protected virtual void ConfigurePopupSettings(bool showDim, bool showCloseButton, bool eatInput, OnPopupDelegate onClosed)
        {
            applyDim = showDim;
            OnClosed += onClosed;
            EatInput = eatInput;
            covering.Add(this);

            GetChildButton("ButtonClose")
                .Map(b => {
                    b.SetActive(showCloseButton);
                    b.OnTouched = _ =>
                    {
                        CleanUpAndClose();
                    };
                });

        }
        protected virtual void ConfigureWidgetWebview(Transform box, bool transparent)
        {
            widgetWebview = GetChildWidget<WidgetWebview>("WidgetWebview");

            widgetWebview.Init(false, box, false);
            widgetWebview.Transparent = transparent;

            widgetWebview.BackButtonEnable = false;
            widgetWebview.ImmersiveMode = true;
            widgetWebview.UseWideViewport = true;
            widgetWebview.BouncesEnable = false;

            widgetWebview.BackButtonEnable = false;
            // Auto-show is off, so the handler below decides visibility. For example, a successful
            // load while covering still holds only this popup stays hidden, and a failed load
            // hides the view and sets loadFailed.
            widgetWebview.AutoShowWhenLoadComplete = false;
            widgetWebview.OnWebViewLoadComplete += (_, success, __) =>
            {
                loadFailed = !success;
                ChangeVisibility(success && covering.IsEmpty());
            };
            if (widgetWebview.BackButtonEnable)
            {
                widgetWebview.OnWebViewShouldClose += _ =>
                {
                    CleanUpAndClose();
                    return true;
                };
            }
        }

        public override void IntroTween()
        {
            covering.Clear();
        }

        public override void OutroTween()
        {
            // The pre-destroy handlers run first so the static events are released before the game
            // object is destroyed with no delay.
            OnPreDestroy.Map(act => act(this));
            Utils.Destroy(gameObject, 0.0f);
        }

        protected virtual void OnTravelStart(string scene, string newScene)
        {
            PSLog.L(CommonLogCategories.WebView)(PSLog.Format(":PopupWebview OnTravelStart:"));
            // Scene travel closes the popup through the same path as the close button.
            CleanUpAndClose();
        }

        public override bool ShouldAddToPopupCount()
        {
            return true;
        }

        protected virtual void OnPopupNewVisibilityChanged(Popup popup, bool visible)
        {
            PSLog.L(CommonLogCategories.WebView)(PSLog.Format(":PopupWebview OnPopupNewVisibilityChanged: popup: {0}, visible: {1}", popup, visible));
            // The popup's own events and these popup types never hide the web view. The last two
            // are matched by exact type, so subclasses of them still count as covering.
            if (popup == this || popup is PopupCurrencyAdded || popup.GetType() == typeof(PopupWelcome) || popup.GetType() == typeof(PopupLobbyTutorial))
            {
                return;
            }

            if (visible && widgetWebview != null)
            {
                covering.Add(popup);
                // Only the first covering entry triggers a hide, because later entries find the
                // view already hidden. While this popup is still in the list, the count reaches 2
                // and no hide call is made.
                if (covering.Count == 1)
                {
                    ChangeVisibility(false);
                }
            }
            else if (covering.Remove(popup) && covering.IsEmpty())
            {
                // Reached when a tracked popup hides or the widget is null. The view returns only
                // once the last covering popup is removed, and only if the page loaded.
                ChangeVisibility(!loadFailed);
            }
        }

        public virtual void CleanUpAndClose()
        {
            widgetWebview.Destroy();
            Close();
        }

        public virtual void ChangeVisibility(bool newVisibility)
        {
            PSLog.L(CommonLogCategories.WebView)(PSLog.Format(":PopupWebview: {0} ChangeVisibility changed: {1}", name, newVisibility));
            // ShouldAddToPopupCount returns true here, so newVisibility passes through unchanged.
            // An override returning false would allow showing only when no other popup is counted
            // visible.
            bool visibility = (ShouldAddToPopupCount()? newVisibility: newVisibility && Popup.popusVisibleCount < 1);
            PSLog.L(CommonLogCategories.WebView)(PSLog.Format(":PopupWebview: ChangeVisibility decided visibility: {0}", visibility));

            // Showing waits OutroAnimationDuration before applying, while hiding applies without
            // delay. Dim, input eating, node visibility and widget visibility are then all set
            // together in one step.
            var sequence = new NodeActionSequence(new NodeAction[]
            {
                new NodeActionDelay(visibility ? OutroAnimationDuration : 0.0f),
                new NodeActionInvoke(() =>
                {
                    if (Dim != null && applyDim)
                    {
                        Dim.transform.SetVisible(visibility);
                    }
                    EatInput = ShouldAddToPopupCount() && visibility != false;
                    this.SetVisible(visibility);
                    widgetWebview.Visible = visibility;
                })
            });

            // Stopping pending actions lets the latest call win, so a show still waiting out its
            // delay is cancelled by a later hide.
            StopAllActions();
            RunAction(sequence);
        }


        #region ApplicationPause
        public void OnApplicationPause(bool pauseStatus)
        {
            PSLog.L(CommonLogCategories.WebView)(PSLog.Format(":PopupWebview OnApplicationPause: {0}", pauseStatus));
            if (pauseStatus)
            {
                // Pausing hides only the widget. Resuming recomputes visibility from the load
                // result and the covering list.
                widgetWebview.Visible = false;
            }
            else
            {
                ChangeVisibility(!loadFailed && covering.IsEmpty());
            }
        }
        #endregion
    }
}
