using System;

namespace TaldaRio
{
    /// <summary>
    /// TrialPay offer wall: the player earns coins for completed offers, which the game host credits.
    /// </summary>
    public class TrialPayProvider
    {
        // Initialises the SDK once the app key and the player are known, and tells whether it is ready.
        public bool InitCheck
        {
            get
            {
                if (!TrialPay.IsInitialized)
                {
                    string appKey = GameController.GetGlobalString("ads.trialpay.app_key");
                    long idUser = PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.IdUser;
                    if (!string.IsNullOrEmpty(appKey) && idUser > 0)
                    {
                        TrialPay.Initialize(appKey, idUser.ToString());
                    }
                }
                return TrialPay.IsInitialized;
            }
        }

        public void ShowAd(string placement, bool rewarded, object extras, Action<bool> onShown)
        {
            if (!InitCheck)
            {
                onShown(false);
                return;
            }

            TrialPay.OpenTouchpoint(placement, onShown);
        }
    }
}
