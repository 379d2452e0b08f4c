/*
 * Wraps the graphic collections of the current StructuralModelStore model, read fresh from the
 * singleton on every call. Collections are indexed from 1 to Count, with slot 0 unused. Adding or
 * removing elevation or plan lines marks the model dirty and notifies GraphicMembershipIndex.
 * NoteGeometryChanged is the path that also refreshes the spatial index. Further helpers clear
 * selection flags across each graphic collection, enumerate lines with an optional layer filter,
 * and collect the polyline or block members of a line. They also assign elevation numbers to
 * elevation entities, either to unassigned ones only or to all of them.
 */
using System;
using System.Collections.Generic;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    /// <summary>
    /// Structural entities are owned by <see cref="StructuralModelStore"/>.
    /// Index 0 sentinel; count 1..N.
    /// </summary>
    public static class GraphicStore
    {
        public const string ArchFormatMagic = "ARCH";
        public const int ArchFormatVersion = 2;

        public static int PlanLineCount
        {
            // Because indexing starts at 1, Count is also the highest valid index.
            get { return StructuralModelStore.Instance.Model.GraphicLines.Count; }
        }

        public static int ElevLineCount
        {
            get { return StructuralModelStore.Instance.Model.GraphicLinesE.Count; }
        }

        public static void NoteGeometryChanged()
        {
            // Callers that change geometry in place use this to refresh the spatial index and mark
            // the model dirty together.
            GraphicSpatialIndex.NoteGeometryChanged();
            StructuralModelStore.Instance.MarkDirty();
        }

        public static int AddPlanLine(LineObjects line)
        {
            if (line == null) throw new ArgumentNullException("line");
            var col = StructuralModelStore.Instance.Model.GraphicLines;
            // Any incoming view space and selection state are overwritten, so an added line is
            // always a plan line and starts unselected.
            line.ViewSpace = GraphicViewSpace.Plan;
            line.Selected = 0;
            col.Add(line);
            StructuralModelStore.Instance.MarkDirty();
            GraphicMembershipIndex.NoteChanged();
            // The return value is the line's Index as read after it has been added to the
            // collection.
            return line.Index;
        }

        public static int AddElevLine(LineObjectsE line)
        {
            if (line == null) throw new ArgumentNullException("line");
            var col = StructuralModelStore.Instance.Model.GraphicLinesE;
            line.ViewSpace = GraphicViewSpace.Elevation;
            line.Selected = 0;
            col.Add(line);
            StructuralModelStore.Instance.MarkDirty();
            GraphicMembershipIndex.NoteChanged();
            return line.Index;
        }

        public static bool RemovePlanLineAt(int index)
        {
            var col = StructuralModelStore.Instance.Model.GraphicLines;
            // Only indexes 1..Count are removable; 0 or anything past Count returns false and
            // changes nothing.
            if (index < 1 || index > col.Count) return false;
            col.RemoveAt(index);
            StructuralModelStore.Instance.MarkDirty();
            // Only the membership index is notified here, not the spatial index.
            GraphicMembershipIndex.NoteChanged();
            return true;
        }

        public static bool RemoveElevLineAt(int index)
        {
            var col = StructuralModelStore.Instance.Model.GraphicLinesE;
            if (index < 1 || index > col.Count) return false;
            col.RemoveAt(index);
            StructuralModelStore.Instance.MarkDirty();
            GraphicMembershipIndex.NoteChanged();
            return true;
        }

        public static void ClearPlanSelection()
        {
            // Covers the eight plan graphic collections; polylines are not included.
            ClearSelected(StructuralModelStore.Instance.Model.GraphicLines);
            ClearSelected(StructuralModelStore.Instance.Model.GraphicCircles);
            ClearSelected(StructuralModelStore.Instance.Model.GraphicArches);
            ClearSelected(StructuralModelStore.Instance.Model.GraphicEllipses);
            ClearSelected(StructuralModelStore.Instance.Model.GraphicArchEllipses);
            ClearSelected(StructuralModelStore.Instance.Model.GraphicTexts);
            ClearSelected(StructuralModelStore.Instance.Model.GraphicDimensions);
            ClearSelected(StructuralModelStore.Instance.Model.GraphicRegions);
        }

        public static void ClearElevSelection()
        {
            ClearSelected(StructuralModelStore.Instance.Model.GraphicLinesE);
            ClearSelected(StructuralModelStore.Instance.Model.GraphicCirclesE);
            ClearSelected(StructuralModelStore.Instance.Model.GraphicArchesE);
            ClearSelected(StructuralModelStore.Instance.Model.GraphicEllipsesE);
            ClearSelected(StructuralModelStore.Instance.Model.GraphicArchEllipsesE);
            ClearSelected(StructuralModelStore.Instance.Model.GraphicTextsE);
            ClearSelected(StructuralModelStore.Instance.Model.GraphicDimensionsE);
            ClearSelected(StructuralModelStore.Instance.Model.GraphicRegionsE);
        }

        /// <summary>
        /// Plan cizgileri (1..N); isteğe bagli layer filtresi.
        /// </summary>
        public static IEnumerable<StructuralGraphicLine> EnumeratePlanLines(int layerFilter = -1)
        {
            var col = StructuralModelStore.Instance.Model.GraphicLines;
            // The loop runs 1..Count inclusive because slot 0 is unused.
            for (int i = 1; i <= col.Count; i++)
            {
                StructuralGraphicLine line = col[i];
                // Any negative filter, including the default -1, returns every line; a filter of 0
                // selects layer 0 only.
                if (layerFilter >= 0 && line.InLayer != layerFilter) continue;
                yield return line;
            }
        }

        public static IEnumerable<StructuralGraphicLine> EnumerateElevLines(int layerFilter = -1)
        {
            var col = StructuralModelStore.Instance.Model.GraphicLinesE;
            for (int i = 1; i <= col.Count; i++)
            {
                StructuralGraphicLine line = col[i];
                if (layerFilter >= 0 && line.InLayer != layerFilter) continue;
                yield return line;
            }
        }

        public static List<int> GetPlanPolyLineMemberLineIndices(int polyIndex)
        {
            var list = new List<int>();
            if (polyIndex < 1) return list;
            var col = StructuralModelStore.Instance.Model.GraphicLines;
            for (int i = 1; i <= col.Count; i++)
            {
                if (col[i].InPolyLine == polyIndex) list.Add(i);
            }
            return list;
        }

        public static List<int> GetPlanBlockMemberLineIndices(int blockIndex)
        {
            var list = new List<int>();
            // Block indexes below 1 return an empty list without scanning.
            if (blockIndex < 1) return list;
            var col = StructuralModelStore.Instance.Model.GraphicLines;
            for (int i = 1; i <= col.Count; i++)
            {
                if (col[i].InBlock == blockIndex) list.Add(i);
            }
            return list;
        }

        public static bool MatchesActiveElev(int atElevation)
        {
            int phys = Myglobals.SelectedelevN;
            // With no active elevation (below 1), nothing matches.
            if (phys < 1) return false;
            if (atElevation == phys) return true;
            // Unassigned entities (0 or less) show on every elevation. With elevation 3 active,
            // AtElevation 3 and 0 match, and 2 does not.
            return atElevation <= 0;
        }

        public static void NormalizeLiveElevAtElevation(int elevN)
        {
            // Elevation numbers below 1 are ignored, so entities never get an invalid assignment.
            if (elevN < 1) return;
            Classes.StructuralModel m = StructuralModelStore.Instance.Model;
            // These calls cover nine elevation collections, including polylines, which
            // ClearElevSelection does not touch.
            NormalizeAtElev(m.GraphicLinesE, elevN);
            NormalizeAtElev(m.GraphicCirclesE, elevN);
            NormalizeAtElev(m.GraphicArchesE, elevN);
            NormalizeAtElev(m.GraphicEllipsesE, elevN);
            NormalizeAtElev(m.GraphicArchEllipsesE, elevN);
            NormalizeAtElev(m.GraphicTextsE, elevN);
            NormalizeAtElev(m.GraphicDimensionsE, elevN);
            NormalizeAtElev(m.GraphicRegionsE, elevN);
            NormalizeAtElev(m.GraphicPolyLinesE, elevN);
        }

        public static void ForceLiveElevAtElevation(int elevN)
        {
            if (elevN < 1) return;
            Classes.StructuralModel m = StructuralModelStore.Instance.Model;
            // Unlike the normalize pass, this overwrites every entity's elevation, including those
            // already assigned elsewhere.
            ForceAtElev(m.GraphicLinesE, elevN);
            ForceAtElev(m.GraphicCirclesE, elevN);
            ForceAtElev(m.GraphicArchesE, elevN);
            ForceAtElev(m.GraphicEllipsesE, elevN);
            ForceAtElev(m.GraphicArchEllipsesE, elevN);
            ForceAtElev(m.GraphicTextsE, elevN);
            ForceAtElev(m.GraphicDimensionsE, elevN);
            ForceAtElev(m.GraphicRegionsE, elevN);
            ForceAtElev(m.GraphicPolyLinesE, elevN);
        }

        private static void NormalizeAtElev<T>(IndexedEntityCollection<T> col, int elevN)
            where T : StructuralGraphicEntity
        {
            for (int i = 1; i <= col.Count; i++)
            {
                // Only unassigned entities (0 or less) are given the elevation; existing
                // assignments are kept.
                if (col[i].AtElevation <= 0) col[i].AtElevation = elevN;
            }
        }

        private static void ForceAtElev<T>(IndexedEntityCollection<T> col, int elevN)
            where T : StructuralGraphicEntity
        {
            for (int i = 1; i <= col.Count; i++)
                col[i].AtElevation = elevN;
        }

        private static void ClearSelected<T>(IndexedEntityCollection<T> col)
            where T : StructuralGraphicEntity
        {
            for (int i = 1; i <= col.Count; i++)
            {
                // Selected is set through each concrete entity type; an entity of any type not
                // listed here keeps its selection state.
                if (col[i] is StructuralGraphicLine) ((StructuralGraphicLine)(object)col[i]).Selected = 0;
                else if (col[i] is StructuralGraphicCircle) ((StructuralGraphicCircle)(object)col[i]).Selected = 0;
                else if (col[i] is StructuralGraphicArch) ((StructuralGraphicArch)(object)col[i]).Selected = 0;
                else if (col[i] is StructuralGraphicEllipse) ((StructuralGraphicEllipse)(object)col[i]).Selected = 0;
                else if (col[i] is StructuralGraphicArchEllipse) ((StructuralGraphicArchEllipse)(object)col[i]).Selected = 0;
                else if (col[i] is StructuralGraphicText) ((StructuralGraphicText)(object)col[i]).Selected = 0;
                else if (col[i] is StructuralGraphicDimension) ((StructuralGraphicDimension)(object)col[i]).Selected = 0;
                else if (col[i] is StructuralGraphicRegion) ((StructuralGraphicRegion)(object)col[i]).Selected = 0;
            }
        }
    }
}
