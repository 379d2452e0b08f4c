using System.Windows.Forms;

namespace MIBEZO.Classes.PlanView
{
    /// <summary>
    /// ETABS-inspired visual modes for the plan workspace.
    /// Draft favors speed and line-art; Presentation keeps hatches and richer fills;
    /// Analysis keeps structural overlays visible without always-on region hatches.
    /// </summary>
    public enum PlanDisplayMode
    {
        Auto = 0,
        Draft = 1,
        Presentation = 2,
        Analysis = 3,
    }

    /// <summary>Per-frame display policy derived from mode + analysis context.</summary>
    public static class PlanDisplayStyle
    {
        /// <summary>
        /// Set by the user. Auto lets BeginFrame pick a mode from the current analysis state each
        /// frame.
        /// </summary>
        public static PlanDisplayMode Mode = PlanDisplayMode.Auto;

        public static PlanDisplayMode Resolved { get; private set; } = PlanDisplayMode.Presentation;

        /// <summary>
        /// Call before any of the flags below are read in a frame. Resolved is never Auto
        /// afterwards.
        /// </summary>
        public static void BeginFrame()
        {
            if (Mode != PlanDisplayMode.Auto)
            {
                Resolved = Mode;
                return;
            }

            // Diagrams take precedence over extruded display. A plain line view without either
            // falls back to Draft.
            if (Myglobals.DrawDiagram != 0)
                Resolved = PlanDisplayMode.Analysis;
            else if (Myglobals.ExtrudedFrame == 1)
                Resolved = PlanDisplayMode.Presentation;
            else
                Resolved = PlanDisplayMode.Draft;
        }

        /// <summary>Solid surface hatches (ETABS presentation-style region art).</summary>
        public static bool UseSurfaceHatches => Resolved == PlanDisplayMode.Presentation;

        /// <summary>Richer solid fills for openings / dissolved drops.</summary>
        public static bool PreferRichFills => Resolved == PlanDisplayMode.Presentation;

        /// <summary>Softer non-hatch region washes in analysis (think ETABS result overlay).</summary>
        public static bool SoftAnalysisDecor => Resolved == PlanDisplayMode.Analysis;

        /// <summary>Allow freer label placement when reference-style density is off.</summary>
        public static bool AllowOverlappingLabels => Resolved == PlanDisplayMode.Draft;
    }
}
