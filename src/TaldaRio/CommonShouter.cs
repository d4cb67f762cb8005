using System;
using System.Collections.Generic;
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio
{
    /// <summary>
    /// Implementation of Shouter for your quickest needs. You don't have to specify your own banks, but may add
    /// additional banks. 
    /// </summary>
    public class CommonShouter<T> : Shouter<T> where T : CommonShouter<T>
    {
        public CommonShouter()
            : base()
        {

        }

        protected override void InitBanks()
        {
            base.InitBanks();

            RegisterBank(new CommonShouterBank());
            RegisterBank(new GameShouterBank());
        }

        public override List<String> GetKeys()
        {
            List<String> keys = new List<string>();
            keys.AddRange(typeof(CommonShouterKeys).EnumNames(true, true));

            return keys;
        }
    }
}
