using System;

namespace MIBEZO.Licensing
{
    public static class BuildInfo
    {
        /// <summary>
        /// The recorded build date (UTC, date only). A licence whose updatesUntil is earlier does
        /// not cover this build.
        /// </summary>
        public static DateTime BuildDateUtc
        {
            get { return LicenseFile.ParseDate(Generated.BuildInfoGenerated.BuildDateUtc); }
        }
    }
}
