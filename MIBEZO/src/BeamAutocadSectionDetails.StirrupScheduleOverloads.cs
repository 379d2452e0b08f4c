/*
 * Three overloads of the stirrup schedule table drawing call, each adding one argument and
 * forwarding to the next longer form. The shorter forms fill in defaults and return the forwarded
 * double unchanged.
 */
using ETABSv1;

namespace MIBEZO
{
    public static partial class BeamAutocadSectionDetails
    {
        /// <summary>
        /// Defaults weightUnitKg to true and realisticThickness to false, so calling this equals
        /// calling the nine-argument form with (true, false).
        /// </summary>
        public static double DrawStirrupScheduleTable(
            dynamic   modelSpace,
            string    labelLayer,
            string    borderLayer,
            double    originX,
            double    originY,
            Stirrups[] stirrups,
            int        stirrupsCount)
        {
            return DrawStirrupScheduleTable(
                modelSpace, labelLayer, borderLayer, originX, originY,
                stirrups, stirrupsCount, true, false);
        }

        /// <summary>
        /// Keeps the caller's weightUnitKg and fixes realisticThickness at false.
        /// </summary>
        public static double DrawStirrupScheduleTable(
            dynamic   modelSpace,
            string    labelLayer,
            string    borderLayer,
            double    originX,
            double    originY,
            Stirrups[] stirrups,
            int        stirrupsCount,
            bool      weightUnitKg)
        {
            return DrawStirrupScheduleTable(
                modelSpace, labelLayer, borderLayer, originX, originY,
                stirrups, stirrupsCount, weightUnitKg, false);
        }

        /// <summary>
        /// Passes all nine arguments through unchanged and adds 1.0 as the final argument of the
        /// ten-argument form.
        /// </summary>
        public static double DrawStirrupScheduleTable(
            dynamic   modelSpace,
            string    labelLayer,
            string    borderLayer,
            double    originX,
            double    originY,
            Stirrups[] stirrups,
            int        stirrupsCount,
            bool      weightUnitKg,
            bool      realisticThickness)
        {
            return DrawStirrupScheduleTable(
                modelSpace, labelLayer, borderLayer, originX, originY,
                stirrups, stirrupsCount, weightUnitKg, realisticThickness, 1.0);
        }
    }
}
