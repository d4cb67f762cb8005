/*
 * Resource-backed bank, not marked as a game bank, that registers the ButtonClick key once base
 * initialization succeeds.
 */
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio
{
    public class CommonShouterBank  : CommonShouterBankFromResources
    {
        public CommonShouterBank()
            : base()
        {
        }

        protected override bool InitBank()
        {
            bool result = base.InitBank();
            if ( result )
            {
                // Skipped when base init fails, and that failure result is returned unchanged.
                AddToBank(CommonShouterKeys.ButtonClick, Ls("btn-click"), null);
            }
            return result;
        }

        protected override bool IsGameBank()
        {
            return false;
        }
    }
}
