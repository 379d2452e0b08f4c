/*
 * Flattens a member's design result into the SteelMemberDesignInfo export record and builds the
 * readable notes attached to it. Copy is the entry point. It copies identity fields from the frame
 * row and status and governing values from its design result. It then fills Summary from Keys,
 * Notes from Assumptions and NoteKeys from NoteKeyArray. Assumptions maps each known note key to a
 * sentence through Assumption and appends the effective-length sources rendered by Source.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace MIBEZO.SteelDesign
{
    public static class SteelDesignExport
    {
        /// <summary>
        /// This key is added to the exported key list, never to design.NoteKeys, when a rupture
        /// check ran under a code id starting with SP16.
        /// </summary>
        public const string Sp16RuptureGcUnverified = "SP16_RUPTURE_GC_UNVERIFIED";

        public static void Copy(SteelFrameResult row, SteelMemberDesignInfo info)
        {
            // With no target there is nothing to fill. A null row is instead replaced by an empty
            // one, so every field still gets a default.
            if (info == null) return;
            if (row == null) row = new SteelFrameResult();
            // A missing design is read as a fresh SteelDesignResult, so the fields below take its
            // default values.
            SteelDesignResult design = row.Design ?? new SteelDesignResult();
            info.FrameIndex = row.FrameIndex;
            info.Name = row.FrameName;
            info.SectionName = row.SectionName;
            info.SectionIndex = row.SectionIndex;
            info.Role = row.Role;
            info.Group = row.Group;
            info.Source = row.Source;
            info.CodeId = row.CodeId;
            info.Status = design.Status.ToString();
            // A member passes only with Ok status and no deflection overrun; a deflection overrun
            // fails it even when the status is Ok.
            info.Passed = design.Status == SteelCheckStatus.Ok && !design.DeflectionExceeded;
            info.Ratio = design.Ratio;
            info.Clause = design.Clause;
            info.Combo = design.Combo;
            // GoverningCombo and Combo carry the same value.
            info.GoverningCombo = design.Combo;
            info.GoverningCheck = design.GoverningCheck;
            info.AxialP = design.GovP;
            info.AxialIsTension = design.GoverningAxialIsTension;
            info.InputSummary = row.InputSummary;
            info.Summary = Keys(design);
            info.Notes = Assumptions(design);
            // Null sources become empty strings in the record.
            info.LcrYSource = design.LcrYFrom ?? "";
            info.LcrZSource = design.LcrZFrom ?? "";
            info.LbSource = design.LbFrom ?? "";
            info.LcrYIsFactor = design.LcrYIsFactor;
            info.LcrZIsFactor = design.LcrZIsFactor;
            info.K22 = design.K22Used;
            info.K33 = design.K33Used;
            info.RuptureChecked = design.RuptureChecked;
            // Unlike Summary, which lists keys as stored, this list drops empty and repeated keys.
            info.NoteKeys = NoteKeyArray(row, design);
        }

        private static string[] NoteKeyArray(SteelFrameResult row, SteelDesignResult design)
        {
            List<string> keys = new List<string>();
            if (design.NoteKeys != null)
            {
                // Keeps first-seen order while skipping empty and duplicate keys.
                foreach (string key in design.NoteKeys)
                    if (!string.IsNullOrEmpty(key) && !keys.Contains(key)) keys.Add(key);
            }
            string code = row.CodeId ?? "";
            // The prefix test is case-insensitive, so "sp16" also qualifies. A null code id
            // becomes empty and matches nothing.
            if (design.RuptureChecked && code.StartsWith("SP16", StringComparison.OrdinalIgnoreCase)
                && !keys.Contains(Sp16RuptureGcUnverified))
                keys.Add(Sp16RuptureGcUnverified);
            return keys.ToArray();
        }

        public static string Assumptions(SteelDesignResult design)
        {
            if (design == null) return "";
            StringBuilder sb = new StringBuilder();
            if (design.NoteKeys != null)
            {
                for (int i = 0; i < design.NoteKeys.Count; i++)
                {
                    string text = Assumption(design.NoteKeys[i], design);
                    // Unknown keys give empty text and are skipped, so only recognised keys reach
                    // the notes.
                    if (text.Length == 0) continue;
                    if (sb.Length > 0) sb.Append(' ');
                    sb.Append(text);
                }
            }
            // When no note text came first, the final Trim removes this leading space. A typical
            // tail reads "Lcr axis 2: tag, unbraced length, K=0.5. Lcr axis 3: override, K=1.2.
            // Lb: default."
            sb.Append(" Lcr axis 2: ").Append(Source(design.LcrYFrom, design.LcrYIsFactor));
            // Invariant culture keeps a decimal point whatever the user's locale; "0.###" prints
            // 0.5 as 0.5 and 1.0 as 1.
            sb.Append(", K=").Append(design.K22Used.ToString("0.###", CultureInfo.InvariantCulture));
            sb.Append(". Lcr axis 3: ").Append(Source(design.LcrZFrom, design.LcrZIsFactor));
            sb.Append(", K=").Append(design.K33Used.ToString("0.###", CultureInfo.InvariantCulture));
            sb.Append(". Lb: ").Append(Source(design.LbFrom, false)).Append('.');
            return sb.ToString().Trim();
        }

        private static string Keys(SteelDesignResult design)
        {
            StringBuilder sb = new StringBuilder();
            // Raw keys are joined with "; " in stored order, duplicates included. Unlike
            // Assumptions, this method expects a non-null design.
            if (design.NoteKeys == null) return "";
            for (int i = 0; i < design.NoteKeys.Count; i++)
            {
                if (i > 0) sb.Append("; ");
                sb.Append(design.NoteKeys[i]);
            }
            return sb.ToString();
        }

        private static string Assumption(string key, SteelDesignResult design)
        {
            if (key == "RUPTURE")
                return "Tension rupture (D2(b)) was not checked.";
            if (key == "RUPTURE_NO_FU")
                return "Tension rupture was not checked because Fu is missing.";
            if (key == "RUPTURE_INCOMPLETE")
                return "Tension rupture was not checked because the connection data is incomplete.";
            // An uses scientific format, so 0.0044 prints as 4.4e-3.
            if (key == "RUPTURE_CHECKED")
                return "D2(b) checked, U="
                    + design.RuptureU.ToString("0.###", CultureInfo.InvariantCulture)
                    + " (" + design.RuptureBasis + "), An="
                    + design.RuptureAn.ToString("0.###e0", CultureInfo.InvariantCulture) + " m2.";
            if (key == "E5_ASSUMED")
                return "E5 assumes the same leg, a weld or two bolts, and no transverse load.";
            if (key == "E5_NA")
                return "E5 was not used; principal-axis buckling plus the eccentricity moment was used.";
            if (key == "SPACING_ASSUMED")
                return "Connector spacing was not given, so it is the member length.";
            if (key == "E6_SPACING")
                return "Connector spacing exceeds 3/4 of the governing slenderness.";
            if (key == "RZ_LIBRARY") return "r_z is the library value.";
            if (key == "RZ_CALC") return "r_z was calculated from Ix, Iy, and the legs.";
            if (key == "SLENDERNESS_NO_R")
                return "The slenderness limit was not checked because r is missing.";
            if (key == "NO_B1B2") return "No extra B1/B2.";
            return "";
        }

        /// <summary>
        /// A tag source reports whether the tag held a K factor or a length. "ui" becomes override,
        /// null or empty becomes default, and any other text passes through unchanged.
        /// </summary>
        public static string Source(string from, bool factor)
        {
            if (from == "tag" && factor) return "tag, K factor";
            if (from == "tag") return "tag, unbraced length";
            if (from == "ui") return "override";
            if (string.IsNullOrEmpty(from)) return "default";
            return from;
        }
    }
}
