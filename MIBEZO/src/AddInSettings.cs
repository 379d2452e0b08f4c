/*
 * Keeps an add-in's settings as one JSON object in memory. The constructor loads it from the file
 * through Reload. Get and TryGet convert stored tokens to the requested type, while Set and Remove
 * change the object and mark it dirty. Save writes through a temporary file only when something
 * changed. Every public member, including file input and output, runs under the same lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MIBEZO
{
    /// <summary>
    /// Implementation of <see cref="IAddInSettings"/> persisted as a JSON file.
    /// Values are serialized through JSON converters on read and write, so they
    /// must be JSON-serializable types. Reads and writes are thread-safe.
    /// </summary>
    internal sealed class AddInSettings : IAddInSettings
    {
        /// <summary>
        /// Set and a successful Remove set this flag. Save and Reload clear it.
        /// </summary>
        private bool dirty;
        public string FilePath { get; private set; }
        private readonly object sync = new object();
        private JObject data = new JObject();

        public AddInSettings(string filePath)
        {
            FilePath = filePath;
            Reload();
        }

        public T Get<T>(string key, T defaultValue = default(T))
        {
            T value;
            return TryGet(key, out value) ? value : defaultValue;
        }

        /// <summary>
        /// Returns false with default(T) for an empty key, a missing key, a JSON null or a failed
        /// conversion. Key lookup is ordinal, so "Width" and "width" are different keys.
        /// </summary>
        public bool TryGet<T>(string key, out T value)
        {
            value = default(T);
            if (string.IsNullOrEmpty(key)) return false;
            lock (sync)
            {
                JToken token;
                if (!data.TryGetValue(key, StringComparison.Ordinal, out token) || token == null || token.Type == JTokenType.Null)
                    return false;
                try
                {
                    value = token.ToObject<T>();
                    return true;
                }
                catch { return false; }
            }
        }

        public void Set<T>(string key, T value)
        {
            if (string.IsNullOrEmpty(key)) throw new ArgumentException("Key must not be empty.", "key");
            lock (sync)
            {
                // A null value is stored as an explicit JSON null, so Contains then returns true
                // while TryGet returns false.
                data[key] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
                dirty = true;
            }
        }

        public bool Contains(string key)
        {
            lock (sync) { return !string.IsNullOrEmpty(key) && data.Property(key) != null; }
        }

        public bool Remove(string key)
        {
            lock (sync)
            {
                bool removed = !string.IsNullOrEmpty(key) && data.Remove(key);
                if (removed) dirty = true;
                return removed;
            }
        }

        public void Save()
        {
            lock (sync)
            {
                if (!dirty) return; // dirty-flag: skip the write when nothing changed
                string directory = Path.GetDirectoryName(FilePath);
                if (!string.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);
                // The text goes to "<path>.tmp" first, then the old file is deleted and the
                // temporary file moved into place. If any step throws, the exception reaches the
                // caller and dirty stays true, so a later Save tries again.
                string tempPath = FilePath + ".tmp";
                File.WriteAllText(tempPath, data.ToString(Formatting.Indented), new System.Text.UTF8Encoding(false));
                if (File.Exists(FilePath)) File.Delete(FilePath);
                File.Move(tempPath, FilePath);
                dirty = false;
            }
        }

        public void Reload()
        {
            lock (sync)
            {
                // Discards unsaved changes. A missing file, unreadable text, or JSON that is not
                // an object (for example an array) leaves an empty settings object.
                data = new JObject();
                dirty = false;
                try
                {
                    if (File.Exists(FilePath))
                    {
                        var parsed = JToken.Parse(File.ReadAllText(FilePath, System.Text.Encoding.UTF8));
                        var obj = parsed as JObject;
                        if (obj != null) data = obj;
                    }
                }
                catch { data = new JObject(); }
            }
        }
    }
}
