/*
 * Concrete bank type whose shout data comes from a ShouterBankBundle.
 */
namespace TaldaRio
{
    public class CommonShouterBankFromBundle : ShouterBankFromBundle<CommonShouterBankFromBundle>
    {
        public CommonShouterBankFromBundle(ShouterBankBundle bundle) : base (bundle)
        {
        }
    }
}
