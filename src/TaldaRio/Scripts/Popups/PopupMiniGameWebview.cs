using System;
using System.Collections.Generic;
using TaldaRio.Extensions;
using TaldaRio.Jobs;
using UnityEngine;

namespace TaldaRio.Scripts.Popups
{
    /// <summary>
    /// Popup that manages the send and receive of messages to the mini game webview.
    /// </summary>
    public class PopupMiniGameWebview : PopupWebview
    {
        private const CommonLogCategories LOG_CATEGORY = CommonLogCategories.WebView;
        private const string MiniGameUrl = "html5/minislots/index.html";
        private const string MiniLocoSlotUrl = "html5/minilocoslots/index.html";
        
        public void Init(MinigameType type, Transform box = null, OnPopupDelegate onClosed = null)
        {
            var forceOriginalAspectRatio = type == MinigameType.MiniGamePopup;
            boundsBox = box;
            ConfigurePopupSettings(forceOriginalAspectRatio, forceOriginalAspectRatio, forceOriginalAspectRatio, onClosed);
            ConfigureWidgetWebview(box, true);

            widgetWebview.OnMessageReceived += HandleMessageReceived;
            widgetWebview.OnKeyReceived += HandleKeyReceived;
            
            var baseMinigameUrl = type == MinigameType.MiniLocoSlot ? MiniLocoSlotUrl : MiniGameUrl;
            widgetWebview.LoadUrl(BuildUrl(baseMinigameUrl, GetDefaultUrlParams(false)));
            
            this.SetVisible(false);
            widgetWebview.Visible = false;
        }

        public override bool ShouldAddToPopupCount()
        {
            return false;
        }

        public override bool AffectsMiniGame()
        {
            return false;
        }

        /// <summary>
        /// Event controller for receiving messages from the webview.
        /// </summary>
        /// <param name="message">The type of message.</param>
        /// <param name="parameters">A dictionary of <c>String</c>, <c>String</c> that contains the request's parameters.</param>
        private void HandleMessageReceived(string message, Dictionary<String, String> parameters)
        {
            PSLog.L(LOG_CATEGORY, true)(PSLog.Format("Handling message from PopupMiniGameWebview: {0}", message));

            switch (message)
            {
                case "minigame":
                    var parameterType = parameters["type"];
                    
                    switch (parameterType)
                    {
                        case "fullscreen":
                            ProcessFullscreenMessage(parameters["value"] == "true");
                            break;
                    }
                    
                    break;
            }
        }
        
        /// <summary>
        /// Changes the webview margins based on the value recevied, if it should be using the game bounds box, or fullscreen.
        /// </summary>
        /// <param name="value">Value sent by the minigame used to determine if the webview should be fullscreen or allow for the game bounds box. </param>
        private void ProcessFullscreenMessage(bool value)
        {
            widgetWebview.UpdateMargins(value, boundsBox);
        }

        /// <summary>
        /// Event controller for receiving key events, needed to allow use/block the Android back key when required.
        /// </summary>
        /// <param name="keyCode">The code of the key pressed.</param>
        private void HandleKeyReceived(int keyCode)
        {
            switch (keyCode)
            {
                case 4:
                    GameController.GetCurrentScene().Map(currentScene =>
                    {
                        currentScene.OnBackButtonPressed();
                    });
                    break;
            }
        }
        
        /// <summary>
        /// Checks the minigame entry mutex to confirm if the current instance of PopupMiniGameWebview should be visible
        /// and shows/hides if necessary.
        /// </summary>
        public void UpdateVisibility()
        {
            var miniGameEntryMutex = SceneMutexes.MiniGameMutexStatic;
            var visible = miniGameEntryMutex != null && miniGameEntryMutex.IsOpen;
            
            if (widgetWebview.Visible != visible)
            {
                this.SetVisible(visible);
                widgetWebview.Visible = visible;
            }
        }

        private string BuildUrl(string baseMinigameUrl, string paramsPostToken)
        {
            string finalUrl = string.Format("{0}/{1}", UriUtils.GetCDNUrl(), baseMinigameUrl);
            Dictionary<String, String> parameters
                = new Dictionary<String, String>
                {
                           {"talsavikToken", PersistentSingleton<GameClient>.Instance.TalsavikToken + paramsPostToken},
                };

            
            return finalUrl.BuildURL(parameters);
        }
        
        protected override void OnPopupNewVisibilityChanged(Popup popup, bool visible)
        {
            // Do nothing, so the webview is not hidden with a screenshot
        }
        
        public override void ChangeVisibility(bool newVisibility)
        {
            // Do nothing, so the webview is not hidden with a screenshot
        }

        private string GetDefaultUrlParams(bool animations)
        {
            return $"&gameID={PersistentSingleton<GameClient>.Instance.IdVideoGame}&gameName={BaseSettings<ProjectSettings>.GetInstance().GameSettings.GameName}"
                   + $"&environment={ProjectSettings.GetPlatformLabel()}&sound={PersistentSingleton<AudioManager>.Instance.IsSfxEnabled().ToString().ToLower()}"
                   + $"&version={DownloadController.CacheVersion}&serverVersion={PersistentSingleton<GameController>.Instance.DownloadController.CacheServerVersion}"
                   + $"&gameVersion={PersistentSingleton<GameClient>.Instance.GameVersion}&locale={Locales.GetInstance().LocaleCode}"
                   + $"&animations={animations.ToString().ToLower()}&context={(ProjectSettings.GetEnvironment() == GameController.EnvironmentType.Production).ToString().ToLower()}";
        }

        public enum MinigameType
        {
            MiniGamePopup,
            MiniGameLobby,
            MiniLocoSlot
        }
    }
}
