namespace TaldaRio {
    /// <summary>
    /// A shouter bank whose clips live in an asset bundle; told when the bundle's ShouterBankBundle is destroyed.
    /// </summary>
    public interface IShouterBankFromBundle {
        void OnBundleDestroyed ();
    }
}
