/*
 * Provides two shorter overloads of AnnotateSection that fill in defaults and forward every other
 * argument unchanged, in the same order, to the overload that also takes
 * realisticDetailingThickness and paperScale. The three-step chain (17 arguments, then 18, then
 * 19) keeps defaults in one place per level: the shortest overload sets thickness to false, and
 * the middle one sets paperScale to 1.0. Each returns the double produced by the fullest overload
 * unchanged.
 */
using Autodesk.AutoCAD.Interop;
using Autodesk.AutoCAD.Interop.Common;
using AutoCAD = Autodesk.AutoCAD.Interop;
using AcadLayer = Autodesk.AutoCAD.Interop.Common.Layer;
using AutoCADApp = Autodesk.AutoCAD.Interop.AcadApplication;
using WF = System.Windows.Forms;

namespace MIBEZO
{
    public static partial class BeamAutocadSectionDetails
    {
        // Backward compatible API used by older callers.
        public static double AnnotateSection(
            dynamic modelSpace,
            string labelLayer,
            string sectionLayer,
            double sectionLeftX,
            double sectionTopY,
            double widthReal,
            double heightReal,
            double theScale,
            double lineXR,
            int sectionIndex,
            ReinforcementBarsD[] barsD,
            int barsDCount,
            Stirrups[] stirrups,
            int stirrupsCount,
            int selectedSpan,
            int shearPart,
            string stirrupNote)
        {
            // Named arguments pin the two defaults, so this call behaves the same as calling the
            // 18-argument overload with realisticDetailingThickness set to false.
            return AnnotateSection(
                modelSpace,
                labelLayer,
                sectionLayer,
                sectionLeftX,
                sectionTopY,
                widthReal,
                heightReal,
                theScale,
                lineXR,
                sectionIndex,
                barsD,
                barsDCount,
                stirrups,
                stirrupsCount,
                selectedSpan,
                shearPart,
                stirrupNote,
                realisticDetailingThickness: false,
                paperScale: 1.0);
        }

        /// <summary>
        /// Lets callers choose realisticDetailingThickness while keeping paperScale at 1.0. All
        /// array and count parameters are passed through without checks, so any validation of
        /// barsDCount or stirrupsCount against the array lengths happens further down the chain.
        /// </summary>
        public static double AnnotateSection(
            dynamic modelSpace,
            string labelLayer,
            string sectionLayer,
            double sectionLeftX,
            double sectionTopY,
            double widthReal,
            double heightReal,
            double theScale,
            double lineXR,
            int sectionIndex,
            ReinforcementBarsD[] barsD,
            int barsDCount,
            Stirrups[] stirrups,
            int stirrupsCount,
            int selectedSpan,
            int shearPart,
            string stirrupNote,
            bool realisticDetailingThickness)
        {
            // Uses the named paperScale argument so this call binds to the 19-argument overload
            // rather than recursing into itself.
            return AnnotateSection(
                modelSpace,
                labelLayer,
                sectionLayer,
                sectionLeftX,
                sectionTopY,
                widthReal,
                heightReal,
                theScale,
                lineXR,
                sectionIndex,
                barsD,
                barsDCount,
                stirrups,
                stirrupsCount,
                selectedSpan,
                shearPart,
                stirrupNote,
                realisticDetailingThickness,
                paperScale: 1.0);
        }
    }
}
