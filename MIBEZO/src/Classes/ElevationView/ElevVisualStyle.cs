/*
 * Gives elevation drawings the plan view's clear colour, frame setup and graphics settings, then
 * switches text to single-bit, grid-fitted rendering. Both factory methods return a configured
 * Graphics that the caller must dispose.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using MIBEZO.Core.Model;

namespace MIBEZO.Classes.ElevationView
{
    /// <summary>واجهات: نفس مقياس النص والخطوط الهندسية مثل المسقط.</summary>
    public static class ElevVisualStyle
    {
        public static Color ClearColor => PlanView.PlanVisualStyle.ClearColor;

        public static void BeginFrame() => PlanView.PlanVisualStyle.BeginFrame();

        public static void Configure(Graphics g)
        {
            PlanView.PlanVisualStyle.Configure(g, true);
            if (g != null)
                g.TextRenderingHint = TextRenderingHint.SingleBitPerPixelGridFit;
        }

        public static Graphics FromElevImage(Image image)
        {
            var g = Graphics.FromImage(image);
            Configure(g);
            return g;
        }

        /// <summary>
        /// Overlay graphics add overlay smoothing after the shared setup, then set the pixel offset
        /// mode back to None.
        /// </summary>
        public static Graphics FromElevOverlay(Image image)
        {
            var g = Graphics.FromImage(image);
            Configure(g);
            GraphicDrawStyle.ApplyOverlaySmoothing(g, true);
            g.PixelOffsetMode = PixelOffsetMode.None;
            return g;
        }
    }
}
