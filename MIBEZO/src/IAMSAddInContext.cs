/*
 * Maps add-in ids to folders under the roaming AppData path AMS\AddIns, and caches one
 * AddInSettings per sanitized id. Every caller asking for the same id therefore shares one
 * in-memory object, and SaveAll flushes them all. AddInContext gives one add-in its host, its
 * settings and data folder (both obtained from the host by id), the folder of its assembly, and a
 * logger that prefixes each message with the add-in's display name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace MIBEZO
{
    /// <summary>
    /// Shared, persistent settings store for add-ins. Each add-in gets its own JSON file
    /// under <c>%AppData%\AMS\AddIns\{id}\settings.json</c>, so settings survive restarts.
    /// </summary>
    internal static class AddInSettingsStore
    {
        private static readonly object Sync = new object();
        /// <summary>
        /// Guarded by Sync. Keys are sanitized ids compared case-insensitively, so "MyAddIn" and
        /// "myaddin" share one settings object and file.
        /// </summary>
        private static readonly Dictionary<string, AddInSettings> Cache =
            new Dictionary<string, AddInSettings>(StringComparer.OrdinalIgnoreCase);

        internal static string Root
        {
            get
            {
                return System.IO.Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "AMS", "AddIns");
            }
        }

        internal static string GetFolder(string addInId)
        {
            string folder = System.IO.Path.Combine(Root, Sanitize(addInId));
            // Creates the folder on every call; CreateDirectory does nothing when it already
            // exists.
            System.IO.Directory.CreateDirectory(folder);
            return folder;
        }

        internal static IAddInSettings Get(string addInId)
        {
            string id = Sanitize(addInId);
            lock (Sync)
            {
                AddInSettings settings;
                // Creating the settings does not create its folder. Reload tolerates a missing
                // file, and Save creates the directory on first write.
                if (!Cache.TryGetValue(id, out settings))
                {
                    settings = new AddInSettings(System.IO.Path.Combine(Root, id, "settings.json"));
                    Cache[id] = settings;
                }
                return settings;
            }
        }

        internal static void SaveAll()
        {
            AddInSettings[] snapshot;
            // The cache is copied under the lock so that file writes happen outside it. Each
            // Save's exceptions are ignored, so one failing add-in does not stop the others.
            lock (Sync) { snapshot = Cache.Values.ToArray(); }
            foreach (AddInSettings settings in snapshot)
            {
                try { settings.Save(); } catch { }
            }
        }

        internal static string SanitizeAddInId(string id)
        {
            return Sanitize(id);
        }

        /// <summary>Keeps only characters that are safe in a single folder-name segment.</summary>
        private static string Sanitize(string id)
        {
            if (string.IsNullOrWhiteSpace(id)) throw new ArgumentException("Add-in id must not be empty.", "id");
            var sb = new System.Text.StringBuilder(id.Length);
            // Surrounding whitespace is removed, then any character other than a letter, digit,
            // '.', '-' or '_' becomes '_'. Example: " My Add/In " becomes "My_Add_In". Null or
            // blank input throws.
            string trimmed = id.Trim();
            for (int i = 0; i < trimmed.Length; i++)
            {
                char c = trimmed[i];
                sb.Append(char.IsLetterOrDigit(c) || c == '.' || c == '-' || c == '_' ? c : '_');
            }
            return sb.ToString();
        }
    }

    internal sealed class AddInContext : IAddInContext
    {
        private readonly string displayName;

        public AddInContext(AMSAPI host, string id, string displayName, string assemblyPath)
        {
            this.Host = host;
            this.displayName = displayName;
            this.Settings = host.GetSettings(id);
            // Directory of the add-in's assembly. It is empty when no assembly path is given or
            // the path has no directory part.
            this.AddInFolder = string.IsNullOrEmpty(assemblyPath)
                ? string.Empty
                : (System.IO.Path.GetDirectoryName(assemblyPath) ?? string.Empty);
            this.DataFolder = host.GetAddInDataFolder(id);
        }

        public IAMSApi Api { get { return Host; } }
        public AMSAPI Host { get; private set; }
        public IAddInSettings Settings { get; private set; }
        public string AddInFolder { get; private set; }
        public string DataFolder { get; private set; }
        public Version HostApiVersion { get { return AMSAPI.CurrentApiVersion; } }

        public void Log(string message, LogLevel level = LogLevel.Info)
        {
            // Example: displayName "Grid" and message "done" log "[Grid] done".
            Host.Log("[" + displayName + "] " + message, level);
        }
    }
}
