using System;
using System.Windows.Forms;

namespace MIBEZO
{
    /// <summary>
    /// BEAM SCHEDULE DRAWING FUNCTIONS
    /// For BeamAutocadSectionDetails functionality
    /// </summary>
    public static partial class BeamAutocadSectionDetails
    {
        /// <summary>
        /// Draws a beam reinforcement schedule table in AutoCAD/ZWCAD.
        /// </summary>
        /// <param name="modelSpace">The modelspace to draw on</param>
        /// <param name="labelLayer">Layer for text labels</param>
        /// <param name="borderLayer">Layer for border and separators</param>
        /// <param name="originX">X origin of the table</param>
        /// <param name="originY">Y origin of the table</param>
        /// <param name="bars">Array of reinforcement bars with position categories</param>
        /// <param name="barCount">Number of bars in array</param>
        /// <returns>Total weight in kg</returns>
        public static double DrawBeamScheduleTable(
            dynamic modelSpace,
            string labelLayer,
            string borderLayer,
            double originX,
            double originY,
            ReinforcementBars[] bars,
            int barCount)
        {
            // Defaults to kilogram labels. The other options also take their defaults further down
            // the chain: no thickness schedule and a final argument of 1.0.
            return DrawBeamScheduleTable(modelSpace, labelLayer, borderLayer, originX, originY, bars, barCount, weightUnitKg: true);
        }

        /// <summary>
        /// Draws a beam reinforcement schedule table in AutoCAD/ZWCAD.
        /// </summary>
        /// <param name="modelSpace">The modelspace to draw on</param>
        /// <param name="labelLayer">Layer for text labels</param>
        /// <param name="borderLayer">Layer for border and separators</param>
        /// <param name="originX">X origin of the table</param>
        /// <param name="originY">Y origin of the table</param>
        /// <param name="bars">Array of reinforcement bars with position categories</param>
        /// <param name="barCount">Number of bars in array</param>
        /// <param name="weightUnitKg">If true, weight labels use kg; if false, use N</param>
        /// <returns>Total weight in kg</returns>
        public static double DrawBeamScheduleTable(
            dynamic modelSpace,
            string labelLayer,
            string borderLayer,
            double originX,
            double originY,
            ReinforcementBars[] bars,
            int barCount,
            bool weightUnitKg)
        {
            // Forwards with thicknessSchedule set to false, so weights and units behave as in the
            // kg and N overloads. Only the overload taking thicknessSchedule can request the
            // thickness-style layout.
            return DrawBeamScheduleTable(modelSpace, labelLayer, borderLayer, originX, originY, bars, barCount, weightUnitKg, thicknessSchedule: false);
        }

        /// <summary>
        /// Draws the schedule with an explicit thickness-schedule choice. barCount is passed on
        /// unchanged and is not checked against bars.Length here.
        /// </summary>
        public static double DrawBeamScheduleTable(
            dynamic modelSpace,
            string labelLayer,
            string borderLayer,
            double originX,
            double originY,
            ReinforcementBars[] bars,
            int barCount,
            bool weightUnitKg,
            bool thicknessSchedule)
        {
            // Every shorter overload ends here, passing 1.0 as the last argument, so changing that
            // value changes every caller that uses the shorter forms. The return value is the
            // overload it calls's result, total weight in kg, whatever unit the labels use.
            return DrawBeamScheduleTable(modelSpace, labelLayer, borderLayer, originX, originY, bars, barCount, weightUnitKg, thicknessSchedule, 1.0);
        }
    }
}
