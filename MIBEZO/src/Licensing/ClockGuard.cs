/*
 * Detects a system clock that has been set back, by keeping a last-seen UTC timestamp in two
 * places: a hidden file and a per-user registry value. Each copy is sealed with an HMAC keyed from
 * the machine fingerprint. Check reads and verifies both copies and takes the newer valid one. It
 * compares the current time against the later of that mark and a floor taken from the write times
 * of OS log and hive files. It then writes the advanced mark back to any copy that is missing or
 * stale. When the isolation variable is set, both copies move to a root-specific location, so
 * separate roots do not share a mark.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;
using MIBEZO.Licensing;

namespace MIBEZO.Licensing
{
    public static class ClockGuard
    {
        /// <summary>
        /// One day of slack: the clock must fall more than this below the floor before a rollback
        /// is reported, and a floor must exceed DateTime.MinValue by this much to count at all.
        /// </summary>
        public static readonly TimeSpan Tolerance = TimeSpan.FromDays(1);
        private static string IsolationRoot()
        {
            return Environment.GetEnvironmentVariable("AMS_APPDATA");
        }

        /// <summary>
        /// Outcome of one Check call: the Rollback and Tampered flags, how many stores were
        /// rewritten while the other held a mark, and the two floors that were compared.
        /// </summary>
        public sealed class Result
        {
            public bool Rollback;
            public bool Tampered;
            /// <summary>
            /// Ranges from 0 to 2; counts stores that held no valid value while the other store
            /// did, and so were rewritten.
            /// </summary>
            public int Restored;
            public DateTime LastSeenUtc = DateTime.MinValue;
            public DateTime SystemFloorUtc = DateTime.MinValue;
        }

        public const string ReasonRollback = "CLOCK_ROLLBACK";

        private const string RegValue = "s";

        public static DateTime UtcNow()
        {
            return DateTime.UtcNow;
        }

        public static string FilePath()
        {
            string root = IsolationRoot();
            // With no isolation root, the file lives under the user's local application data;
            // otherwise it lives directly under the root.
            string baseDir = string.IsNullOrEmpty(root)
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MIBEZO")
                : root;
            return Path.Combine(baseDir, ".rt", "ls.dat");
        }

        public static string RegSubKey()
        {
            string root = IsolationRoot();
            if (string.IsNullOrEmpty(root))
                return @"Software\MIBEZO\Runtime";
            // Hashing the lowercased root gives each isolation root its own subkey, and roots
            // differing only in case map to the same one; only the first 12 hex characters are
            // kept.
            using (SHA256 sha = SHA256.Create())
            {
                byte[] h = sha.ComputeHash(Encoding.UTF8.GetBytes(root.ToLowerInvariant()));
                return @"Software\MIBEZO\Runtime\T" + Hex(h).Substring(0, 12);
            }
        }

        /// <summary>
        /// Returns the fingerprint forms a seal may have been made with: the A:B:C join first, then
        /// the packed form. If fingerprinting throws, both stay at their initial value. When the
        /// two forms are equal, only one is returned, so Unseal does not try the same key twice.
        /// </summary>
        private static string[] KeyFpCandidates()
        {
            string p = "";
            string d = "";
            try
            {
                MachineFp f = MachineFingerprint.Current();
                p = MachineFingerprint.Pack(f) ?? "";
                d = f.A + ":" + f.B + ":" + f.C;
            }
            catch { }
            if (string.Equals(p, d, StringComparison.Ordinal))
                return new string[] { d };
            return new string[] { d, p };
        }

        /// <summary>
        /// Derives the 32-byte HMAC key as the SHA-256 of a fixed prefix joined to the fingerprint
        /// string.
        /// </summary>
        private static byte[] KeyFromFp(string fp)
        {
            using (SHA256 sha = SHA256.Create())
                return sha.ComputeHash(Encoding.UTF8.GetBytes("AMS-LS-v1|" + fp));
        }

        private static byte[] Key()
        {
            // New seals use the first candidate; a seal made with the packed form still verifies,
            // because Unseal tries every candidate.
            return KeyFromFp(KeyFpCandidates()[0]);
        }

        private static string Hex(byte[] b)
        {
            var sb = new StringBuilder(b.Length * 2);
            foreach (byte x in b) sb.Append(x.ToString("x2", System.Globalization.CultureInfo.InvariantCulture));
            return sb.ToString();
        }

        /// <summary>
        /// Produces "ticks|mac", where mac is the lowercase hex HMAC of the decimal tick string, so
        /// the mac part is always 64 characters.
        /// </summary>
        private static string Seal(long ticks)
        {
            string body = ticks.ToString(System.Globalization.CultureInfo.InvariantCulture);
            using (HMACSHA256 h = new HMACSHA256(Key()))
            {
                string mac = Hex(h.ComputeHash(Encoding.UTF8.GetBytes(body)));
                return body + "|" + mac;
            }
        }

        /// <summary>
        /// Returns null for empty, malformed, out-of-range or unverified input; Check treats a
        /// non-empty string that yields null as tampered.
        /// </summary>
        private static long? Unseal(string s)
        {
            if (string.IsNullOrEmpty(s)) return null;
            s = s.Trim();
            int bar = s.IndexOf('|');
            // A bar at index 0 means an empty body, which cannot parse, so it is rejected along
            // with a missing bar.
            if (bar <= 0) return null;
            string body = s.Substring(0, bar);
            string mac = s.Substring(bar + 1);
            long ticks;
            // Ticks must be positive and no larger than DateTime.MaxValue.Ticks, so the later new
            // DateTime(ticks) in Check cannot throw.
            if (!long.TryParse(body, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out ticks) ||
                ticks <= 0 || ticks > DateTime.MaxValue.Ticks)
                return null;
            foreach (string cand in KeyFpCandidates())
            {
                string want;
                using (HMACSHA256 h = new HMACSHA256(KeyFromFp(cand)))
                    want = Hex(h.ComputeHash(Encoding.UTF8.GetBytes(body)));
                // The expected MAC is lowercase hex, so an uppercase or truncated MAC never
                // matches.
                if (mac.Length != want.Length) continue;
                int d = 0;
                // ORs together every character difference instead of returning at the first
                // mismatch, so the time taken does not depend on where the strings differ.
                for (int i = 0; i < mac.Length; i++) d |= mac[i] ^ want[i];
                if (d == 0) return ticks;
            }
            return null;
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
            // Hiding the directory is best effort; a failure does not stop the write.
            try { File.SetAttributes(dir, FileAttributes.Hidden | FileAttributes.Directory); } catch { }
            if (File.Exists(p))
            {
                // Hidden must be cleared first, because File.WriteAllText throws
                // UnauthorizedAccessException when overwriting a hidden file.
                try { File.SetAttributes(p, FileAttributes.Normal); } catch { }
            }
            File.WriteAllText(p, v, Encoding.ASCII);
            try { File.SetAttributes(p, FileAttributes.Hidden); } catch { }
        }

        private static string ReadReg()
        {
            try
            {
                using (RegistryKey k = Registry.CurrentUser.OpenSubKey(RegSubKey()))
                    return k == null ? null : k.GetValue(RegValue) as string;
            }
            catch { return null; }
        }

        private static void WriteReg(string v)
        {
            // CreateSubKey opens or creates the key, so the first write needs no setup; unlike
            // ReadReg, failures propagate, and Check catches them.
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(RegSubKey()))
                k.SetValue(RegValue, v, RegistryValueKind.String);
        }

        /// <summary>
        /// Returns the newest last-write time among a fixed set of OS log and hive files that the
        /// OS updates while running. Missing or unreadable files are skipped, and the result is
        /// MinValue if none are found.
        /// </summary>
        public static DateTime SystemFloorUtc()
        {
            DateTime best = DateTime.MinValue;
            string win = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
            string[] files = new string[]
            {
                Path.Combine(win, @"System32\winevt\Logs\System.evtx"),
                Path.Combine(win, @"System32\winevt\Logs\Application.evtx"),
                Path.Combine(win, @"System32\winevt\Logs\Setup.evtx"),
                Path.Combine(win, @"System32\config\SOFTWARE"),
                Path.Combine(win, @"Logs\CBS\CBS.log")
            };
            foreach (string f in files)
            {
                try
                {
                    if (File.Exists(f))
                    {
                        DateTime t = File.GetLastWriteTimeUtc(f);
                        if (t > best) best = t;
                    }
                }
                catch { }
            }
            return best;
        }

        public static Result Check()
        {
            return Check(UtcNow());
        }

        public static Result Check(DateTime nowUtc)
        {
            Result r = new Result();
            string fileRaw = ReadFile();
            string regRaw = ReadReg();

            long? fileVal = Unseal(fileRaw);
            long? regVal = Unseal(regRaw);
            // A store counts as bad only when it has content that fails Unseal; an absent or empty
            // store is not tampering.
            bool fileBad = !string.IsNullOrEmpty(fileRaw) && fileVal == null;
            bool regBad = !string.IsNullOrEmpty(regRaw) && regVal == null;
            r.Tampered = fileBad || regBad;

            // Missing or bad stores contribute 0, so the newer valid copy wins; for example, file
            // 100 and registry 90 ticks give a base of 100.
            long baseTicks = Math.Max(fileVal ?? 0L, regVal ?? 0L);
            if (baseTicks > 0)
                r.LastSeenUtc = new DateTime(baseTicks, DateTimeKind.Utc);
            DateTime floorSeen = r.LastSeenUtc;

            r.SystemFloorUtc = SystemFloorUtc();

            DateTime floor = floorSeen > r.SystemFloorUtc ? floorSeen : r.SystemFloorUtc;
            // The MinValue guard skips the check when no floor is known, and it keeps floor -
            // Tolerance from going below DateTime.MinValue, which would throw.
            if (floor > DateTime.MinValue.Add(Tolerance) && nowUtc < floor - Tolerance)
                r.Rollback = true;

            // Both stores are unusable and at least one has content, such as a seal made under a
            // different fingerprint. If the clock is not behind the OS floor, both stores are
            // cleared and Tampered is dropped, so a fresh mark is written below.
            if (baseTicks == 0 && (fileBad || regBad))
            {
                // A rollback here leaves baseTicks at 0, so toSeal is 0 and nothing is written
                // over the bad stores.
                if (r.SystemFloorUtc > DateTime.MinValue.Add(Tolerance) && nowUtc < r.SystemFloorUtc - Tolerance)
                    r.Rollback = true;
                else
                {
                    try
                    {
                        string fp = FilePath();
                        if (File.Exists(fp)) { File.SetAttributes(fp, FileAttributes.Normal); File.Delete(fp); }
                    }
                    catch { }
                    try
                    {
                        using (RegistryKey k = Registry.CurrentUser.OpenSubKey(RegSubKey(), true))
                            if (k != null) k.DeleteValue(RegValue, false);
                    }
                    catch { }
                    fileVal = null; regVal = null;
                    fileBad = regBad = false; r.Tampered = false;
                }
            }

            // During a rollback the mark stays at baseTicks, so an earlier clock never lowers it.
            // Otherwise the mark only moves forward: base 100 and now 120 seals 120, while base
            // 100 and now 95 seals 100.
            long toSeal = r.Rollback ? baseTicks : Math.Max(baseTicks, nowUtc.Ticks);
            if (toSeal > 0)
            {
                string sealed_ = Seal(toSeal);
                if (fileVal == null || fileVal.Value != toSeal)
                {
                    // A restore is counted only when this store was empty or bad while a valid
                    // mark existed; a merely stale value is rewritten without counting.
                    if (fileVal == null && baseTicks > 0) r.Restored++;
                    // Write failures are swallowed, so Check still returns its result.
                    try { WriteFile(sealed_); } catch { }
                }
                if (regVal == null || regVal.Value != toSeal)
                {
                    if (regVal == null && baseTicks > 0) r.Restored++;
                    try { WriteReg(sealed_); } catch { }
                }
            }

            return r;
        }
    }
}
