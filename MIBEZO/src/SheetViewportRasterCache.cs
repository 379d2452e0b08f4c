using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Text;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// Raster cache of the geometry layer of a sheet viewport. The geometry is drawn once into a
    /// bitmap sized to the viewport at the current pixels-per-mm and replayed as a single image on
    /// later paints while the viewport settings and the model stamp stay unchanged. 3D viewports,
    /// paper-stroke output and oversize rasters are never cached and draw as vector instead.
    /// </summary>
    public static class SheetViewportRasterCache
    {
        /// <summary>Safety cap on one viewport raster — above this, vector-draw directly.</summary>
        private const int MaxPixels = 6000000;

        private static readonly Dictionary<Guid, Entry> Map = new Dictionary<Guid, Entry>();

        private sealed class Entry
        {
            public Bitmap Bmp;
            public string Key;
        }

        /// <summary>
        /// While set, no cached image is drawn or created and callers draw the geometry directly.
        /// </summary>
        public static bool SuspendBlit;

        /// <summary>Drops every cached raster.</summary>
        public static void InvalidateAll()
        {
            foreach (KeyValuePair<Guid, Entry> kv in Map)
            {
                try { kv.Value?.Bmp?.Dispose(); }
                catch { }
            }
            // The map is cleared only after the loop, because a Dictionary cannot be changed while
            // it is being enumerated.
            Map.Clear();
        }

        /// <summary>One viewport's raster only (delete/disband) — others keep their cached image.</summary>
        public static void InvalidateViewport(Guid id)
        {
            if (id == Guid.Empty) return;
            if (!Map.TryGetValue(id, out Entry e)) return;
            // The entry is removed before disposal, so the map never holds a disposed bitmap even
            // if Dispose throws.
            Map.Remove(id);
            try { e?.Bmp?.Dispose(); }
            catch { }
        }

        /// <summary>
        /// Draw a viewport's geometry through a pixel-space canvas and blit it. Returns false when
        /// the viewport cannot be cached (oversize, 3D, suspended, or a drawing failure), so the
        /// caller draws on its own canvas instead.
        /// </summary>
        public static bool TryDraw(
            GdiSheetCanvas screen,
            SheetViewport vp,
            SheetViewGeom geom,
            double paperHeightMm,
            Action<ISheetCanvas, SheetViewport, SheetViewGeom> drawGeom)
        {
            if (screen == null || vp == null || geom == null || drawGeom == null) return false;
            if (SuspendBlit) return false;
            if (screen.PaperStroke) return false; // paste path: geometry exports as VECTOR paths, keep them lossless
            if (vp.Kind == SheetViewportKind.View3D) return false; // 3D views always draw live
            float ppm = screen.PixelsPerMm;
            // Below this ppm the raster would be too coarse to be useful, so it is drawn as
            // vector.
            if (ppm < 0.05f) return false;
            // Max(1) keeps a zero or tiny viewport at one pixel, so the Bitmap constructor gets a
            // valid size.
            int bw = Math.Max(1, (int)Math.Round(vp.PaperWidth * ppm));
            int bh = Math.Max(1, (int)Math.Round(vp.PaperHeight * ppm));
            // Each side is capped at 8000 px and the area at MaxPixels. 2000x3000 (exactly
            // 6,000,000) is cached, but 2500x2500 (6,250,000) is drawn as vector.
            if (bw > 8000 || bh > 8000 || (long)bw * bh > MaxPixels) return false;
            string key = BuildKey(vp, ppm, bw, bh);
            // A hit needs the exact key, compared ordinally. Any change to the settings, size, ppm
            // or stamp falls through to a fresh render.
            if (Map.TryGetValue(vp.Id, out Entry hit) && hit != null && hit.Bmp != null && string.Equals(hit.Key, key, StringComparison.Ordinal))
            {
                screen.Image(vp.PaperX, vp.PaperY, vp.PaperWidth, vp.PaperHeight, hit.Bmp);
                return true;
            }
            Bitmap bmp = null;
            try
            {
                bmp = new Bitmap(bw, bh, PixelFormat.Format32bppArgb);
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    // Start from transparent, so paper and content outside the drawn geometry show
                    // through the blit.
                    g.Clear(Color.Transparent);
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                    g.CompositingQuality = CompositingQuality.HighQuality;
                    g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
                    // Map the viewport rect onto the raster: screen(viewport.PaperX,PaperY) ->
                    // pixel (0,0), scaled by the same ppm so image edges are flush.
                    float ox = (float)(-vp.PaperX * ppm);
                    // The viewport's PaperY is measured from the paper's bottom edge, so the Y
                    // offset is taken from the top edge instead. For example, with paper height
                    // 297, PaperY 20, viewport height 100 and ppm 4, the top edge is 177 mm down,
                    // so oy = -708 px.
                    float oy = (float)(-((paperHeightMm - vp.PaperY - vp.PaperHeight)) * ppm);
                    GdiSheetCanvas cg = new GdiSheetCanvas(g, ox, oy, ppm, (float)paperHeightMm);
                    // Copying HairlineMode makes cached and live-drawn lines match in width.
                    cg.HairlineMode = screen.HairlineMode; // raster keeps the same thin-line contract as live paint
                    drawGeom(cg, vp, geom);
                }
                // The previous raster for this viewport is disposed before it is replaced, so a
                // settings change never leaks the old bitmap.
                if (Map.TryGetValue(vp.Id, out Entry old))
                {
                    try { old?.Bmp?.Dispose(); }
                    catch { }
                }
                Map[vp.Id] = new Entry { Bmp = bmp, Key = key };
                // Clearing the local stops the catch block from disposing a bitmap the map now
                // owns if Image throws.
                bmp = null; // owned by the map now
                screen.Image(vp.PaperX, vp.PaperY, vp.PaperWidth, vp.PaperHeight, Map[vp.Id].Bmp);
                return true;
            }
            catch
            {
                // On any failure the half-built bitmap is released and the caller falls back to
                // vector drawing. The map keeps whatever entry it had before.
                try { bmp?.Dispose(); }
                catch { }
                return false;
            }
        }

        private static string BuildKey(SheetViewport vp, float ppm, int w, int h)
        {
            StringBuilder sb = new StringBuilder(192);
            sb.Append(((int)vp.Kind).ToString()).Append('|');
            // The fixed decimal formats mean changes smaller than their precision give the same
            // key and reuse the old image.
            sb.Append(vp.ScaleDenominator.ToString("0.###")).Append('|');
            sb.Append(w).Append('x').Append(h).Append('|');
            sb.Append(ppm.ToString("0.####")).Append('|');
            sb.Append(vp.PaperWidth.ToString("0.##")).Append('x').Append(vp.PaperHeight.ToString("0.##")).Append('|');
            sb.Append(vp.StoryIndex).Append('|').Append(vp.ElevIndex).Append('|');
            sb.Append(vp.ElevGridLineId).Append('|').Append(vp.JaezIndex).Append('|');
            sb.Append(vp.OrbitYaw.ToString("0.###")).Append('|');
            sb.Append(vp.OrbitPitch.ToString("0.###")).Append('|');
            sb.Append(vp.ShowSolid ? '1' : '0');
            sb.Append(vp.ShowGraphics ? '1' : '0');
            sb.Append(vp.ShowStructural ? '1' : '0');
            sb.Append(vp.Monochrome ? '1' : '0');
            sb.Append(vp.ShowBeams ? '1' : '0');
            sb.Append(vp.ShowColumns ? '1' : '0');
            sb.Append(vp.ShowBraces ? '1' : '0');
            sb.Append(vp.ShowWalls ? '1' : '0');
            sb.Append(vp.ShowSlabs ? '1' : '0');
            sb.Append(vp.ShowFootings ? '1' : '0');
            sb.Append(vp.ShowGrids ? '1' : '0');
            sb.Append(vp.TransparentFill ? '1' : '0');
            sb.Append(vp.ThinLines ? '1' : '0');
            sb.Append(vp.BeamShowElevation ? '1' : '0');
            sb.Append(vp.BeamShowSections ? '1' : '0');
            sb.Append(vp.BeamShowBarSchedule ? '1' : '0');
            sb.Append(vp.BeamShowStirrupSchedule ? '1' : '0');
            sb.Append(vp.BeamShowTitleBlock ? '1' : '0');
            sb.Append(vp.BeamShowNotes ? '1' : '0');
            sb.Append(vp.BeamShowQuantities ? '1' : '0');
            sb.Append('|');
            AppendOffsets(sb, vp);
            // Any model edit / rescale bumps SheetViewGeomCache.CurrentStamp -> forced rebuild.
            sb.Append('|').Append(SheetViewGeomCache.CurrentStamp);
            return sb.ToString();
        }

        private static void AppendOffsets(StringBuilder sb, SheetViewport vp)
        {
            List<SheetBeamPartOffset> o = vp.BeamPartOffsets;
            // A null list and an empty list both give "0", so they share one key.
            if (o == null || o.Count == 0) { sb.Append('0'); return; }
            sb.Append(o.Count);
            for (int i = 0; i < o.Count; i++)
            {
                SheetBeamPartOffset x = o[i];
                sb.Append(';').Append((int)x.Part).Append(',').Append(x.Index).Append(',')
                  .Append(x.DxMm.ToString("0.##")).Append(',').Append(x.DyMm.ToString("0.##"));
            }
        }
    }

    /// <summary>
    /// Story-plan snapshots per (sheet viewport, story), taken from the live plan graphic set.
    /// </summary>
    public static class SheetViewportPlanSnap
    {
        private static readonly Dictionary<string, GraphicSet> Map = new Dictionary<string, GraphicSet>();

        private static string Key(Guid viewportId, int story)
        {
            // The "N" format gives 32 hex digits without hyphens, and the story suffix keeps one
            // entry per story for the same viewport.
            return viewportId.ToString("N") + ":" + story;
        }

        /// <summary>Stores a copy of the live plan set for one viewport and story.</summary>
        public static void RememberFromLive(Guid viewportId, int story)
        {
            // Stories are 1-based here; story 0 or below is never stored.
            if (viewportId == Guid.Empty || story < 1) return;
            try
            {
                GraphicSet live = GraphicDocument.CloneLivePlanSet();
                // A null clone leaves any earlier snapshot for this key in place.
                if (live != null) Map[Key(viewportId, story)] = live;
            }
            catch { }
        }

        /// <summary>Stores a copy of the current live plan set for every plan viewport showing this story.</summary>
        public static void CaptureAllForLiveStory(int story)
        {
            if (story < 1) return;
            try
            {
                System.Collections.Generic.List<DrawingSheet> sheets = DrawingSheetStore.Sheets;
                if (sheets == null || sheets.Count == 0) return;
                bool any = false;
                // This only checks whether any plan viewport shows the story. The scan stops at
                // the first match, so the live set is cloned only when it will be stored.
                for (int i = 0; i < sheets.Count && !any; i++)
                {
                    DrawingSheet sh = sheets[i];
                    if (sh?.Viewports == null) continue;
                    for (int v = 0; v < sh.Viewports.Count; v++)
                    {
                        SheetViewport vp = sh.Viewports[v];
                        if (vp != null && vp.Kind == SheetViewportKind.Plan && vp.StoryIndex == story) { any = true; break; }
                    }
                }
                if (!any) return;
                GraphicSet exact = GraphicDocument.CloneLivePlanSet();
                // An empty live set is not stored, so a good earlier snapshot survives a blank
                // live plan.
                if (exact == null || !exact.HasAny) return;
                for (int i = 0; i < sheets.Count; i++)
                {
                    DrawingSheet sh = sheets[i];
                    if (sh?.Viewports == null) continue;
                    for (int v = 0; v < sh.Viewports.Count; v++)
                    {
                        SheetViewport vp = sh.Viewports[v];
                        if (vp == null || vp.Id == Guid.Empty) continue;
                        if (vp.Kind != SheetViewportKind.Plan || vp.StoryIndex != story) continue;
                        // Every matching viewport gets the same GraphicSet instance, not a copy
                        // each.
                        Map[Key(vp.Id, story)] = exact;
                    }
                }
            }
            catch { }
        }

        public static void Remember(Guid viewportId, int story, GraphicSet set)
        {
            // A null set is ignored rather than stored, so it never overwrites an existing
            // snapshot.
            if (viewportId == Guid.Empty || story < 1 || set == null) return;
            Map[Key(viewportId, story)] = set;
        }

        public static bool TryGet(Guid viewportId, int story, out GraphicSet set)
        {
            set = null;
            if (viewportId == Guid.Empty || story < 1) return false;
            // A stored but empty set counts as a miss, so the caller rebuilds.
            return Map.TryGetValue(Key(viewportId, story), out set) && set != null && set.HasAny;
        }

        public static void Clear()
        {
            Map.Clear();
        }
    }
}
