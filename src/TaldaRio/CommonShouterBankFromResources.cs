/*
 * Abstract base for the resource-backed banks, adding no members itself.
 */
using UnityEngine;

namespace TaldaRio
{
    public abstract class CommonShouterBankFromResources : ShouterBankFromResources
    {
        protected CommonShouterBankFromResources()
        {
        }
    }
}
