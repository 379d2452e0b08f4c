/*
 * Collects the colors, pens, brushes, Graphics quality settings and level-of-detail thresholds for
 * the plan and elevation GDI+ canvases. BeginFrame runs PlanDisplayStyle's frame step and measures
 * the screen DPI once. The resulting DpiScale then feeds grip size, selection pen widths,
 * line-width clamping and stair-tread visibility. Configure switches a Graphics between
 * anti-aliased high-quality and fast settings based on the Myglobals anti-alias option and the
 * panel's motion flag. The Shared* properties and the Create*Brush methods return pens and brushes
 * cached in static fields and reused across frames, while the selection pens and pens of
 * non-default width are created fresh on each call.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;

namespace MIBEZO.Classes.PlanView
{
    /// <summary>
    /// Shared visual language for plan (2D GDI+) rendering. Colors mirror common
    /// structural modeling conventions and are intended as the single source of
    /// truth for future per-element overrides.
    /// </summary>
    public static class PlanVisualStyle
    {
        // --- Default colors -------------------------------------------------
        public static readonly Color ClearColor = Color.White;

        /// <summary>Beam / extruded beam centerline — blue solid, like ETABS beam layer.</summary>
        public static readonly Color BeamCenterline = Color.FromArgb(30, 90, 180);
        /// <summary>Brace centerline — dark orange, rarely visible in plan.</summary>
        public static readonly Color BraceCenterline = Color.FromArgb(160, 70, 20);
        /// <summary>Column / wall / joint circle outline.</summary>
        public static readonly Color ColumnOutline = Color.FromArgb(55, 55, 55);
        /// <summary>Extruded beam body fill — matches beam centerline blue (transparent, like slab fill).</summary>
        public static readonly Color BeamExtrudeFill = Color.FromArgb(55, 120, 170, 110);
        public static readonly Color BeamExtrudeEdge = Color.FromArgb(70, 70, 70);
        /// <summary>Extruded column body fill — transparent, like slab/beam plan fill.</summary>
        public static readonly Color ColumnExtrudeFill = Color.FromArgb(90, 110, 110, 110);
        public static readonly Color ColumnExtrudeEdge = Color.FromArgb(50, 50, 50);
        /// <summary>Blue hatch for extruded columns during vertical motion (matches beam centerline blue).</summary>
        public static readonly Color ColumnThroughHatch = Color.FromArgb(36, 92, 168);
        public static readonly Color ColumnThroughEdge = Color.FromArgb(24, 68, 138);
        /// <summary>Opaque back pass for CreateHatchBrush — matches canvas / beam extrude fill.</summary>
        public static readonly Color ColumnThroughBack = Color.FromArgb(214, 228, 242);
        /// <summary>Slab plan fill — soft gray, system standard.</summary>
        public static readonly Color SlabFill = Color.FromArgb(200, 200, 205);
        public static readonly Color SlabEdge = Color.FromArgb(70, 70, 75);
        /// <summary>Subtle hatch inside slab fill (diagonal) — reads as a floor plate.</summary>
        public static readonly Color SlabHatch = Color.FromArgb(110, 110, 115);
        /// <summary>Combined footing fill — muted brown, belongs to the structural plan.</summary>
        public static readonly Color FootingFill = Color.FromArgb(165, 120, 70);
        public static readonly Color FootingEdge = Color.FromArgb(110, 70, 35);
        /// <summary>Wall plan fill — terracotta red.</summary>
        public static readonly Color WallFill = Color.FromArgb(200, 90, 70);
        public static readonly Color WallEdge = Color.FromArgb(100, 55, 40);
        public static readonly Color WallHatch = Color.FromArgb(140, 70, 55);
        /// <summary>Thin linear walls / arch wall meshes — darker gray outline (rarely erased by fill).</summary>
        public static readonly Color ArchWallEdge = Color.FromArgb(50, 50, 50);
        /// <summary>Arch plan-grip edit — purple canvas (matches grip handles in edit mode).</summary>
        public static readonly Color ArchWallGripEditOutline = Color.FromArgb(150, 45, 210);
        /// <summary>Selection highlight — cyan/blue accent (merged join face).</summary>
        public static readonly Color Selection = Color.FromArgb(0, 170, 255);
        /// <summary>Selection outline — red.</summary>
        public static readonly Color SelectionActive = Color.FromArgb(210, 40, 40);
        /// <summary>
        /// Alpha 70 keeps the selection fill see-through over the element underneath.
        /// </summary>
        public static readonly Color SelectionFill = Color.FromArgb(70, 0, 140, 200);
        /// <summary>Grip handle fill color — blue accent, visible against dark fills.</summary>
        public static readonly Color Grip = Color.FromArgb(40, 110, 220);
        public static readonly Color GripActive = Color.FromArgb(220, 50, 50);
        /// <summary>Selection outline dash pattern (5 on / 3 off), used everywhere.</summary>
        public static readonly float[] SelectionDash = new float[] { 5f, 3f, 5f, 3f };

        /// <summary>
        /// Written once by BeginFrame and clamped there to 0.75–3; the DpiScale getter also maps
        /// anything under 0.5 to 1.
        /// </summary>
        private static float _dpiScale = 1f;
        /// <summary>
        /// int.MinValue means no fill brush is cached yet; no computed alpha can equal it because
        /// every alpha function returns at least 25, so the first CachedFill call always builds a
        /// brush.
        /// </summary>
        private static int _slabFillAlpha = int.MinValue;
        private static int _wallFillAlpha = int.MinValue;
        private static int _footingFillAlpha = int.MinValue;

        public static float DpiScale => _dpiScale < 0.5f ? 1f : _dpiScale;
        /// <summary>
        /// At 144 DPI the scale is 1.5, which gives 9-pixel grips.
        /// </summary>
        public static float GripSizePx => 6f * DpiScale;

        public static void BeginFrame()
        {
            PlanDisplayStyle.BeginFrame();
            // DPI is measured only on the first call; later calls return here right after the
            // PlanDisplayStyle step.
            if (_dpiReady)
                return;
            try
            {
                // A screen Graphics from FromHwnd(IntPtr.Zero) reports DpiX, and dividing by 96
                // maps 96, 120 and 144 DPI to 1.0, 1.25 and 1.5.
                using (Graphics ScreenG = Graphics.FromHwnd(IntPtr.Zero))
                    _dpiScale = ScreenG.DpiX / 96f;
            }
            catch
            {
                _dpiScale = 1f;
            }

            // The scale is clamped to 0.75–3, e.g. a reading of 336 DPI (3.5) becomes 3.
            if (_dpiScale < 0.75f)
                _dpiScale = 0.75f;
            if (_dpiScale > 3f)
                _dpiScale = 3f;
            _dpiReady = true;
        }

        public static void Configure(Graphics g)
        {
            Configure(g, false);
        }

        /// <param name="elevation">True for elevation/section canvas; false for plan.</param>
        public static void Configure(Graphics g, bool elevation)
        {
            if (g == null)
                return;
            // Every quality property below is set from this single flag, so a Graphics is either
            // fully high quality or fully fast, never mixed.
            bool HighQuality = WantStructuralSmoothing(elevation);
            g.SmoothingMode = HighQuality ? SmoothingMode.AntiAlias : SmoothingMode.None;
            g.PixelOffsetMode = HighQuality ? PixelOffsetMode.HighQuality : PixelOffsetMode.None;
            g.CompositingQuality = HighQuality ? CompositingQuality.HighQuality : CompositingQuality.HighSpeed;
            // SourceOver is used in both modes so that semi-transparent fills blend with what is
            // already drawn.
            g.CompositingMode = CompositingMode.SourceOver;
            g.TextRenderingHint = HighQuality
                ? TextRenderingHint.ClearTypeGridFit
                : TextRenderingHint.SingleBitPerPixelGridFit;
            // In fast mode, nearest-neighbour scaling avoids filtering when images are stretched.
            g.InterpolationMode = HighQuality ? InterpolationMode.HighQualityBicubic : InterpolationMode.NearestNeighbor;
        }

        /// <summary>Per-panel navigation motion flag (Myglobals.TahreekMaskatelev vs TahreekMaskat2d).</summary>
        public static bool IsViewNavigating(bool elevation)
        {
            return elevation
                ? Myglobals.TahreekMaskatelev == 1.0
                : Myglobals.TahreekMaskat2d == 1.0;
        }

        /// <summary>True when structural lines/fills may use smoothing and high-quality compositing.</summary>
        public static bool WantStructuralSmoothing(bool elevation)
        {
            if (Myglobals.StructuralAntiAlias != 1)
                return false;
            // Smoothing stays off while the matching panel's motion flag equals 1.0, so panning
            // and zooming render with the fast settings, and the high-quality settings apply again
            // once the flag is cleared.
            return !IsViewNavigating(elevation);
        }

        /// <summary>True when 3D structural pass may use smoothing (uses 3D motion flag, not plan renav).</summary>
        public static bool WantStructuralSmoothing3d()
        {
            // Only the 3D motion flag is consulted, so plan or elevation navigation does not
            // affect the 3D pass.
            return Myglobals.StructuralAntiAlias == 1
                && Myglobals.TahreekMaskat3d != 1.0;
        }

        /// <summary>
        /// The returned Graphics uses the plan (non-elevation) settings, and disposing it is up to
        /// the caller.
        /// </summary>
        public static Graphics FromPlanImage(System.Drawing.Image image)
        {
            Graphics g = Graphics.FromImage(image);
            Configure(g);
            return g;
        }
        /// <summary>
        /// Returns the cached pen if there is one; a new pen is stored in the field only when the
        /// field is null or the probe below raises ObjectDisposedException.
        /// </summary>
        private static Pen GetOrCreatePen(ref Pen field, Color color, float width = 1f)
        {
            try
            {
                if (field != null)
                {
                    // The Color read is only a probe of the cached pen, and its value is not used.
                    Color current = field.Color;
                    return field;
                }
            }
            catch (ObjectDisposedException)
            {
                field = null;
            }

            // The width applies only at creation, so a cached pen keeps the width it was first
            // built with; every Shared* pen is built at width 1.
            field = new Pen(color, width);
            return field;
        }

        /// <summary>
        /// Set once BeginFrame has measured and clamped the DPI scale.
        /// </summary>
        private static bool _dpiReady;

        private static Pen _sharedBeam1;
        private static Pen _sharedBrace1;
        private static Pen _sharedSlabEdge;
        private static Pen _sharedWallEdge;
        private static HatchBrush _sharedSlabHatch;
        private static HatchBrush _sharedWallHatch;
        private static SolidBrush _sharedBeamExtrudeFill;
        private static SolidBrush _sharedColumnExtrudeFill;
        private static HatchBrush _sharedColumnThroughHatch;
        private static SolidBrush _sharedSelectionFill;

        /// <summary>Cached CreateFillBrush only — invalidate if transparency changes.</summary>
        private static SolidBrush _slabFillCached;
        private static SolidBrush _wallFillCached;
        private static SolidBrush _footingFillCached;
        /// <summary>
        /// Built lazily in FillWallPanFast and reused afterwards.
        /// </summary>
        private static HatchBrush _legacyWallHatchPan;

        public static Pen SharedBeamPen => GetOrCreatePen(ref _sharedBeam1, BeamCenterline);
        public static Pen SharedBracePen => GetOrCreatePen(ref _sharedBrace1, BraceCenterline);
        public static Pen SharedSlabEdgePen => GetOrCreatePen(ref _sharedSlabEdge, SlabEdge);
        public static Pen SharedWallEdgePen => GetOrCreatePen(ref _sharedWallEdge, WallEdge);

        public static Pen BeamPen(float width = 1f)
        {
            // Any width within 0.01 of 1 reuses the cached pen, and any other width gets a new
            // Pen.
            return Math.Abs(width - 1f) < 0.01f ? SharedBeamPen : new Pen(BeamCenterline, width);
        }

        public static Pen BracePen(float width = 1f)
        {
            return Math.Abs(width - 1f) < 0.01f ? SharedBracePen : new Pen(BraceCenterline, width);
        }

        public static Pen SelectionOutlinePen(float width = 2.5f)
        {
            // The width scales with DPI: the default 2.5 at scale 1.25 gives a 3.125-pixel dashed
            // pen.
            Pen pen = new Pen(Selection, width * DpiScale);
            pen.DashPattern = new float[] { 5f, 3f, 5f, 3f };
            return pen;
        }

        public static Pen SelectionActivePen(float width = 3f)
        {
            return new Pen(SelectionActive, width * DpiScale);
        }

        /// <summary>Solid red outline for the single active selection (beams, slabs, walls, …).</summary>
        public static Pen SelectedShellEdgePen(float width = 3f)
        {
            return new Pen(Color.Red, width * DpiScale);
        }

        public static Pen ShellEdgePen(bool selected, float normalWidth = 1f)
        {
            // A selected edge gets the dashed selection pen at a width of at least 2 before DPI
            // scaling; normalWidth 1 gives 2 and normalWidth 3 gives 4.
            if (selected)
                return SelectionOutlinePen(Math.Max(2f, normalWidth + 1f));
            if (Math.Abs(normalWidth - 1f) < 0.01f)
                return SharedSlabEdgePen;
            return new Pen(SlabEdge, normalWidth);
        }

        public static Pen WallEdgePen(bool selected, float normalWidth = 1f)
        {
            if (selected)
                return SelectionOutlinePen(Math.Max(2f, normalWidth + 1f));
            if (Math.Abs(normalWidth - 1f) < 0.01f)
                return SharedWallEdgePen;
            return new Pen(WallEdge, normalWidth);
        }

        /// <summary>
        /// Each brush is created on first access and the same instance is returned on every later
        /// call.
        /// </summary>
        public static SolidBrush SharedBeamExtrudeFill =>
            _sharedBeamExtrudeFill ?? (_sharedBeamExtrudeFill = new SolidBrush(BeamExtrudeFill));
        public static SolidBrush SharedColumnExtrudeFill =>
            _sharedColumnExtrudeFill ?? (_sharedColumnExtrudeFill = new SolidBrush(ColumnExtrudeFill));
        public static HatchBrush SharedColumnThroughHatch =>
            _sharedColumnThroughHatch ?? (_sharedColumnThroughHatch = new HatchBrush(
                HatchStyle.ForwardDiagonal, ColumnThroughHatch, ColumnThroughBack));
        public static SolidBrush SharedSelectionFill =>
            _sharedSelectionFill ?? (_sharedSelectionFill = new SolidBrush(SelectionFill));

        /// <summary>
        /// The hatch background has alpha 1, so the gaps in the pattern leave the slab fill beneath
        /// almost unchanged.
        /// </summary>
        public static HatchBrush SharedSlabHatch =>
            _sharedSlabHatch ?? (_sharedSlabHatch = new HatchBrush(
                HatchStyle.Percent20, SlabHatch, Color.FromArgb(1, Color.White)));

        public static HatchBrush SharedWallHatch =>
            _sharedWallHatch ?? (_sharedWallHatch = new HatchBrush(
                HatchStyle.BackwardDiagonal, WallHatch, Color.FromArgb(1, Color.White)));

        /// <summary>
        /// transparencyT + 25 is clamped to 25–200, then capped at 40 under SoftAnalysisDecor and
        /// at 55 without PreferRichFills; e.g. T=100 gives 125, which becomes 40 with soft decor
        /// on, or 55 if only rich fills are off.
        /// </summary>
        private static int SlabFillAlpha(int transparencyT)
        {
            int alpha = Math.Max(25, Math.Min(200, transparencyT + 25));
            if (PlanDisplayStyle.SoftAnalysisDecor)
                alpha = Math.Min(alpha, 40);
            if (!PlanDisplayStyle.PreferRichFills)
                alpha = Math.Min(alpha, 55);
            return alpha;
        }

        private static int WallFillAlpha(int transparencyT)
        {
            // This is the slab scheme with an offset of 20, a range of 35–180 and caps of 45 and
            // 60; e.g. T=0 gives 35 and T=200 gives 180.
            int alpha = Math.Max(35, Math.Min(180, transparencyT + 20));
            if (PlanDisplayStyle.SoftAnalysisDecor)
                alpha = Math.Min(alpha, 45);
            if (!PlanDisplayStyle.PreferRichFills)
                alpha = Math.Min(alpha, 60);
            return alpha;
        }

        private static int FootingFillAlpha(int transparencyT)
        {
            // Footings have no rich-fill cap: T=250 gives 280, which is clamped to 200, or to 45
            // under soft decor.
            int alpha = Math.Max(30, Math.Min(200, transparencyT + 30));
            if (PlanDisplayStyle.SoftAnalysisDecor)
                alpha = Math.Min(alpha, 45);
            return alpha;
        }

        private static SolidBrush CachedFill(
            ref SolidBrush brush,
            ref int cachedAlpha,
            int alpha,
            Color rgb)
        {
            // A brush is rebuilt only when the computed alpha changes, and the old one is disposed
            // at that point, so a brush returned earlier must not be kept across an alpha change.
            if (brush != null && cachedAlpha == alpha)
                return brush;
            brush?.Dispose();
            brush = new SolidBrush(Color.FromArgb(alpha, rgb));
            cachedAlpha = alpha;
            return brush;
        }

        /// <summary>Cached base fill (hatch is SharedSlabHatch — never dispose per frame).</summary>
        public static System.Drawing.Brush CreateSlabFillBrush(int transparencyT)
        {
            // The returned brush stays owned by the cache, and CachedFill disposes it when the
            // alpha changes.
            return CachedFill(ref _slabFillCached, ref _slabFillAlpha, SlabFillAlpha(transparencyT), SlabFill);
        }

        public static HatchBrush CreateSlabHatchBrush()
        {
            return SharedSlabHatch;
        }

        public static System.Drawing.Brush CreateFootingFillBrush(int transparencyT)
        {
            return CachedFill(ref _footingFillCached, ref _footingFillAlpha, FootingFillAlpha(transparencyT), FootingFill);
        }

        public static System.Drawing.Brush CreateWallFillBrush(int transparencyT)
        {
            return CachedFill(ref _wallFillCached, ref _wallFillAlpha, WallFillAlpha(transparencyT), WallFill);
        }

        public static HatchBrush CreateWallHatchBrush()
        {
            return SharedWallHatch;
        }

        /// <summary>
        /// Draw hatch overlay in one pass. HatchBrush already alternates fg/bg per cell —
        /// the legacy two-pass offset doubled line work and gcache casting on every pan.
        /// </summary>
        public static void FillHatch(Graphics g, HatchBrush hatch, Point[] polygon)
        {
            // Fewer than three points cannot enclose an area, so nothing is drawn.
            if (g == null || hatch == null || polygon == null || polygon.Length < 3)
                return;
            SmoothingMode previousMode = g.SmoothingMode;
            CompositingQuality previousCq = g.CompositingQuality;
            // Smoothing and compositing are lowered only for this fill and then restored, so the
            // caller's Configure settings carry on afterwards.
            g.SmoothingMode = SmoothingMode.None;
            g.CompositingQuality = CompositingQuality.HighSpeed;
            g.FillPolygon(hatch, polygon);
            g.SmoothingMode = previousMode;
            g.CompositingQuality = previousCq;
        }

        public static void FillHatch(Graphics g, HatchBrush hatch, PointF[] polygon)
        {
            if (g == null || hatch == null || polygon == null || polygon.Length < 3)
                return;
            SmoothingMode previousMode = g.SmoothingMode;
            CompositingQuality previousCq = g.CompositingQuality;
            g.SmoothingMode = SmoothingMode.None;
            g.CompositingQuality = CompositingQuality.HighSpeed;
            g.FillPolygon(hatch, polygon);
            g.SmoothingMode = previousMode;
            g.CompositingQuality = previousCq;
        }

        /// <summary>
        /// The width is DPI-scaled before clamping: 2 at scale 1.5 gives 3, and 10 at scale 1.5
        /// gives 15, which is clamped to 12.
        /// </summary>
        public static float ClampLineWidthPx(float widthPx, float minPx = 1f, float maxPx = 12f)
        {
            widthPx *= DpiScale;
            if (widthPx < minPx)
                return minPx;
            if (widthPx > maxPx)
                return maxPx;
            return widthPx;
        }

        /// <summary>Full slab ribs / wall hatch — hidden when zoomed out.</summary>
        public static bool ShowSlabRibs
        {
            get
            {
                // Below zoom 35 ribs are always hidden; at or above it they show during navigation
                // (flag 1.0) regardless of the surface-hatch preference.
                if (Myglobals.Zoom2d < ZoomRibsMin)
                    return false;
                if (Myglobals.TahreekMaskat2d == 1.0)
                    return true;
                return PlanDisplayStyle.UseSurfaceHatches;
            }
        }

        /// <summary>Dashed analysis mesh inside shells — LOD for large models.</summary>
        public static bool ShowAnalysisMesh
        {
            get { return Myglobals.Zoom2d >= ZoomMeshMin; }
        }

        /// <summary>Short labels (tags, diaphragm) — hidden at low zoom.</summary>
        public static bool ShowDenseLabels
        {
            get { return Myglobals.Zoom2d >= ZoomLabelsMin; }
        }

        public static bool ShowStairTreads(double stepWorldLength)
        {
            // Treads appear when one step spans at least 3 DPI-scaled pixels: a 0.25 world step at
            // zoom 20 gives 5 pixels, which shows at scale 1 (threshold 3) and at scale 1.5
            // (threshold 4.5).
            return stepWorldLength * Myglobals.Zoom2d >= StairTreadMinPx * DpiScale;
        }

        /// <summary>
        /// These thresholds are compared with Myglobals.Zoom2d; as zoom rises, labels appear first
        /// (18), then the analysis mesh (28), then ribs (35).
        /// </summary>
        public const double StairTreadMinPx = 3.0;
        public const double ZoomRibsMin = 35.0;
        public const double ZoomMeshMin = 28.0;
        public const double ZoomLabelsMin = 18.0;

        /// <summary>Fast slab pan path — solid fill + one soft hatch overlay, no dispose per frame.</summary>
        public static void FillSlabPanFast(Graphics g, Point[] polygon, int transparencyT)
        {
            if (g == null || polygon == null || polygon.Length < 3)
                return;
            // The translucent base is filled first and the hatch is laid over it; both brushes
            // come from caches, so nothing is disposed here.
            g.FillPolygon(CreateSlabFillBrush(transparencyT), polygon);
            FillHatch(g, CreateSlabHatchBrush(), polygon);
        }

        public static void FillSlabPanFast(Graphics g, PointF[] polygon, int transparencyT)
        {
            if (g == null || polygon == null || polygon.Length < 3)
                return;
            g.FillPolygon(CreateSlabFillBrush(transparencyT), polygon);
            FillHatch(g, CreateSlabHatchBrush(), polygon);
        }

        public static void FillWallPanFast(Graphics g, PointF[] polygon)
        {
            if (g == null || polygon == null || polygon.Length < 3)
                return;
            // The background is the wall fill at alpha 120, so this single brush draws both a
            // tinted base and the hatch lines in one fill.
            if (_legacyWallHatchPan == null)
            {
                _legacyWallHatchPan = new HatchBrush(
                    HatchStyle.Percent50,
                    WallHatch,
                    Color.FromArgb(120, WallFill));
            }
            FillHatch(g, _legacyWallHatchPan, polygon);
        }

        /// <summary>
        /// Extruded bodies draw an outer edge rectangle from Block* SavedLines. The old
        /// centerline used to draw a thick solid blue band through slab/beam fill.
        /// Show it when unselected (grip/diaphragm overlay in 2D) or for annotations/debug.
        /// </summary>
        public static bool ShouldDrawFrameCenterline(bool extrudedFrame, int selectedState, bool forceForAnnotations)
        {
            // Checks run in order and the first true one draws the centerline; it returns false
            // only for an extruded frame outside navigation, with diagrams off, no annotation
            // override, and a selected state other than 1 or 5.
            if (Myglobals.TahreekMaskat2d == 1.0)
                return true;
            if (Myglobals.DrawDiagram != 0)
                return true;
            if (!extrudedFrame)
                return true;
            if (forceForAnnotations)
                return true;
            if (selectedState == 1 || selectedState == 5)
                return true;
            return false;
        }

        /// <summary>Closed polygon edges only (avoid diagonal fan from closed DrawPolygon).</summary>
        public static void DrawPolygonEdges(Graphics g, Pen pen, Point[] P, int pointCount)
        {
            // These overloads are 1-based: they join P[1] through P[pointCount] in order and then
            // close from P[pointCount] back to P[1]; with pointCount 4 the edges are 1-2, 2-3, 3-4
            // and 4-1.
            if (g == null || pen == null || P == null || pointCount < 2)
                return;
            for (int I = 1; I < pointCount; I++)
                g.DrawLine(pen, P[I].X, P[I].Y, P[I + 1].X, P[I + 1].Y);
            g.DrawLine(pen, P[1].X, P[1].Y, P[pointCount].X, P[pointCount].Y);
        }

        public static void DrawPolygonEdges(Graphics g, Pen pen, PointF[] P, int pointCount)
        {
            if (g == null || pen == null || P == null || pointCount < 2)
                return;
            for (int I = 1; I < pointCount; I++)
                g.DrawLine(pen, P[I].X, P[I].Y, P[I + 1].X, P[I + 1].Y);
            g.DrawLine(pen, P[1].X, P[1].Y, P[pointCount].X, P[pointCount].Y);
        }

        /// <summary>Declutter check before DrawString — skips overlapped plan labels.</summary>
        public static bool TryDrawLabel(Graphics g, string text, Font font, Brush brush, float x, float y)
        {
            // The label's box is reserved by its centre (x plus half the width, y plus half the
            // height) and its measured size; if PlanLabelDeclutter refuses, nothing is drawn and
            // false is returned.
            if (g == null || string.IsNullOrEmpty(text) || font == null || brush == null)
                return false;
            SizeF size = g.MeasureString(text, font);
            if (!PlanLabelDeclutter.TryReserve(x + size.Width * 0.5f, y + size.Height * 0.5f, size.Width, size.Height))
                return false;
            g.DrawString(text, font, brush, x, y);
            return true;
        }
    }
}
