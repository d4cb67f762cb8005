namespace PriroVio
{
    /// <summary>
    /// Log categories of the VelteVio device services, see VelteVioCatProvider.
    /// </summary>
    public enum VelteVioLogCategories
    {
        VelteVio,
        PushController,
        Inbox
    }
}
