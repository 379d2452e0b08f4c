/*
 * Saves the shear-wall rebar store as a line-based text block inside a project file and loads it
 * back. WriteToProject first syncs the store from the designer session. It then writes a marker
 * line, one pipe-joined settings line and a pier count. Each pier gets a name line, a property
 * line and a story count, and each story is followed by its bar schedule and rebar paths, each
 * list preceded by its count. TryReadFromProject reads the same lines in the same order, so field
 * positions and counts on both sides must stay in step.
 */
using System;
using System.Globalization;
using System.IO;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>SHEARWALLREBAR_V1 — lưu/nhồi session vào .mibezo (bolt-on project block).</summary>
    public static class ShearWallRebarProjectFileIo
    {
        /// <summary>
        /// The reader compares the first line against this exact string before parsing anything
        /// else.
        /// </summary>
        public const string ProjectMarker = "SHEARWALLREBAR_V1";

        public static void WriteToProject(StreamWriter sw)
        {
            // A null writer gets nothing, not even the marker, so a later reader will not find
            // this block.
            if (sw == null) return;
            // A failed sync is ignored and whatever the store already holds is written.
            try { ShearWallRebarStoreAccess.SyncFromDesignerSession(); } catch { }
            var inv = CultureInfo.InvariantCulture;
            sw.WriteLine(ProjectMarker);
            var s = ShearWallRebarStoreAccess.Settings;
            // Twenty-two fields, whose positions match the reader's indices 0 to 21; the boolean
            // is written as 1 or 0.
            sw.WriteLine(string.Join("|", new object[] {
                s.Mode,
                F(s.Phi_Shear), F(s.Phi_Comp), F(s.Phi_Tens),
                F(s.DistRhoMax), F(s.BeRatioMax), F(s.BeLenFactor),
                F(s.DriftRatio),
                F(s.BoundaryStressLimit), F(s.BoundaryStressOff), F(s.FcOverride), F(s.FyOverride), F(s.Lambda),
                F(s.AutoCover), F(s.AutoDiaV), F(s.AutoDiaH), F(s.AutoDiaBe), F(s.AutoDiaTie),
                F(s.AutoSpStep), F(s.AutoSpMin), F(s.AutoTieStep),
                s.AutoExposed ? 1 : 0
            }));
            // Piers are addressed by index 1 to n, and the reader recreates them at the same
            // indices.
            int n = ShearWallRebarStoreAccess.Count;
            sw.WriteLine(n.ToString(inv));
            for (int i = 1; i <= n; i++)
            {
                StructuralShearWallPier p;
                // An empty slot still writes three lines (empty name, empty property line, zero
                // stories) so the reader's line count stays aligned.
                if (!ShearWallRebarStoreAccess.TryGet(i, out p) || p == null)
                {
                    sw.WriteLine("");
                    sw.WriteLine("");
                    sw.WriteLine("0");
                    continue;
                }
                sw.WriteLine(Safe(p.Name));
                // Eleven fields; Source is last and passed through Safe so a pipe in it cannot add
                // fields.
                sw.WriteLine(string.Join("|", new object[] {
                    F(p.LwMm), F(p.TMm), F(p.HwMm), F(p.Fc), F(p.Fy), F(p.Fyt), F(p.Es),
                    p.MaterialIndex, F(p.ZBot), F(p.ZTop), Safe(p.Source)
                }));
                sw.WriteLine(p.Stories.Count.ToString(inv));
                foreach (var st in p.Stories)
                {
                    sw.WriteLine(string.Join("|", new object[] {
                        st.Story, Safe(st.Name), F(st.ZLo), F(st.ZHi),
                        st.First ? 1 : 0, st.Top ? 1 : 0, st.Edited ? 1 : 0,
                        st.Curtains, F(st.DiaV), F(st.SpV), F(st.DiaH), F(st.SpH),
                        F(st.BeLen), st.BeBars, F(st.BeDia),
                        F(st.TieDia), F(st.TieSp), st.TieLegsAcross, st.TieLegsAlong, F(st.Cover)
                    }));
                    sw.WriteLine(st.Schedule.Count.ToString(inv));
                    foreach (var it in st.Schedule)
                        sw.WriteLine(string.Join("|", new object[] { Safe(it.Mark), Safe(it.Desc), Safe(it.Shape), it.Dia, it.Count, F(it.LengthMm) }));
                    sw.WriteLine(st.Paths.Count.ToString(inv));
                    foreach (var pa in st.Paths)
                    {
                        // The point count in this header tells the reader how many point lines
                        // follow.
                        sw.WriteLine(string.Join("|", new object[] { pa.Kind, F(pa.DiaM), pa.Story, pa.Points.Count }));
                        foreach (var pt in pa.Points)
                            sw.WriteLine(string.Join("|", new object[] { F(pt[0]), F(pt[1]), F(pt[2]) }));
                    }
                }
            }
        }

        public static void TryReadFromProject(StreamReader sr)
        {
            // Returns before consuming any line if there is nothing to read.
            if (sr == null || sr.EndOfStream) return;
            string marker = sr.ReadLine();
            // On a mismatch the marker line has already been consumed and the store is left
            // unchanged.
            if (marker != ProjectMarker) { return; }
            // Any exception during parsing clears the store, so a half-read block is not kept.
            try
            {
                // Clearing first ensures that piers from a previous load do not survive.
                ShearWallRebarStoreAccess.Clear();
                string[] t = (sr.ReadLine() ?? "").Split('|');
                // A settings line with fewer than 22 fields assigns no setting at all.
                if (t.Length >= 22)
                {
                    var s = ShearWallRebarStoreAccess.Settings;
                    s.Mode = I(t[0]);
                    s.Phi_Shear = D(t[1]); s.Phi_Comp = D(t[2]); s.Phi_Tens = D(t[3]);
                    s.DistRhoMax = D(t[4]); s.BeRatioMax = D(t[5]); s.BeLenFactor = D(t[6]);
                    s.DriftRatio = D(t[7]);
                    s.BoundaryStressLimit = D(t[8]); s.BoundaryStressOff = D(t[9]);
                    s.FcOverride = D(t[10]); s.FyOverride = D(t[11]); s.Lambda = D(t[12]);
                    s.AutoCover = D(t[13]); s.AutoDiaV = D(t[14]); s.AutoDiaH = D(t[15]);
                    s.AutoDiaBe = D(t[16]); s.AutoDiaTie = D(t[17]);
                    s.AutoSpStep = D(t[18]); s.AutoSpMin = D(t[19]); s.AutoTieStep = D(t[20]);
                    s.AutoExposed = t[21] == "1";
                }
                // A missing or non-numeric count parses to 0, so no piers are read.
                int n = I(sr.ReadLine());
                // Reading stops at index 99999 even if the count is larger.
                for (int i = 1; i <= n && i < 100000; i++)
                {
                    var p = ShearWallRebarStoreAccess.Ensure(i);
                    p.Index = i;
                    // The pier is created by Ensure even when its slot was written empty.
                    p.Name = sr.ReadLine() ?? "";
                    t = (sr.ReadLine() ?? "").Split('|');
                    // With fewer than 10 fields the pier's properties are not assigned; Source is
                    // optional at index 10.
                    if (t.Length >= 10)
                    {
                        p.LwMm = D(t[0]); p.TMm = D(t[1]); p.HwMm = D(t[2]);
                        p.Fc = D(t[3]); p.Fy = D(t[4]); p.Fyt = D(t[5]); p.Es = D(t[6]);
                        p.MaterialIndex = I(t[7]); p.ZBot = D(t[8]); p.ZTop = D(t[9]);
                        p.Source = t.Length > 10 ? t[10] : "";
                    }
                    p.Stories.Clear();
                    int nSt = I(sr.ReadLine());
                    for (int j = 0; j < nSt && j < 10000; j++)
                    {
                        t = (sr.ReadLine() ?? "").Split('|');
                        var st = new StructuralShearWallStory();
                        // A story line with fewer than 20 fields still yields a story with default
                        // values, and its schedule and path counts are still read.
                        if (t.Length >= 20)
                        {
                            st.Story = I(t[0]); st.Name = t[1];
                            st.ZLo = D(t[2]); st.ZHi = D(t[3]);
                            st.First = t[4] == "1"; st.Top = t[5] == "1"; st.Edited = t[6] == "1";
                            st.Curtains = I(t[7]); st.DiaV = D(t[8]); st.SpV = D(t[9]);
                            st.DiaH = D(t[10]); st.SpH = D(t[11]);
                            st.BeLen = D(t[12]); st.BeBars = I(t[13]); st.BeDia = D(t[14]);
                            st.TieDia = D(t[15]); st.TieSp = D(t[16]);
                            st.TieLegsAcross = I(t[17]); st.TieLegsAlong = I(t[18]); st.Cover = D(t[19]);
                        }
                        int nIt = I(sr.ReadLine());
                        for (int k = 0; k < nIt && k < 100000; k++)
                        {
                            t = (sr.ReadLine() ?? "").Split('|');
                            // A short item line is skipped but its line is still consumed, so the
                            // following lines stay aligned.
                            if (t.Length < 6) continue;
                            st.Schedule.Add(new StructuralShearWallBarItem
                            {
                                Mark = t[0], Desc = t[1], Shape = t[2],
                                Dia = I(t[3]), Count = I(t[4]), LengthMm = D(t[5])
                            });
                        }

                        int nPa = I(sr.ReadLine());
                        for (int k = 0; k < nPa && k < 100000; k++)
                        {
                            t = (sr.ReadLine() ?? "").Split('|');
                            var pa = new StructuralShearWallRebarPath();
                            // If the header has fewer than 4 fields, no point lines are read and
                            // the path is added with no points.
                            if (t.Length >= 4)
                            {
                                pa.Kind = I(t[0]); pa.DiaM = D(t[1]); pa.Story = I(t[2]);
                                int nPt = I(t[3]);
                                for (int m = 0; m < nPt && m < 100000; m++)
                                {
                                    t = (sr.ReadLine() ?? "").Split('|');
                                    // A point line with fewer than 3 fields is consumed but adds
                                    // no point.
                                    if (t.Length >= 3) pa.Points.Add(new[] { D(t[0]), D(t[1]), D(t[2]) });
                                }
                            }
                            st.Paths.Add(pa);
                        }

                        p.Stories.Add(st);
                    }
                }
                // The store is flagged as changed after a load.
                ShearWallRebarStoreAccess.MarkDirty();
                // A failed push to the designer is ignored and the loaded data is kept.
                try { ShearWallRebarStoreAccess.PushProvidedToDesignerEdits(); } catch { }
            }
            catch { ShearWallRebarStoreAccess.Clear(); }
        }

        /// <summary>
        /// The "R" round-trip format with invariant culture always uses '.' as the decimal point;
        /// for example 0.1 is written as "0.1" and reads back as the same double.
        /// </summary>
        private static string F(double v) { return v.ToString("R", CultureInfo.InvariantCulture); }
        /// <summary>
        /// Null becomes empty and line breaks become spaces, so "A|B\nC" is written as "A/B C" and
        /// takes one line and one field.
        /// </summary>
        private static string Safe(string s) { return (s ?? "").Replace("\r", " ").Replace("\n", " ").Replace("|", "/"); }
        /// <summary>
        /// Any unparsable text, including an empty string, becomes 0 rather than throwing.
        /// </summary>
        private static double D(string s) { double v; return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : 0; }
        /// <summary>
        /// Same rule for integers: "abc" or a missing line becomes 0.
        /// </summary>
        private static int I(string s) { int v; return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : 0; }
    }
}
