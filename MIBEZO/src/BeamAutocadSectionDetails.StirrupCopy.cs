/*
 * Draws one beam-section stirrup into a CAD model space through late-bound calls, either as a
 * filled shape with real bar thickness or as a rounded closed outline with optional open hooks.
 * The short overload passes thickness off, and the long one tries the filled shape before the
 * outline.
 */
namespace MIBEZO
{
    public static partial class BeamAutocadSectionDetails
    {
        public static void DrawStirrupCopy(
            dynamic modelSpace,
            string layer,
            dynamic color,
            double sectionLeftX,
            double widthReal,
            double theScale,
            Stirrups s,
            double dy)
        {
            DrawStirrupCopy(modelSpace, layer, color, sectionLeftX, widthReal, theScale, s, dy, realisticThickness: false);
        }

        public static void DrawStirrupCopy(
            dynamic modelSpace,
            string layer,
            dynamic color,
            double sectionLeftX,
            double widthReal,
            double theScale,
            Stirrups s,
            double dy,
            bool realisticThickness)
        {
            // If the model space, the stirrup or either coordinate array is null, nothing is
            // drawn.
            if (modelSpace == null || s == null || s.PointYR == null || s.PointZR == null)
                return;
            // Success here ends the call, and a false result falls through to the outline.
            if (realisticThickness && BeamAutocadDetailingThickness.TryDrawFilledStirrupCad(
                    modelSpace, layer, color, null, s, sectionLeftX, widthReal, theScale, dy))
                return;
            double[] shape;
            double[] bulges;
            double[] hookToRightBar;
            double[] hookToLeftBar;
            // If the outline can't be built, nothing is drawn.
            if (!BeamAutocadDetailingThickness.TryBuildRoundedStirrupLwPaper(s, sectionLeftX, widthReal, theScale, dy, out shape, out bulges, out hookToRightBar, out hookToLeftBar))
                return;
            // The outline is closed and uses the bulges for its rounded corners, while each hook
            // is open, unbulged and drawn only when built.
            BeamAutocadExporter.AddLwPolyline(modelSpace, shape, true, layer, color, bulges);
            if (hookToRightBar != null)
                BeamAutocadExporter.AddLwPolyline(modelSpace, hookToRightBar, false, layer, color);
            if (hookToLeftBar != null)
                BeamAutocadExporter.AddLwPolyline(modelSpace, hookToLeftBar, false, layer, color);
        }
    }
}
