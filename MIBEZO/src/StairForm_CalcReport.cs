/*
 * Builds the data object for a stair calculation report from several sources: the selected stair
 * element on the main form, values typed into text boxes, the stored structural section, and the
 * form's analysis and reinforcement arrays. BuildCalcReportData does the assembly, and the small
 * helpers turn missing, unparsable or out-of-range inputs into zero, NaN or an empty string, so a
 * partial model still yields a report. Spans, supports and bar marks are numbered from 1. Moment
 * envelopes are read per span from ResultValue3D in thirds, divided by 1000 and rounded to three
 * decimals.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    public partial class StairForm
    {
        internal StairCalcReportData BuildCalcReportData()
        {
            StairCalcReportData data = new StairCalcReportData();
            // A positive SelectedJaez takes precedence over Stair.SelectedforProp.
            // FillMomentEnvelope repeats this rule, so both must pick the same stair.
            int code = SelectedJaez > 0 ? SelectedJaez : Stair.SelectedforProp;
            data.Title = UiLang.T("Stair", "درج", "Лестница") + " " + code;

            string proj = Myglobals.TheFileName;
            if (!string.IsNullOrEmpty(proj))
                data.Project = Path.GetFileNameWithoutExtension(proj);

            MainForm main = F as MainForm;
            StairElements el = null;
            // The bounds check on Stair.Number comes before indexing StairElement. Without it an
            // invalid code would throw instead of leaving el null.
            if (main != null && code > 0 && code <= Stair.Number)
                el = main.StairElement[code];

            if (el != null && !string.IsNullOrWhiteSpace(el.Name))
                data.Title = el.Name;

            data.WidthM = el != null && el.Width > 0 ? el.Width : SafeBox(textBox6);
            // A positive AllZ wins over the element's stored height.
            data.HeightM = AllZ > 0 ? AllZ : (el != null ? el.Height : 0);
            data.ThicknessM = SafeBox(textBox5);
            data.Steps = el != null && el.StepsNumber > 0
                ? el.StepsNumber
                : (int)Math.Round(SafeBox(textBox2));
            // A blank or zero step count becomes one step. In that case StepRise equals the full
            // height rather than dividing by zero.
            if (data.Steps < 1)
                data.Steps = 1;
            data.StepRise = data.Steps > 0 ? data.HeightM / data.Steps : 0;
            // For example, a MaidaLength of 3.0 over 10 steps gives a run of 0.3. A non-positive
            // MaidaLength gives 0.
            data.StepRun = data.Steps > 0 && MaidaLength > 0 ? MaidaLength / data.Steps : 0;

            int secId = el != null ? el.Section : 0;
            StructuralStairSection sec;
            // The section fields are filled only when the lookup succeeds. Otherwise they keep
            // their defaults and the thickness stays at the text box value.
            if (StairSectionStoreAccess.TryGet(secId, out sec) && sec != null)
            {
                data.SectionName = string.IsNullOrEmpty(sec.LABEL) ? "Stair " + secId : sec.LABEL;
                data.CoverTopMm = sec.CoverTop;
                data.CoverBottomMm = sec.CoverBottom;
                // The section depth is used only when the text box gave zero or less.
                if (data.ThicknessM <= 0 && sec.D > 0)
                    data.ThicknessM = sec.D;
                data.Concrete = MaterialName(sec.Material);
                data.Steel = RebarMaterialName(sec.RebarMaterial1);
            }

            int spanCount = 0;
            // The span count is one less than the number of points. For example, 4 points give 3
            // spans and, in the support loop below, 4 supports.
            if (el != null && el.PointNumbers > 1)
                spanCount = el.PointNumbers - 1;

            data.HasMoments = (ResultValue3D != null && spanCount > 0);
            for (int i = 1; i <= spanCount; i++)
            {
                StairSpanCalcRow row = new StairSpanCalcRow();
                row.Index = i;
                // These arrays are read from index 1. An index past the end leaves the length at
                // its default instead of throwing.
                if (SpanLength2d != null && i < SpanLength2d.Length)
                    row.PlanLength = SpanLength2d[i];
                if (SpanLength3d != null && i < SpanLength3d.Length)
                    row.DevelopedLength = SpanLength3d[i];
                row.AsTop = AsAt(MomentUpSp, i);
                row.AsBottom = AsAt(MomentDnSp, i);
                row.BarsTop = BarCalloutAt(SpanBarsNUP, SpanBarsDUP, i);
                row.BarsBottom = BarCalloutAt(SpanBarsNDN, SpanBarsDDN, i);
                if (data.HasMoments)
                    FillMomentEnvelope(i, row);

                // A span counts as a flight when the Z values at its two end points differ by more
                // than 0.05.
                row.IsFlight = el != null && i < el.PointNumbers
                               && Math.Abs(el.PointZR[i] - el.PointZR[i + 1]) > 0.05;
                data.Spans.Add(row);
            }

            for (int j = 1; j <= spanCount + 1; j++)
            {
                StairSupportCalcRow s = new StairSupportCalcRow();
                s.Index = j;
                s.AsTop = AsAt(MomentUpSu, j);
                s.AsBottom = AsAt(MomentDnSu, j);
                s.BarsTop = BarCalloutAt(SupportBarsNUP, SupportBarsDUP, j);
                s.BarsBottom = BarCalloutAt(SupportBarsNDN, SupportBarsDDN, j);
                data.Supports.Add(s);
            }

            for (int k = 1; k <= LongitudinalBarsNumber; k++)
            {
                int pts = LongitudinalBarPoints[k];
                // A bar needs at least two points to have a segment, so shorter bars get no row.
                if (pts < 2)
                    continue;
                double len = LongitudinalBarLengthM(k);
                int perRow = LongitudinalBarN[k] > 0 ? LongitudinalBarN[k] : 1;
                StairBarCalcRow row = new StairBarCalcRow();
                row.Mark = k;
                row.TopFace = LongitudinalBarType[k] == 2;
                row.Spec = FormatLongitudinalBarSpec(perRow, LongitudinalBarD[k], len);
                row.Length = len;
                List<string> parts = new List<string>();
                // Each segment is the plan distance between consecutive points, rounded to two
                // decimals. For example, (0,0) to (3,4) gives "5", and the parts are joined as "5
                // + 1.2".
                for (int j = 1; j < pts; j++)
                {
                    double dx = LongitudinalBarX[k, j + 1] - LongitudinalBarX[k, j];
                    double dy = LongitudinalBarY[k, j + 1] - LongitudinalBarY[k, j];
                    double seg = Math.Sqrt(dx * dx + dy * dy);
                    parts.Add(Math.Round(seg, 2).ToString("0.##"));
                }

                row.Segments = string.Join(" + ", parts.ToArray());
                data.Bars.Add(row);
            }

            // A non-positive bar count falls back to StepsBarsPerMeter. Math.Max below then prints
            // any negative result as 0.
            int spacingUp = BarNumUP > 0 ? BarNumUP : StepsBarsPerMeter;
            int spacingDn = BarNumDN > 0 ? BarNumDN : StepsBarsPerMeter;
            data.DistTop = Math.Max(0, spacingUp) + "∅" + DiamMmFromStored(DiameterUP) + "/m";
            data.DistBottom = Math.Max(0, spacingDn) + "∅" + DiamMmFromStored(DiameterDN) + "/m";

            data.StepBars = Math.Max(0, StepsBarsPerMeter) + "∅" + DiamMmFromStored(StepsBarsD) + "/m";
            data.NosingBars = "∅" + DiamMmFromStored(StepsBarsDSh);

            // HasDesign depends only on the span moment arrays, not on the support ones.
            data.HasDesign = (MomentUpSp != null || MomentDnSp != null);
            return data;
        }

        /// <summary>
        /// Returns 0 for a null box or for text that does not parse. The parse uses the current
        /// culture's number format.
        /// </summary>
        private static double SafeBox(TextBox box)
        {
            if (box == null)
                return 0;
            double v;
            if (!double.TryParse(box.Text, out v))
                return 0;
            return v;
        }

        private static string MaterialName(int id)
        {
            // Material ids run from 1 to Material.Number. Any exception while loading yields an
            // empty name.
            if (id <= 0 || id > MIBEZO.Material.Number)
                return "";
            try
            {
                var mat = MaterialStoreAccess.EnsureMaterial(id);
                return mat.Name ?? "";
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// The index counts only materials with MType 0, in id order. For example, 2 returns the
        /// second such material. An exception on any material ends the search with an empty name.
        /// </summary>
        private static string RebarMaterialName(int steelListIndex)
        {
            if (steelListIndex <= 0)
                return "";
            int seen = 0;
            for (int id = 1; id <= MIBEZO.Material.Number; id++)
            {
                try
                {
                    var mat = MaterialStoreAccess.EnsureMaterial(id);
                    if (mat.MType != 0)
                        continue;
                    seen++;
                    if (seen == steelListIndex)
                        return mat.Name ?? "";
                }
                catch
                {
                    return "";
                }
            }

            return "";
        }

        private static double AsAt(double[] values, int index)
        {
            // NaN marks a missing value, so the report can tell it apart from a real zero area.
            if (values == null || index < 0 || index >= values.Length)
                return double.NaN;
            return values[index];
        }

        private static string BarCalloutAt(int[] counts, int[] diams, int index)
        {
            // An empty callout means there are no bars: an array is missing, the index is out of
            // range, or the count or diameter is not positive.
            if (counts == null || diams == null)
                return "";
            if (index < 0 || index >= counts.Length || index >= diams.Length)
                return "";
            if (counts[index] <= 0 || diams[index] <= 0)
                return "";
            return FormatBarCallout(counts[index], diams[index]);
        }

        private void FillMomentEnvelope(int span, StairSpanCalcRow row)
        {
            if (ResultValue3D == null)
                return;
            if (span < 0 || span >= ResultValue3D.GetLength(0))
                return;
            // hi is the span's number of analysis sections, taken from the element. Any failure
            // reading it, such as a null element or a short array, leaves 0.
            int hi = 0;
            try
            {
                MainForm main = F as MainForm;
                int code = SelectedJaez > 0 ? SelectedJaez : Stair.SelectedforProp;
                if (main != null && code > 0)
                    hi = main.StairElement[code].AnalisesSecNumbers[span];
            }
            catch
            {
                hi = 0;
            }

            int maxIdx = ResultValue3D.GetLength(1) - 1;
            if (hi > maxIdx)
                hi = maxIdx;
            if (hi < 0)
                hi = 0;
            // The section range is split into thirds that share their boundary indices. For
            // example, hi = 10 gives third = 3 and mid = 4, so the ranges are 0–3, 3–7 and 7–10.
            int third = hi / 3;
            int mid = hi - third - third;
            row.MomentPosLeft = Extreme(span, 0, third, true);
            row.MomentNegLeft = Extreme(span, 0, third, false);
            row.MomentPosMid = Extreme(span, third, third + mid, true);
            row.MomentNegMid = Extreme(span, third, third + mid, false);
            row.MomentPosRight = Extreme(span, third + mid, hi, true);
            row.MomentNegRight = Extreme(span, third + mid, hi, false);
        }

        private double Extreme(int span, int from, int to, bool positive)
        {
            if (ResultValue3D == null)
                return 0;
            int maxIdx = ResultValue3D.GetLength(1) - 1;
            if (to > maxIdx)
                to = maxIdx;
            if (from < 0)
                from = 0;
            if (to < from)
                to = from;
            // Starting from 0 means the positive extreme is never below 0 and the negative extreme
            // never above 0. A range of only negative values therefore reports 0 as its positive
            // moment.
            double best = 0;
            for (int i = from; i <= to; i++)
            {
                // Raw results are divided by 1000 before comparison and rounded to three decimals
                // on return.
                double v = ResultValue3D[span, i] / 1000.0;
                if (positive)
                {
                    if (v > best)
                        best = v;
                }
                else if (v < best)
                {
                    best = v;
                }
            }

            return Math.Round(best, 3);
        }
    }
}
