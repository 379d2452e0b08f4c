using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MIBEZO.Tests
{
    /// <summary>Points the program's per-user state (licence, trial, clock stamp) at a fresh folder.</summary>
    static class TestEnvironment
    {
        public static string FreshAppData()
        {
            string dir = Path.Combine(Path.GetTempPath(), "mibezo-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("AMS_APPDATA", dir);
            Environment.SetEnvironmentVariable("AMS_NO_FILEASSOC", "1");
            MIBEZO.Licensing.LicenseService.Invalidate();
            return dir;
        }
    }
}
