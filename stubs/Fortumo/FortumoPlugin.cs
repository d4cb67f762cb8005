// Stand-in for the Fortumo carrier-billing plugin (Fortumo.FortumoPlugin), a billing stand-in: it initialises, and every
// payment comes back unpaid.
using System;

namespace Fortumo
{
    public static class FortumoPlugin
    {
        public static bool Initialized { get; private set; }

        public static void Init()
        {
            Initialized = true;
        }

        // Fortumo's payment screen covers the game meanwhile: its answer comes two frames later.
        public static void Pay(string productName, Action<bool> onPaid)
        {
            UnityEngine.PlayerLoop.Later(2, () => onPaid(false));
        }
    }
}
