/*
 * Picks which segment of a reinforcement bar's polyline to treat as its main run, and offers
 * shorter Draw overloads that fill in default arguments. Bar points are read from index 1 up to
 * PointNumbers, so segment j joins point j to point j+1. MainRunSegmentIndex tries a filtered
 * search for bent detailing bars and otherwise falls back to LongestSegmentIndex. Each Draw
 * overload forwards to the overload taking a scale and a string, supplying defaults.
 */
using System;

namespace MIBEZO
{
    public static partial class BeamAutocadElevationDrawer
    {

        public static int LongestSegmentIndex(ReinforcementBars bar)
        {
            // Index 1 is the first segment and is returned when nothing longer is found; it is
            // also the result for a null bar or one with fewer than two points.
            int longestIndex = 1;
            double longestLen = -1.0;

            if (bar == null || bar.PointNumbers < 2)
                return 1;

            for (int j = 1; j < bar.PointNumbers; j++)
            {
                double dx = bar.PointXR[j + 1] - bar.PointXR[j];
                double dy = bar.PointYR[j + 1] - bar.PointYR[j];
                double dz = bar.PointZR[j + 1] - bar.PointZR[j];
                double len = Math.Sqrt(dx * dx + dy * dy + dz * dz);
                // Strict comparison keeps the earliest segment on ties, so segments of lengths 5,
                // 8, 8 give index 2.
                if (len > longestLen)
                {
                    longestLen = len;
                    longestIndex = j;
                }
            }

            return longestIndex;
        }


        public static int MainRunSegmentIndex(ReinforcementBars bar)
        {
            if (bar == null || bar.PointNumbers < 2)
                return 1;

            if (BeamBentBarGeometry.IsBentDetailingBar(bar))
            {
                // Zero marks that no segment passed the filters, which triggers the fallback
                // below.
                int bestIdx = 0;
                double bestHoriz = -1.0;
                for (int j = 1; j < bar.PointNumbers; j++)
                {
                    double dx = bar.PointXR[j + 1] - bar.PointXR[j];
                    double dy = bar.PointYR[j + 1] - bar.PointYR[j];
                    double dz = bar.PointZR[j + 1] - bar.PointZR[j];
                    double h = Math.Sqrt(dx * dx + dy * dy + dz * dz);
                    // Segments shorter than 1e-6 are skipped, so repeated points never win.
                    if (h < 1e-6)
                        continue;

                    // skip pure hook segments: mostly vertical-elevation or tiny in X
                    if (Math.Abs(dx) < Math.Abs(dz) * 1.2 && Math.Abs(dx) < Math.Abs(dy) * 1.2)
                        continue;

                    // The kept segment is ranked by its full 3D length, not by dx alone.
                    if (h > bestHoriz)
                    {
                        bestHoriz = h;
                        bestIdx = j;
                    }
                }

                if (bestIdx > 0)
                    return bestIdx;
            }

            // Used for bars that are not bent detailing bars, or when every segment was filtered
            // out.
            return BeamAutocadElevationDrawer.LongestSegmentIndex(bar);
        }



        public static void Draw(
        BeamDesignerForm d,
        object AcadApp,
        string[] Layername,
        string labelLayer,
        string sectionLayer,
        double sheetOriginY,
        out double minval,
        out double maxval,
        out double maxExtendS,
        out float startX,
        out float startY,
        out float Zoome)
        {
            // Defaults both thickness flags to false, cadUnitScale to 1.0 and the string argument
            // to "AMS_Long".
            Draw(d, AcadApp, Layername, labelLayer, sectionLayer, sheetOriginY, false, false, 1.0, "AMS_Long",
             out minval, out maxval, out maxExtendS, out startX, out startY, out Zoome);
        }


        public static void Draw(
         BeamDesignerForm d,
         object AcadApp,
         string[] Layername,
         string labelLayer,
         string sectionLayer,
         double sheetOriginY,
         bool thicknessLongitudinal,
         bool thicknessDetailing,
         out double minval,
         out double maxval,
         out double maxExtendS,
         out float startX,
         out float startY,
         out float Zoome)
        {
            
            // Adds cadUnitScale 1.0 and "AMS_Long" to the caller's thickness flags.
            MIBEZO.BeamAutocadElevationDrawer.Draw(
                d,
                AcadApp,
                Layername,
                labelLayer,
                sectionLayer,
                sheetOriginY,
                thicknessLongitudinal,
                thicknessDetailing,
                1.0,
                "AMS_Long",
                out minval,
                out maxval,
                out maxExtendS,
                out startX,
                out startY,
                out Zoome);
        }

        public static void Draw(
        BeamDesignerForm d,
        object AcadApp,
        string[] Layername,
        string labelLayer,
        string sectionLayer,
        double sheetOriginY,
        bool thicknessLongitudinal,
        bool thicknessDetailing,
        double cadUnitScale,
        out double minval,
        out double maxval,
        out double maxExtendS,
        out float startX,
        out float startY,
        out float Zoome)
        {
            
            // Supplies only the string argument "AMS_Long"; all other values pass through
            // unchanged.
            MIBEZO.BeamAutocadElevationDrawer.Draw(
                d,
                AcadApp,
                Layername,
                labelLayer,
                sectionLayer,
                sheetOriginY,
                thicknessLongitudinal,
                thicknessDetailing,
                cadUnitScale,
                "AMS_Long",
                out minval,
                out maxval,
                out maxExtendS,
                out startX,
                out startY,
                out Zoome);
        }


    }
}
