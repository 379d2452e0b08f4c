using System;
using System.Globalization;
using System.IO;

namespace MIBEZO
{
    /// <summary>
    /// Optional settlement settings appended after existing project save data.
    /// Call <see cref="WriteToProject"/> before closing the project StreamWriter.
    /// Call <see cref="TryReadFromProject"/> before reading more project lines (defaults remain if section missing).
    /// </summary>
    public static class FootingSettlementProjectFileIo
    {
        public const string ProjectMarker = "FOOTING_SETTLEMENT_V1";

        public static void WriteToProject(StreamWriter sw)
        {
            if (sw == null) return;
            forFootingDesigner.EnsureSettlementDefaults();
            var inv = CultureInfo.InvariantCulture;
            // Field order here must match the read order in TryReadFromProject, since lines are
            // read by position only.
            sw.WriteLine(ProjectMarker);
            // Invariant culture keeps the decimal point fixed, so a file saved under one regional
            // setting reads back under another.
            sw.WriteLine(forFootingDesigner.SettlementMaxCycles.ToString(inv));
            sw.WriteLine(forFootingDesigner.SettlementTolMm.ToString(inv));
            sw.WriteLine(forFootingDesigner.ApplySettlementCap.ToString(inv));
            sw.WriteLine(forFootingDesigner.CapSettlementMm.ToString(inv));
            sw.WriteLine(forFootingDesigner.WarnDifferentialMm.ToString(inv));
        }

        /// <summary>
        /// If the next line is the settlement marker, reads five lines and applies values. Otherwise no-op (older files).
        /// </summary>
        public static void TryReadFromProject(StreamReader sr)
        {
            // Older files end or continue without the section, leaving the current static values
            // unchanged.
            if (sr == null || sr.EndOfStream) return;
            string head = sr.ReadLine();
            // A line that is not the marker has already been consumed here, so the caller's next
            // read starts after it.
            if (head != ProjectMarker) return;
            // A failure partway leaves earlier fields already assigned and later ones at their
            // previous values.
            try
            {
                var inv = CultureInfo.InvariantCulture;
                forFootingDesigner.SettlementMaxCycles = ParseInt(sr.ReadLine(), 5);
                forFootingDesigner.SettlementTolMm = ParseDouble(sr.ReadLine(), inv, 0.1);
                forFootingDesigner.ApplySettlementCap = ParseInt(sr.ReadLine(), 0);
                forFootingDesigner.CapSettlementMm = ParseDouble(sr.ReadLine(), inv, 50.0);
                forFootingDesigner.WarnDifferentialMm = ParseDouble(sr.ReadLine(), inv, 25.0);
                forFootingDesigner.EnsureSettlementDefaults();
            }
            catch
            {
                forFootingDesigner.EnsureSettlementDefaults();
            }
        }

        private static int ParseInt(string s, int fallback)
        {
            // Blank or missing lines, including end of file, fall back per field instead of
            // failing the whole section.
            if (string.IsNullOrWhiteSpace(s)) return fallback;
            int v;
            return int.TryParse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : fallback;
        }

        private static double ParseDouble(string s, CultureInfo inv, double fallback)
        {
            if (string.IsNullOrWhiteSpace(s)) return fallback;
            double v;
            return double.TryParse(s.Trim(), NumberStyles.Float, inv, out v) ? v : fallback;
        }
    }
}
