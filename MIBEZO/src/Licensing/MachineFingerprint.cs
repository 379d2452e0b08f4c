using System;
using System.Management;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace MIBEZO.Licensing
{
    /// <summary>
    /// Reads the machine identity that licences are bound to. A is the processor id, B the
    /// serial of the first disk, C the main board serial and D the Windows machine GUID; each is
    /// stored as a short hash, never as the raw value. A part that cannot be read stays empty.
    /// </summary>
    public static class MachineFingerprint
    {
        private static readonly object Sync = new object();
        private static MachineFp _cached;
        private static MachineFp _override;

        /// <summary>
        /// The fingerprint of this machine, read once per run; an override set through
        /// SetOverride is returned instead while it is set.
        /// </summary>
        public static MachineFp Current()
        {
            lock (Sync)
            {
                if (_override != null) return _override;
                if (_cached == null) _cached = Read();
                return _cached;
            }
        }

        /// <summary>
        /// Replaces the fingerprint that Current returns; null goes back to the real machine.
        /// </summary>
        public static void SetOverride(MachineFp fp)
        {
            lock (Sync)
            {
                _override = fp;
            }
        }

        /// <summary>
        /// "A:B:C", with ":D" appended only when D was read, so a machine without D packs to the
        /// same text as the three-part form.
        /// </summary>
        public static string Pack(MachineFp fp)
        {
            if (fp == null) return "";
            string s = (fp.A ?? "") + ":" + (fp.B ?? "") + ":" + (fp.C ?? "");
            if (fp.DOk) s += ":" + fp.D;
            return s;
        }

        private static MachineFp Read()
        {
            MachineFp f = new MachineFp();
            f.A = Part("A", Wmi("SELECT ProcessorId FROM Win32_Processor", "ProcessorId"));
            f.B = Part("B", Wmi("SELECT SerialNumber FROM Win32_DiskDrive WHERE Index = 0", "SerialNumber"));
            f.C = Part("C", Wmi("SELECT SerialNumber FROM Win32_BaseBoard", "SerialNumber"));
            f.D = Part("D", MachineGuid());
            f.MachineId = MakeId(Pack(f));
            return f;
        }

        /// <summary>
        /// The first non-empty value of the property, or "" when WMI is not available.
        /// </summary>
        private static string Wmi(string query, string property)
        {
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
                {
                    foreach (ManagementBaseObject o in searcher.Get())
                    {
                        object v = o[property];
                        string s = v == null ? "" : v.ToString().Trim();
                        if (s.Length > 0) return s;
                    }
                }
            }
            catch { }
            return "";
        }

        private static string MachineGuid()
        {
            try
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (RegistryKey k = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
                {
                    object v = k == null ? null : k.GetValue("MachineGuid");
                    if (v != null && v.ToString().Trim().Length > 0) return v.ToString().Trim();
                }
            }
            catch { }
            // Without a machine GUID (for example outside Windows) the computer name stands in.
            try { return Environment.MachineName ?? ""; }
            catch { return ""; }
        }

        /// <summary>
        /// 16 lowercase hex characters of SHA-256 over the tag and the upper-cased raw value;
        /// an empty raw value gives an empty part.
        /// </summary>
        private static string Part(string tag, string raw)
        {
            raw = (raw ?? "").Trim();
            if (raw.Length == 0) return "";
            using (SHA256 sha = SHA256.Create())
            {
                byte[] h = sha.ComputeHash(Encoding.UTF8.GetBytes("AMS-FP|" + tag + "|" + raw.ToUpperInvariant()));
                StringBuilder sb = new StringBuilder(16);
                for (int i = 0; i < 8; i++) sb.Append(h[i].ToString("x2", System.Globalization.CultureInfo.InvariantCulture));
                return sb.ToString();
            }
        }

        /// <summary>
        /// The machine ID shown to the user: 80 bits of SHA-256 over the packed fingerprint in the
        /// licence key alphabet, as four groups of four characters.
        /// </summary>
        private static string MakeId(string packed)
        {
            byte[] h;
            using (SHA256 sha = SHA256.Create())
                h = sha.ComputeHash(Encoding.UTF8.GetBytes("AMS-ID|" + packed));
            byte[] first = new byte[10];
            Buffer.BlockCopy(h, 0, first, 0, first.Length);
            string b32 = LicenseFile.Base32(first);
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < b32.Length; i++)
            {
                if (i > 0 && i % 4 == 0) sb.Append('-');
                sb.Append(b32[i]);
            }
            return sb.ToString();
        }
    }
}
