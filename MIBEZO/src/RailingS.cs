/*
 * Keeps railing and roof element counts in step with the shared StructuralModelStore model, and
 * saves roofs and railings into a project text stream with one value per line. RailingS and
 * Railing expose the type and instance counts. Their setters trim the model lists, then grow or
 * clear the backing stores through RailingStoreAccess. RoofProjectFileIo and RailingProjectFileIo
 * each write a version marker, then counts and 1-based records. Their readers branch on that
 * marker to read older layouts and fill in the fields those layouts lack. Readers must consume
 * lines in exactly the order the writers emit them, because only line position separates the
 * fields.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    public static class RailingS
    {
        /// <summary>
        /// _number is only a cache: the getter refreshes it from the model on every read, so a
        /// value set earlier is not returned once the list count differs.
        /// </summary>
        private static int _number;

        public static int Number
        {
            get
            {
                _number = StructuralModelStore.Instance.Model.RailingTypes.Count;
                return _number;
            }
            set
            {
                // Negative requests are treated as zero, and zero clears the type store instead of
                // sizing it.
                _number = value < 0 ? 0 : value;
                var items = StructuralModelStore.Instance.Model.RailingTypes;
                while (items.Count > _number)
                    items.RemoveAt(items.Count);
                if (_number > 0)
                    RailingStoreAccess.EnsureTypeCapacity(_number);
                else
                    RailingStoreAccess.ClearTypes();
            }
        }
        public static int Selected;
        public static int SelectedToDraw = 1;
    }

    public static class Railing
    {
        /// <summary>
        /// Unlike RailingS there is no backing field; the count always comes straight from the
        /// model's Railings list.
        /// </summary>
        public static int Number
        {
            get { return StructuralModelStore.Instance.Model.Railings.Count; }
            set
            {
                // Same clamp and trim-then-grow order as RailingS.Number, but against the instance
                // list and the RailingStoreAccess instance methods.
                int n = value < 0 ? 0 : value;
                var items = StructuralModelStore.Instance.Model.Railings;
                while (items.Count > n)
                    items.RemoveAt(items.Count);
                if (n > 0)
                    RailingStoreAccess.EnsureCapacity(n);
                else
                    RailingStoreAccess.Clear();
            }
        }
    }

    public static class RoofProjectFileIo
    {
        /// <summary>
        /// The marker is the first line of the roof block. V2 adds reference story, level offset
        /// and footprint offset to each roof, and V3 adds a relative height to each edge point.
        /// </summary>
        public const string ProjectMarker = "ROOF_FOOTPRINT_V3";
        public const string ProjectMarkerV2 = "ROOF_FOOTPRINT_V2";
        public const string ProjectMarkerV1 = "ROOF_FOOTPRINT_V1";

        /// <summary>
        /// Emits sections and then roofs, always under the V3 marker, so a block written here is
        /// read back through the v3 branch of TryReadFromProject.
        /// </summary>
        public static void WriteToProject(StreamWriter sw)
        {
            if (sw == null) return;
            // Invariant culture keeps the decimal separator a point whatever the user's locale,
            // which is the format ParseD tries first.
            CultureInfo inv = CultureInfo.InvariantCulture;
            sw.WriteLine(ProjectMarker);
            sw.WriteLine(RoofS.Number);
            for (int s = 1; s <= RoofS.Number; s++)
            {
                var rs = RoofSectionStoreAccess.Ensure(s);
                sw.WriteLine(rs.Name ?? "");
                sw.WriteLine(rs.AllThickness.ToString(inv));
                sw.WriteLine(rs.TotalThickness.ToString(inv));
                // The written layer count is the list size, lowered to LayersNumber when that is
                // positive and smaller. For example, 5 layers with LayersNumber 3 writes 3, while
                // LayersNumber 0 writes all 5.
                int lc = rs.Layers != null ? rs.Layers.Count : 0;
                if (rs.LayersNumber > 0 && rs.LayersNumber < lc)
                    lc = rs.LayersNumber;
                sw.WriteLine(lc);
                for (int li = 0; li < lc; li++)
                {
                    var L = rs.Layers[li];
                    sw.WriteLine(L.Function ?? "");
                    sw.WriteLine(L.MaterialIndex);
                    sw.WriteLine(L.Thickness.ToString(inv));
                    sw.WriteLine(L.Structural);
                }
            }

            sw.WriteLine(Roof.Number);
            for (int t = 1; t <= Roof.Number; t++)
            {
                var r = RoofStoreAccess.Ensure(t);
                // Points are 1-based, so index 0 of each per-point array is never written.
                sw.WriteLine(r.PointNumbers);
                for (int p = 1; p <= r.PointNumbers; p++)
                {
                    sw.WriteLine(r.PointX[p].ToString(inv));
                    sw.WriteLine(r.PointY[p].ToString(inv));
                    sw.WriteLine(r.PointZ[p].ToString(inv));
                    sw.WriteLine(r.EdgeDefinesSlope[p]);
                    sw.WriteLine(r.EdgeSlopePercent[p].ToString(inv));
                    sw.WriteLine(r.EdgeRelativeHeight[p].ToString(inv));
                }
                sw.WriteLine(r.SectionIndex);
                sw.WriteLine(r.BaseLevel.ToString(inv));
                sw.WriteLine(r.Visible);
                sw.WriteLine(r.ReferenceStory);
                sw.WriteLine(r.LevelOffset.ToString(inv));
                sw.WriteLine(r.FootprintOffset.ToString(inv));
            }
        }

        /// <summary>
        /// The marker line is consumed before any branch, so on an unrecognized marker the stream
        /// has already moved on by one line.
        /// </summary>
        public static void TryReadFromProject(StreamReader sw)
        {
            if (sw == null) return;
            string marker = sw.ReadLine();
            bool v3 = marker == ProjectMarker;
            bool v2 = marker == ProjectMarkerV2;
            bool v1 = marker == ProjectMarkerV1;
            if (!v1 && !v2 && !v3)
            {
                // Unknown marker: the roof, roof-section and surface-roof counts are all reset to
                // zero instead of keeping earlier project data.
                Roof.Number = 0;
                RoofS.Number = 0;
                SurfaceRoof.Number = 0;
                return;
            }

            // Any conversion exception ends reading silently, and the counts and records already
            // assigned stay as they were when it stopped.
            try
            {
                CultureInfo inv = CultureInfo.InvariantCulture;
                int secN = Convert.ToInt32(sw.ReadLine());
                if (secN < 0) secN = 0;
                // The section count is set before any record is filled, so the store is resized to
                // match the file.
                RoofS.Number = secN;
                for (int s = 1; s <= secN; s++)
                {
                    var rs = RoofSectionStoreAccess.Ensure(s);
                    rs.Name = sw.ReadLine() ?? "";
                    rs.AllThickness = ParseD(sw.ReadLine(), inv);
                    rs.TotalThickness = ParseD(sw.ReadLine(), inv);
                    // LayersNumber from the file decides how many four-line layer records are
                    // read. The list is cleared first so layers from an earlier load do not pile
                    // up.
                    rs.LayersNumber = Convert.ToInt32(sw.ReadLine());
                    rs.Layers.Clear();
                    for (int li = 1; li <= rs.LayersNumber; li++)
                    {
                        rs.Layers.Add(new StructuralRoofLayer
                        {
                            Function = sw.ReadLine() ?? "",
                            MaterialIndex = Convert.ToInt32(sw.ReadLine()),
                            Thickness = ParseD(sw.ReadLine(), inv),
                            Structural = Convert.ToInt32(sw.ReadLine()),
                        });
                    }
                    // A stored thickness below 1e-12 is treated as missing and replaced by the sum
                    // of the layers. For example, layers of 0.02 and 0.18 with AllThickness 0 give
                    // AllThickness 0.2.
                    if (rs.Layers.Count > 0)
                    {
                        double sumLayers = 0;
                        for (int li = 0; li < rs.Layers.Count; li++)
                            sumLayers += rs.Layers[li].Thickness;
                        if (rs.AllThickness < 1e-12) rs.AllThickness = sumLayers;
                        if (rs.TotalThickness < 1e-12) rs.TotalThickness = sumLayers;
                    }
                    rs.CopyLiveToDraft();
                }
                RoofSectionStoreAccess.MarkDirty();
                // An empty section list is not left empty: a default section is requested from the
                // store.
                if (secN <= 0) RoofSectionStoreAccess.EnsureDefaultSection();

                int roofN = Convert.ToInt32(sw.ReadLine());
                if (roofN < 0) roofN = 0;
                Roof.Number = roofN;
                for (int t = 1; t <= roofN; t++)
                {
                    var r = RoofStoreAccess.Ensure(t);
                    // Selection is never restored from the file, so each loaded roof starts
                    // unselected.
                    r.Selected = 0;
                    r.PointNumbers = Convert.ToInt32(sw.ReadLine());
                    // The point count is clamped to the range 0 to 39, and the clamped value
                    // replaces PointNumbers. For example, a stored 40 becomes 39.
                    int pn = r.PointNumbers;
                    if (pn < 0) pn = 0;
                    if (pn >= 40) pn = 39;
                    r.PointNumbers = pn;
                    for (int p = 1; p <= pn; p++)
                    {
                        r.PointX[p] = ParseD(sw.ReadLine(), inv);
                        r.PointY[p] = ParseD(sw.ReadLine(), inv);
                        r.PointZ[p] = ParseD(sw.ReadLine(), inv);
                        r.EdgeDefinesSlope[p] = Convert.ToInt32(sw.ReadLine());
                        r.EdgeSlopePercent[p] = ParseD(sw.ReadLine(), inv);
                        // Only V3 files carry a relative height for each point; older files get 0.
                        if (v3) r.EdgeRelativeHeight[p] = ParseD(sw.ReadLine(), inv);
                        else r.EdgeRelativeHeight[p] = 0;
                    }
                    r.SectionIndex = Convert.ToInt32(sw.ReadLine());
                    r.BaseLevel = ParseD(sw.ReadLine(), inv);
                    r.Visible = Convert.ToInt32(sw.ReadLine());
                    // V1 records end after Visible, so the story link is inferred from BaseLevel
                    // and the footprint offset defaults to 0.
                    if (v3 || v2)
                    {
                        r.ReferenceStory = Convert.ToInt32(sw.ReadLine());
                        r.LevelOffset = ParseD(sw.ReadLine(), inv);
                        r.FootprintOffset = ParseD(sw.ReadLine(), inv);
                    }
                    else
                    {
                        InferReferenceFromBaseLevel(r);
                        r.FootprintOffset = 0;
                    }
                }
                RoofStoreAccess.MarkDirty();
            }
            catch { }
        }

        /// <summary>
        /// Picks the entry in DROWcls.levelValue nearest to BaseLevel, searching indices 1 to
        /// AllLevels and stopping before the array end. For example, levels 0, 3 and 6 at indices 1
        /// to 3 with BaseLevel 6.4 give ReferenceStory 3 and LevelOffset 0.4. On a tie the lower
        /// index wins, and with no levels both values stay 0.
        /// </summary>
        private static void InferReferenceFromBaseLevel(StructuralRoofElement roof)
        {
            roof.ReferenceStory = 0;
            roof.LevelOffset = 0;
            if (roof == null || DROWcls.levelValue == null) return;
            int best = 0;
            double bestDist = 1e100;
            for (int s = 1; s <= DROWcls.AllLevels && s < DROWcls.levelValue.Length; s++)
            {
                double d = Math.Abs(roof.BaseLevel - DROWcls.levelValue[s]);
                if (d < bestDist)
                {
                    bestDist = d;
                    best = s;
                }
            }
            if (best > 0)
            {
                roof.ReferenceStory = best;
                roof.LevelOffset = roof.BaseLevel - DROWcls.levelValue[best];
            }
        }

        /// <summary>
        /// Tries invariant culture first, then the current culture. So "2.5" always parses, and
        /// "2,5" parses where the comma is the local decimal separator. Empty or unparseable text
        /// yields 0.
        /// </summary>
        private static double ParseD(string s, CultureInfo inv)
        {
            if (string.IsNullOrEmpty(s)) return 0;
            if (double.TryParse(s, NumberStyles.Float, inv, out double v)) return v;
            if (double.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out v)) return v;
            return 0;
        }
    }

    public static class RailingProjectFileIo
    {
        public const string ProjectMarkerV1 = "RAILING_V1";
        public const string ProjectMarkerV2 = "RAILING_V2";
        /// <summary>
        /// V1 holds only instances without a type index, V2 adds the railing types, and V3 adds the
        /// horizontal-rail layout fields to each type.
        /// </summary>
        public const string ProjectMarker = "RAILING_V3";

        /// <summary>
        /// EnsureDefaultTypes runs before RailingS.Number is read, so any types it adds are
        /// included in the written count.
        /// </summary>
        public static void WriteToProject(StreamWriter sw)
        {
            if (sw == null) return;
            CultureInfo inv = CultureInfo.InvariantCulture;
            RailingStoreAccess.EnsureDefaultTypes();

            sw.WriteLine(ProjectMarker);
            sw.WriteLine(RailingS.Number);
            for (int ti = 1; ti <= RailingS.Number; ti++)
            {
                var t = RailingStoreAccess.EnsureType(ti);
                // Each type's rail layout is normalized before its fields are written, so the
                // saved layout values are the normalized ones.
                t.NormalizeRailLayout();
                sw.WriteLine(t.Name ?? "");
                sw.WriteLine(t.Height.ToString(inv));
                sw.WriteLine(t.PostSpacing.ToString(inv));
                sw.WriteLine(t.PostSize.ToString(inv));
                sw.WriteLine(t.RailSize.ToString(inv));
                sw.WriteLine(t.BarSize.ToString(inv));
                sw.WriteLine(t.BottomRailZ.ToString(inv));
                sw.WriteLine(t.InfillSpacing.ToString(inv));
                sw.WriteLine(t.InfillKind);
                sw.WriteLine(t.HasMidRail);
                sw.WriteLine(t.HorizontalRailCount);
                sw.WriteLine(t.InfillFromRail);
                sw.WriteLine(t.InfillToRail);
            }

            sw.WriteLine(Railing.Number);
            for (int i = 1; i <= Railing.Number; i++)
                WriteInstance(sw, RailingStoreAccess.Ensure(i), inv, true);
        }

        public static void TryReadFromProject(StreamReader sw)
        {
            if (sw == null) return;
            // Each branch absorbs its own exceptions, so a failed read never reaches the caller,
            // and the stream is left wherever reading stopped.
            string first = sw.ReadLine();
            if (first == ProjectMarker)
            {
                try { ReadTypesAndInstances(sw, true); } catch { }
                return;
            }
            if (first == ProjectMarkerV2)
            {
                try { ReadTypesAndInstances(sw, false); } catch { }
                return;
            }
            if (first == ProjectMarkerV1)
            {
                try { ReadV1Instances(sw); } catch { }
                // V1 files carry no types, so the defaults are ensured and each loaded instance is
                // pointed at a type index of at least 1.
                RailingStoreAccess.EnsureDefaultTypes();
                for (int i = 1; i <= Railing.Number; i++)
                {
                    StructuralRailingElement r;
                    if (!RailingStoreAccess.TryGet(i, out r) || r == null) continue;
                    if (r.TypeIndex < 1) r.TypeIndex = 1;
                }
                return;
            }
            // Unknown marker: instances are dropped and default types are ensured, but the type
            // count itself is not reset here.
            Railing.Number = 0;
            RailingStoreAccess.EnsureDefaultTypes();
        }

        /// <summary>
        /// layoutV3 decides whether three rail-layout lines follow each type's mid-rail flag; when
        /// it is false, those values are derived instead.
        /// </summary>
        private static void ReadTypesAndInstances(StreamReader sw, bool layoutV3)
        {
            CultureInfo inv = CultureInfo.InvariantCulture;
            int typeN = Convert.ToInt32(sw.ReadLine());
            if (typeN < 0) typeN = 0;
            RailingS.Number = typeN;
            for (int ti = 1; ti <= typeN; ti++)
            {
                var t = RailingStoreAccess.EnsureType(ti);
                t.Name = sw.ReadLine() ?? "";
                t.Height = ParseD(sw.ReadLine(), inv);
                t.PostSpacing = ParseD(sw.ReadLine(), inv);
                t.PostSize = ParseD(sw.ReadLine(), inv);
                t.RailSize = ParseD(sw.ReadLine(), inv);
                t.BarSize = ParseD(sw.ReadLine(), inv);
                t.BottomRailZ = ParseD(sw.ReadLine(), inv);
                t.InfillSpacing = ParseD(sw.ReadLine(), inv);
                t.InfillKind = Convert.ToInt32(sw.ReadLine());
                t.HasMidRail = Convert.ToInt32(sw.ReadLine());
                // InfillKind is reduced to 0 or 1, and HasMidRail to 0 or 1. For example,
                // InfillKind 2 becomes 0 and HasMidRail 5 becomes 1.
                if (t.InfillKind != 1) t.InfillKind = 0;
                if (t.HasMidRail != 0) t.HasMidRail = 1;
                if (layoutV3)
                {
                    t.HorizontalRailCount = Convert.ToInt32(sw.ReadLine());
                    t.InfillFromRail = Convert.ToInt32(sw.ReadLine());
                    t.InfillToRail = Convert.ToInt32(sw.ReadLine());
                }
                else
                {
                    // Pre-V3 types get two horizontal rails, or three with a mid rail, and infill
                    // that spans from the first rail to the last.
                    t.HorizontalRailCount = t.HasMidRail != 0 ? 3 : 2;
                    t.InfillFromRail = 1;
                    t.InfillToRail = t.HorizontalRailCount;
                }
                // A value below its minimum is replaced by a fixed default rather than raised to
                // the minimum. For example, Height 0.05 becomes 1.0, not 0.1.
                if (t.Height < 0.1) t.Height = 1.0;
                if (t.PostSpacing < 0.2) t.PostSpacing = 1.0;
                if (t.PostSize < 0.01) t.PostSize = 0.04;
                if (t.RailSize < 0.008) t.RailSize = 0.03;
                if (t.BarSize < 0.004) t.BarSize = 0.012;
                if (t.BottomRailZ < 0) t.BottomRailZ = 0.05;
                if (t.InfillSpacing < 0.04) t.InfillSpacing = 0.12;
                t.NormalizeRailLayout();
            }
            // A type count below 1 falls back to the default types.
            if (typeN < 1)
                RailingStoreAccess.EnsureDefaultTypes();

            int n = Convert.ToInt32(sw.ReadLine());
            if (n < 0) n = 0;
            Railing.Number = n;
            for (int i = 1; i <= n; i++)
                ReadInstance(sw, RailingStoreAccess.Ensure(i), inv, true);
            RailingStoreAccess.MarkDirty();
        }

        private static void ReadV1Instances(StreamReader sw)
        {
            CultureInfo inv = CultureInfo.InvariantCulture;
            int n = Convert.ToInt32(sw.ReadLine());
            if (n < 0) n = 0;
            Railing.Number = n;
            for (int i = 1; i <= n; i++)
                ReadInstance(sw, RailingStoreAccess.Ensure(i), inv, false);
            RailingStoreAccess.MarkDirty();
        }

        /// <summary>
        /// Writes the point count clamped to 0 to 63 and then that many X/Y/Z triples. Eight scalar
        /// lines follow, plus the type index when writeType is set; ReadInstance reads the same
        /// layout.
        /// </summary>
        private static void WriteInstance(StreamWriter sw, StructuralRailingElement r, CultureInfo inv, bool writeType)
        {
            int n = r.PointNumbers;
            if (n < 0) n = 0;
            if (n >= 64) n = 63;
            sw.WriteLine(n);
            for (int p = 1; p <= n; p++)
            {
                sw.WriteLine(r.PointX[p].ToString(inv));
                sw.WriteLine(r.PointY[p].ToString(inv));
                sw.WriteLine(r.PointZ[p].ToString(inv));
            }
            sw.WriteLine(r.Height.ToString(inv));
            sw.WriteLine(r.PostSpacing.ToString(inv));
            sw.WriteLine(r.Offset.ToString(inv));
            sw.WriteLine(r.Story);
            sw.WriteLine(r.HostKind);
            sw.WriteLine(r.HostIndex);
            sw.WriteLine(r.HostEdge);
            sw.WriteLine(r.Visible);
            if (writeType) sw.WriteLine(r.TypeIndex);
        }

        private static void ReadInstance(StreamReader sw, StructuralRailingElement r, CultureInfo inv, bool readType)
        {
            // Mirrors WriteInstance, and the same 0 to 63 clamp keeps the read count within what
            // WriteInstance can emit.
            r.Selected = 0;
            int n = Convert.ToInt32(sw.ReadLine());
            if (n < 0) n = 0;
            if (n >= 64) n = 63;
            r.PointNumbers = n;
            for (int p = 1; p <= n; p++)
            {
                r.PointX[p] = ParseD(sw.ReadLine(), inv);
                r.PointY[p] = ParseD(sw.ReadLine(), inv);
                r.PointZ[p] = ParseD(sw.ReadLine(), inv);
            }
            r.Height = ParseD(sw.ReadLine(), inv);
            r.PostSpacing = ParseD(sw.ReadLine(), inv);
            r.Offset = ParseD(sw.ReadLine(), inv);
            r.Story = Convert.ToInt32(sw.ReadLine());
            r.HostKind = Convert.ToInt32(sw.ReadLine());
            r.HostIndex = Convert.ToInt32(sw.ReadLine());
            r.HostEdge = Convert.ToInt32(sw.ReadLine());
            r.Visible = Convert.ToInt32(sw.ReadLine());
            // Without a type line (V1) the instance is bound to type 1, and any index below 1 is
            // also raised to 1.
            r.TypeIndex = readType ? Convert.ToInt32(sw.ReadLine()) : 1;
            if (r.TypeIndex < 1) r.TypeIndex = 1;
            // Same replace-with-default rule as type loading: a height under 0.1 becomes 1.0, and
            // a post spacing under 0.2 becomes 1.0.
            if (r.Height < 0.1) r.Height = 1.0;
            if (r.PostSpacing < 0.2) r.PostSpacing = 1.0;
        }

        /// <summary>
        /// Same as RoofProjectFileIo.ParseD: invariant culture first, then current culture, else 0.
        /// </summary>
        private static double ParseD(string s, CultureInfo inv)
        {
            if (string.IsNullOrEmpty(s)) return 0;
            if (double.TryParse(s, NumberStyles.Float, inv, out double v)) return v;
            if (double.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out v)) return v;
            return 0;
        }
    }
}
