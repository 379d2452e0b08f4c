/*
 * Draws single-line text and straight lines into an AutoCAD drawing space through late-bound COM
 * calls, then sets layer, color and alignment on each new entity. Each entity is created before
 * its properties are set, so a failing property leaves it in the drawing with defaults. Two small
 * holders collect bar callout positions and stirrup schedule rows.
 */
using System.Collections.Generic;

namespace MIBEZO
{
    public static partial class BeamAutocadSectionDetails
    {
        // Drawing helpers

        private sealed class BarCallout
        {
            public int Kind;
            public int Diameter;
            public double Z;
            public readonly List<double> Ys = new List<double>();
            /// <summary>
            /// Count follows Ys, so each added Y position adds one to it.
            /// </summary>
            public int Count { get { return Ys.Count; } }
        }

        private sealed class StirrupScheduleGroup
        {
            public int Diameter;
            public double A;
            public double B;
            public double L;
            /// <summary>
            /// Count here is set by the caller, unlike BarCallout where it is derived.
            /// </summary>
            public int Count;
            public Stirrups Sample;
        }

        public static void AddLabel(dynamic ms, string layer, string text, double x, double y, double height, Autodesk.AutoCAD.Interop.Common.AcColor color, bool rightAlign, bool centerAlign)
        {
            // Null or empty text creates no entity at all.
            if (string.IsNullOrEmpty(text)) return;
            double[] insert = new double[] { x, y, 0.0 };
            dynamic t = ms.AddText(text, insert, height);
            // Any failure here is swallowed, so later properties stay at their defaults.
            try
            {
                if (!string.IsNullOrEmpty(layer)) t.Layer = layer;
                t.color = color;
                t.Backward = false;
                t.Rotation = 0;
                if (centerAlign)
                {
                    t.Alignment = Autodesk.AutoCAD.Interop.Common.AcAlignment.acAlignmentCenter;
                    // For non-left alignment the alignment point is set to the same spot, keeping
                    // the text anchored at x, y.
                    try { t.TextAlignmentPoint = insert; } catch { }
                }
                else if (rightAlign)
                {
                    t.Alignment = Autodesk.AutoCAD.Interop.Common.AcAlignment.acAlignmentRight;
                    try { t.TextAlignmentPoint = insert; } catch { }
                }
                else
                {
                    // Left alignment anchors on the insertion point, so no alignment point is set.
                    t.Alignment = Autodesk.AutoCAD.Interop.Common.AcAlignment.acAlignmentLeft;
                }
            }
            catch { }
        }

        public static void AddLine(dynamic ms, string layer, Autodesk.AutoCAD.Interop.Common.AcColor color, double x1, double y1, double x2, double y2)
        {
            double[] p1 = new double[] { x1, y1, 0.0 };
            double[] p2 = new double[] { x2, y2, 0.0 };
            dynamic ln = ms.AddLine(p1, p2);
            // An empty layer keeps the current default layer.
            try
            {
                if (!string.IsNullOrEmpty(layer)) ln.Layer = layer;
                ln.color = color;
            }
            catch { }
        }

    }
}
