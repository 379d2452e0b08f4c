/*
 * Draws each story's cross-section of the selected column, with its main bars and reinforcement
 * label, into a drawing sink, stacking the sections downward, then adds a title. Sizes, bar
 * positions and results come from arrays on the designer form indexed by story from 1. Circular
 * sections are recognised through ColumnCircularDesign.IsCircularSection.
 */
using System;
using System.Globalization;
using System.Windows.Forms;

namespace MIBEZO
{
    /// <summary>Draws column sections and main bars on an <see cref="IBeamShopDraw"/> sink.</summary>
    public static class ColumnShopDraw
    {
        /// <summary>
        /// Returns without drawing when either argument is null, no main form is available, or no
        /// column is selected.
        /// </summary>
        public static void DrawFromDesigner(IBeamShopDraw sink, ColumnDesignerForm designer)
        {
            if (sink == null || designer == null) return;
            var frm = MainForm.TryGetMainForm();
            if (frm == null) return;

            int aam = designer.SelectedAamoodForDesign;
            if (aam < 1) return;
            int n = frm.AamoodElement[aam].SpanNumber;

            sink.SetPart(SheetBeamPart.Section, 0);
            double y = 0;
            for (int i = 1; i <= n; i++)
            {
                double wIn = (designer.WidthSec != null && i < designer.WidthSec.Length) ? designer.WidthSec[i] : 0;
                double hIn = (designer.HeightSec != null && i < designer.HeightSec.Length) ? designer.HeightSec[i] : 0;
                if (wIn < 1e-6 || hIn < 1e-6) continue;
                // Section types are read in reverse story order; with n = 4, story 1 uses
                // SpanSec[4].
                int memberRow = n - i + 1;
                int secType = (designer.SpanSec != null && memberRow < designer.SpanSec.Length)
                    ? designer.SpanSec[memberRow] : 0;
                bool circ = ColumnCircularDesign.IsCircularSection(secType);
                string title = i.ToString(CultureInfo.InvariantCulture);
                // The title falls back to the story number, and any exception from the
                // display-name lookup is ignored.
                try
                {
                    if (designer.TryGetStoryDisplayName(i, n, out string st)) title = st;
                }
                catch { }

                double cx = 0, cy = y;
                if (circ)
                {
                    double r = Math.Max(wIn, hIn) / 2;
                    sink.AddCircle("Concrete", 8, cx, cy, r);
                    sink.AddText("Labels", 7, title, cx - r, cy + r + 0.05, 0.08);
                }
                else
                {
                    double[] poly = new double[]
                    {
                        cx - wIn / 2, cy - hIn / 2,
                        cx + wIn / 2, cy - hIn / 2,
                        cx + wIn / 2, cy + hIn / 2,
                        cx - wIn / 2, cy + hIn / 2
                    };
                    sink.AddLwPolyline("Concrete", 8, poly, closed: true);
                    sink.AddText("Labels", 7, title, cx - wIn / 2, cy + hIn / 2 + 0.05, 0.08);
                }

                int nb = (designer.ReinforcementNumber != null && i < designer.ReinforcementNumber.Length)
                    ? designer.ReinforcementNumber[i] : 0;
                for (int b = 1; b <= nb; b++)
                {
                    if (designer.BarXR == null || designer.BarYR == null) break;
                    // Bar coordinates are divided by 1000 and placed relative to the section
                    // centre. The drawn radius is the diameter over 2000, at least 0.004, and the
                    // diameter defaults to 14 when no diameter array exists.
                    double bx = designer.BarXR[i, b] / 1000.0;
                    double by = designer.BarYR[i, b] / 1000.0;
                    double dia = designer.BarDiR != null ? designer.BarDiR[i, b] : 14;
                    double r = Math.Max(dia / 2000.0, 0.004);
                    sink.AddFilledDisk("LongBars", 1, cx + bx, cy + by, r, 12);
                }

                string lab = "";
                if (designer.ReinforcementAmount != null && i < designer.ReinforcementAmount.Length)
                {
                    string cirSuffix = circ ? " CR" : "";
                    // A negative amount, which FindReinforcement writes when no ring layout
                    // passes, is labelled As=FAIL.
                    lab = designer.ReinforcementAmount[i] < 0
                        ? "As=FAIL" + cirSuffix
                        : string.Format(CultureInfo.InvariantCulture, "As={0:0} mm2  n={1} Ø{2}{3}",
                            designer.ReinforcementAmount[i], nb,
                            designer.ReinforcementDiameter != null ? designer.ReinforcementDiameter[i] : 0,
                            cirSuffix);
                }
                sink.AddText("Labels", 7, lab, cx + Math.Max(wIn, hIn) / 2 + 0.05, cy, 0.06);

                // Each drawn section moves the next one down by its larger dimension plus 0.4.
                // Skipped stories leave y unchanged.
                y -= Math.Max(wIn, hIn) + 0.4;
            }

            sink.SetPart(SheetBeamPart.Title, 0);
            sink.AddText("Labels", 7, "Column " + aam + " — " + designer.SelectedColumnDisplayName,
                -0.5, 0.3, 0.1);
        }
    }
}
