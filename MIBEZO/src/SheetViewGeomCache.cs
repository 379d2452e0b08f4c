/*
 * Caches collected sheet geometry per viewport id. An entry is reused only while the viewport's
 * input signature and a model stamp both match the values recorded when it was collected. The
 * stamp mixes an invalidation counter with the counts of the model's graphic collections and two
 * loaded scheme indices. InvalidateModel bumps the counter, clears this cache and related caches
 * and repaints sheet editors, while InvalidateViewport drops one entry.
 */
using System;
using System.Collections.Generic;
using MIBEZO.Core.Model;
using MIBEZO.Classes;

namespace MIBEZO
{
    public static class SheetViewGeomCache
    {
        /// <summary>
        /// Raised by InvalidateModel so the stamp changes even when no graphic count changes.
        /// </summary>
        private static int _bump;

        /// <summary>
        /// Keyed by viewport Id, so two viewports with identical settings still hold separate
        /// entries.
        /// </summary>
        private static readonly Dictionary<Guid, Entry> Map = new Dictionary<Guid, Entry>();

        /// <summary>
        /// Records the signature and stamp in force when the geometry was collected.
        /// </summary>
        private sealed class Entry
        {
            public SheetViewGeom Geom;
            public string Key;
            public int Stamp;
        }

        /// <summary>Current model stamp; changes when model graphics or the invalidation count change.</summary>
        public static int CurrentStamp => ReadModelStamp();

        /// <summary>
        /// Each downstream step sits in its own try, so a failure in one does not skip the rest.
        /// </summary>
        public static void InvalidateModel()
        {
            _bump++;
            Map.Clear();
            try {
                SheetViewportPlanSnap.Clear();
            } catch {
            }
            try {
                SheetViewportRasterCache.InvalidateAll();
            } catch {
            }
            try {
                NotifySheetEditorsRedraw();
            } catch {
            }
        }

        /// <summary>Repaint open and embedded sheet editors after geometry/stamps change.</summary>
        private static void NotifySheetEditorsRedraw()
        {
            try {
                foreach (System.Windows.Forms.Form f in System.Windows.Forms.Application.OpenForms) {
                    var frm = f as SheetEditorForm;
                    if (frm != null && !frm.IsDisposed) frm.InvalidateCanvas();
                }
            } catch {
            }
            try {
                MainForm mf = MainForm.TryGetMainForm();
                if (mf == null) return;
                Classes.ViewHosting.ViewSplitHost host = mf.DocumentSplitHost;
                if (host == null) return;
                foreach (var vp in host.AllViewports()) {
                    var frm = vp != null ? vp.EmbeddedSheetEditor : null;
                    if (frm != null && !frm.IsDisposed) frm.InvalidateCanvas();
                }
            } catch {
            }
        }

        /// <summary>
        /// Guid.Empty is ignored. Removing an id that is not present is harmless for
        /// Dictionary.Remove.
        /// </summary>
        public static void InvalidateViewport(Guid id)
        {
            if (id == Guid.Empty) return;
            Map.Remove(id);
            try {
                SheetViewportRasterCache.InvalidateViewport(id);
            } catch {
            }
        }

        /// <summary>
        /// Unlike InvalidateModel, this does not change the stamp, clear plan snaps or repaint
        /// editors.
        /// </summary>
        public static void Clear()
        {
            Map.Clear();
            try {
                SheetViewportRasterCache.InvalidateAll();
            } catch {
            }
        }

        /// <summary>Collect (or reuse) geometry for one viewport. Returns an empty builder in layout mode.</summary>
        public static SheetViewGeom GetOrCollect(SheetViewport vp)
        {
            // A null viewport gets a fresh empty geometry that is not cached.
            if (vp == null) return new SheetViewGeom();
            string key = Signature(vp);
            int stamp = ReadModelStamp();
            Entry e;
            if (Map.TryGetValue(vp.Id, out e) &&
                e != null && e.Geom != null &&
                e.Stamp == stamp &&
                string.Equals(e.Key, key, StringComparison.Ordinal))
                return e.Geom;

            // On a miss, the geometry is collected again and replaces any stale entry under the
            // same id.
            var g = SheetViewGeometry.Collect(vp);
            Map[vp.Id] = new Entry { Geom = g, Key = key, Stamp = stamp };
            return g;
        }

        /// <summary>
        /// Position, scale and title are not part of the key, so moving or rescaling a viewport
        /// reuses its geometry. Orbit angles are rounded to three decimals, so yaw values 10.0001
        /// and 10.0002 both give "10".
        /// </summary>
        private static string Signature(SheetViewport vp)
        {
            // Include every viewport input that can change collected geometry.
            return ((int)vp.Kind).ToString() + "|" +
                   vp.StoryIndex.ToString() + "|" +
                   vp.ElevIndex.ToString() + "|" +
                   vp.ElevGridLineId + "|" +
                   vp.JaezIndex.ToString() + "|" +
                   vp.OrbitYaw.ToString("0.###") + "|" + vp.OrbitPitch.ToString("0.###") + "|" +
                   (vp.ShowSolid ? "1" : "0") +
                   (vp.ShowGraphics ? "1" : "0") +
                   (vp.ShowStructural ? "1" : "0") +
                   (vp.ShowBeams ? "1" : "0") +
                   (vp.ShowColumns ? "1" : "0") +
                   (vp.ShowBraces ? "1" : "0") +
                   (vp.ShowWalls ? "1" : "0") +
                   (vp.ShowSlabs ? "1" : "0") +
                   (vp.ShowFootings ? "1" : "0") +
                   (vp.ShowGrids ? "1" : "0") +
                   (vp.BeamShowElevation ? "1" : "0") +
                   (vp.BeamShowSections ? "1" : "0") +
                   (vp.BeamShowBarSchedule ? "1" : "0") +
                   (vp.BeamShowStirrupSchedule ? "1" : "0") +
                   (vp.BeamShowTitleBlock ? "1" : "0") +
                   (vp.BeamShowNotes ? "1" : "0") +
                   (vp.BeamShowQuantities ? "1" : "0");
        }

        /// <summary>
        /// Only collection sizes are mixed in. An edit that keeps every count the same leaves the
        /// stamp unchanged unless InvalidateModel is called. If reading the model throws, the stamp
        /// keeps the part already mixed.
        /// </summary>
        private static int ReadModelStamp()
        {
            int h = _bump;
            try {
                var m = StructuralModelStore.Instance.Model;
                if (m != null) {
                    h = Mix(h, m.GraphicLines.Count);
                    h = Mix(h, m.GraphicCircles.Count);
                    h = Mix(h, m.GraphicArches.Count);
                    h = Mix(h, m.GraphicEllipses.Count);
                    h = Mix(h, m.GraphicArchEllipses.Count);
                    h = Mix(h, m.GraphicTexts.Count);
                    h = Mix(h, m.GraphicDimensions.Count);
                    h = Mix(h, m.GraphicRegions.Count);
                    h = Mix(h, m.GraphicPolyLines.Count);
                    h = Mix(h, m.GraphicLinesE.Count);
                    h = Mix(h, m.GraphicCirclesE.Count);
                    h = Mix(h, m.GraphicArchesE.Count);
                    h = Mix(h, m.GraphicEllipsesE.Count);
                    h = Mix(h, m.GraphicArchEllipsesE.Count);
                    h = Mix(h, m.GraphicTextsE.Count);
                    h = Mix(h, m.GraphicDimensionsE.Count);
                    h = Mix(h, m.GraphicRegionsE.Count);
                    h = Mix(h, m.GraphicPolyLinesE.Count);
                }
            } catch {
            }
            // The scheme indices are read in a separate try, so they still count when the model
            // read fails.
            try {
                h = Mix(h, ForSchemes.LoadedPlanArchStory);
                h = Mix(h, ForSchemes.LoadedElevArchN);
            } catch {
            }
            return h;
        }

        /// <summary>
        /// Overflow wraps silently. For example, Mix(0, 3) is 3 and Mix(3, 2) is 3 × 397 + 2 =
        /// 1193.
        /// </summary>
        private static int Mix(int h, int v) { unchecked { return h * 397 + v; } }
    }
}
