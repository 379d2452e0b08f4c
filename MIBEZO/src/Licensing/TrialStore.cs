using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace MIBEZO.Licensing
{
    /// <summary>The trial state as the start-up dialog and the licence form read it.</summary>
    public sealed class TrialInfo
    {
        public TrialStatus Status;
        /// <summary>Whole days left, counting a started day as a day; 0 unless Active.</summary>
        public int DaysRemaining;
    }

    /// <summary>
    /// Trial bookkeeping. The start time and the flags are sealed with an HMAC keyed by the machine
    /// fingerprint and kept in two places, next to the clock guard's stamp: the hidden file
    /// tr.dat in the same folder as ClockGuard.FilePath() and the value "t" under
    /// ClockGuard.RegSubKey(). Either copy alone keeps the trial, so deleting one does not start a
    /// new one.
    /// </summary>
    public static class TrialStore
    {
        private const string RegValue = "t";
        private const int FlagExpiredShown = 1;

        private sealed class Record
        {
            public long StartTicks;
            public int Flags;
        }

        public static string FilePath()
        {
            return Path.Combine(Path.GetDirectoryName(ClockGuard.FilePath()), "tr.dat");
        }

        /// <summary>
        /// Starts the trial now. A trial runs once per machine: when any record exists, valid or
        /// not, nothing changes.
        /// </summary>
        public static void StartTrial()
        {
            bool present;
            Record rec = Load(out present);
            if (rec != null || present) return;
            Save(new Record { StartTicks = ClockGuard.UtcNow().Ticks, Flags = 0 });
        }

        /// <summary>
        /// Records that the trial-ended notice was shown, so it is not shown again.
        /// </summary>
        public static void MarkExpiredShown()
        {
            bool present;
            Record rec = Load(out present);
            if (rec == null) return;
            rec.Flags |= FlagExpiredShown;
            Save(rec);
        }

        /// <summary>
        /// NotStarted without a record; Tampered when a record is present but no copy verifies;
        /// Active inside the trial days; Expired after them, or at once when the clock was set
        /// back; None once the expired notice has been shown.
        /// </summary>
        public static TrialInfo Evaluate(DateTime nowUtc, bool clockRollback)
        {
            TrialInfo t = new TrialInfo();
            bool present;
            Record rec = Load(out present);
            if (rec == null)
            {
                t.Status = present ? TrialStatus.Tampered : TrialStatus.NotStarted;
                return t;
            }
            // A missing or broken copy is rewritten from the valid one.
            string sealed_ = Seal(rec);
            if (ReadFile() != sealed_ || ReadReg() != sealed_) Save(rec);

            DateTime start = new DateTime(rec.StartTicks, DateTimeKind.Utc);
            DateTime end = start.AddDays(LicensingConfig.TrialDays);
            bool before = nowUtc < start - ClockGuard.Tolerance;
            if (clockRollback || before || nowUtc >= end)
            {
                t.Status = (rec.Flags & FlagExpiredShown) != 0 ? TrialStatus.None : TrialStatus.Expired;
                t.DaysRemaining = 0;
                return t;
            }
            t.Status = TrialStatus.Active;
            t.DaysRemaining = (int)Math.Ceiling((end - nowUtc).TotalDays);
            return t;
        }

        /// <summary>
        /// The valid record (both copies valid: the earlier start and both flags), or null.
        /// present is true when either store holds anything.
        /// </summary>
        private static Record Load(out bool present)
        {
            string fileRaw = ReadFile();
            string regRaw = ReadReg();
            present = !string.IsNullOrEmpty(fileRaw) || !string.IsNullOrEmpty(regRaw);
            Record f = Unseal(fileRaw);
            Record r = Unseal(regRaw);
            if (f == null) return r;
            if (r == null) return f;
            return new Record { StartTicks = Math.Min(f.StartTicks, r.StartTicks), Flags = f.Flags | r.Flags };
        }

        private static void Save(Record rec)
        {
            string v = Seal(rec);
            try { WriteFile(v); } catch { }
            try { WriteReg(v); } catch { }
        }

        private static byte[] Key()
        {
            string fp = "";
            try
            {
                MachineFp f = MachineFingerprint.Current();
                fp = f.A + ":" + f.B + ":" + f.C;
            }
            catch { }
            using (SHA256 sha = SHA256.Create())
                return sha.ComputeHash(Encoding.UTF8.GetBytes("AMS-TR-v1|" + fp));
        }

        private static string Mac(string body)
        {
            using (HMACSHA256 h = new HMACSHA256(Key()))
            {
                byte[] m = h.ComputeHash(Encoding.UTF8.GetBytes(body));
                StringBuilder sb = new StringBuilder(m.Length * 2);
                foreach (byte x in m) sb.Append(x.ToString("x2", System.Globalization.CultureInfo.InvariantCulture));
                return sb.ToString();
            }
        }

        /// <summary>Stored form is "&lt;start ticks&gt;;&lt;flags&gt;|&lt;64 lowercase hex HMAC&gt;".</summary>
        private static string Seal(Record rec)
        {
            string body = rec.StartTicks.ToString(System.Globalization.CultureInfo.InvariantCulture) + ";" +
                          rec.Flags.ToString(System.Globalization.CultureInfo.InvariantCulture);
            return body + "|" + Mac(body);
        }

        private static Record Unseal(string s)
        {
            if (string.IsNullOrEmpty(s)) return null;
            s = s.Trim();
            int bar = s.IndexOf('|');
            if (bar <= 0) return null;
            string body = s.Substring(0, bar);
            string mac = s.Substring(bar + 1);
            string want = Mac(body);
            if (mac.Length != want.Length) return null;
            int d = 0;
            for (int i = 0; i < mac.Length; i++) d |= mac[i] ^ want[i];
            if (d != 0) return null;
            string[] parts = body.Split(';');
            long ticks;
            int flags;
            if (parts.Length != 2 ||
                !long.TryParse(parts[0], System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out ticks) ||
                !int.TryParse(parts[1], System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out flags) ||
                ticks <= 0 || ticks > DateTime.MaxValue.Ticks)
                return null;
            return new Record { StartTicks = ticks, Flags = flags };
        }

        private static string ReadFile()
        {
            try
            {
                string p = FilePath();
                return File.Exists(p) ? File.ReadAllText(p, Encoding.ASCII).Trim() : null;
            }
            catch { return null; }
        }

        private static void WriteFile(string v)
        {
            string p = FilePath();
            string dir = Path.GetDirectoryName(p);
            Directory.CreateDirectory(dir);
            try { File.SetAttributes(dir, FileAttributes.Hidden | FileAttributes.Directory); } catch { }
            if (File.Exists(p))
            {
                try { File.SetAttributes(p, FileAttributes.Normal); } catch { }
            }
            File.WriteAllText(p, v, Encoding.ASCII);
            try { File.SetAttributes(p, FileAttributes.Hidden); } catch { }
        }

        private static string ReadReg()
        {
            try
            {
                using (RegistryKey k = Registry.CurrentUser.OpenSubKey(ClockGuard.RegSubKey()))
                    return k == null ? null : k.GetValue(RegValue) as string;
            }
            catch { return null; }
        }

        private static void WriteReg(string v)
        {
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(ClockGuard.RegSubKey()))
                k.SetValue(RegValue, v, RegistryValueKind.String);
        }
    }
}
