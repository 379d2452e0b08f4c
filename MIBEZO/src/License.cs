using System;
using System.Windows.Forms;
using MIBEZO.Licensing;

namespace MIBEZO
{
    /// <summary>
    /// Licensing policy helpers.
    ///
    /// Saving and exporting require the Licensed state; headless analysis is
    /// allowed when licensed or when the AMS_DEV_HEADLESS bypass is set.
    /// </summary>
    public static class License
    {
        /// <summary>True only in the Licensed state.</summary>
        public static bool IsFullVersion => global::MIBEZO.Licensing.LicenseService.Current.Status == LicenseStatus.Licensed;

        // Gates: saving/exporting requires a valid Licensed build.
        public static bool CanSaveOrExport() => global::MIBEZO.Licensing.LicenseService.Current.Status == LicenseStatus.Licensed;

        /// <summary>
        /// Only the exact value "1" enables the bypass; unset, empty or any other value leaves it
        /// off.
        /// </summary>
        public static bool IsDevHeadlessBypass()
        {
            return string.Equals(
                Environment.GetEnvironmentVariable("AMS_DEV_HEADLESS"),
                "1",
                StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Licensed users pass regardless of the environment variable; otherwise the bypass alone
        /// decides.
        /// </summary>
        public static bool AllowHeadlessAnalyze() => CanSaveOrExport() || IsDevHeadlessBypass();

        /// <summary>
        /// The text is English only, unlike the other messages, as it is intended for console or
        /// headless output.
        /// </summary>
        public static string HeadlessRefusedMessage() =>
            "AMS: headless analysis requires a valid license (or AMS_DEV_HEADLESS=1 in DEBUG builds).";

        public static void ShowSaveBlocked(IWin32Window owner = null) => LicenseMessages.ShowSaveBlocked(owner);
        public static void ShowExportBlocked(IWin32Window owner = null) => LicenseMessages.ShowExportBlocked(owner);
    }
}
