/*
 * Saves the plan and elevation graphic collections of the shared structural model as detached
 * copies, and later writes those copies back over the model. CapturePlan and CaptureElev always
 * return a new snapshot. If the only change since a previous snapshot is that lines were appended,
 * the earlier line objects are reused and only the new lines are copied; otherwise every
 * collection is copied. Capturing reads model collections by indices 1 through Count and stores
 * into ordinary 0-based lists. Restoring clears each model collection, refills it with fresh
 * clones, and then notifies the membership and spatial indexes once, after all collections are
 * replaced.
 */
using System;
using System.Collections.Generic;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// Archived graphic collections (plan + elevation) that can be captured from the
    /// current structural model and restored into it later.
    /// </summary>
    public sealed class GraphicArchSnapshot
    {
        /// <summary>
        /// Plan-view lists, filled by CapturePlan and read by RestorePlan; entries are copies, not
        /// the model's own objects, except lines reused by reference from an earlier snapshot.
        /// </summary>
        public readonly List<LineObjects> Lines = new List<LineObjects>();
        public readonly List<CircleObjects> Circles = new List<CircleObjects>();
        public readonly List<ArchObjects> Arches = new List<ArchObjects>();
        public readonly List<EllipseObjects> Ellipses = new List<EllipseObjects>();
        public readonly List<ArchEllipseObjects> ArchEllipses = new List<ArchEllipseObjects>();
        public readonly List<TextObjects> Texts = new List<TextObjects>();
        public readonly List<DimensionObjects> Dimensions = new List<DimensionObjects>();
        public readonly List<RegionObjects> Regions = new List<RegionObjects>();
        /// <summary>
        /// Polylines are kept as plain StructuralGraphicPolyLine because the model stores them that
        /// way and ClonePoly copies that type directly.
        /// </summary>
        public readonly List<StructuralGraphicPolyLine> PolyLines = new List<StructuralGraphicPolyLine>();
        /// <summary>
        /// Plan only: the elevation set below has no block list, so RestoreElev never touches
        /// blocks.
        /// </summary>
        public readonly List<StructuralGraphicBlock> Blocks = new List<StructuralGraphicBlock>();

        /// <summary>
        /// Elevation-view lists, the E-typed counterparts of the plan lists, filled by CaptureElev
        /// and written back by RestoreElev.
        /// </summary>
        public readonly List<LineObjectsE> LinesE = new List<LineObjectsE>();
        public readonly List<CircleObjectsE> CirclesE = new List<CircleObjectsE>();
        public readonly List<ArchObjectsE> ArchesE = new List<ArchObjectsE>();
        public readonly List<EllipseObjectsE> EllipsesE = new List<EllipseObjectsE>();
        public readonly List<ArchEllipseObjectsE> ArchEllipsesE = new List<ArchEllipseObjectsE>();
        public readonly List<TextObjectsE> TextsE = new List<TextObjectsE>();
        public readonly List<DimensionObjectsE> DimensionsE = new List<DimensionObjectsE>();
        public readonly List<RegionObjectsE> RegionsE = new List<RegionObjectsE>();
        /// <summary>
        /// Elevation polylines share the polyline type with the plan list; only the source and
        /// target model collections differ.
        /// </summary>
        public readonly List<StructuralGraphicPolyLine> PolyLinesE = new List<StructuralGraphicPolyLine>();

        /// <summary>
        /// Builds a plan snapshot from the current model; passing the previous snapshot lets
        /// appended lines reuse earlier copies instead of copying everything again.
        /// </summary>
        public static GraphicArchSnapshot CapturePlan(GraphicArchSnapshot prev = null)
        {
            GraphicArchSnapshot s = new GraphicArchSnapshot();
            // The model is read from the store each call, so the snapshot reflects whatever model
            // instance is current at capture time.
            StructuralModel m = StructuralModelStore.Instance.Model;

            // The incremental path fills s and returns true only when its preconditions hold; on
            // false, s is still empty and the full copy fills it.
            if (!TryCapturePlanIncremental(m, prev, s))
                CopyPlan(m, s);
            return s;
        }

        /// <summary>
        /// Same flow as CapturePlan, for the elevation collections.
        /// </summary>
        public static GraphicArchSnapshot CaptureElev(GraphicArchSnapshot prev = null)
        {
            GraphicArchSnapshot s = new GraphicArchSnapshot();
            StructuralModel m = StructuralModelStore.Instance.Model;

            // Falls back to copying every elevation collection when the incremental conditions are
            // not met.
            if (!TryCaptureElevIncremental(m, prev, s))
                CopyElev(m, s);
            return s;
        }

        private static bool TryCapturePlanIncremental(
            StructuralModel m, GraphicArchSnapshot prev, GraphicArchSnapshot s)
        {
            // No previous snapshot means nothing to reuse.
            if (prev == null) return false;
            // Lines are the only collection that may differ; n is the model's line count and
            // prefix is how many lines prev already holds.
            int n = m.GraphicLines.Count, prefix = prev.Lines.Count;
            // Equal or fewer lines means nothing was appended, so this path does not apply and a
            // full copy is made.
            if (n <= prefix) return false;
            // Only counts are compared; contents of collections with equal counts are not checked,
            // and prev's objects are taken as they are.
            if (m.GraphicCircles.Count != prev.Circles.Count) return false;
            if (m.GraphicArches.Count != prev.Arches.Count) return false;
            if (m.GraphicEllipses.Count != prev.Ellipses.Count) return false;
            if (m.GraphicArchEllipses.Count != prev.ArchEllipses.Count) return false;
            if (m.GraphicTexts.Count != prev.Texts.Count) return false;
            if (m.GraphicDimensions.Count != prev.Dimensions.Count) return false;
            if (m.GraphicRegions.Count != prev.Regions.Count) return false;
            // Blocks are part of the plan check, unlike the elevation version, which has no block
            // list.
            if (m.GraphicBlocks.Count != prev.Blocks.Count) return false;

            // The first prefix lines are added as the same object references held by prev, so the
            // two snapshots share those line objects.
            for (int i = 0; i < prefix; i++)
                s.Lines.Add(prev.Lines[i]);
            // The model collection is read 1-based, so model index prefix + 1 is the first line
            // prev did not hold, and n is the last one.
            for (int i = prefix + 1; i <= n; i++)
                s.Lines.Add(CloneLine((m.GraphicLines[i] as LineObjects) ?? WrapLine(m.GraphicLines[i])));

            // The remaining collections are reused wholesale from prev because their counts
            // matched.
            s.Circles.AddRange(prev.Circles);
            s.Arches.AddRange(prev.Arches);
            s.Ellipses.AddRange(prev.Ellipses);
            s.ArchEllipses.AddRange(prev.ArchEllipses);
            s.Texts.AddRange(prev.Texts);
            s.Dimensions.AddRange(prev.Dimensions);
            s.Regions.AddRange(prev.Regions);
            s.Blocks.AddRange(prev.Blocks);

            // Polylines are always copied in full here, whether or not their count changed, since
            // they are left out of the count checks.
            for (int i = 1; i <= m.GraphicPolyLines.Count; i++)
                s.PolyLines.Add(ClonePoly(m.GraphicPolyLines[i]));
            return true;
        }

        /// <summary>
        /// Elevation version of TryCapturePlanIncremental: lines must have grown and the circle,
        /// arch, ellipse, arc-ellipse, text, dimension and region counts must match prev.
        /// </summary>
        private static bool TryCaptureElevIncremental(
            StructuralModel m, GraphicArchSnapshot prev, GraphicArchSnapshot s)
        {
            if (prev == null) return false;
            int n = m.GraphicLinesE.Count, prefix = prev.LinesE.Count;
            // Fewer or equal elevation lines means no appended lines to add, so the caller does a
            // full copy.
            if (n <= prefix) return false;
            if (m.GraphicCirclesE.Count != prev.CirclesE.Count) return false;
            if (m.GraphicArchesE.Count != prev.ArchesE.Count) return false;
            if (m.GraphicEllipsesE.Count != prev.EllipsesE.Count) return false;
            if (m.GraphicArchEllipsesE.Count != prev.ArchEllipsesE.Count) return false;
            if (m.GraphicTextsE.Count != prev.TextsE.Count) return false;
            if (m.GraphicDimensionsE.Count != prev.DimensionsE.Count) return false;
            // Elevation has no block collection, so the checks end with regions.
            if (m.GraphicRegionsE.Count != prev.RegionsE.Count) return false;

            for (int i = 0; i < prefix; i++)
                s.LinesE.Add(prev.LinesE[i]);
            // Model lines from index prefix + 1 through n are cloned; a line that is not a
            // LineObjectsE is first wrapped into one.
            for (int i = prefix + 1; i <= n; i++)
                s.LinesE.Add(CloneLineE((m.GraphicLinesE[i] as LineObjectsE) ?? WrapLineE(m.GraphicLinesE[i])));

            s.CirclesE.AddRange(prev.CirclesE);
            s.ArchesE.AddRange(prev.ArchesE);
            s.EllipsesE.AddRange(prev.EllipsesE);
            s.ArchEllipsesE.AddRange(prev.ArchEllipsesE);
            s.TextsE.AddRange(prev.TextsE);
            s.DimensionsE.AddRange(prev.DimensionsE);
            s.RegionsE.AddRange(prev.RegionsE);

            // As in the plan version, elevation polylines are always recopied in full.
            for (int i = 1; i <= m.GraphicPolyLinesE.Count; i++)
                s.PolyLinesE.Add(ClonePoly(m.GraphicPolyLinesE[i]));
            return true;
        }

        /// <summary>
        /// Writes every plan list back into the model, replacing its current contents. Each entry
        /// is cloned again, so the snapshot's own objects never go into the model and the same
        /// snapshot can be restored more than once.
        /// </summary>
        public void RestorePlan()
        {
            StructuralModel m = StructuralModelStore.Instance.Model;
            // Replace passes 1-based indices to match the model collection, so each delegate reads
            // list entry i - 1.
            Replace(m.GraphicLines, Lines, delegate(int i) { return CloneLine(Lines[i - 1]); });
            Replace(m.GraphicCircles, Circles, delegate(int i) { return CloneCircle(Circles[i - 1]); });
            Replace(m.GraphicArches, Arches, delegate(int i) { return CloneArch(Arches[i - 1]); });
            Replace(m.GraphicEllipses, Ellipses, delegate(int i) { return CloneEllipse(Ellipses[i - 1]); });
            Replace(m.GraphicArchEllipses, ArchEllipses, delegate(int i) { return CloneArchEllipse(ArchEllipses[i - 1]); });
            Replace(m.GraphicTexts, Texts, delegate(int i) { return CloneText(Texts[i - 1]); });
            Replace(m.GraphicDimensions, Dimensions, delegate(int i) { return CloneDim(Dimensions[i - 1]); });
            Replace(m.GraphicRegions, Regions, delegate(int i) { return CloneRegion(Regions[i - 1]); });
            Replace(m.GraphicPolyLines, PolyLines, delegate(int i) { return ClonePoly(PolyLines[i - 1]); });
            Replace(m.GraphicBlocks, Blocks, delegate(int i) { return CloneBlock(Blocks[i - 1]); });
            // These notifications run once, after all ten plan collections have been replaced.
            GraphicMembershipIndex.NoteChanged();
            GraphicSpatialIndex.NoteGeometryChanged();
        }

        /// <summary>
        /// Elevation counterpart of RestorePlan; blocks are not involved.
        /// </summary>
        public void RestoreElev()
        {
            StructuralModel m = StructuralModelStore.Instance.Model;
            // Same 1-based to 0-based shift as in RestorePlan: index i reads LinesE[i - 1].
            Replace(m.GraphicLinesE, LinesE, delegate(int i) { return CloneLineE(LinesE[i - 1]); });
            Replace(m.GraphicCirclesE, CirclesE, delegate(int i) { return CloneCircleE(CirclesE[i - 1]); });
            Replace(m.GraphicArchesE, ArchesE, delegate(int i) { return CloneArchE(ArchesE[i - 1]); });
            Replace(m.GraphicEllipsesE, EllipsesE, delegate(int i) { return CloneEllipseE(EllipsesE[i - 1]); });
            Replace(m.GraphicArchEllipsesE, ArchEllipsesE, delegate(int i) { return CloneArchEllipseE(ArchEllipsesE[i - 1]); });
            Replace(m.GraphicTextsE, TextsE, delegate(int i) { return CloneTextE(TextsE[i - 1]); });
            Replace(m.GraphicDimensionsE, DimensionsE, delegate(int i) { return CloneDimE(DimensionsE[i - 1]); });
            Replace(m.GraphicRegionsE, RegionsE, delegate(int i) { return CloneRegionE(RegionsE[i - 1]); });
            Replace(m.GraphicPolyLinesE, PolyLinesE, delegate(int i) { return ClonePoly(PolyLinesE[i - 1]); });
            // Index notifications come after every elevation collection has been replaced.
            GraphicMembershipIndex.NoteChanged();
            GraphicSpatialIndex.NoteGeometryChanged();
        }

        /// <summary>
        /// Full copy of every plan collection, used when the incremental path is not possible.
        /// </summary>
        private static void CopyPlan(StructuralModel m, GraphicArchSnapshot s)
        {
            // A model line that is not already a LineObjects is wrapped into one, then cloned; a
            // LineObjects is cloned directly, so the snapshot never holds the model's object.
            for (int i = 1; i <= m.GraphicLines.Count; i++)
                s.Lines.Add(CloneLine((m.GraphicLines[i] as LineObjects) ?? WrapLine(m.GraphicLines[i])));
            for (int i = 1; i <= m.GraphicCircles.Count; i++)
                s.Circles.Add(CloneCircle((m.GraphicCircles[i] as CircleObjects) ?? WrapCircle(m.GraphicCircles[i])));
            for (int i = 1; i <= m.GraphicArches.Count; i++)
                s.Arches.Add(CloneArch((m.GraphicArches[i] as ArchObjects) ?? WrapArch(m.GraphicArches[i])));
            for (int i = 1; i <= m.GraphicEllipses.Count; i++)
                s.Ellipses.Add(CloneEllipse((m.GraphicEllipses[i] as EllipseObjects) ?? WrapEllipse(m.GraphicEllipses[i])));
            for (int i = 1; i <= m.GraphicArchEllipses.Count; i++)
                s.ArchEllipses.Add(CloneArchEllipse((m.GraphicArchEllipses[i] as ArchEllipseObjects) ?? WrapArchEllipse(m.GraphicArchEllipses[i])));
            for (int i = 1; i <= m.GraphicTexts.Count; i++)
                s.Texts.Add(CloneText((m.GraphicTexts[i] as TextObjects) ?? WrapText(m.GraphicTexts[i])));
            for (int i = 1; i <= m.GraphicDimensions.Count; i++)
                s.Dimensions.Add(CloneDim((m.GraphicDimensions[i] as DimensionObjects) ?? WrapDim(m.GraphicDimensions[i])));
            for (int i = 1; i <= m.GraphicRegions.Count; i++)
                s.Regions.Add(CloneRegion((m.GraphicRegions[i] as RegionObjects) ?? WrapRegion(m.GraphicRegions[i])));
            // Polylines and blocks need no wrapping step; ClonePoly and CloneBlock take the
            // model's types directly.
            for (int i = 1; i <= m.GraphicPolyLines.Count; i++)
                s.PolyLines.Add(ClonePoly(m.GraphicPolyLines[i]));
            // Blocks are copied for the plan only.
            for (int i = 1; i <= m.GraphicBlocks.Count; i++)
                s.Blocks.Add(CloneBlock(m.GraphicBlocks[i]));
        }

        /// <summary>
        /// Full copy of every elevation collection into E-typed objects, with the same
        /// wrap-then-clone rule as CopyPlan.
        /// </summary>
        private static void CopyElev(StructuralModel m, GraphicArchSnapshot s)
        {
            for (int i = 1; i <= m.GraphicLinesE.Count; i++)
                s.LinesE.Add(CloneLineE((m.GraphicLinesE[i] as LineObjectsE) ?? WrapLineE(m.GraphicLinesE[i])));
            for (int i = 1; i <= m.GraphicCirclesE.Count; i++)
                s.CirclesE.Add(CloneCircleE((m.GraphicCirclesE[i] as CircleObjectsE) ?? WrapCircleE(m.GraphicCirclesE[i])));
            for (int i = 1; i <= m.GraphicArchesE.Count; i++)
                s.ArchesE.Add(CloneArchE((m.GraphicArchesE[i] as ArchObjectsE) ?? WrapArchE(m.GraphicArchesE[i])));
            for (int i = 1; i <= m.GraphicEllipsesE.Count; i++)
                s.EllipsesE.Add(CloneEllipseE((m.GraphicEllipsesE[i] as EllipseObjectsE) ?? WrapEllipseE(m.GraphicEllipsesE[i])));
            for (int i = 1; i <= m.GraphicArchEllipsesE.Count; i++)
                s.ArchEllipsesE.Add(CloneArchEllipseE((m.GraphicArchEllipsesE[i] as ArchEllipseObjectsE) ?? WrapArchEllipseE(m.GraphicArchEllipsesE[i])));
            for (int i = 1; i <= m.GraphicTextsE.Count; i++)
                s.TextsE.Add(CloneTextE((m.GraphicTextsE[i] as TextObjectsE) ?? WrapTextE(m.GraphicTextsE[i])));
            for (int i = 1; i <= m.GraphicDimensionsE.Count; i++)
                s.DimensionsE.Add(CloneDimE((m.GraphicDimensionsE[i] as DimensionObjectsE) ?? WrapDimE(m.GraphicDimensionsE[i])));
            for (int i = 1; i <= m.GraphicRegionsE.Count; i++)
                s.RegionsE.Add(CloneRegionE((m.GraphicRegionsE[i] as RegionObjectsE) ?? WrapRegionE(m.GraphicRegionsE[i])));
            // Polylines go through ClonePoly, as in the plan copy.
            for (int i = 1; i <= m.GraphicPolyLinesE.Count; i++)
                s.PolyLinesE.Add(ClonePoly(m.GraphicPolyLinesE[i]));
        }

        /// <summary>
        /// Empties dest, then adds factory(1) through factory(n), where n is the source list's
        /// count; an empty source leaves dest empty.
        /// </summary>
        private static void Replace<T>(IndexedEntityCollection<T> dest, System.Collections.ICollection src, Func<int, T> factory)
            where T : class, IStructuralEntity
        {
            // Clearing first means the model ends up holding exactly the snapshot's items, not a
            // merge with what was there before.
            dest.Clear();
            int n = src.Count;
            // The loop runs 1-based to fit the model collection's indexing; the factories shift
            // back to 0-based list positions.
            for (int i = 1; i <= n; i++)
                dest.Add(factory(i));
        }

        /// <summary>
        /// Wrap helpers turn a model entity of the base graphic type into the snapshot's type by
        /// copying its fields into a new object.
        /// </summary>
        private static LineObjects WrapLine(StructuralGraphicLine e) { LineObjects z = new LineObjects(); CopyLine(e, z); return z; }
        private static LineObjectsE WrapLineE(StructuralGraphicLine e) { LineObjectsE z = new LineObjectsE(); CopyLine(e, z); return z; }
        private static CircleObjects WrapCircle(StructuralGraphicCircle e) { CircleObjects z = new CircleObjects(); CopyCircle(e, z); return z; }
        private static CircleObjectsE WrapCircleE(StructuralGraphicCircle e) { CircleObjectsE z = new CircleObjectsE(); CopyCircle(e, z); return z; }
        private static ArchObjects WrapArch(StructuralGraphicArch e) { ArchObjects z = new ArchObjects(); CopyArch(e, z); return z; }
        private static ArchObjectsE WrapArchE(StructuralGraphicArch e) { ArchObjectsE z = new ArchObjectsE(); CopyArch(e, z); return z; }
        private static EllipseObjects WrapEllipse(StructuralGraphicEllipse e) { EllipseObjects z = new EllipseObjects(); CopyEllipse(e, z); return z; }
        private static EllipseObjectsE WrapEllipseE(StructuralGraphicEllipse e) { EllipseObjectsE z = new EllipseObjectsE(); CopyEllipse(e, z); return z; }
        private static ArchEllipseObjects WrapArchEllipse(StructuralGraphicArchEllipse e) { ArchEllipseObjects z = new ArchEllipseObjects(); CopyArchEllipse(e, z); return z; }
        private static ArchEllipseObjectsE WrapArchEllipseE(StructuralGraphicArchEllipse e) { ArchEllipseObjectsE z = new ArchEllipseObjectsE(); CopyArchEllipse(e, z); return z; }
        private static TextObjects WrapText(StructuralGraphicText e) { TextObjects z = new TextObjects(); CopyText(e, z); return z; }
        private static TextObjectsE WrapTextE(StructuralGraphicText e) { TextObjectsE z = new TextObjectsE(); CopyText(e, z); return z; }
        private static DimensionObjects WrapDim(StructuralGraphicDimension e) { DimensionObjects z = new DimensionObjects(); CopyDim(e, z); return z; }
        private static DimensionObjectsE WrapDimE(StructuralGraphicDimension e) { DimensionObjectsE z = new DimensionObjectsE(); CopyDim(e, z); return z; }
        private static RegionObjects WrapRegion(StructuralGraphicRegion e) { RegionObjects z = new RegionObjects(); CopyRegion(e, z); return z; }
        private static RegionObjectsE WrapRegionE(StructuralGraphicRegion e) { RegionObjectsE z = new RegionObjectsE(); CopyRegion(e, z); return z; }

        /// <summary>
        /// Clone helpers make a new object of the same snapshot type and copy the fields over, so
        /// the snapshot and the model never share an object.
        /// </summary>
        private static LineObjects CloneLine(LineObjects s) { LineObjects d = new LineObjects(); CopyLine(s, d); return d; }
        private static LineObjectsE CloneLineE(LineObjectsE s) { LineObjectsE d = new LineObjectsE(); CopyLine(s, d); return d; }
        private static CircleObjects CloneCircle(CircleObjects s) { CircleObjects d = new CircleObjects(); CopyCircle(s, d); return d; }
        private static CircleObjectsE CloneCircleE(CircleObjectsE s) { CircleObjectsE d = new CircleObjectsE(); CopyCircle(s, d); return d; }
        private static ArchObjects CloneArch(ArchObjects s) { ArchObjects d = new ArchObjects(); CopyArch(s, d); return d; }
        private static ArchObjectsE CloneArchE(ArchObjectsE s) { ArchObjectsE d = new ArchObjectsE(); CopyArch(s, d); return d; }
        private static EllipseObjects CloneEllipse(EllipseObjects s) { EllipseObjects d = new EllipseObjects(); CopyEllipse(s, d); return d; }
        private static EllipseObjectsE CloneEllipseE(EllipseObjectsE s) { EllipseObjectsE d = new EllipseObjectsE(); CopyEllipse(s, d); return d; }
        private static ArchEllipseObjects CloneArchEllipse(ArchEllipseObjects s) { ArchEllipseObjects d = new ArchEllipseObjects(); CopyArchEllipse(s, d); return d; }
        private static ArchEllipseObjectsE CloneArchEllipseE(ArchEllipseObjectsE s) { ArchEllipseObjectsE d = new ArchEllipseObjectsE(); CopyArchEllipse(s, d); return d; }
        private static TextObjects CloneText(TextObjects s) { TextObjects d = new TextObjects(); CopyText(s, d); return d; }
        private static TextObjectsE CloneTextE(TextObjectsE s) { TextObjectsE d = new TextObjectsE(); CopyText(s, d); return d; }
        private static DimensionObjects CloneDim(DimensionObjects s) { DimensionObjects d = new DimensionObjects(); CopyDim(s, d); return d; }
        private static DimensionObjectsE CloneDimE(DimensionObjectsE s) { DimensionObjectsE d = new DimensionObjectsE(); CopyDim(s, d); return d; }
        private static RegionObjects CloneRegion(RegionObjects s) { RegionObjects d = new RegionObjects(); CopyRegion(s, d); return d; }
        private static RegionObjectsE CloneRegionE(RegionObjectsE s) { RegionObjectsE d = new RegionObjectsE(); CopyRegion(s, d); return d; }

        /// <summary>
        /// Copies each line field listed from s to d; fields not listed keep the values d had after
        /// construction.
        /// </summary>
        private static void CopyLine(StructuralGraphicLine s, StructuralGraphicLine d)
        {
            // A null source leaves d with its constructor defaults, so a null entry becomes a
            // default object rather than an exception.
            if (s == null) return;
            d.ViewSpace = s.ViewSpace; d.AtElevation = s.AtElevation;
            d.X1Real = s.X1Real; d.Y1Real = s.Y1Real; d.Z1Real = s.Z1Real;
            d.X2Real = s.X2Real; d.Y2Real = s.Y2Real; d.Z2Real = s.Z2Real;
            d.AnyPoint = s.AnyPoint; d.InPolyLine = s.InPolyLine; d.InClosedPolyLine = s.InClosedPolyLine;
            d.InBlock = s.InBlock; d.Selected = s.Selected; d.Width = s.Width; d.Style = s.Style;
            d.InLayer = s.InLayer; d.Visible = s.Visible; d.HasArrow1 = s.HasArrow1; d.HasArrow2 = s.HasArrow2;
            d.InReinforcementLine = s.InReinforcementLine; d.Color = s.Color;
        }

        private static void CopyCircle(StructuralGraphicCircle s, StructuralGraphicCircle d)
        {
            if (s == null) return;
            d.ViewSpace = s.ViewSpace; d.AtElevation = s.AtElevation;
            d.XReal = s.XReal; d.YReal = s.YReal; d.ZReal = s.ZReal; d.Diameter = s.Diameter;
            d.AnyPoint = s.AnyPoint; d.Selected = s.Selected; d.Width = s.Width; d.Style = s.Style;
            d.InLayer = s.InLayer; d.Visible = s.Visible; d.InBlock = s.InBlock; d.Color = s.Color;
            // The sub-coordinate arrays are copied through CopyArr, so the circle copy does not
            // share arrays with its source.
            CopyArr(s.X2dsubR, ref d.X2dsubR); CopyArr(s.Y2dsubR, ref d.Y2dsubR); CopyArr(s.Z2dsubR, ref d.Z2dsubR);
        }

        private static void CopyArch(StructuralGraphicArch s, StructuralGraphicArch d)
        {
            if (s == null) return;
            d.ViewSpace = s.ViewSpace; d.AtElevation = s.AtElevation;
            d.XReal = s.XReal; d.YReal = s.YReal; d.ZReal = s.ZReal; d.Diameter = s.Diameter;
            d.Angle1 = s.Angle1; d.Angle2 = s.Angle2; d.Selected = s.Selected; d.Width = s.Width;
            d.Style = s.Style; d.InLayer = s.InLayer; d.Visible = s.Visible; d.InBlock = s.InBlock;
            d.AnyPoint = s.AnyPoint; d.HasArrow1 = s.HasArrow1; d.HasArrow2 = s.HasArrow2;
            d.InPolyLine = s.InPolyLine; d.InReinforcementLine = s.InReinforcementLine; d.Color = s.Color;
        }

        private static void CopyEllipse(StructuralGraphicEllipse s, StructuralGraphicEllipse d)
        {
            if (s == null) return;
            d.ViewSpace = s.ViewSpace; d.AtElevation = s.AtElevation;
            d.XReal = s.XReal; d.YReal = s.YReal; d.ZReal = s.ZReal;
            d.Diameter1 = s.Diameter1; d.Diameter2 = s.Diameter2; d.RotatedAngle = s.RotatedAngle;
            d.Selected = s.Selected; d.Width = s.Width; d.Style = s.Style;
            d.InLayer = s.InLayer; d.Visible = s.Visible; d.InBlock = s.InBlock; d.AnyPoint = s.AnyPoint; d.Color = s.Color;
        }

        private static void CopyArchEllipse(StructuralGraphicArchEllipse s, StructuralGraphicArchEllipse d)
        {
            if (s == null) return;
            d.ViewSpace = s.ViewSpace; d.AtElevation = s.AtElevation;
            d.XReal = s.XReal; d.YReal = s.YReal; d.ZReal = s.ZReal;
            d.Diameter1 = s.Diameter1; d.Diameter2 = s.Diameter2;
            d.Angle1 = s.Angle1; d.Angle2 = s.Angle2; d.RotatedAngle = s.RotatedAngle;
            d.Point1XReal = s.Point1XReal; d.Point1YReal = s.Point1YReal; d.Point1ZReal = s.Point1ZReal;
            d.Point2XReal = s.Point2XReal; d.Point2YReal = s.Point2YReal; d.Point2ZReal = s.Point2ZReal;
            d.Selected = s.Selected; d.Width = s.Width; d.Style = s.Style; d.InLayer = s.InLayer;
            d.Visible = s.Visible; d.InBlock = s.InBlock; d.AnyPoint = s.AnyPoint; d.Color = s.Color;
        }

        private static void CopyText(StructuralGraphicText s, StructuralGraphicText d)
        {
            if (s == null) return;
            d.ViewSpace = s.ViewSpace; d.AtElevation = s.AtElevation;
            d.XReal = s.XReal; d.YReal = s.YReal; d.ZReal = s.ZReal; d.Size = s.Size;
            d.RotatedAngle = s.RotatedAngle; d.Val = s.Val; d.Color = s.Color; d.FontName = s.FontName;
            d.Selected = s.Selected; d.InLayer = s.InLayer; d.Width = s.Width; d.WidthHeight = s.WidthHeight;
            d.Height = s.Height; d.InBlock = s.InBlock; d.Style = s.Style; d.Visible = s.Visible;
        }

        private static void CopyDim(StructuralGraphicDimension s, StructuralGraphicDimension d)
        {
            if (s == null) return;
            // Dimension endpoint coordinates are arrays and are copied through CopyArr; the text
            // position and scalar fields are assigned directly.
            d.ViewSpace = s.ViewSpace; d.AtElevation = s.AtElevation; d.LineNumber = s.LineNumber;
            CopyArr(s.X1Real, ref d.X1Real); CopyArr(s.Y1Real, ref d.Y1Real); CopyArr(s.Z1Real, ref d.Z1Real);
            CopyArr(s.X2Real, ref d.X2Real); CopyArr(s.Y2Real, ref d.Y2Real); CopyArr(s.Z2Real, ref d.Z2Real);
            d.TextXReal = s.TextXReal; d.TextYReal = s.TextYReal; d.TextZReal = s.TextZReal; d.TextSize = s.TextSize;
            d.Position = s.Position; d.Val = s.Val; d.Selected = s.Selected; d.Visible = s.Visible;
            d.AnyPoint = s.AnyPoint; d.InLayer = s.InLayer; d.InBlock = s.InBlock; d.Type = s.Type; d.Color = s.Color;
        }

        private static void CopyRegion(StructuralGraphicRegion s, StructuralGraphicRegion d)
        {
            if (s == null) return;
            d.ViewSpace = s.ViewSpace; d.AtElevation = s.AtElevation; d.InLayer = s.InLayer; d.InBlock = s.InBlock;
            // PointNumbers and the other non-array fields are plain assignments; only the three
            // coordinate arrays go through CopyArr.
            d.PointNumbers = s.PointNumbers; d.Transparency = s.Transparency; d.HatchType = s.HatchType; d.Type = s.Type;
            d.AnyPoint = s.AnyPoint; d.Selected = s.Selected; d.Visible = s.Visible; d.SelectedforProp = s.SelectedforProp;
            d.HatchName = s.HatchName; d.ForeColor = s.ForeColor; d.BackColor = s.BackColor;
            CopyArr(s.XReal, ref d.XReal); CopyArr(s.YReal, ref d.YReal); CopyArr(s.ZReal, ref d.ZReal);
        }

        /// <summary>
        /// Unlike the Copy helpers, this creates its own destination and returns it.
        /// </summary>
        private static StructuralGraphicPolyLine ClonePoly(StructuralGraphicPolyLine s)
        {
            StructuralGraphicPolyLine d = new StructuralGraphicPolyLine();
            // A null source gives a default polyline instead of null, so the target list never
            // receives a null entry from here.
            if (s == null) return d;
            d.ViewSpace = s.ViewSpace; d.AtElevation = s.AtElevation; d.Selected = s.Selected;
            d.InLayer = s.InLayer; d.IsClosed = s.IsClosed; d.ContourElevation = s.ContourElevation;
            // VertexCount is copied as a value next to the vertex arrays, which are copied as new
            // arrays below.
            d.VertexCount = s.VertexCount;
            CopyArr(s.VertexX, ref d.VertexX); CopyArr(s.VertexY, ref d.VertexY);
            CopyArr(s.VertexZ, ref d.VertexZ); CopyArr(s.Bulge, ref d.Bulge);
            return d;
        }

        /// <summary>
        /// Copies only view space, elevation, selection and layer; every other field keeps the new
        /// block's defaults.
        /// </summary>
        private static StructuralGraphicBlock CloneBlock(StructuralGraphicBlock s)
        {
            StructuralGraphicBlock d = new StructuralGraphicBlock();
            if (s == null) return d;
            d.ViewSpace = s.ViewSpace; d.AtElevation = s.AtElevation; d.Selected = s.Selected; d.InLayer = s.InLayer;
            return d;
        }

        /// <summary>
        /// Replaces dest with a copy of src so edits to either array do not affect the other.
        /// </summary>
        private static void CopyArr(double[] src, ref double[] dest)
        {
            // A null source sets the destination to null as well, rather than keeping whatever
            // array it held before.
            if (src == null) { dest = null; return; }
            // Array Clone makes a new array with the same elements, and because the elements are
            // doubles the copy shares nothing with the source.
            dest = (double[])src.Clone();
        }
    }
}
