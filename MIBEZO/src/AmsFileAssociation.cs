/*
 * Registers the per-user shell association that opens .Amsf files with the running executable. It
 * writes four keys under HKEY_CURRENT_USER\Software\Classes and then tells the shell that
 * associations changed. EnsureRegistered locates the executable, then writes the
 * extension-to-ProgId mapping, the description, the icon and the open command, in that order. It
 * swallows every exception, so a registry failure never stops the caller.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace MIBEZO
{
    static class AmsFileAssociation
    {
        private const string Extension = ".Amsf";
        private const string ProgId = "AMS.ProjectFile";
        private const string Description = "AMS Project File";
        /// <summary>
        /// Shell event and flag passed to SHChangeNotify so Explorer refreshes cached icons and
        /// open commands after the keys change.
        /// </summary>
        private const int SHCNE_ASSOCCHANGED = 0x08000000;
        private const int SHCNF_IDLIST = 0x0000;

        [DllImport("shell32.dll", SetLastError = true)]
        private static extern void SHChangeNotify(int wEventId, uint uFlags, IntPtr dwItem1, IntPtr dwItem2);

        public static void EnsureRegistered()
        {
            try
            {
                // The assembly location is tried first. If it is empty or missing on disk, the
                // WinForms executable path is used. If that is also unusable, nothing is
                // registered.
                string exePath = Assembly.GetExecutingAssembly().Location;
                if (string.IsNullOrEmpty(exePath) || !File.Exists(exePath))
                    exePath = System.Windows.Forms.Application.ExecutablePath;
                if (string.IsNullOrEmpty(exePath) || !File.Exists(exePath)) return;

                exePath = Path.GetFullPath(exePath);

                // The executable and %1 are both quoted so that paths containing spaces stay
                // single arguments.
                string wantCommand = "\"" + exePath + "\" \"%1\"";

                using (RegistryKey extKey = Registry.CurrentUser.CreateSubKey("Software\\Classes\\" + Extension))
                {
                    if (extKey != null)
                        extKey.SetValue(string.Empty, ProgId, RegistryValueKind.String);
                }

                using (RegistryKey progKey = Registry.CurrentUser.CreateSubKey("Software\\Classes\\" + ProgId))
                {
                    if (progKey != null)
                        progKey.SetValue(string.Empty, Description, RegistryValueKind.String);
                }

                using (RegistryKey iconKey = Registry.CurrentUser.CreateSubKey("Software\\Classes\\" + ProgId + "\\DefaultIcon"))
                {
                    if (iconKey != null)
                        iconKey.SetValue(string.Empty, "\"" + exePath + "\",0", RegistryValueKind.String);
                }

                using (RegistryKey cmdKey = Registry.CurrentUser.CreateSubKey("Software\\Classes\\" + ProgId + "\\shell\\open\\command"))
                {
                    if (cmdKey == null) return;
                    // Only the open command is compared before writing, ignoring case; the other
                    // three values are rewritten on every call.
                    string current = cmdKey.GetValue(string.Empty) as string;
                    if (!string.Equals(current, wantCommand, StringComparison.OrdinalIgnoreCase))
                        cmdKey.SetValue(string.Empty, wantCommand, RegistryValueKind.String);
                }

                SHChangeNotify(SHCNE_ASSOCCHANGED, SHCNF_IDLIST, IntPtr.Zero, IntPtr.Zero);
            }
            catch
            {
            }
        }
    }
}
