/*
 * Turns entity style data into GDI+ drawing objects. It resolves colours, converts entity widths
 * to pixel stroke widths, builds pens with round caps and dash patterns, and switches
 * anti-aliasing on a Graphics object. Colour resolution goes from an explicit entity colour name
 * to a fallback on the layer, whose RGB tables are checked before its colour name, and ends at
 * black. Smoothing depends on the global GraphicAntiAlias setting and is turned off while the view
 * is navigating. Pens, brushes and Graphics objects returned here are new disposable objects that
 * the caller must dispose.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    /// <summary>
    /// Colour, stroke and smoothing resolution for graphic entities.
    /// ByLayer ⇒ LayerObject.ColorR/G/B.
    /// </summary>
    public static class GraphicDrawStyle
    {
        /// <summary>
        /// Colour names are compared against this value case-insensitively after trimming.
        /// </summary>
        public const string ByLayerName = "BYLAYER";

        /// <summary>
        /// Projeli sinir/dolgu, cizgi ve text icin AA; navigasyon sirasinda kapali.
        /// </summary>
        public static bool WantEntitySmoothing(bool elevation)
        {
            // Only the value 1 enables smoothing; any other setting disables it.
            if (Myglobals.GraphicAntiAlias != 1)
                return false;
            return !Classes.PlanView.PlanVisualStyle.IsViewNavigating(elevation);
        }

        public static void ApplyEntitySmoothing(Graphics g, bool elevation)
        {
            ApplySmoothing(g, WantEntitySmoothing(elevation));
        }

        public static void ApplyOverlaySmoothing(Graphics g, bool elevation)
        {
            // Overlays are smoothed when either entity smoothing or structural smoothing is
            // wanted.
            ApplySmoothing(g,
                WantEntitySmoothing(elevation)
                || Classes.PlanView.PlanVisualStyle.WantStructuralSmoothing(elevation));
        }

        private static void ApplySmoothing(Graphics g, bool aa)
        {
            if (g == null) return;
            g.SmoothingMode = aa ? SmoothingMode.AntiAlias : SmoothingMode.None;
            g.PixelOffsetMode = aa ? PixelOffsetMode.HighQuality : PixelOffsetMode.None;
            // Text switches between anti-aliased rendering and grid-fitted single-bit rendering,
            // matching the shape setting.
            g.TextRenderingHint = aa
                ? System.Drawing.Text.TextRenderingHint.AntiAlias
                : System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;
        }

        /// <summary>Selection highlight colour and dash.</summary>
        public static readonly Color Selection = Color.FromArgb(0, 51, 153);
        /// <summary>
        /// GDI+ dash values are multiples of the pen width, giving equal dash and gap lengths.
        /// </summary>
        public static readonly float[] SelectionDash = { 4f, 4f };

        /// <summary>Plan image graphics with entity smoothing applied.</summary>
        public static Graphics FromPlanImage(Image image)
        {
            // The Graphics object comes from the plan visual style, and its smoothing is then
            // replaced by the entity rule.
            var g = Classes.PlanView.PlanVisualStyle.FromPlanImage(image);
            ApplyEntitySmoothing(g, elevation: false);
            return g;
        }

        public static Graphics FromElevImage(Image image)
        {
            var g = Classes.ElevationView.ElevVisualStyle.FromElevImage(image);
            ApplyEntitySmoothing(g, elevation: true);
            return g;
        }

        public static bool IsByLayer(string colorName)
        {
            // A null, empty or whitespace name counts as ByLayer.
            if (string.IsNullOrWhiteSpace(colorName)) return true;
            return string.Equals(colorName.Trim(), ByLayerName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// R/G/B triple in ColorR/G/B wins; otherwise ColorName; default black.
        /// </summary>
        public static Color ResolveLayerColor(int layerIndex)
        {
            // A layer index below 1 has no layer record and resolves to black.
            if (layerIndex >= 1)
            {
                int r = LayerObject.ColorR[layerIndex];
                int g = LayerObject.ColorG[layerIndex];
                int b = LayerObject.ColorB[layerIndex];
                // Any non-zero component means the triple is set. A pure (0,0,0) triple is treated
                // as unset and falls through to the colour name, so (0,0,0) with the name Red
                // gives red.
                if ((r | g | b) != 0)
                    return Color.FromArgb(255, ClampByte(r), ClampByte(g), ClampByte(b));

                Color byName = ParseColorName(LayerObject.ColorName[layerIndex]);
                // An unresolved name comes back as Color.Empty with alpha 0, so the method falls
                // through to black.
                if (byName.A > 0)
                    return byName;
            }
            return Color.Black;
        }

        public static Color ResolveEntityColor(string entityColor, int layerIndex)
        {
            if (IsByLayer(entityColor))
                return ResolveLayerColor(layerIndex);

            Color parsed = ParseColorName(entityColor);
            // An unknown entity colour name falls back to the layer colour, not to black.
            if (parsed.A > 0)
                return parsed;

            return ResolveLayerColor(layerIndex);
        }

        /// <summary>ByLayer resolves against the layer selected for drawing.</summary>
        public static Color ResolveNamedColor(string name)
        {
            if (IsByLayer(name))
                return ResolveLayerColor(Myglobals.SelectedLayerToDraw);

            Color parsed = ParseColorName(name);
            // Unlike ResolveEntityColor, an unknown name here gives black.
            return parsed.A > 0 ? parsed : Color.Black;
        }

        public static float ScreenWidth(int entityWidth, double zoom)
        {
            // The minimum stroke follows the DPI scale, and a scale below 0.75 is replaced by 1
            // pixel.
            float minPx = Classes.PlanView.PlanVisualStyle.DpiScale;
            if (minPx < 0.75f) minPx = 1f;
            // Widths of 1 or less always draw at the minimum width.
            if (entityWidth <= 1)
                return minPx;
            // Width scales by zoom / 100. Width 50 at zoom 4 gives 2 px; at zoom 1 it gives 0.5
            // px, which is raised to the minimum.
            float w = (float)(entityWidth * zoom / 100.0);
            if (w < minPx) w = minPx;
            return w;
        }

        public static Pen CreateStroke(Color color, float width, int style)
        {
            // Strokes are never thinner than 0.5.
            if (width < 0.5f) width = 0.5f;
            var pen = new Pen(color, width);
            pen.StartCap = LineCap.Round;
            pen.EndCap = LineCap.Round;
            pen.LineJoin = LineJoin.Round;
            ApplyDash(pen, style);
            return pen;
        }

        public static Pen CreateStroke(string entityColor, int layerIndex,
                                       int entityWidth, int style, double zoom)
        {
            return CreateStroke(
                ResolveEntityColor(entityColor, layerIndex),
                ScreenWidth(entityWidth, zoom),
                style);
        }

        public static SolidBrush CreateFill(string entityColor, int layerIndex)
        {
            return new SolidBrush(ResolveEntityColor(entityColor, layerIndex));
        }

        public static bool IsSelected(int selected)
        {
            // Both Selected and Secondary states count as selected.
            return selected == (int)GraphicSelectionState.Selected
                || selected == (int)GraphicSelectionState.Secondary;
        }

        public static Pen SelectionStroke(float width)
        {
            // Selection outlines are at least 1.5 wide so the dash stays visible.
            float w = width < 1.5f ? 1.5f : width;
            var pen = new Pen(Selection, w);
            pen.DashStyle = DashStyle.Dash;
            pen.DashPattern = SelectionDash;
            pen.DashCap = DashCap.Flat;
            return pen;
        }

        /// <summary>Dash pattern from the LineSa1..4 tables; style 0/1 stays solid.</summary>
        public static void ApplyDash(Pen pen, int style)
        {
            // A null pen, or style 0 or 1, leaves the pen solid.
            if (pen == null || style <= 1) return;
            float a = SafeDash(Myglobals.LineSa1[style]);
            float b = SafeDash(Myglobals.LineSa2[style]);
            float s1 = SafeDash(Myglobals.LineSa3[style]);
            float s2 = SafeDash(Myglobals.LineSa4[style]);
            if (a + b + s1 + s2 < 0.5f) return;
            try
            {
                // GDI+ alternates dash and gap lengths, giving dash a, gap b, dash s1 and gap s2.
                // If GDI+ rejects the pattern with an ArgumentException, the pen stays solid.
                pen.DashPattern = new[] { a, b, s1, s2 };
                pen.DashCap = DashCap.Round;
            }
            catch (ArgumentException)
            {
                // solid
            }
        }

        public static Color ParseColorName(string name)
        {
            // A blank or ByLayer name yields Color.Empty so callers can fall back.
            if (string.IsNullOrWhiteSpace(name) || IsByLayer(name))
                return Color.Empty;
            // Color.FromName returns a colour with ARGB 0 for names it does not recognise.
            Color c = Color.FromName(name.Trim());
            // All-zero ARGB marks an unknown name unless the name is Black or Transparent.
            // Transparent has alpha 0, so callers that check A > 0 still treat it as unresolved.
            if (c.A == 0 && c.R == 0 && c.G == 0 && c.B == 0
                && !string.Equals(name.Trim(), "Black", StringComparison.OrdinalIgnoreCase)
                && !string.Equals(name.Trim(), "Transparent", StringComparison.OrdinalIgnoreCase))
                return Color.Empty;
            return c;
        }

        private static float SafeDash(float v)
        {
            // NaN, infinite, zero and negative entries become 0.5 so that GDI+ gets a positive
            // length.
            if (float.IsNaN(v) || float.IsInfinity(v) || v <= 0f)
                return 0.5f;
            return v;
        }

        private static int ClampByte(int v)
        {
            if (v < 0) return 0;
            if (v > 255) return 255;
            return v;
        }
    }
}
