/*
 * Keeps the model's indexed graphic collections at requested sizes by trimming from the end and
 * appending new entities stamped with their index and view space. Each kind has its own method
 * that picks the plan or elevation collection. For the eight basic shapes, that method also
 * supplies a factory building the matching legacy subtype, while polylines, blocks and
 * reinforcement lines are built directly as the stored type. EnsureAllLegacySlots runs them all:
 * it sizes polylines, blocks and reinforcement lines from legacy counters and the other kinds from
 * the counts their collections already hold. TryGet offers a typed lookup that returns false
 * instead of throwing.
 */
using System;
using System.Linq;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    /// <summary>Grows or shrinks the indexed graphic stores to the exact legacy entity counts.</summary>
    public static class GraphicStoreAccess
    {
        public static bool TryGet<TLegacy, TEntity>(IndexedEntityCollection<TEntity> collection,
            int index, out TLegacy item)
            where TLegacy : TEntity where TEntity : StructuralGraphicEntity
        {
            // The out value is null whenever the method returns false, including when the slot
            // holds an entity that is not a TLegacy.
            item = null;
            TEntity raw;
            // Index 0 and negatives are rejected before the collection is queried, since stored
            // slots start at 1.
            return index > 0 && collection.TryGet(index, out raw) && (item = raw as TLegacy) != null;
        }
        public static void EnsureAllLegacySlots()
        {
            var model = StructuralModelStore.Instance.Model;
            EnsureLineSlots(model.GraphicLines.Count, false); EnsureLineSlots(model.GraphicLinesE.Count, true);
            EnsureCircleSlots(model.GraphicCircles.Count, false); EnsureCircleSlots(model.GraphicCirclesE.Count, true);
            EnsureArchSlots(model.GraphicArches.Count, false); EnsureArchSlots(model.GraphicArchesE.Count, true);
            EnsureEllipseSlots(model.GraphicEllipses.Count, false); EnsureEllipseSlots(model.GraphicEllipsesE.Count, true);
            EnsureArchEllipseSlots(model.GraphicArchEllipses.Count, false); EnsureArchEllipseSlots(model.GraphicArchEllipsesE.Count, true);
            EnsureTextSlots(model.GraphicTexts.Count, false); EnsureTextSlots(model.GraphicTextsE.Count, true);
            EnsureDimensionSlots(model.GraphicDimensions.Count, false); EnsureDimensionSlots(model.GraphicDimensionsE.Count, true);
            EnsureRegionSlots(model.GraphicRegions.Count, false); EnsureRegionSlots(model.GraphicRegionsE.Count, true);
            // Polyline, block and reinforcement line counts come from legacy static counters. A
            // counter above its kind's limit makes the matching resize throw, and by then the
            // earlier kinds have already been resized.
            EnsurePolyLineSlots(PolyLineObject.Number, false); EnsurePolyLineSlots(PolyLineObjectE.Number, true);
            EnsureBlockSlots(BlockObject.Number);
            EnsureReinforcementLineSlots(Myglobals.ReinforcementLineNumber);
        }
        public static void EnsureLineSlots(int count, bool elevation)
        {
            var m = StructuralModelStore.Instance.Model;
            // The elevation flag only picks the collection, view space and legacy subtype; the
            // seven shape methods below follow the same pattern.
            if (elevation) Ensure(m.GraphicLinesE, count, GraphicViewSpace.Elevation, i => new LineObjectsE());
            else Ensure(m.GraphicLines, count, GraphicViewSpace.Plan, i => new LineObjects());
        }
        public static void EnsureCircleSlots(int count, bool elevation)
        {
            var m = StructuralModelStore.Instance.Model;
            if (elevation) Ensure(m.GraphicCirclesE, count, GraphicViewSpace.Elevation, i => new CircleObjectsE());
            else Ensure(m.GraphicCircles, count, GraphicViewSpace.Plan, i => new CircleObjects());
        }
        public static void EnsureArchSlots(int count, bool elevation)
        {
            var m = StructuralModelStore.Instance.Model;
            if (elevation) Ensure(m.GraphicArchesE, count, GraphicViewSpace.Elevation, i => new ArchObjectsE());
            else Ensure(m.GraphicArches, count, GraphicViewSpace.Plan, i => new ArchObjects());
        }
        public static void EnsureEllipseSlots(int count, bool elevation)
        {
            var m = StructuralModelStore.Instance.Model;
            if (elevation) Ensure(m.GraphicEllipsesE, count, GraphicViewSpace.Elevation, i => new EllipseObjectsE());
            else Ensure(m.GraphicEllipses, count, GraphicViewSpace.Plan, i => new EllipseObjects());
        }
        public static void EnsureArchEllipseSlots(int count, bool elevation)
        {
            var m = StructuralModelStore.Instance.Model;
            if (elevation) Ensure(m.GraphicArchEllipsesE, count, GraphicViewSpace.Elevation, i => new ArchEllipseObjectsE());
            else Ensure(m.GraphicArchEllipses, count, GraphicViewSpace.Plan, i => new ArchEllipseObjects());
        }
        public static void EnsureTextSlots(int count, bool elevation)
        {
            var m = StructuralModelStore.Instance.Model;
            if (elevation) Ensure(m.GraphicTextsE, count, GraphicViewSpace.Elevation, i => new TextObjectsE());
            else Ensure(m.GraphicTexts, count, GraphicViewSpace.Plan, i => new TextObjects());
        }
        public static void EnsureDimensionSlots(int count, bool elevation)
        {
            var m = StructuralModelStore.Instance.Model;
            if (elevation) Ensure(m.GraphicDimensionsE, count, GraphicViewSpace.Elevation, i => new DimensionObjectsE());
            else Ensure(m.GraphicDimensions, count, GraphicViewSpace.Plan, i => new DimensionObjects());
        }
        public static void EnsureRegionSlots(int count, bool elevation)
        {
            var m = StructuralModelStore.Instance.Model;
            if (elevation) Ensure(m.GraphicRegionsE, count, GraphicViewSpace.Elevation, i => new RegionObjectsE());
            else Ensure(m.GraphicRegions, count, GraphicViewSpace.Plan, i => new RegionObjects());
        }
        public static void EnsurePolyLineSlots(int count, bool elevation)
        {
            // Polylines make the same plan or elevation choice, but they are created as the stored
            // type with a limit of 100000.
            Resize(elevation ? StructuralModelStore.Instance.Model.GraphicPolyLinesE
                             : StructuralModelStore.Instance.Model.GraphicPolyLines, count, elevation ? GraphicViewSpace.Elevation : GraphicViewSpace.Plan, 100000);
        }
        /// <summary>
        /// Blocks use only the plan collection and view space, and allow at most 10000 entries.
        /// </summary>
        public static void EnsureBlockSlots(int count)
        { Resize(StructuralModelStore.Instance.Model.GraphicBlocks, count, GraphicViewSpace.Plan, 10000); }
        /// <summary>
        /// Reinforcement lines carry no view space, so they use a separate Resize overload.
        /// </summary>
        public static void EnsureReinforcementLineSlots(int count)
        { Resize(StructuralModelStore.Instance.Model.ReinforcementLinesG, count, 100000); }
        private static void Ensure<T>(IndexedEntityCollection<T> items, int count, GraphicViewSpace view, Func<int, T> factory) where T : StructuralGraphicEntity
        {
            // Negative counts are treated as zero, which empties the collection.
            count = Math.Max(0, count);
            if (count > 100000) throw new ArgumentOutOfRangeException("count");
            while (items.Count > count) items.RemoveAt(items.Count);
            // The new index is read before Add, so appending to a collection of 2 builds and
            // stamps item 3. Index and ViewSpace are set here because the factories ignore their
            // argument.
            while (items.Count < count) { var item = factory(items.Count + 1); item.Index = items.Count + 1; item.ViewSpace = view; items.Add(item); }
        }
        /// <summary>
        /// Like Ensure, but builds T through its parameterless constructor and takes its limit per
        /// kind; for example, a count of 7 against 4 stored items appends slots 5, 6 and 7.
        /// </summary>
        private static void Resize<T>(IndexedEntityCollection<T> items, int count, GraphicViewSpace view, int max) where T : StructuralGraphicEntity, new()
        {
            count = Math.Max(0, count);
            if (count > max) throw new ArgumentOutOfRangeException("count");
            while (items.Count > count) items.RemoveAt(items.Count);
            while (items.Count < count) items.Add(i => new T { Index = i, ViewSpace = view });
        }
        private static void Resize(IndexedEntityCollection<StructuralReinforcementLineG> items, int count, int max)
        {
            count = Math.Max(0, count);
            if (count > max) throw new ArgumentOutOfRangeException("count");
            while (items.Count > count) items.RemoveAt(items.Count);
            while (items.Count < count) items.Add(i => new StructuralReinforcementLineG { Index = i });
        }
    }
}
