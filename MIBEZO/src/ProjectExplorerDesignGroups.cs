/*
 * Builds the WinForms tree nodes for design groups: beam groups filed under story nodes, and
 * column groups as a flat list. Each node carries a string Tag made of a prefix ("root:",
 * "action:", "jaezstory:", "jaez:", "aamood:") plus an index, which identifies what the node
 * stands for. A beam group's story comes from its first frame: the Z of that frame's first joint
 * is matched against story level bands, with all values rounded to 3 decimals. Errors while
 * reading the model are swallowed, so each root still returns with at least its assign action
 * child.
 */
using System;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>Design Groups subtree: beam groups (Jawaez) and column groups (Aamood).</summary>
    internal static class ProjectExplorerDesignGroups
    {
        /// <summary>
        /// Each title passes English, Arabic and Russian text to UiLang.T, in that order.
        /// </summary>
        public static string TitleBeamGroups() { return UiLang.T("Beam Groups", "مجموعات الجوائز", "Группы балок"); }
        public static string TitleColumnGroups() { return UiLang.T("Column Groups", "مجموعات الأعمدة", "Группы колонн"); }
        public static string TitleUnassigned() { return UiLang.T("Unassigned", "غير محدد", "Не назначено"); }
        public static string TitleAssignBeamGroups() { return UiLang.T("Assign Beam Groups", "إسناد مجموعات الجوائز", "Назначить группы балок"); }
        public static string TitleAssignColumnGroups() { return UiLang.T("Assign Column Groups", "إسناد مجموعات الأعمدة", "Назначить группы колонн"); }

        /// <summary>
        /// Builds one node per story from 0 up to GetStoryNumbers and files each beam group under
        /// its resolved story or under Unassigned. Only non-empty story nodes are attached, top
        /// story first, followed by Unassigned if it has entries. Groups with neither a name nor
        /// any spans are skipped, and a nameless group with spans gets a numbered title. For
        /// example, with stories 0 to 3 and groups only on stories 2 and 0, the root shows the
        /// action, then Story 2, then Base.
        /// </summary>
        public static TreeNode BuildBeamGroups()
        {
            TreeNode beamGroups = new TreeNode(TitleBeamGroups()) { Tag = "root:beamGroups" };
            beamGroups.Nodes.Add(new TreeNode(TitleAssignBeamGroups()) { Tag = "action:beamGroups" });
            try {
                int maxStory = 0;
                try { maxStory = StructuralModelAnalysisBridge.GetStoryNumbers(); } catch { }
                // A negative count is clamped to 0, so the array always has at least the base
                // slot.
                if (maxStory < 0) maxStory = 0;
                TreeNode[] storyNodes = new TreeNode[maxStory + 1];
                for (int s = 0; s <= maxStory; s++) {
                    string sn = null;
                    try { sn = StructuralModelAnalysisBridge.GetStoryName(s); } catch { }
                    if (string.IsNullOrWhiteSpace(sn)) sn = s == 0 ? "Base" : "Story" + s;
                    storyNodes[s] = new TreeNode(sn) { Tag = "jaezstory:" + s };
                }
                TreeNode unassigned = new TreeNode(TitleUnassigned()) { Tag = "jaezstory:-1" };
                for (int j = 1; j <= Jaez.Number; j++) {
                    JaezElements jz;
                    if (!JaezAamoodStoreAccess.TryGetJaez(j, out jz) || jz == null) continue;
                    if (string.IsNullOrWhiteSpace(jz.Name) && jz.SpanNumber <= 0) continue;
                    string title = jz.Name;
                    if (string.IsNullOrWhiteSpace(title)) title = UiLang.T("Beam Group " + j, "مجموعة جوائز " + j, "Группа балок " + j);
                    TreeNode node = new TreeNode(title) { Tag = "jaez:" + j };
                    int storyIdx = ResolveJaezStory(jz);
                    // The bounds check also sends -1, returned when no frame, joint or matching
                    // level is found, to Unassigned.
                    if (storyIdx >= 0 && storyIdx < storyNodes.Length) storyNodes[storyIdx].Nodes.Add(node);
                    else unassigned.Nodes.Add(node);
                }
                for (int s = maxStory; s >= 0; s--) {
                    if (storyNodes[s] != null && storyNodes[s].Nodes.Count > 0) beamGroups.Nodes.Add(storyNodes[s]);
                }
                if (unassigned.Nodes.Count > 0) beamGroups.Nodes.Add(unassigned);
            } catch { }
            return beamGroups;
        }

        /// <summary>
        /// Uses the same skip and numbered-title rules as beam groups but does no story lookup.
        /// Column groups appear in index order directly under the root.
        /// </summary>
        public static TreeNode BuildColumnGroups()
        {
            TreeNode columnGroups = new TreeNode(TitleColumnGroups()) { Tag = "root:columnGroups" };
            columnGroups.Nodes.Add(new TreeNode(TitleAssignColumnGroups()) { Tag = "action:columnGroups" });
            try {
                for (int a = 1; a <= Aamood.Number; a++) {
                    AamoodElements am;
                    if (!JaezAamoodStoreAccess.TryGetAamood(a, out am) || am == null) continue;
                    if (string.IsNullOrWhiteSpace(am.Name) && am.SpanNumber <= 0) continue;
                    string title = am.Name;
                    if (string.IsNullOrWhiteSpace(title)) title = UiLang.T("Column Group " + a, "مجموعة أعمدة " + a, "Группа колонн " + a);
                    columnGroups.Nodes.Add(new TreeNode(title) { Tag = "aamood:" + a });
                }
            } catch { }
            return columnGroups;
        }

        /// <summary>Story index for a Jaez: first member's Z vs story levels, else base if at base level.</summary>
        private static int ResolveJaezStory(JaezElements jz)
        {
            // Scans from the top story down; story s matches when level(s-1) < z <= level(s). A Z
            // equal to the base level matches story 0. Example with levels 0, 3 and 6: z = 3.0
            // gives story 1, z = 4.5 gives story 2, and z = 7 returns -1.
            int fr = FirstJaezFrame(jz);
            if (fr < 1) return -1;
            int i = 0;
            try { i = StructuralModelAnalysisBridge.GetFrameFirstJoint(fr); } catch { }
            if (i < 1) return -1;
            double z = Round3(StructuralModelAnalysisBridge.GetZ(i));
            int top = 0; try { top = StructuralModelAnalysisBridge.GetStoryNumbers(); } catch { }
            for (int s = top; s >= 1; s--) {
                double lv = Round3(StructuralModelAnalysisBridge.GetStoryLevel(s));
                double lower = Round3(StructuralModelAnalysisBridge.GetStoryLevel(s - 1));
                if (z <= lv && z > lower) return s;
            }
            if (top >= 0 && z == Round3(StructuralModelAnalysisBridge.GetStoryLevel(0))) return 0;
            return -1;
        }

        /// <summary>
        /// First looks for the first positive frame index in the group's span and beam table,
        /// scanning spans and beams from 1; a slot that throws counts as 0. If none is found, it
        /// falls back to the first frame whose GetFrameInJaez equals the group name, unless that
        /// name is blank or "COLUMN". Returns 0 when nothing matches.
        /// </summary>
        private static int FirstJaezFrame(JaezElements jz)
        {
            if (jz == null) return 0;
            try {
                for (int s = 1; s <= jz.SpanNumber; s++) {
                    int beamsS = 0;
                    try { beamsS = jz.SpanBeamsNumber[s]; } catch { }
                    for (int b = 1; b <= beamsS; b++) {
                        int fr = 0;
                        try { fr = jz.SpanBeams[s, b]; } catch { }
                        if (fr > 0) return fr;
                    }
                }
            } catch { }
            if (string.IsNullOrWhiteSpace(jz.Name) || jz.Name == "COLUMN") return 0;
            try {
                int nf = StructuralModelAnalysisBridge.GetFrameCount();
                for (int f = 1; f <= nf; f++) {
                    string g = null;
                    try { g = StructuralModelAnalysisBridge.GetFrameInJaez(f); } catch { }
                    if (g == jz.Name) return f;
                }
            } catch { }
            return 0;
        }

        /// <summary>
        /// Rounding to 3 decimals lets the exact == and &lt;= comparisons with story levels absorb
        /// tiny float differences; 2.9999 and 3.0001 both become 3.0. Values straddling a rounding
        /// step still differ: 3.0004 becomes 3.0 but 3.0006 becomes 3.001.
        /// </summary>
        private static double Round3(double v) { return Math.Round(v, 3); }
    }
}
