namespace TaldaRio
{
    /// <summary>
    /// Screen shapes the scenes lay out for (width X height).
    /// </summary>
    public enum ScreenAspectRatio
    {
        Ratio4X3,
        Ratio3X2,
        Ratio16X10,
        Ratio16X9,
        Ratio3X4
    }
}
