/*
 * Keeps per-story plan snapshots and per-number elevation snapshots of the drawing entities in the
 * live StructuralModel, so one set of graphics can be swapped out and another swapped in. Capture
 * methods build a fresh GraphicSet, fill it with new entity objects whose fields are copied from
 * the live collections, and store it under its key, replacing any earlier set. Restore methods
 * clear the matching live collections, refill them with new clones of the stored entities, and
 * then empty that space's viewport caches. Because both directions create new entity objects, a
 * stored set and the live model hold different entity instances, so a set can be restored
 * repeatedly. The two static dictionaries are shared by all callers, and keys below 1 are ignored
 * by capture, restore, remove and the TryGet methods.
 */
using System.Collections.Generic;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    /// <summary>
    /// Kat (plan) ve görünüş (elevation) bazında grafik koleksiyonlarının kopyalarını tutar.
    /// <para>
    /// Belge değişiminde canlı koleksiyonlar bir <see cref="GraphicSet"/> içine derin kopya
    /// olarak kaydedilir; yeni belgenin seti ise canlı koleksiyonlara geri yüklenir.
    /// </para>
    /// </summary>
    public static class GraphicDocument
    {
        /// <summary>
        /// Plan snapshots keyed by story number. Capturing the same story again replaces its set
        /// instead of merging into it.
        /// </summary>
        private static readonly Dictionary<int, GraphicSet> PlanByStory = new Dictionary<int, GraphicSet>();
        /// <summary>
        /// Elevation snapshots keyed by elevation number. They hold no blocks, because only the
        /// plan path copies and restores blocks.
        /// </summary>
        private static readonly Dictionary<int, GraphicSet> ElevByN = new Dictionary<int, GraphicSet>();

        /// <summary>Tüm plan ve görünüş setlerini siler.</summary>
        public static void ClearAll()
        {
            PlanByStory.Clear();
            ElevByN.Clear();
        }

        /// <summary>
        /// Forgets all plan snapshots and keeps the elevation ones. Live plan collections are not
        /// changed.
        /// </summary>
        public static void ClearAllPlanStories()
        {
            PlanByStory.Clear();
        }

        public static void ClearAllElevs()
        {
            ElevByN.Clear();
        }

        /// <summary>
        /// Tests only whether the key exists. Unlike TryGetPlanSet it does not reject keys below 1
        /// or a stored null, so it can be true where TryGetPlanSet is false.
        /// </summary>
        public static bool HasPlanStory(int story)
        {
            return PlanByStory.ContainsKey(story);
        }

        /// <summary>
        /// Same key-only test as HasPlanStory, for elevations.
        /// </summary>
        public static bool HasElev(int elevN)
        {
            return ElevByN.ContainsKey(elevN);
        }

        /// <summary>
        /// Succeeds only for a story of 1 or more whose stored set is non-null. On failure the out
        /// value is null.
        /// </summary>
        public static bool TryGetPlanSet(int story, out GraphicSet set)
        {
            set = null;
            if (story < 1) return false;
            return PlanByStory.TryGetValue(story, out set) && set != null;
        }

        /// <summary>
        /// Elevation counterpart of TryGetPlanSet, with the same rules for keys below 1 and for
        /// null sets.
        /// </summary>
        public static bool TryGetElevSet(int elevN, out GraphicSet set)
        {
            set = null;
            if (elevN < 1) return false;
            return ElevByN.TryGetValue(elevN, out set) && set != null;
        }

        /// <summary>
        /// True only when a non-null set is stored and its HasAny is true. A story captured while
        /// empty therefore reports no content, even though HasPlanStory returns true for it.
        /// </summary>
        public static bool PlanStoryHasContent(int story)
        {
            GraphicSet gs;
            return PlanByStory.TryGetValue(story, out gs) && gs != null && gs.HasAny;
        }

        /// <summary>
        /// Same three-part test as PlanStoryHasContent, against the elevation store.
        /// </summary>
        public static bool ElevHasContent(int elevN)
        {
            GraphicSet gs;
            return ElevByN.TryGetValue(elevN, out gs) && gs != null && gs.HasAny;
        }

        /// <summary>
        /// These properties expose the dictionaries' live key collections, not copies. Capturing or
        /// removing while a caller enumerates them makes the enumeration throw
        /// InvalidOperationException, so copy the keys first if the loop changes the store.
        /// </summary>
        public static IEnumerable<int> PlanStoryKeys => PlanByStory.Keys;
        public static IEnumerable<int> ElevKeys => ElevByN.Keys;

        /// <summary>
        /// Canlı plan koleksiyonlarını <b>derin kopya</b> olarak kat setine kaydeder.
        /// </summary>
        public static void CapturePlanFromLive(int story)
        {
            // A story below 1 is ignored without any error.
            if (story < 1) return;
            GraphicSet set = new GraphicSet();
            CapturePlanInto(set);
            // The indexer replaces any earlier set for this story, and the old set is dropped.
            PlanByStory[story] = set;
        }

        /// <summary>Canlı plan koleksiyonlarının derin kopyasını döndürür; depoya kaydetmez.</summary>
        public static GraphicSet CloneLivePlanSet()
        {
            // Runs the same capture path as CapturePlanFromLive, including the polyline repair
            // step. That step may rebuild live polylines even though nothing is stored here.
            GraphicSet set = new GraphicSet();
            CapturePlanInto(set);
            return set;
        }

        /// <summary>
        /// Elevation counterpart of CapturePlanFromLive. CaptureElevInto fills no block list.
        /// </summary>
        public static void CaptureElevFromLive(int elevN)
        {
            if (elevN < 1) return;
            GraphicSet set = new GraphicSet();
            CaptureElevInto(set);
            ElevByN[elevN] = set;
        }

        /// <summary>Depodaki seti canlı koleksiyonlara geri yükler.</summary>
        public static bool TryRestorePlanToLive(int story)
        {
            GraphicSet set;
            // For a key below 1 or an absent key, the live model is left alone and false is
            // returned. A present key overwrites every live plan collection, even when the stored
            // lists are empty.
            if (story < 1 || !PlanByStory.TryGetValue(story, out set)) return false;
            RestorePlanFrom(set);
            return true;
        }

        public static bool TryRestoreElevToLive(int elevN)
        {
            GraphicSet set;
            // Elevation counterpart with the same rules. Live blocks are not touched.
            if (elevN < 1 || !ElevByN.TryGetValue(elevN, out set)) return false;
            RestoreElevFrom(set);
            return true;
        }

        public static void RemovePlanStory(int story)
        {
            // Keys of 0 or less are skipped before the lookup, and removing an absent story is a
            // no-op.
            if (story > 0) PlanByStory.Remove(story);
        }

        public static void RemoveElev(int elevN)
        {
            // Same guard as RemovePlanStory, for elevation numbers.
            if (elevN > 0) ElevByN.Remove(elevN);
        }

        // ============================================================
        // CAPTURE (live -> set) ve RESTORE (set -> live)
        // ============================================================

        private static void CapturePlanInto(GraphicSet set)
        {
            // Polylines with fewer than two vertices are rebuilt before anything is copied. Any
            // exception from that rebuild is swallowed, so the capture still goes ahead with the
            // polylines as they are.
            try { EnsureIncompletePolyVertices(elevation: false); } catch { }
            // Each Copy helper clears its target list before filling it. Reusing a set therefore
            // replaces its contents instead of appending duplicates.
            StructuralModel m = StructuralModelStore.Instance.Model;
            CopyLines(m.GraphicLines, set.Lines, plan: true);
            CopyCircles(m.GraphicCircles, set.Circles, plan: true);
            CopyArches(m.GraphicArches, set.Arches, plan: true);
            CopyEllipses(m.GraphicEllipses, set.Ellipses, plan: true);
            CopyArchEllipses(m.GraphicArchEllipses, set.ArchEllipses, plan: true);
            CopyTexts(m.GraphicTexts, set.Texts, plan: true);
            CopyDimensions(m.GraphicDimensions, set.Dimensions, plan: true);
            CopyRegions(m.GraphicRegions, set.Regions, plan: true);
            // Polylines and blocks take no plan flag: both spaces use the same
            // StructuralGraphicPolyLine class, and blocks are copied on the plan side only.
            CopyPolyLines(m.GraphicPolyLines, set.PolyLines);
            CopyBlocks(m.GraphicBlocks, set.Blocks);
        }

        private static void CaptureElevInto(GraphicSet set)
        {
            // Same repair-then-copy order as the plan capture, applied to the elevation polylines.
            try { EnsureIncompletePolyVertices(elevation: true); } catch { }
            StructuralModel m = StructuralModelStore.Instance.Model;
            CopyLines(m.GraphicLinesE, set.Lines, plan: false);
            CopyCircles(m.GraphicCirclesE, set.Circles, plan: false);
            CopyArches(m.GraphicArchesE, set.Arches, plan: false);
            CopyEllipses(m.GraphicEllipsesE, set.Ellipses, plan: false);
            CopyArchEllipses(m.GraphicArchEllipsesE, set.ArchEllipses, plan: false);
            CopyTexts(m.GraphicTextsE, set.Texts, plan: false);
            CopyDimensions(m.GraphicDimensionsE, set.Dimensions, plan: false);
            CopyRegions(m.GraphicRegionsE, set.Regions, plan: false);
            // No block collection is copied for elevations.
            CopyPolyLines(m.GraphicPolyLinesE, set.PolyLines);
        }

        /// <summary>Plan veya görünüş polyline koleksiyonunda <c>VertexCount &lt; 2</c> olan
        /// bir polyline varsa, tüm polyline'ları üyelerinden yeniden oluşturur.</summary>
        private static void EnsureIncompletePolyVertices(bool elevation)
        {
            // Picks the elevation or the plan polyline collection. IndexedEntityCollection is read
            // with indices 1 to Count here.
            IndexedEntityCollection<StructuralGraphicPolyLine> coll =
                elevation ? StructuralModelStore.Instance.Model.GraphicPolyLinesE
                          : StructuralModelStore.Instance.Model.GraphicPolyLines;
            if (coll == null || coll.Count < 1) return;
            bool any = false;
            // Stops at the first non-null polyline with VertexCount below 2. Null entries are
            // skipped rather than counted as incomplete.
            for (int i = 1; i <= coll.Count; i++)
            {
                StructuralGraphicPolyLine pl = coll[i];
                if (pl != null && pl.VertexCount < 2) { any = true; break; }
            }
            // One incomplete polyline is enough to rebuild every polyline in that space from its
            // members. Example: vertex counts 3, 1 and 5 stop the loop at the second entry and
            // trigger a full rebuild, while 3, 2 and 5 rebuild nothing.
            if (any) GraphicPolyLineGeom.RebuildAllFromMembers(elevation);
        }

        private static void RestorePlanFrom(GraphicSet set)
        {
            // Every live plan collection, blocks included, is cleared and refilled in this fixed
            // order. The factories create the same plan-side classes that CopyLines and its
            // siblings use with plan set to true.
            StructuralModel m = StructuralModelStore.Instance.Model;
            // These factory lambdas ignore their index argument; ReplaceCollection sets Index
            // itself.
            ReplaceCollection(m.GraphicLines, set.Lines, GraphicViewSpace.Plan, i => new LineObjects());
            ReplaceCollection(m.GraphicCircles, set.Circles, GraphicViewSpace.Plan, i => new CircleObjects());
            ReplaceCollection(m.GraphicArches, set.Arches, GraphicViewSpace.Plan, i => new ArchObjects());
            ReplaceCollection(m.GraphicEllipses, set.Ellipses, GraphicViewSpace.Plan, i => new EllipseObjects());
            ReplaceCollection(m.GraphicArchEllipses, set.ArchEllipses, GraphicViewSpace.Plan, i => new ArchEllipseObjects());
            ReplaceCollection(m.GraphicTexts, set.Texts, GraphicViewSpace.Plan, i => new TextObjects());
            ReplaceCollection(m.GraphicDimensions, set.Dimensions, GraphicViewSpace.Plan, i => new DimensionObjects());
            ReplaceCollection(m.GraphicRegions, set.Regions, GraphicViewSpace.Plan, i => new RegionObjects());
            ReplaceCollection(m.GraphicPolyLines, set.PolyLines, GraphicViewSpace.Plan, i => new StructuralGraphicPolyLine());
            ReplaceCollection(m.GraphicBlocks, set.Blocks, GraphicViewSpace.Plan, i => new StructuralGraphicBlock());
            // The caches are emptied only after all collections are replaced, so no cache entry
            // outlives the discarded entities. Polylines and blocks have no cache cleared here.
            ClearPlanViewportCaches();
        }

        private static void RestoreElevFrom(GraphicSet set)
        {
            // Same sequence for elevations with the E-suffixed classes. There is no block step, so
            // live elevation-side blocks are not touched.
            StructuralModel m = StructuralModelStore.Instance.Model;
            ReplaceCollection(m.GraphicLinesE, set.Lines, GraphicViewSpace.Elevation, i => new LineObjectsE());
            ReplaceCollection(m.GraphicCirclesE, set.Circles, GraphicViewSpace.Elevation, i => new CircleObjectsE());
            ReplaceCollection(m.GraphicArchesE, set.Arches, GraphicViewSpace.Elevation, i => new ArchObjectsE());
            ReplaceCollection(m.GraphicEllipsesE, set.Ellipses, GraphicViewSpace.Elevation, i => new EllipseObjectsE());
            ReplaceCollection(m.GraphicArchEllipsesE, set.ArchEllipses, GraphicViewSpace.Elevation, i => new ArchEllipseObjectsE());
            ReplaceCollection(m.GraphicTextsE, set.Texts, GraphicViewSpace.Elevation, i => new TextObjectsE());
            ReplaceCollection(m.GraphicDimensionsE, set.Dimensions, GraphicViewSpace.Elevation, i => new DimensionObjectsE());
            ReplaceCollection(m.GraphicRegionsE, set.Regions, GraphicViewSpace.Elevation, i => new RegionObjectsE());
            ReplaceCollection(m.GraphicPolyLinesE, set.PolyLines, GraphicViewSpace.Elevation, i => new StructuralGraphicPolyLine());
            ClearElevViewportCaches();
        }

        private static void ClearPlanViewportCaches()
        {
            // Clears the eight per-shape cache lists one by one. A new shape kind with its own
            // cache list would need a line here to be cleared on restore.
            PlanViewportCache.Lines.Clear();
            PlanViewportCache.Circles.Clear();
            PlanViewportCache.Arches.Clear();
            PlanViewportCache.Ellipses.Clear();
            PlanViewportCache.ArchEllipses.Clear();
            PlanViewportCache.Texts.Clear();
            PlanViewportCache.Dimensions.Clear();
            PlanViewportCache.Regions.Clear();
        }

        private static void ClearElevViewportCaches()
        {
            // Elevation counterpart of ClearPlanViewportCaches, covering the same eight shape
            // kinds.
            ElevViewportCache.Lines.Clear();
            ElevViewportCache.Circles.Clear();
            ElevViewportCache.Arches.Clear();
            ElevViewportCache.Ellipses.Clear();
            ElevViewportCache.ArchEllipses.Clear();
            ElevViewportCache.Texts.Clear();
            ElevViewportCache.Dimensions.Clear();
            ElevViewportCache.Regions.Clear();
        }

        /// <summary>
        /// Makes dest match src in order, with list position i becoming Index i + 1. Three stored
        /// items come back as indices 1, 2 and 3, whatever Index values they held in the set.
        /// </summary>
        private static void ReplaceCollection<T>(IndexedEntityCollection<T> dest, List<T> src, GraphicViewSpace space, System.Func<int, T> factory) where T : class, IStructuralEntity
        {
            // The live collection is emptied before any clone is made. An exception part-way
            // through leaves it holding only the items added so far.
            dest.Clear();
            for (int i = 0; i < src.Count; i++)
            {
                // A fresh factory object receives the stored fields, so the set's own object is
                // never placed in the live model.
                T cloned = CloneEntity(src[i], factory(i + 1));
                // ViewSpace is forced to the target space after the field copy, overriding the
                // value CopyPolyLineFields copied for polylines.
                if (cloned is StructuralGraphicEntity gge) gge.ViewSpace = space;
                // Index is assigned here because none of the field-copy helpers set it.
                cloned.Index = i + 1;
                dest.Add(cloned);
            }
        }

        /// <summary>Tip bazlı cast: src ve dest ayni tipte olmali (factory garantisi).</summary>
        private static T CloneEntity<T>(T src, T dest) where T : class
        {
            // Dispatches on the runtime types of both arguments and copies fields for the first
            // matching pair. If the pair matches no listed type, nothing is copied and the blank
            // dest from the factory is returned as is.
            if (src is StructuralGraphicLine sl && dest is StructuralGraphicLine dl) { CopyLineFields(sl, dl); return dest; }
            if (src is StructuralGraphicCircle sc && dest is StructuralGraphicCircle dc) { CopyCircleFields(sc, dc); return dest; }
            if (src is StructuralGraphicArch sa && dest is StructuralGraphicArch da) { CopyArchFields(sa, da); return dest; }
            if (src is StructuralGraphicEllipse se && dest is StructuralGraphicEllipse de) { CopyEllipseFields(se, de); return dest; }
            if (src is StructuralGraphicArchEllipse sae && dest is StructuralGraphicArchEllipse dae) { CopyArchEllipseFields(sae, dae); return dest; }
            if (src is StructuralGraphicText st && dest is StructuralGraphicText dtext) { CopyTextFields(st, dtext); return dest; }
            if (src is StructuralGraphicDimension sd && dest is StructuralGraphicDimension ddim) { CopyDimensionFields(sd, ddim); return dest; }
            if (src is StructuralGraphicRegion srg && dest is StructuralGraphicRegion drg) { CopyRegionFields(srg, drg); return dest; }
            if (src is StructuralGraphicPolyLine spl && dest is StructuralGraphicPolyLine dpl) { CopyPolyLineFields(spl, dpl); return dest; }
            // Blocks get only selection, layer and elevation here. Unlike most shapes, their
            // selection is kept rather than reset to 0.
            if (src is StructuralGraphicBlock sb && dest is StructuralGraphicBlock db)
            {
                db.Selected = sb.Selected;
                db.InLayer = sb.InLayer;
                db.AtElevation = sb.AtElevation;
                return dest;
            }
            return dest;
        }

        // ============================================================
        // PER-ENTITY COPY HELPERS
        // ============================================================

        private static void CopyLines(IndexedEntityCollection<StructuralGraphicLine> src, List<StructuralGraphicLine> dest, bool plan)
        {
            // Clearing first makes the set hold exactly the live lines. Live item i, read 1-based,
            // lands at list position i - 1 with Index i.
            dest.Clear();
            for (int i = 1; i <= src.Count; i++)
            {
                // The plan flag chooses LineObjects or LineObjectsE, matching the factory
                // RestorePlanFrom or RestoreElevFrom uses when this list comes back.
                StructuralGraphicLine d = plan ? new LineObjects() : new LineObjectsE();
                var s = src[i];
                CopyLineFields(s, d);
                d.Index = i;
                dest.Add(d);
            }
        }

        private static void CopyCircles(IndexedEntityCollection<StructuralGraphicCircle> src, List<StructuralGraphicCircle> dest, bool plan)
        {
            // Same clear, create, copy and set-Index pattern as CopyLines, with the plan flag
            // choosing CircleObjects or CircleObjectsE.
            dest.Clear();
            for (int i = 1; i <= src.Count; i++)
            {
                StructuralGraphicCircle d = plan ? new CircleObjects() : new CircleObjectsE();
                var s = src[i];
                CopyCircleFields(s, d);
                d.Index = i;
                dest.Add(d);
            }
        }

        private static void CopyArches(IndexedEntityCollection<StructuralGraphicArch> src, List<StructuralGraphicArch> dest, bool plan)
        {
            dest.Clear();
            for (int i = 1; i <= src.Count; i++)
            {
                // The concrete class again follows the plan flag, so a plan capture restored
                // through the elevation path would still be rebuilt as ArchObjectsE by that path's
                // factory.
                StructuralGraphicArch d = plan ? new ArchObjects() : new ArchObjectsE();
                var s = src[i];
                CopyArchFields(s, d);
                d.Index = i;
                dest.Add(d);
            }
        }

        private static void CopyEllipses(IndexedEntityCollection<StructuralGraphicEllipse> src, List<StructuralGraphicEllipse> dest, bool plan)
        {
            dest.Clear();
            for (int i = 1; i <= src.Count; i++)
            {
                StructuralGraphicEllipse d = plan ? new EllipseObjects() : new EllipseObjectsE();
                var s = src[i];
                CopyEllipseFields(s, d);
                d.Index = i;
                dest.Add(d);
            }
        }

        private static void CopyArchEllipses(IndexedEntityCollection<StructuralGraphicArchEllipse> src, List<StructuralGraphicArchEllipse> dest, bool plan)
        {
            dest.Clear();
            for (int i = 1; i <= src.Count; i++)
            {
                StructuralGraphicArchEllipse d = plan ? new ArchEllipseObjects() : new ArchEllipseObjectsE();
                var s = src[i];
                CopyArchEllipseFields(s, d);
                d.Index = i;
                dest.Add(d);
            }
        }

        private static void CopyTexts(IndexedEntityCollection<StructuralGraphicText> src, List<StructuralGraphicText> dest, bool plan)
        {
            dest.Clear();
            for (int i = 1; i <= src.Count; i++)
            {
                StructuralGraphicText d = plan ? new TextObjects() : new TextObjectsE();
                var s = src[i];
                CopyTextFields(s, d);
                d.Index = i;
                dest.Add(d);
            }
        }

        private static void CopyDimensions(IndexedEntityCollection<StructuralGraphicDimension> src, List<StructuralGraphicDimension> dest, bool plan)
        {
            dest.Clear();
            for (int i = 1; i <= src.Count; i++)
            {
                StructuralGraphicDimension d = plan ? new DimensionObjects() : new DimensionObjectsE();
                var s = src[i];
                CopyDimensionFields(s, d);
                d.Index = i;
                dest.Add(d);
            }
        }

        private static void CopyRegions(IndexedEntityCollection<StructuralGraphicRegion> src, List<StructuralGraphicRegion> dest, bool plan)
        {
            dest.Clear();
            for (int i = 1; i <= src.Count; i++)
            {
                StructuralGraphicRegion d = plan ? new RegionObjects() : new RegionObjectsE();
                var s = src[i];
                CopyRegionFields(s, d);
                d.Index = i;
                dest.Add(d);
            }
        }

        private static void CopyPolyLines(IndexedEntityCollection<StructuralGraphicPolyLine> src, List<StructuralGraphicPolyLine> dest)
        {
            dest.Clear();
            for (int i = 1; i <= src.Count; i++)
            {
                var s = src[i];
                // Index is set in the initializer, and CopyPolyLineFields leaves it alone. There
                // is no plan flag; ViewSpace is carried over from the source instead.
                var d = new StructuralGraphicPolyLine { Index = i };
                CopyPolyLineFields(s, d);
                dest.Add(d);
            }
        }

        /// <summary>PolyLine'ı tam kopyalar: köşe dizileri (X, Y, Z, Bulge) de derin kopyalanır.</summary>
        private static void CopyPolyLineFields(StructuralGraphicPolyLine s, StructuralGraphicPolyLine d)
        {
            // A null on either side copies nothing and leaves d with its defaults. Selection is
            // kept for polylines, whereas the line, circle and other shape copiers reset it to 0.
            if (s == null || d == null) return;
            // Scalar
            d.Selected = s.Selected;
            d.InLayer = s.InLayer;
            d.IsClosed = s.IsClosed;
            d.ContourElevation = s.ContourElevation;
            d.AtElevation = s.AtElevation;
            d.ViewSpace = s.ViewSpace;
            // VertexCount is copied first and is reset to 0 below when the coordinate arrays are
            // missing.
            d.VertexCount = s.VertexCount;
            // Vertex data is copied only for a positive count with both X and Y arrays present.
            // Otherwise d ends with null arrays and a count of 0, even if the source reported
            // vertices.
            if (s.VertexCount > 0 && s.VertexX != null && s.VertexY != null)
            {
                int n = s.VertexCount;
                // Fresh arrays sized to VertexCount are allocated, so d does not share these
                // arrays with s.
                d.VertexX = new double[n];
                d.VertexY = new double[n];
                d.VertexZ = new double[n];
                d.Bulge = new double[n];
                // Copying Min(n, length) tolerates source arrays shorter than the count. With
                // VertexCount 4 and a 3-element VertexX, d.VertexX becomes x0, x1, x2, 0, and
                // source elements past the count are dropped.
                System.Array.Copy(s.VertexX, d.VertexX, System.Math.Min(n, s.VertexX.Length));
                System.Array.Copy(s.VertexY, d.VertexY, System.Math.Min(n, s.VertexY.Length));
                // A missing Z or Bulge array leaves the new array filled with zeros rather than
                // null.
                if (s.VertexZ != null) System.Array.Copy(s.VertexZ, d.VertexZ, System.Math.Min(n, s.VertexZ.Length));
                if (s.Bulge != null) System.Array.Copy(s.Bulge, d.Bulge, System.Math.Min(n, s.Bulge.Length));
            }
            else
            {
                d.VertexX = null; d.VertexY = null; d.VertexZ = null; d.Bulge = null;
                d.VertexCount = 0;
            }
        }

        private static void CopyBlocks(IndexedEntityCollection<StructuralGraphicBlock> src, List<StructuralGraphicBlock> dest)
        {
            // A block is captured through only Index, Selected, InLayer, AtElevation and
            // ViewSpace. Nothing else a block holds is part of the snapshot.
            dest.Clear();
            for (int i = 1; i <= src.Count; i++)
            {
                var s = src[i];
                dest.Add(new StructuralGraphicBlock
                {
                    Index = i,
                    Selected = s.Selected,
                    InLayer = s.InLayer,
                    AtElevation = s.AtElevation,
                    ViewSpace = s.ViewSpace,
                });
            }
        }

        private static void CopyLineFields(StructuralGraphicLine s, StructuralGraphicLine d)
        {
            // Only the fields listed here survive a capture and restore. A field added to the line
            // class is lost on a document switch unless it is copied here too.
            d.X1Real = s.X1Real; d.Y1Real = s.Y1Real; d.Z1Real = s.Z1Real;
            d.X2Real = s.X2Real; d.Y2Real = s.Y2Real; d.Z2Real = s.Z2Real;
            d.AnyPoint = s.AnyPoint;
            d.InPolyLine = s.InPolyLine; d.InClosedPolyLine = s.InClosedPolyLine; d.InBlock = s.InBlock;
            d.Selected = 0; // Belge değişiminde seçimi sıfırla
            d.Width = s.Width; d.Style = s.Style; d.InLayer = s.InLayer; d.Visible = s.Visible;
            d.HasArrow1 = s.HasArrow1; d.HasArrow2 = s.HasArrow2; d.InReinforcementLine = s.InReinforcementLine;
            d.Color = s.Color;
            d.AtElevation = s.AtElevation;
        }

        private static void CopyCircleFields(StructuralGraphicCircle s, StructuralGraphicCircle d)
        {
            d.XReal = s.XReal; d.YReal = s.YReal; d.ZReal = s.ZReal; d.Diameter = s.Diameter;
            // The subdivision arrays are copied into the arrays the new object already has,
            // without reallocating. The guard tests the X arrays, and the Y and Z arrays are
            // copied under the same condition.
            if (s.X2dsubR != null && d.X2dsubR != null)
            {
                // Copying the smaller of the two lengths truncates a longer source. A shorter
                // source leaves the tail of d's array at whatever the new object started with.
                System.Array.Copy(s.X2dsubR, d.X2dsubR, System.Math.Min(s.X2dsubR.Length, d.X2dsubR.Length));
                System.Array.Copy(s.Y2dsubR, d.Y2dsubR, System.Math.Min(s.Y2dsubR.Length, d.Y2dsubR.Length));
                System.Array.Copy(s.Z2dsubR, d.Z2dsubR, System.Math.Min(s.Z2dsubR.Length, d.Z2dsubR.Length));
            }
            d.AnyPoint = s.AnyPoint; d.Selected = 0; d.Width = s.Width; d.Style = s.Style;
            d.InLayer = s.InLayer; d.Visible = s.Visible; d.InBlock = s.InBlock; d.Color = s.Color;
            d.AtElevation = s.AtElevation;
        }

        private static void CopyArchFields(StructuralGraphicArch s, StructuralGraphicArch d)
        {
            // Centre, diameter and both angles are copied as stored, with no conversion or
            // normalization.
            d.XReal = s.XReal; d.YReal = s.YReal; d.ZReal = s.ZReal;
            d.Diameter = s.Diameter; d.Angle1 = s.Angle1; d.Angle2 = s.Angle2;
            d.Selected = 0; d.Width = s.Width; d.Style = s.Style; d.InLayer = s.InLayer; d.Visible = s.Visible;
            d.InBlock = s.InBlock; d.AnyPoint = s.AnyPoint; d.HasArrow1 = s.HasArrow1; d.HasArrow2 = s.HasArrow2;
            d.InPolyLine = s.InPolyLine; d.InReinforcementLine = s.InReinforcementLine; d.Color = s.Color;
            d.AtElevation = s.AtElevation;
        }

        private static void CopyEllipseFields(StructuralGraphicEllipse s, StructuralGraphicEllipse d)
        {
            d.XReal = s.XReal; d.YReal = s.YReal; d.ZReal = s.ZReal;
            d.Diameter1 = s.Diameter1; d.Diameter2 = s.Diameter2; d.RotatedAngle = s.RotatedAngle;
            d.Selected = 0; d.Width = s.Width; d.Style = s.Style; d.InLayer = s.InLayer; d.Visible = s.Visible;
            d.InBlock = s.InBlock; d.AnyPoint = s.AnyPoint; d.Color = s.Color;
            d.AtElevation = s.AtElevation;
        }

        private static void CopyArchEllipseFields(StructuralGraphicArchEllipse s, StructuralGraphicArchEllipse d)
        {
            d.XReal = s.XReal; d.YReal = s.YReal; d.ZReal = s.ZReal;
            d.Diameter1 = s.Diameter1; d.Diameter2 = s.Diameter2;
            d.Angle1 = s.Angle1; d.Angle2 = s.Angle2; d.RotatedAngle = s.RotatedAngle;
            // Both end points are copied along with the angles, so neither is recomputed from the
            // other.
            d.Point1XReal = s.Point1XReal; d.Point1YReal = s.Point1YReal; d.Point1ZReal = s.Point1ZReal;
            d.Point2XReal = s.Point2XReal; d.Point2YReal = s.Point2YReal; d.Point2ZReal = s.Point2ZReal;
            d.Selected = 0; d.Width = s.Width; d.Style = s.Style; d.InLayer = s.InLayer; d.Visible = s.Visible;
            d.InBlock = s.InBlock; d.AnyPoint = s.AnyPoint; d.Color = s.Color;
            d.AtElevation = s.AtElevation;
        }

        private static void CopyTextFields(StructuralGraphicText s, StructuralGraphicText d)
        {
            // Text value, font and size fields come across unchanged; only selection is reset.
            d.XReal = s.XReal; d.YReal = s.YReal; d.ZReal = s.ZReal; d.Size = s.Size;
            d.RotatedAngle = s.RotatedAngle; d.Val = s.Val; d.Color = s.Color; d.FontName = s.FontName;
            d.Selected = 0; d.InLayer = s.InLayer; d.Width = s.Width; d.WidthHeight = s.WidthHeight; d.Height = s.Height;
            d.InBlock = s.InBlock; d.Style = s.Style; d.Visible = s.Visible;
            d.AtElevation = s.AtElevation;
        }

        private static void CopyDimensionFields(StructuralGraphicDimension s, StructuralGraphicDimension d)
        {
            // The coordinate arrays go through CopyArr, so they fill the arrays d already owns. If
            // the new object has null or shorter arrays, fewer values are kept.
            d.LineNumber = s.LineNumber;
            CopyArr(s.X1Real, d.X1Real); CopyArr(s.Y1Real, d.Y1Real); CopyArr(s.Z1Real, d.Z1Real);
            CopyArr(s.X2Real, d.X2Real); CopyArr(s.Y2Real, d.Y2Real); CopyArr(s.Z2Real, d.Z2Real);
            d.TextXReal = s.TextXReal; d.TextYReal = s.TextYReal; d.TextZReal = s.TextZReal;
            d.TextSize = s.TextSize; d.Position = s.Position; d.Val = s.Val;
            d.Selected = 0; d.Visible = s.Visible; d.AnyPoint = s.AnyPoint;
            d.InLayer = s.InLayer; d.InBlock = s.InBlock; d.Type = s.Type; d.Color = s.Color;
            d.AtElevation = s.AtElevation;
        }

        private static void CopyRegionFields(StructuralGraphicRegion s, StructuralGraphicRegion d)
        {
            // Region coordinates also go through CopyArr into d's existing arrays. Both Selected
            // and SelectedforProp are cleared below, so a restored region starts with no selection
            // state.
            CopyArr(s.XReal, d.XReal); CopyArr(s.YReal, d.YReal); CopyArr(s.ZReal, d.ZReal);
            d.InLayer = s.InLayer; d.InBlock = s.InBlock; d.PointNumbers = s.PointNumbers;
            d.Transparency = s.Transparency; d.HatchType = s.HatchType; d.Type = s.Type;
            d.AnyPoint = s.AnyPoint; d.Selected = 0; d.Visible = s.Visible; d.SelectedforProp = 0;
            d.HatchName = s.HatchName;
            d.ForeColor = s.ForeColor;
            d.BackColor = s.BackColor;
            d.AtElevation = s.AtElevation;
        }

        private static void CopyArr(double[] src, double[] dest)
        {
            // Copies into an existing array without allocating. With a 5-element src and a
            // 3-element dest only the first 3 values are copied, and a null on either side copies
            // nothing.
            if (src == null || dest == null) return;
            System.Array.Copy(src, dest, System.Math.Min(src.Length, dest.Length));
        }
    }
}
