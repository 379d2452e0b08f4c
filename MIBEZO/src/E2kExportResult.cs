/*
 * A mutable container that callers fill by raising the public counters and adding to the lists;
 * Summary turns the twelve counts into one comma-separated line.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using ETABSv1;

namespace MIBEZO
{
    /// <summary>
    /// Counts, text, warnings and unverified items collected during a model export.
    /// </summary>
    internal sealed class E2kExportResult
    {
        public int Points;
        public int Stories;
        public int Materials;
        public int Sections;
        public int Columns;
        public int Beams;
        public int Braces;
        public int PointLoads;
        public int FrameLoads;
        public int LoadPatterns;
        public int LoadCases;
        public int Combos;
        /// <summary>
        /// Concatenates the counts in field order. PointLoads is labelled "joint loads", so
        /// PointLoads = 3 shows as "joint loads 3".
        /// </summary>
        public string Summary()
        {
            return "points " + Points + ", stories " + Stories + ", materials " + Materials +
                ", sections " + Sections + ", columns " + Columns + ", beams " + Beams +
                ", braces " + Braces + ", joint loads " + PointLoads + ", frame loads " + FrameLoads +
                ", load patterns " + LoadPatterns + ", load cases " + LoadCases + ", combos " + Combos;
        }
        /// <summary>
        /// Starts empty rather than null, so reading it needs no null check.
        /// </summary>
        public string Text = string.Empty;
        /// <summary>
        /// Readonly fixes only the list reference, so entries can still be added through it.
        /// </summary>
        public readonly List<string> Warnings = new List<string>();
        public readonly List<string> Unverified = new List<string>();
    }
}
