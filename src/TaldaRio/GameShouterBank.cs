/*
 * Resource-backed bank marked as a game bank through IsGameBank; once base initialization succeeds
 * it registers the BackgroundMusic and BackgroundMusicGame keys, and a failed base init adds
 * nothing.
 */
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio
{
    public class GameShouterBank : CommonShouterBankFromResources
    {
        public GameShouterBank() : base()
        {

        }

        protected override bool InitBank()
        {
            bool result = base.InitBank();
            if (result)
            {
                base.InitBank();
                AddToBank(CommonShouterKeys.BackgroundMusic, Ls("background"));
                AddToBank(CommonShouterKeys.BackgroundMusicGame, Ls("background-game"));
            }
            return result;
        }

        protected override bool IsGameBank()
        {
            return true;
        }
    }
}
