/*
 * Keeps an ordered pool of pier names and stores each shell's chosen name on the shell object
 * itself, read and written through ShellStoreAccess. Remove and Rename keep shell assignments in
 * step with the pool by scanning shells 1 to StructuralModelAnalysisBridge.GetShellCount(). Write
 * and TryRead save and load the section as the marker, the name count, the names, the shell count,
 * then one label per shell. The caller reads the marker line and passes it to TryRead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    /// <summary>
    /// Shell Pier atamaları (PIERLABEL). <see cref="Names"/> havuzundaki isimler shell'lere atanır.
    /// Yazılış: PIERLABELS / n / n satır / shell sayısı / her biri PIER adı ("-" atanmamış).
    /// </summary>
    public static class PierLabelCatalog
    {
        public const string Marker = "PIERLABELS";

        /// <summary>
        /// The single shared pool; Names exposes this same list rather than a copy, so edits
        /// through Names skip the checks in Add.
        /// </summary>
        private static readonly List<string> _names = new List<string>();

        /// <summary>Atanabilir pier isimleri (sırayla).</summary>
        public static IList<string> Names => _names;

        public static void Clear()
        {
            _names.Clear();
        }

        /// <summary>
        /// Returns an empty string both when the shell is not found and when its label is null, so
        /// callers never receive null.
        /// </summary>
        public static string Get(int shellIndex)
        {
            if (!ShellStoreAccess.TryGetShell(shellIndex, out var s) || s == null) return string.Empty;
            return s.PierLabel ?? string.Empty;
        }

        public static void Set(int shellIndex, string name)
        {
            // A shell that is not found is silently ignored, and a null name is stored as an empty
            // string.
            if (!ShellStoreAccess.TryGetShell(shellIndex, out var s) || s == null) return;
            s.PierLabel = name ?? string.Empty;
        }

        public static bool Add(string name)
        {
            // The name is trimmed first, so " P1 " is stored as "P1"; "-" is refused because the
            // file format uses it for an unassigned shell.
            name = (name ?? string.Empty).Trim();
            if (name.Length == 0 || name == "-" || name == Marker) return false;
            for (int i = 0; i < _names.Count; i++)
                if (string.Equals(_names[i], name, StringComparison.OrdinalIgnoreCase)) return false;
            _names.Add(name);
            return true;
        }

        public static void Remove(string name)
        {
            if (string.IsNullOrEmpty(name)) return;
            // The name is compared without trimming, and every case-insensitive match is removed.
            _names.RemoveAll(existing => string.Equals(existing, name, StringComparison.OrdinalIgnoreCase));

            // Bağlı shell'lerin pier atamalarını temizle.
            int n = StructuralModelAnalysisBridge.GetShellCount();
            // Shells are cleared even when the name was not in the pool, so stale labels equal to
            // it are also dropped.
            for (int sno = 1; sno <= n; sno++)
            {
                if (string.Equals(Get(sno), name, StringComparison.OrdinalIgnoreCase))
                    Set(sno, string.Empty);
            }
        }

        public static void Rename(string oldName, string newName)
        {
            newName = (newName ?? string.Empty).Trim();
            // An empty newName or "-" leaves both the pool and the shells unchanged.
            if (string.IsNullOrEmpty(oldName) || newName.Length == 0 || newName == "-") return;

            int idxOld = -1;
            for (int i = 0; i < _names.Count; i++)
            {
                // The oldName test comes first, so a case-only rename such as "p1" to "P1" is
                // allowed. A different entry that equals newName aborts before any change is made.
                if (string.Equals(_names[i], oldName, StringComparison.OrdinalIgnoreCase))
                    idxOld = i;
                else if (string.Equals(_names[i], newName, StringComparison.OrdinalIgnoreCase))
                    return; // hedef ad zaten var
            }
            // If several entries match oldName, idxOld holds the last one.
            if (idxOld < 0) return;
            _names[idxOld] = newName;

            int n = StructuralModelAnalysisBridge.GetShellCount();
            for (int sno = 1; sno <= n; sno++)
            {
                if (string.Equals(Get(sno), oldName, StringComparison.OrdinalIgnoreCase))
                    Set(sno, newName);
            }
        }

        public static void Write(StreamWriter writer)
        {
            writer.WriteLine(Marker);
            writer.WriteLine(_names.Count);
            for (int i = 0; i < _names.Count; i++)
                writer.WriteLine(_names[i]);

            int n = StructuralModelAnalysisBridge.GetShellCount();
            writer.WriteLine(n);
            for (int sno = 1; sno <= n; sno++)
            {
                string v = Get(sno);
                // Unassigned shells are written as "-" so that each shell still takes exactly one
                // line.
                writer.WriteLine(string.IsNullOrEmpty(v) ? "-" : v);
            }
        }

        public static bool TryRead(string line, StreamReader reader)
        {
            // A non-matching line returns false without reading from the stream, so the caller can
            // offer it to other sections.
            if (line != Marker) return false;

            _names.Clear();
            // int.Parse throws on a line that is not a number, and an early end of stream counts
            // as zero.
            int nameCount = int.Parse(reader.ReadLine() ?? "0");
            for (int i = 0; i < nameCount; i++)
            {
                string nm = reader.ReadLine() ?? string.Empty;
                // Empty and "-" entries still consume their line but are not added, which keeps
                // the shell section aligned.
                if (nm.Length > 0 && nm != "-") _names.Add(nm);
            }

            int shellCount = int.Parse(reader.ReadLine() ?? "0");
            for (int sno = 1; sno <= shellCount; sno++)
            {
                string v = reader.ReadLine() ?? "-";
                // Each label goes through Set, so shells that TryGetShell does not find are
                // skipped.
                Set(sno, v == "-" ? string.Empty : v);
            }
            return true;
        }
    }
}
