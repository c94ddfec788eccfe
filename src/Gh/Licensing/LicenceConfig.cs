namespace Eel.Gh.Licensing
{
    /// <summary>Where licences are bought and checked.
    ///
    /// <see cref="StoreId"/> and <see cref="ProductId"/> are checked against every licence the server
    /// returns, so a licence for a different store or product is not accepted here.</summary>
    internal static class LicenceConfig
    {
        /// <summary>The store and product on Lemon Squeezy.</summary>
        public const long StoreId = 0L;

        /// <summary>
        /// This value is compared against every licence the server returns.
        /// </summary>
        public const long ProductId = 0L;

        public const string CheckoutUrl =
            "https://store.example/checkout/buy/00000000-0000-0000-0000-000000000000";

        /// <summary>A build against the test store, where Lemon Squeezy marks every licence
        /// <c>test_mode: true</c>. Must be off for anything shipped.</summary>
        public const bool TestStore = false;

        /// <summary>
        /// Configured is always true here, so the unconfigured branches in Licence are never taken.
        /// </summary>
        public static bool Configured => true;
    }
}
