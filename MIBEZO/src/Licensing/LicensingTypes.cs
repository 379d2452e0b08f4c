/*
 * License and trial states plus fixed licensing settings. The settings are const, so their values
 * are copied into the code that reads them at compile time, and changing one means rebuilding that
 * code.
 */
namespace MIBEZO.Licensing
{
    public enum LicenseStatus
    {
        Free,
        Licensed,
        LegacyLicensed,
        Trial,
        UpdatesExpired,
        WrongMachine,
        SignatureInvalid,
        Unreadable,
        Expired,
        ClockRollback
    }

    public static class LicensingConfig
    {
        public const bool V2Enabled = true;
        public const string BuyUrl = "https://shop.example";
        public const string Product = "MIBEZO";
        public const string DefaultEdition = "PRO";
        /// <summary>
        /// Trial length in whole days.
        /// </summary>
        public const int TrialDays = 7;
        /// <summary>
        /// As a const false, every test of this flag is settled at compile time.
        /// </summary>
        public const bool OnlineEnabled = false;
        public const string OnlineEndpoint = "https://licensing.example/api/license/activate";
    }

    public enum TrialStatus
    {
        None,
        Active,
        Expired,
        DeclinedOffer,
        Tampered,
        NotStarted
    }
}
