namespace TaldaRio
{
    /// <summary>
    /// Conversions between CurrencyType and the server's currency code (0 coins, 1 credits).
    /// </summary>
    public static class CurrencyTypeConv
    {
        public static int ToInt(CurrencyType currency)
        {
            return currency == CurrencyType.Credits || currency == CurrencyType.Cash ? 1 : 0;
        }

        public static CurrencyType? FromInt(int currency)
        {
            switch (currency)
            {
                case 0:
                    return CurrencyType.Coins;
                case 1:
                    return CurrencyType.Credits;
                default:
                    return null;
            }
        }

        /// <summary>
        /// The other currency of the store: coins for credits and credits for coins.
        /// </summary>
        public static CurrencyType Inverse(CurrencyType currency)
        {
            switch (currency)
            {
                case CurrencyType.Coins:
                    return CurrencyType.Credits;
                case CurrencyType.Credits:
                    return CurrencyType.Coins;
                default:
                    return currency;
            }
        }
    }
}
