/*
 * Tests the licensing layer, starting each test from the empty application data folder that
 * TestEnvironment.FreshAppData gives. This way no licence, trial or clock record left by another
 * run can sway the result. The tests cover refusing a badly signed licence, the start and expiry
 * of the trial, catching a clock set back, and the fields written to the licence request file.
 */
using System;
using System.IO;
using MIBEZO.Licensing;
using Xunit;

namespace MIBEZO.Tests
{
    public class LicensingTests
    {
        [Fact]
        public void ALicenceWithABadSignatureIsRefusedAndSavingStaysBlocked()
        {
            TestEnvironment.FreshAppData();
            var d = new LicenseData();
            d.F["v"] = "1";
            d.F["kid"] = "1";
            d.F["licenseId"] = "T-1";
            d.F["name"] = "Test";
            d.F["email"] = "test@example.invalid";
            d.F["fp"] = MachineFingerprint.Pack(MachineFingerprint.Current());
            d.F["edition"] = "Pro";
            d.F["issueDate"] = "2026-01-01";
            d.F["updatesUntil"] = "2030-01-01";
            d.F["seats"] = "1";
            // These signature bytes were not produced by signing the fields above, so verification
            // has to reject the licence.
            d.Signature = new byte[64];

            // A refused install must throw FormatException and leave no licence file on disk. The
            // current state then stays below full, so saving, export and headless analysis stay
            // blocked.
            Assert.Throws<FormatException>(() => LicenseService.InstallLicenseText(LicenseFile.ToAmslic(d)));
            Assert.False(File.Exists(LicenseService.LicensePath()));
            Assert.False(LicenseService.Current.IsFull);
            Assert.False(License.CanSaveOrExport());
            Assert.False(License.AllowHeadlessAnalyze());
        }

        [Fact]
        public void TheTrialStartsOnceAndRunsOutAfterItsDays()
        {
            TestEnvironment.FreshAppData();
            Assert.Equal(TrialStatus.NotStarted, TrialStore.Evaluate(DateTime.UtcNow, false).Status);

            TrialStore.StartTrial();
            DateTime now = DateTime.UtcNow;
            TrialInfo started = TrialStore.Evaluate(now, false);
            Assert.Equal(TrialStatus.Active, started.Status);
            Assert.Equal(LicensingConfig.TrialDays, started.DaysRemaining);
            // Worked number: 3.5 days after the start, DaysRemaining is TrialDays - 3, so a day
            // only partly used still counts as remaining.
            Assert.Equal(LicensingConfig.TrialDays - 3, TrialStore.Evaluate(now.AddDays(3.5), false).DaysRemaining);
            Assert.Equal(TrialStatus.Expired, TrialStore.Evaluate(now.AddDays(LicensingConfig.TrialDays + 1), false).Status);
            // With the second argument true, the trial reads as Expired even at the very moment it
            // started.
            Assert.Equal(TrialStatus.Expired, TrialStore.Evaluate(now, true).Status);

            // Invalidate makes Current reflect the trial just started. Even an active trial may
            // not save or export.
            LicenseService.Invalidate();
            Assert.Equal(LicenseStatus.Trial, LicenseService.Current.Status);
            Assert.False(License.CanSaveOrExport());
        }

        [Fact]
        public void AClockSetBackIsCaught()
        {
            TestEnvironment.FreshAppData();
            DateTime now = DateTime.UtcNow;
            Assert.False(ClockGuard.Check(now).Rollback);
            // A clock three days behind the recorded time is flagged as rollback, while two hours
            // behind is not, so small backward shifts pass.
            Assert.True(ClockGuard.Check(now.AddDays(-3)).Rollback);
            Assert.False(ClockGuard.Check(now.AddHours(-2)).Rollback);
        }

        [Fact]
        public void TheRequestFileHoldsThisMachinesFingerprint()
        {
            string dir = TestEnvironment.FreshAppData();
            string path = Path.Combine(dir, "request.txt");
            LicenseService.SaveRequestFile(path, "Test User", "user@example.invalid");
            string text = File.ReadAllText(path);
            // Each field is written as key=value ending in a bare \n, and these checks match that
            // line ending exactly.
            Assert.Contains("fp=" + MachineFingerprint.Pack(MachineFingerprint.Current()) + "\n", text);
            Assert.Contains("name=Test User\n", text);
        }
    }
}
