using System;
using System.IO;
using System.Text;

namespace MIBEZO.Licensing
{
    /// <summary>Result of one licence evaluation.</summary>
    public sealed class LicenseEval
    {
        public LicenseStatus Status = LicenseStatus.Free;
        /// <summary>The installed licence, set only when its signature verified.</summary>
        public LicenseData Data;
        public TrialInfo Trial;
        public string LicensedTo = "";
        public string Edition = "";
        public DateTime UpdatesUntil = DateTime.MinValue;
        public DateTime? ExpiresAt;
        public bool IsTerm;
        /// <summary>Days left on a term licence; the expiry day itself counts as 0.</summary>
        public int DaysRemaining;

        /// <summary>True only in the Licensed state.</summary>
        public bool IsFull { get { return Status == LicenseStatus.Licensed; } }
    }

    /// <summary>
    /// Current licence state and licence installation. The licence is the .amslic file
    /// license.amslic in the application data folder that holds the clock guard's ".rt" folder
    /// (%LOCALAPPDATA%\MIBEZO, or the AMS_APPDATA root). It counts only when its signature
    /// verifies with the program's public key, it is bound to this machine, it covers this build
    /// and, for a term licence, it has not expired and the clock was not set back. Without such a
    /// licence the state is a running trial or free mode.
    /// </summary>
    public static class LicenseService
    {
        private static readonly object Sync = new object();
        private static LicenseEval _current;

        public const string LicenseFileName = "license.amslic";

        public static string LicensePath()
        {
            string rt = Path.GetDirectoryName(ClockGuard.FilePath());
            return Path.Combine(Path.GetDirectoryName(rt), LicenseFileName);
        }

        /// <summary>The cached evaluation; evaluated again after Invalidate.</summary>
        public static LicenseEval Current
        {
            get
            {
                lock (Sync)
                {
                    if (_current == null) _current = Evaluate();
                    return _current;
                }
            }
        }

        public static void Invalidate()
        {
            lock (Sync)
            {
                _current = null;
            }
        }

        /// <summary>
        /// Stores the licence after checking its signature; a licence that does not verify is
        /// refused with a FormatException and the installed one stays.
        /// </summary>
        public static void InstallLicense(LicenseData data)
        {
            if (data == null) throw new ArgumentNullException("data");
            int v = LicenseVerifier.Verify(data, LicensePublicKey.Ring());
            if (v == 1) throw new FormatException("unknown key id");
            if (v != 0) throw new FormatException("bad signature");

            string path = LicensePath();
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            string tmp = path + ".tmp";
            File.WriteAllText(tmp, LicenseFile.ToAmslic(data), new UTF8Encoding(false));
            if (File.Exists(path)) File.Delete(path);
            File.Move(tmp, path);
            Invalidate();
        }

        /// <summary>Installs .amslic content, or a text key when the text is not a licence file.</summary>
        public static void InstallLicenseText(string text)
        {
            string t = (text ?? "").Trim();
            LicenseData d = LicenseFile.LooksLikeAmslic(t) ? LicenseFile.Parse(t) : LicenseFile.FromTextKey(t);
            InstallLicense(d);
        }

        public static void RemoveLicense()
        {
            string path = LicensePath();
            if (File.Exists(path))
            {
                File.SetAttributes(path, FileAttributes.Normal);
                File.Delete(path);
            }
            Invalidate();
        }

        /// <summary>
        /// Writes the activation request (key=value lines, UTF-8): product, machine ID, packed
        /// fingerprint, name, email, build date and request date.
        /// </summary>
        public static void SaveRequestFile(string path, string name, string email)
        {
            MachineFp mf = MachineFingerprint.Current();
            string inv = "yyyy-MM-dd";
            StringBuilder sb = new StringBuilder();
            sb.Append("product=").Append(LicensingConfig.Product).Append('\n');
            sb.Append("machineId=").Append(mf.MachineId ?? "").Append('\n');
            sb.Append("fp=").Append(MachineFingerprint.Pack(mf)).Append('\n');
            sb.Append("name=").Append(OneLine(name)).Append('\n');
            sb.Append("email=").Append(OneLine(email)).Append('\n');
            sb.Append("build=").Append(BuildInfo.BuildDateUtc.ToString(inv, System.Globalization.CultureInfo.InvariantCulture)).Append('\n');
            sb.Append("requestDate=").Append(ClockGuard.UtcNow().ToString(inv, System.Globalization.CultureInfo.InvariantCulture)).Append('\n');
            File.WriteAllText(path, sb.ToString(), new UTF8Encoding(false));
        }

        private static string OneLine(string s)
        {
            return (s ?? "").Replace("\r", " ").Replace("\n", " ").Trim();
        }

        private static LicenseEval Evaluate()
        {
            LicenseEval e = new LicenseEval();
            DateTime now = ClockGuard.UtcNow();
            bool rollback = false;
            try { rollback = ClockGuard.Check(now).Rollback; } catch { }

            try { EvaluateLicense(e, now, rollback); }
            catch { e.Status = LicenseStatus.Unreadable; }

            try { e.Trial = TrialStore.Evaluate(now, rollback); }
            catch { e.Trial = new TrialInfo { Status = TrialStatus.None }; }

            // A running trial or the old activation only name the state; neither is Licensed.
            if (e.Status == LicenseStatus.Free || e.Status == LicenseStatus.Unreadable)
            {
                if (e.Trial.Status == TrialStatus.Active)
                    e.Status = LicenseStatus.Trial;
                else if (LegacyActivated())
                    e.Status = LicenseStatus.LegacyLicensed;
            }
            return e;
        }

        private static void EvaluateLicense(LicenseEval e, DateTime nowUtc, bool rollback)
        {
            string path = LicensePath();
            if (!File.Exists(path))
            {
                e.Status = LicenseStatus.Free;
                return;
            }
            LicenseData d;
            try { d = LicenseFile.Load(path); }
            catch
            {
                e.Status = LicenseStatus.Unreadable;
                return;
            }
            if (LicenseVerifier.Verify(d, LicensePublicKey.Ring()) != 0)
            {
                e.Status = LicenseStatus.SignatureInvalid;
                return;
            }

            e.Data = d;
            e.LicensedTo = d.Name;
            e.Edition = d.Edition.Length > 0 ? d.Edition : LicensingConfig.DefaultEdition;
            e.UpdatesUntil = d.UpdatesUntil;
            e.IsTerm = d.IsTerm;
            e.ExpiresAt = d.ExpiresAt;

            if (!MatchesMachine(d.Fp, MachineFingerprint.Current()))
            {
                e.Status = LicenseStatus.WrongMachine;
                return;
            }
            if (d.IsTerm)
            {
                if (rollback)
                {
                    e.Status = LicenseStatus.ClockRollback;
                    return;
                }
                DateTime exp = d.ExpiresAt ?? DateTime.MinValue;
                e.DaysRemaining = (int)Math.Floor((exp - nowUtc.Date).TotalDays);
                if (nowUtc.Date > exp)
                {
                    e.Status = LicenseStatus.Expired;
                    return;
                }
            }
            if (d.UpdatesUntil < BuildInfo.BuildDateUtc)
            {
                e.Status = LicenseStatus.UpdatesExpired;
                return;
            }
            e.Status = LicenseStatus.Licensed;
        }

        /// <summary>
        /// The licence fp is the machine ID or the packed fingerprint of the request. A packed fp
        /// matches when at least two of its parts equal this machine's, so one replaced part (a
        /// new disk, say) keeps the licence.
        /// </summary>
        private static bool MatchesMachine(string licFp, MachineFp m)
        {
            if (string.IsNullOrEmpty(licFp) || m == null) return false;
            if (!string.IsNullOrEmpty(m.MachineId) && string.Equals(licFp.Trim(), m.MachineId, StringComparison.OrdinalIgnoreCase))
                return true;
            string[] p = licFp.Trim().Split(':');
            string[] mine = { m.A, m.B, m.C, m.D };
            int same = 0;
            for (int i = 0; i < p.Length && i < mine.Length; i++)
            {
                if (p[i].Length > 0 && !string.IsNullOrEmpty(mine[i]) && string.Equals(p[i], mine[i], StringComparison.OrdinalIgnoreCase))
                    same++;
            }
            return same >= 2;
        }

        private static bool LegacyActivated()
        {
            try { return LegacyActivation.IsActivated(); }
            catch { return false; }
        }
    }
}
