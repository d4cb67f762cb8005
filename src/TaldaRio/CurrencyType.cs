namespace TaldaRio
{
    public enum CurrencyType
    {
        Coins = 0,
        Credits = 1,
        Points = 2,
        Exp = 3,
        // Store naming of the coins (XP) and credits (Cash) packs
        XP = 4,
        Cash = 5
    }
}
