/*
 * Writes the reinforcement data held by the main form's element arrays and several static stores
 * to a plain-text file next to the current model file, mostly one value per line. SaveJawaezFile
 * builds the target path from Myglobals.TheFileName. It then writes sections in a fixed order:
 * Jaez elements, a frame-to-Jaez map, Aamood elements, a frame-to-Aamood map, stairs, footings,
 * strip footings, rectangular shapes, multi-line bars, line bars and single bars. Nearly every
 * list is preceded by its own count line, and almost all loops index from 1. Some sections carry
 * no count of their own, so a reader must consume lines in exactly this order and take those
 * counts from the model. Both compaction calls run before their counts are read, so each written
 * count matches the records that follow it.
 */
using System;
using System.Runtime;
using System.Windows.Forms;
using System.IO;
using Microsoft.Win32;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    public partial class AmsDraw
    {
        /// <summary>
        /// Takes no arguments and returns nothing. All input comes from static state and from the
        /// form returned by MainForm.TryGetMainForm. Any exception, such as a file name without a
        /// dot or a failed cast, propagates to the caller.
        /// </summary>
        public static void SaveJawaezFile()
        {
            System.Windows.Forms.Form x;
            // Every element array used below (JaezElement, AamoodElement, StairElement,
            // StripElement, RecShapeG, MultiLineBarsG, LineBarG, BarG) is read through this form
            // by casting it to MIBEZO.MainForm. If the form is another Form type, the first cast
            // throws InvalidCastException. If it is null, the first member access through it
            // throws NullReferenceException.
            x = MainForm.TryGetMainForm();
            int a;
            string b;
            int c;
            string d;
            // The output path comes from the model file name by swapping its extension text for
            // the suffix. For example, "C:\proj\model.mib" gives d = ".mib" and F =
            // "C:\proj\modelReinforcements", with no dot or extension left.
            b = Myglobals.TheFileName;
            // LastIndexOf finds the final dot, so only the last extension is taken: "model.v2.mib"
            // gives ".mib". With no dot, c is -1 and the Substring call throws
            // ArgumentOutOfRangeException before any file is created.
            c = b.LastIndexOf(".");
            d = b.Substring(c, b.Length - c);
            string suffix = "Reinforcements";
            string F = b.Replace(d, suffix);

            // The StreamWriter creates the file or overwrites an existing one, and uses UTF-8 by
            // default. Numbers passed to WriteLine are formatted with the current culture, so a
            // reader must parse them with the same culture to get the same values back.
            var sw = new System.IO.StreamWriter(F);
            // Compaction runs before Jaez.Number is read. The count written next and the 1..Number
            // loop therefore both see the compacted state, and the count line agrees with the
            // number of records that follow.
            MIBEZO.Core.Model.JaezAamoodStoreAccess.CompactEmptyJaezes();
            // The loop reads JaezElement[a] for a = 1..Number, so the form's array must hold at
            // least Number + 1 slots. Slot 0 is never written.
            sw.WriteLine(Jaez.Number);
            for (a = 1; a <= Jaez.Number; a++)
            {
                // elem and the later ((MIBEZO.MainForm)x).JaezElement[a] expressions index the
                // same array slot. The rest of the record is read from whatever object that slot
                // holds.
                var elem = ((MIBEZO.MainForm)x).JaezElement[a];
                // Each Jaez record always opens with Name and then Type. Only after these comes
                // the optional design line, then the span count.
                sw.WriteLine(elem.Name);
                sw.WriteLine(elem.Type);
                // The design line is written only when DesignLoadMode is 1 or more. A reader tells
                // it apart from the span count that would otherwise follow by its "DES:" prefix.
                if (elem != null && elem.DesignLoadMode >= 1)
                {
                    // Three numbers joined by commas, then three text fields joined by '|'. For
                    // example, mode 2, case index 0 and combo index 3 produce
                    // "DES:2,0,3|name|formula|label". The text fields go through
                    // SanitizeReinforcementDesField before they are joined.
                    sw.WriteLine(
                        "DES:"
                        + elem.DesignLoadMode + ","
                        + elem.DesignLoadCaseIndex0 + ","
                        + elem.DesignLoadComboIndex0 + "|"
                        + SanitizeReinforcementDesField(elem.DesignLoadName) + "|"
                        + SanitizeReinforcementDesField(elem.DesignLoadFormula) + "|"
                        + SanitizeReinforcementDesField(elem.DesignModeLabel));
                }
                // The span count drives the span loop below. It also drives the support loop
                // (SpanNumber + 1 entries) and, through f2, the per-span bar and support-bar
                // loops, so all of these sections depend on this one value.
                sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].SpanNumber);
                // h is a running index across all spans of this element, not a per-span index.
                // anystart is flat: if span 1 has 2 beams and span 2 has 1, span 1 writes
                // anystart[1] and anystart[2], and span 2 writes anystart[3].
                int h = 0;
                int e;
                var loopTo = ((MainForm)x).JaezElement[a].SpanNumber;
                for (e = 1; e <= loopTo; e++)
                {
                    // Six values per span: length, section, then four covers in the order top,
                    // bottom, left, right.
                    sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].SpanLength[e]);
                    sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].SpanSection[e]);
                    sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].SpanCoverTop[e]);
                    sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].SpanCoverBottom[e]);
                    sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].SpanCoverLeft[e]);
                    sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].SpanCoverRight[e]);

                    // The beam count for this span is followed by one pair per beam: the beam
                    // entry from SpanBeams[e, f], then the matching anystart value at the running
                    // index h.
                    sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].SpanBeamsNumber[e]);
                    int f;
                    var loopTo1 = ((MIBEZO.MainForm)x).JaezElement[a].SpanBeamsNumber[e];
                    for (f = 1; f <= loopTo1; f++)
                    {
                        sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].SpanBeams[e, f]);
                        h = h + 1;
                        sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].anystart[h]);
                    }
                }

                int f2;
                // Supports run one past the span count, one pair (number, width) per support.
                // Three spans give four pairs, which is eight lines.
                var loopTo2 = ((MIBEZO.MainForm)x).JaezElement[a].SpanNumber + 1;
                for (f2 = 1; f2 <= loopTo2; f2++)
                {
                    sw.WriteLine(((MainForm)x).JaezElement[a].SupportNO[f2]);
                    sw.WriteLine(((MainForm)x).JaezElement[a].SupportWeidth[f2]);
                }


                // f2 is reused here to hold SpanNumber. It also bounds the support-bar loop
                // further down (f2 + 1), so f2 must stay unchanged between these two loops.
                f2 = ((MIBEZO.MainForm)x).JaezElement[a].SpanNumber;
                for (e = 1; e <= f2; e++)
                {
                    int k;
                    var loopTo3 = 3;
                    // Each span always writes exactly three shear zones of three values each (Dis,
                    // Z1, Z2), which is nine lines. The two SpanShearX values follow them.
                    for (k = 1; k <= loopTo3; k++)
                    {
                        sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].SpanShearDis[e, k]);
                        sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].SpanShearZ1[e, k]);
                        sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].SpanShearZ2[e, k]);
                    }

                    sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].SpanShearX[e, 1]);
                    sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].SpanShearX[e, 2]);
                    // Bar groups follow a count-then-records pattern: the group count, then No, D
                    // and Ki for each group. A count of 0 writes only the count line. For example,
                    // 2 top groups give 1 + 6 = 7 lines.
                    sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].BarsSpUpGR[e]);
                    var loopTo4 = ((MIBEZO.MainForm)x).JaezElement[a].BarsSpUpGR[e];
                    for (k = 1; k <= loopTo4; k++)
                    {
                        sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].BarsSpUpNo[e, k]);
                        sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].BarsSpUpD[e, k]);
                        sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].BarsSpUpKi[e, k]);
                    }

                    // Bottom span bars use the same three-value group layout as the top bars.
                    sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].BarsSpDnGR[e]);
                    var loopTo5 = ((MIBEZO.MainForm)x).JaezElement[a].BarsSpDnGR[e];
                    for (k = 1; k <= loopTo5; k++)
                    {
                        sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].BarsSpDnNo[e, k]);
                        sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].BarsSpDnD[e, k]);
                        sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].BarsSpDnKi[e, k]);
                    }

                    // Shear-bar groups carry four values each, adding Dis after No, D and Ki.
                    sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].ShearBarsSpGR[e]);
                    var loopTo6 = ((MIBEZO.MainForm)x).JaezElement[a].ShearBarsSpGR[e];
                    for (k = 1; k <= loopTo6; k++)
                    {
                        sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].ShearBarsSpNo[e, k]);
                        sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].ShearBarsSpD[e, k]);
                        sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].ShearBarsSpKi[e, k]);
                        sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].ShearBarsSpDis[e, k]);
                    }
                }

                int g2;
                var loopTo7 = f2 + 1;
                // Support bars cover f2 + 1 positions, matching the support list. Each position
                // writes, in order, top groups, bottom groups, left shear groups and right shear
                // groups, each with its own count line.
                for (g2 = 1; g2 <= loopTo7; g2++)
                {
                    sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].BarsSuUpGR[g2]);
                    int j;
                    var loopTo8 = ((MIBEZO.MainForm)x).JaezElement[a].BarsSuUpGR[g2];
                    for (j = 1; j <= loopTo8; j++)
                    {
                        sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].BarsSuUpNo[g2, j]);
                        sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].BarsSuUpD[g2, j]);
                        sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].BarsSuUpKi[g2, j]);
                    }

                    sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].BarsSuDnGR[g2]);
                    int i;
                    var loopTo9 = ((MIBEZO.MainForm)x).JaezElement[a].BarsSuDnGR[g2];
                    for (i = 1; i <= loopTo9; i++)
                    {
                        sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].BarsSuDnNo[g2, i]);
                        sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].BarsSuDnD[g2, i]);
                        sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].BarsSuDnKi[g2, i]);
                    }

                    // Left and right shear groups use the same four-value layout as span shear
                    // groups. Their loops reuse i2 because each loop sets it afresh.
                    sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].ShearBarsSuLGR[g2]);
                    int i2;
                    var loopTo10 = ((MIBEZO.MainForm)x).JaezElement[a].ShearBarsSuLGR[g2];
                    for (i2 = 1; i2 <= loopTo10; i2++)
                    {
                        sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].ShearBarsSuLNo[g2, i2]);
                        sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].ShearBarsSuLD[g2, i2]);
                        sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].ShearBarsSuLKi[g2, i2]);
                        sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].ShearBarsSuLDis[g2, i2]);
                    }

                    sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].ShearBarsSuRGR[g2]);
                    var loopTo11 = ((MIBEZO.MainForm)x).JaezElement[a].ShearBarsSuRGR[g2];
                    for (i2 = 1; i2 <= loopTo11; i2++)
                    {
                        sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].ShearBarsSuRNo[g2, i2]);
                        sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].ShearBarsSuRD[g2, i2]);
                        sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].ShearBarsSuRKi[g2, i2]);
                        sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].ShearBarsSuRDis[g2, i2]);
                    }
                }


                // Bars with explicit point paths: kind, diameter, number and point count for each
                // bar, then an X, Y, Z triple for each point. A bar with 3 points writes 4 + 9 =
                // 13 lines.
                sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].ReinforcementBarNumber);
                int f3;
                var loopTo12 = ((MIBEZO.MainForm)x).JaezElement[a].ReinforcementBarNumber;
                for (f3 = 1; f3 <= loopTo12; f3++)
                {
                    sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].ReinforcementKind[f3]);
                    sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].ReinforcementDiameter[f3]);
                    sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].ReinforcementNumber[f3]);
                    sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].ReinforcementPointNumbers[f3]);
                    int j4;
                    var loopTo13 = ((MIBEZO.MainForm)x).JaezElement[a].ReinforcementPointNumbers[f3];
                    for (j4 = 1; j4 <= loopTo13; j4++)
                    {
                        sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].ReinforcementPointXR[f3, j4]);
                        sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].ReinforcementPointYR[f3, j4]);
                        sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].ReinforcementPointZR[f3, j4]);
                    }
                }

                // This second bar list differs from the one above. It writes an in-group value
                // where the other writes a number, in the order kind, group, diameter, point
                // count, then X, Y, Z triples.
                sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].ReinforcementBarNumberD);
                int f4;
                var loopTo14 = ((MIBEZO.MainForm)x).JaezElement[a].ReinforcementBarNumberD;
                for (f4 = 1; f4 <= loopTo14; f4++)
                {
                    sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].ReinforcementKindD[f4]);
                    sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].ReinforcementInGroupD[f4]);
                    sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].ReinforcementDiameterD[f4]);
                    sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].ReinforcementPointNumbersD[f4]);
                    int j5;
                    var loopTo15 = ((MIBEZO.MainForm)x).JaezElement[a].ReinforcementPointNumbersD[f4];
                    for (j5 = 1; j5 <= loopTo15; j5++)
                    {
                        sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].ReinforcementPointXRD[f4, j5]);
                        sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].ReinforcementPointYRD[f4, j5]);
                        sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].ReinforcementPointZRD[f4, j5]);
                    }
                }

                // Each stirrup writes six header values (span, group, sub-group, number, diameter,
                // point count), then an X, Y, Z triple for each point.
                sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].stirrupsNumber);
                int f5;
                var loopTo16 = ((MIBEZO.MainForm)x).JaezElement[a].stirrupsNumber;
                for (f5 = 1; f5 <= loopTo16; f5++)
                {
                    sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].stirrupInSpan[f5]);
                    sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].stirrupInGroup[f5]);
                    sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].stirrupInGroupSub[f5]);
                    sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].stirrupInNum[f5]);
                    sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].stirrupDiameter[f5]);
                    sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].stirrupPointNumbers[f5]);
                    int j6;
                    var loopTo17 = ((MIBEZO.MainForm)x).JaezElement[a].stirrupPointNumbers[f5];
                    for (j6 = 1; j6 <= loopTo17; j6++)
                    {
                        sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].stirrupPointXR[f5, j6]);
                        sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].stirrupPointYR[f5, j6]);
                        sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].stirrupPointZR[f5, j6]);
                    }
                }

                // The section count is followed by one distance per section. This ends the Jaez
                // record.
                sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].SectionNumber);
                int f6;
                var loopTo18 = ((MIBEZO.MainForm)x).JaezElement[a].SectionNumber;
                for (f6 = 1; f6 <= loopTo18; f6++)
                {
                    sw.WriteLine(((MIBEZO.MainForm)x).JaezElement[a].SectionDis[f6]);
                }
            }

            // One line per frame, giving that frame's Jaez link. No count line is written first,
            // so a reader must take the frame count from the model. The map comes after all Jaez
            // records and before the Aamood count.
            var loopTo19 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount();
            for (a = 1; a <= loopTo19; a++)
                sw.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameInJaez(a));

            // Aamoodha
            MIBEZO.Core.Model.JaezAamoodStoreAccess.CompactEmptyAamoods();
            // CompactEmptyAamoods, called on the line above, runs before Aamood.Number is read.
            // The count written here therefore matches the records below, just as in the Jaez
            // section.
            sw.WriteLine(Aamood.Number);

            int b1;
            var loopTo20 = Aamood.Number;
            for (b1 = 1; b1 <= loopTo20; b1++)
            {
                // An Aamood record opens with four header lines (Name, Type, Location, Style), one
                // more than a Jaez record. The same optional "DES:" line may follow.
                var aelem = ((MIBEZO.MainForm)x).AamoodElement[b1];
                sw.WriteLine(aelem.Name);
                sw.WriteLine(aelem.Type);
                sw.WriteLine(aelem.Location);
                sw.WriteLine(aelem.Style);
                // The design line has the same format as in the Jaez section, including the prefix
                // a reader uses to detect it.
                if (aelem != null && aelem.DesignLoadMode >= 1)
                {
                    sw.WriteLine(
                        "DES:"
                        + aelem.DesignLoadMode + ","
                        + aelem.DesignLoadCaseIndex0 + ","
                        + aelem.DesignLoadComboIndex0 + "|"
                        + SanitizeReinforcementDesField(aelem.DesignLoadName) + "|"
                        + SanitizeReinforcementDesField(aelem.DesignLoadFormula) + "|"
                        + SanitizeReinforcementDesField(aelem.DesignModeLabel));
                }
                // Aamood spans write three values each (length, section and a single cover), then
                // a beam count and the beam entries. No anystart values are written, unlike Jaez
                // spans.
                sw.WriteLine(((MIBEZO.MainForm)x).AamoodElement[b1].SpanNumber);
                int c2;
                var loopTo21 = ((MIBEZO.MainForm)x).AamoodElement[b1].SpanNumber;
                for (c2 = 1; c2 <= loopTo21; c2++)
                {
                    sw.WriteLine(((MIBEZO.MainForm)x).AamoodElement[b1].SpanLength[c2]);
                    sw.WriteLine(((MIBEZO.MainForm)x).AamoodElement[b1].SpanSection[c2]);
                    sw.WriteLine(((MIBEZO.MainForm)x).AamoodElement[b1].SpanCover[c2]);

                    sw.WriteLine(((MIBEZO.MainForm)x).AamoodElement[b1].SpanBeamsNumber[c2]);
                    int d2;
                    var loopTo22 = ((MIBEZO.MainForm)x).AamoodElement[b1].SpanBeamsNumber[c2];
                    for (d2 = 1; d2 <= loopTo22; d2++)
                    {
                        sw.WriteLine(((MIBEZO.MainForm)x).AamoodElement[b1].SpanBeams[c2, d2]);
                    }
                }

                int d3;
                var loopTo23 = ((MIBEZO.MainForm)x).AamoodElement[b1].SpanNumber + 1;
                // As for Jaez, there are SpanNumber + 1 support pairs.
                for (d3 = 1; d3 <= loopTo23; d3++)
                {
                    sw.WriteLine(((MIBEZO.MainForm)x).AamoodElement[b1].SupportNO[d3]);
                    sw.WriteLine(((MIBEZO.MainForm)x).AamoodElement[b1].SupportWeidth[d3]);
                }

                int e2;
                // d3 is reused to hold the span count for the per-span bar block.
                d3 = ((MIBEZO.MainForm)x).AamoodElement[b1].SpanNumber;
                var loopTo24 = d3;
                for (e2 = 1; e2 <= loopTo24; e2++)
                {
                    // Six per-span bar values come first. BarsNumber, the first of them, also sets
                    // how many bars follow, each with five values (XR, YR, DiR, Material, ED).
                    // Four bars write 6 + 20 = 26 lines.
                    sw.WriteLine(((MIBEZO.MainForm)x).AamoodElement[b1].BarsNumber[e2]);
                    sw.WriteLine(((MIBEZO.MainForm)x).AamoodElement[b1].BarsDiameter[e2]);
                    sw.WriteLine(((MIBEZO.MainForm)x).AamoodElement[b1].BarsDiameterC[e2]);
                    sw.WriteLine(((MIBEZO.MainForm)x).AamoodElement[b1].BarsAmount[e2]);
                    sw.WriteLine(((MIBEZO.MainForm)x).AamoodElement[b1].BarsRatio[e2]);
                    sw.WriteLine(((MIBEZO.MainForm)x).AamoodElement[b1].BarsDistance[e2]);
                    int e3 = ((MIBEZO.MainForm)x).AamoodElement[b1].BarsNumber[e2];
                    int f4;
                    var loopTo25 = e3;
                    for (f4 = 1; f4 <= loopTo25; f4++)
                    {
                        sw.WriteLine(((MIBEZO.MainForm)x).AamoodElement[b1].BarXR[e2, f4]);
                        sw.WriteLine(((MIBEZO.MainForm)x).AamoodElement[b1].BarYR[e2, f4]);
                        sw.WriteLine(((MIBEZO.MainForm)x).AamoodElement[b1].BarDiR[e2, f4]);
                        sw.WriteLine(((MIBEZO.MainForm)x).AamoodElement[b1].BarMaterial[e2, f4]);
                        sw.WriteLine(((MIBEZO.MainForm)x).AamoodElement[b1].BarED[e2, f4]);
                    }

                    // STIRRUPS
                    sw.WriteLine(((MIBEZO.MainForm)x).AamoodElement[b1].AsawerDisTop[e2]);
                    sw.WriteLine(((MIBEZO.MainForm)x).AamoodElement[b1].AsawerDisMiddle[e2]);
                    sw.WriteLine(((MIBEZO.MainForm)x).AamoodElement[b1].AsawerDisBottom[e2]);
                    sw.WriteLine(((MIBEZO.MainForm)x).AamoodElement[b1].AsawerSTop[e2]);
                    sw.WriteLine(((MIBEZO.MainForm)x).AamoodElement[b1].AsawerSMiddle[e2]);
                    sw.WriteLine(((MIBEZO.MainForm)x).AamoodElement[b1].AsawerSBottom[e2]);
                    sw.WriteLine(((MIBEZO.MainForm)x).AamoodElement[b1].AsawerDiameter[e2]);
                    // After the three distances, three spacings and the diameter, AsawerNumber is
                    // written. It then bounds the corner loop below through e3.
                    sw.WriteLine(((MIBEZO.MainForm)x).AamoodElement[b1].AsawerNumber[e2]);
                    e3 = ((MIBEZO.MainForm)x).AamoodElement[b1].AsawerNumber[e2];
                    int f5;
                    var loopTo26 = e3;
                    // This loop starts at 0 and includes AsawerNumber, so it writes AsawerNumber +
                    // 1 entries, each with four corners of X and Y. An AsawerNumber of 2 writes 3
                    // × 4 × 2 = 24 lines. A reader must also loop from 0.
                    for (f5 = 0; f5 <= loopTo26; f5++)
                    {
                        int f6;
                        var loopTo27 = 4;
                        for (f6 = 1; f6 <= loopTo27; f6++)
                        {
                            sw.WriteLine(((MIBEZO.MainForm)x).AamoodElement[b1].AsawerX[e2, f5, f6]);
                            sw.WriteLine(((MIBEZO.MainForm)x).AamoodElement[b1].AsawerY[e2, f5, f6]);
                        }
                    }
                }

                // Aamood records carry only this in-group bar list and the stirrup list. There is
                // no plain reinforcement list and no section list, so their layout diverges from
                // Jaez here.
                sw.WriteLine(((MIBEZO.MainForm)x).AamoodElement[b1].ReinforcementBarNumberD);
                int f7;
                var loopTo28 = ((MIBEZO.MainForm)x).AamoodElement[b1].ReinforcementBarNumberD;
                for (f7 = 1; f7 <= loopTo28; f7++)
                {
                    sw.WriteLine(((MIBEZO.MainForm)x).AamoodElement[b1].ReinforcementKindD[f7]);


                    sw.WriteLine(((MIBEZO.MainForm)x).AamoodElement[b1].ReinforcementInGroupD[f7]);


                    sw.WriteLine(((MIBEZO.MainForm)x).AamoodElement[b1].ReinforcementDiameterD[f7]);
                    sw.WriteLine(((MIBEZO.MainForm)x).AamoodElement[b1].ReinforcementPointNumbersD[f7]);
                    int k5;
                    var loopTo29 = ((MIBEZO.MainForm)x).AamoodElement[b1].ReinforcementPointNumbersD[f7];
                    for (k5 = 1; k5 <= loopTo29; k5++)
                    {
                        sw.WriteLine(((MIBEZO.MainForm)x).AamoodElement[b1].ReinforcementPointXRD[f7, k5]);
                        sw.WriteLine(((MIBEZO.MainForm)x).AamoodElement[b1].ReinforcementPointYRD[f7, k5]);
                        sw.WriteLine(((MIBEZO.MainForm)x).AamoodElement[b1].ReinforcementPointZRD[f7, k5]);
                    }
                }

                // Stirrups use the same six-header-plus-triples layout as in Jaez records. This
                // ends the Aamood record.
                sw.WriteLine(((MIBEZO.MainForm)x).AamoodElement[b1].stirrupsNumber);
                int f8;
                var loopTo30 = ((MIBEZO.MainForm)x).AamoodElement[b1].stirrupsNumber;
                for (f8 = 1; f8 <= loopTo30; f8++)
                {
                    sw.WriteLine(((MIBEZO.MainForm)x).AamoodElement[b1].stirrupInSpan[f8]);
                    sw.WriteLine(((MIBEZO.MainForm)x).AamoodElement[b1].stirrupInGroup[f8]);
                    sw.WriteLine(((MIBEZO.MainForm)x).AamoodElement[b1].stirrupInGroupSub[f8]);
                    sw.WriteLine(((MIBEZO.MainForm)x).AamoodElement[b1].stirrupInNum[f8]);
                    sw.WriteLine(((MIBEZO.MainForm)x).AamoodElement[b1].stirrupDiameter[f8]);
                    sw.WriteLine(((MIBEZO.MainForm)x).AamoodElement[b1].stirrupPointNumbers[f8]);
                    int k6;
                    var loopTo31 = ((MIBEZO.MainForm)x).AamoodElement[b1].stirrupPointNumbers[f8];
                    for (k6 = 1; k6 <= loopTo31; k6++)
                    {
                        sw.WriteLine(((MIBEZO.MainForm)x).AamoodElement[b1].stirrupPointXR[f8, k6]);
                        sw.WriteLine(((MIBEZO.MainForm)x).AamoodElement[b1].stirrupPointYR[f8, k6]);
                        sw.WriteLine(((MIBEZO.MainForm)x).AamoodElement[b1].stirrupPointZR[f8, k6]);
                    }
                }
            }

            var loopTo32 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount();
            // The frame-to-Aamood map mirrors the Jaez map: one line per frame and no count line.
            for (b1 = 1; b1 <= loopTo32; b1++)
                sw.WriteLine(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameInAamood(b1));

            // The stair count is written, but stair records have no name or type lines. Each
            // starts directly with per-point bar data.
            sw.WriteLine(Stair.Number);
            int i7, j7;
            var loopTo33 = Stair.Number;
            for (j7 = 1; j7 <= loopTo33; j7++)
            {
                // PointNumbers is read but never written. A reader must know each stair's point
                // count from the model. Each point writes eight values: span bars count and
                // diameter up and down, then support bars the same way.
                var loopTo34 = ((MIBEZO.MainForm)x).StairElement[j7].PointNumbers;
                for (i7 = 1; i7 <= loopTo34; i7++)
                {
                    sw.WriteLine(((MIBEZO.MainForm)x).StairElement[j7].SpanBarsNUP[i7]);
                    sw.WriteLine(((MIBEZO.MainForm)x).StairElement[j7].SpanBarsDUP[i7]);
                    sw.WriteLine(((MIBEZO.MainForm)x).StairElement[j7].SpanBarsNDN[i7]);
                    sw.WriteLine(((MIBEZO.MainForm)x).StairElement[j7].SpanBarsDDN[i7]);
                    sw.WriteLine(((MIBEZO.MainForm)x).StairElement[j7].SupportBarsNUP[i7]);
                    sw.WriteLine(((MIBEZO.MainForm)x).StairElement[j7].SupportBarsDUP[i7]);
                    sw.WriteLine(((MIBEZO.MainForm)x).StairElement[j7].SupportBarsNDN[i7]);
                    sw.WriteLine(((MIBEZO.MainForm)x).StairElement[j7].SupportBarsDDN[i7]);
                }

                // Four per-stair scalars: bar counts up and down, then diameters up and down.
                sw.WriteLine(((MIBEZO.MainForm)x).StairElement[j7].BarNumUP);
                sw.WriteLine(((MIBEZO.MainForm)x).StairElement[j7].BarNumDN);
                sw.WriteLine(((MIBEZO.MainForm)x).StairElement[j7].DiameterUP);
                sw.WriteLine(((MIBEZO.MainForm)x).StairElement[j7].DiameterDN);


                // Longitudinal bars write type, diameter, count and point count, then only X and Y
                // for each point, because stair bar points are two-dimensional here.
                sw.WriteLine(((MIBEZO.MainForm)x).StairElement[j7].LongitudinalBarsNumber);

                var loopTo35 = ((MIBEZO.MainForm)x).StairElement[j7].LongitudinalBarsNumber;
                for (i7 = 1; i7 <= loopTo35; i7++)
                {
                    sw.WriteLine(((MIBEZO.MainForm)x).StairElement[j7].LongitudinalBarType[i7]);
                    sw.WriteLine(((MIBEZO.MainForm)x).StairElement[j7].LongitudinalBarD[i7]);
                    sw.WriteLine(((MIBEZO.MainForm)x).StairElement[j7].LongitudinalBarN[i7]);
                    sw.WriteLine(((MIBEZO.MainForm)x).StairElement[j7].LongitudinalBarPoints[i7]);
                    int k8;
                    var loopTo36 = ((MIBEZO.MainForm)x).StairElement[j7].LongitudinalBarPoints[i7];
                    for (k8 = 1; k8 <= loopTo36; k8++)
                    {
                        sw.WriteLine(((MIBEZO.MainForm)x).StairElement[j7].LongitudinalBarX[i7, k8]);
                        sw.WriteLine(((MIBEZO.MainForm)x).StairElement[j7].LongitudinalBarY[i7, k8]);
                    }
                }

                // Three per-stair step-bar values come before the per-step data. StepsNumber,
                // which bounds the loop below, is not written itself.
                sw.WriteLine(((MIBEZO.MainForm)x).StairElement[j7].StepsBarsD);
                sw.WriteLine(((MIBEZO.MainForm)x).StairElement[j7].StepsBarsDSh);
                sw.WriteLine(((MIBEZO.MainForm)x).StairElement[j7].StepsBarsPerMeter);

                var loopTo37 = ((MIBEZO.MainForm)x).StairElement[j7].StepsNumber;
                for (i7 = 1; i7 <= loopTo37; i7++)
                {
                    // Each step writes a secondary diameter, a single X, Y point, the main
                    // diameter and a point count, then X, Y pairs for the main bar path.
                    sw.WriteLine(((MIBEZO.MainForm)x).StairElement[j7].StepBarDSh[i7]);
                    sw.WriteLine(((MIBEZO.MainForm)x).StairElement[j7].StepsBarPointXSh[i7]);
                    sw.WriteLine(((MIBEZO.MainForm)x).StairElement[j7].StepsBarPointYSh[i7]);
                    sw.WriteLine(((MIBEZO.MainForm)x).StairElement[j7].StepBarD[i7]);
                    sw.WriteLine(((MIBEZO.MainForm)x).StairElement[j7].StepsBarPoints[i7]);
                    int k9;
                    var loopTo38 = ((MIBEZO.MainForm)x).StairElement[j7].StepsBarPoints[i7];
                    for (k9 = 1; k9 <= loopTo38; k9++)
                    {
                        sw.WriteLine(((MIBEZO.MainForm)x).StairElement[j7].StepsBarPointX[i7, k9]);
                        sw.WriteLine(((MIBEZO.MainForm)x).StairElement[j7].StepsBarPointY[i7, k9]);
                    }
                }
            }

            // Footings
            sw.WriteLine(forFootingDesigner.FootingNumber);
            int i9;
            int loopTo39 = forFootingDesigner.FootingNumber;
            // After the footing count, each footing writes ten values read from the static
            // forFootingDesigner arrays, indexed from 1.
            for (i9 = 1; i9 <= loopTo39; i9++)
            {
                sw.WriteLine(forFootingDesigner.FootingInShell[i9]);
                sw.WriteLine(forFootingDesigner.JointInFooting[i9]);
                sw.WriteLine(forFootingDesigner.FootingBF[i9]);
                sw.WriteLine(forFootingDesigner.FootingLF[i9]);
                sw.WriteLine(forFootingDesigner.FootingdF[i9]);
                sw.WriteLine(forFootingDesigner.FootingHF[i9]);
                sw.WriteLine(forFootingDesigner.FootingN1[i9]);
                sw.WriteLine(forFootingDesigner.FootingN2[i9]);
                sw.WriteLine(forFootingDesigner.FootingD1[i9]);
                sw.WriteLine(forFootingDesigner.FootingD2[i9]);
            }

            // StripFootings
            int k10;
            // Strip.Number bounds this loop but is not written, so a reader must know the strip
            // count in advance. Each strip record starts with its part count.
            var loopTo40 = Strip.Number;
            for (k10 = 1; k10 <= loopTo40; k10++)
            {
                sw.WriteLine(Strip.PartN[k10]);

                int i11;
                var loopTo41 = Strip.PartN[k10];
                for (i11 = 1; i11 <= loopTo41; i11++)
                {
                    // Eight values per part come from the static Strip arrays, indexed by strip
                    // and part.
                    sw.WriteLine(Strip.PartL[k10, i11]);
                    sw.WriteLine(Strip.PartProType[k10, i11]);
                    sw.WriteLine(Strip.PartW[k10, i11]);
                    sw.WriteLine(Strip.PartH[k10, i11]);
                    sw.WriteLine(Strip.PartSL[k10, i11]);
                    sw.WriteLine(Strip.PartSecNumbers[k10, i11]);
                    sw.WriteLine(Strip.SupportType[k10, i11]);
                    sw.WriteLine(Strip.SupportW[k10, i11]);
                }

                int l;
                var loopTo42 = Strip.PartN[k10];
                // The per-part bar block has the same layout as the Jaez per-span block: three
                // shear zones, two SpanShearX values, then top, bottom and shear groups. Bar data
                // comes from the form's StripElement[k10], while the part count comes from
                // Strip.PartN, so both stores must agree on the strip index.
                for (l = 1; l <= loopTo42; l++)
                {
                    int m;
                    var loopTo43 = 3;
                    for (m = 1; m <= loopTo43; m++)
                    {
                        sw.WriteLine(((MIBEZO.MainForm)x).StripElement[k10].SpanShearDis[l, m]);
                        sw.WriteLine(((MIBEZO.MainForm)x).StripElement[k10].SpanShearZ1[l, m]);
                        sw.WriteLine(((MIBEZO.MainForm)x).StripElement[k10].SpanShearZ2[l, m]);
                    }

                    sw.WriteLine(((MIBEZO.MainForm)x).StripElement[k10].SpanShearX[l, 1]);
                    sw.WriteLine(((MIBEZO.MainForm)x).StripElement[k10].SpanShearX[l, 2]);
                    sw.WriteLine(((MIBEZO.MainForm)x).StripElement[k10].BarsSpUpGR[l]);
                    var loopTo44 = ((MIBEZO.MainForm)x).StripElement[k10].BarsSpUpGR[l];
                    for (m = 1; m <= loopTo44; m++)
                    {
                        sw.WriteLine(((MIBEZO.MainForm)x).StripElement[k10].BarsSpUpNo[l, m]);
                        sw.WriteLine(((MIBEZO.MainForm)x).StripElement[k10].BarsSpUpD[l, m]);
                        sw.WriteLine(((MIBEZO.MainForm)x).StripElement[k10].BarsSpUpKi[l, m]);
                    }

                    sw.WriteLine(((MIBEZO.MainForm)x).StripElement[k10].BarsSpDnGR[l]);
                    var loopTo45 = ((MIBEZO.MainForm)x).StripElement[k10].BarsSpDnGR[l];
                    for (m = 1; m <= loopTo45; m++)
                    {
                        sw.WriteLine(((MIBEZO.MainForm)x).StripElement[k10].BarsSpDnNo[l, m]);
                        sw.WriteLine(((MIBEZO.MainForm)x).StripElement[k10].BarsSpDnD[l, m]);
                        sw.WriteLine(((MIBEZO.MainForm)x).StripElement[k10].BarsSpDnKi[l, m]);
                    }

                    sw.WriteLine(((MIBEZO.MainForm)x).StripElement[k10].ShearBarsSpGR[l]);
                    var loopTo46 = ((MIBEZO.MainForm)x).StripElement[k10].ShearBarsSpGR[l];
                    for (m = 1; m <= loopTo46; m++)
                    {
                        sw.WriteLine(((MIBEZO.MainForm)x).StripElement[k10].ShearBarsSpNo[l, m]);
                        sw.WriteLine(((MIBEZO.MainForm)x).StripElement[k10].ShearBarsSpD[l, m]);
                        sw.WriteLine(((MIBEZO.MainForm)x).StripElement[k10].ShearBarsSpKi[l, m]);
                        sw.WriteLine(((MIBEZO.MainForm)x).StripElement[k10].ShearBarsSpDis[l, m]);
                    }
                }

                int m2;
                // Support bars for strips cover PartN + 1 positions, with the same four group
                // lists per position as for Jaez.
                var loopTo47 = Strip.PartN[k10] + 1;
                for (m2 = 1; m2 <= loopTo47; m2++)
                {
                    sw.WriteLine(((MIBEZO.MainForm)x).StripElement[k10].BarsSuUpGR[m2]);
                    int l2;
                    var loopTo48 = ((MIBEZO.MainForm)x).StripElement[k10].BarsSuUpGR[m2];
                    for (l2 = 1; l2 <= loopTo48; l2++)
                    {
                        sw.WriteLine(((MIBEZO.MainForm)x).StripElement[k10].BarsSuUpNo[m2, l2]);
                        sw.WriteLine(((MIBEZO.MainForm)x).StripElement[k10].BarsSuUpD[m2, l2]);
                        sw.WriteLine(((MIBEZO.MainForm)x).StripElement[k10].BarsSuUpKi[m2, l2]);
                    }

                    sw.WriteLine(((MIBEZO.MainForm)x).StripElement[k10].BarsSuDnGR[m2]);
                    int m;
                    var loopTo49 = ((MIBEZO.MainForm)x).StripElement[k10].BarsSuDnGR[m2];
                    for (m = 1; m <= loopTo49; m++)
                    {
                        sw.WriteLine(((MIBEZO.MainForm)x).StripElement[k10].BarsSuDnNo[m2, m]);
                        sw.WriteLine(((MIBEZO.MainForm)x).StripElement[k10].BarsSuDnD[m2, m]);
                        sw.WriteLine(((MIBEZO.MainForm)x).StripElement[k10].BarsSuDnKi[m2, m]);
                    }

                    sw.WriteLine(((MIBEZO.MainForm)x).StripElement[k10].ShearBarsSuLGR[m2]);
                    int n;
                    var loopTo50 = ((MIBEZO.MainForm)x).StripElement[k10].ShearBarsSuLGR[m2];
                    for (n = 1; n <= loopTo50; n++)
                    {
                        sw.WriteLine(((MIBEZO.MainForm)x).StripElement[k10].ShearBarsSuLNo[m2, n]);
                        sw.WriteLine(((MIBEZO.MainForm)x).StripElement[k10].ShearBarsSuLD[m2, n]);
                        sw.WriteLine(((MIBEZO.MainForm)x).StripElement[k10].ShearBarsSuLKi[m2, n]);
                        sw.WriteLine(((MIBEZO.MainForm)x).StripElement[k10].ShearBarsSuLDis[m2, n]);
                    }

                    sw.WriteLine(((MIBEZO.MainForm)x).StripElement[k10].ShearBarsSuRGR[m2]);
                    var loopTo51 = ((MIBEZO.MainForm)x).StripElement[k10].ShearBarsSuRGR[m2];
                    for (n = 1; n <= loopTo51; n++)
                    {
                        sw.WriteLine(((MIBEZO.MainForm)x).StripElement[k10].ShearBarsSuRNo[m2, n]);
                        sw.WriteLine(((MIBEZO.MainForm)x).StripElement[k10].ShearBarsSuRD[m2, n]);
                        sw.WriteLine(((MIBEZO.MainForm)x).StripElement[k10].ShearBarsSuRKi[m2, n]);
                        sw.WriteLine(((MIBEZO.MainForm)x).StripElement[k10].ShearBarsSuRDis[m2, n]);
                    }
                }

                // The two bar lists, the stirrups and the sections have the same layout as in Jaez
                // records.
                sw.WriteLine(((MIBEZO.MainForm)x).StripElement[k10].ReinforcementBarNumber);
                int n2;
                var loopTo52 = ((MIBEZO.MainForm)x).StripElement[k10].ReinforcementBarNumber;
                for (n2 = 1; n2 <= loopTo52; n2++)
                {
                    sw.WriteLine(((MIBEZO.MainForm)x).StripElement[k10].ReinforcementKind[n2]);
                    sw.WriteLine(((MIBEZO.MainForm)x).StripElement[k10].ReinforcementDiameter[n2]);
                    sw.WriteLine(((MIBEZO.MainForm)x).StripElement[k10].ReinforcementNumber[n2]);
                    sw.WriteLine(((MIBEZO.MainForm)x).StripElement[k10].ReinforcementPointNumbers[n2]);
                    int i2;
                    var loopTo53 = ((MIBEZO.MainForm)x).StripElement[k10].ReinforcementPointNumbers[n2];
                    for (i2 = 1; i2 <= loopTo53; i2++)
                    {
                        sw.WriteLine(((MIBEZO.MainForm)x).StripElement[k10].ReinforcementPointXR[n2, i2]);
                        sw.WriteLine(((MIBEZO.MainForm)x).StripElement[k10].ReinforcementPointYR[n2, i2]);
                        sw.WriteLine(((MIBEZO.MainForm)x).StripElement[k10].ReinforcementPointZR[n2, i2]);
                    }
                }

                sw.WriteLine(((MIBEZO.MainForm)x).StripElement[k10].ReinforcementBarNumberD);
                var loopTo54 = ((MIBEZO.MainForm)x).StripElement[k10].ReinforcementBarNumberD;
                for (n2 = 1; n2 <= loopTo54; n2++)
                {
                    sw.WriteLine(((MIBEZO.MainForm)x).StripElement[k10].ReinforcementKindD[n2]);
                    sw.WriteLine(((MIBEZO.MainForm)x).StripElement[k10].ReinforcementInGroupD[n2]);
                    sw.WriteLine(((MIBEZO.MainForm)x).StripElement[k10].ReinforcementDiameterD[n2]);
                    sw.WriteLine(((MIBEZO.MainForm)x).StripElement[k10].ReinforcementPointNumbersD[n2]);
                    int i2;
                    var loopTo55 = ((MIBEZO.MainForm)x).StripElement[k10].ReinforcementPointNumbersD[n2];
                    for (i2 = 1; i2 <= loopTo55; i2++)
                    {
                        sw.WriteLine(((MIBEZO.MainForm)x).StripElement[k10].ReinforcementPointXRD[n2, i2]);
                        sw.WriteLine(((MIBEZO.MainForm)x).StripElement[k10].ReinforcementPointYRD[n2, i2]);
                        sw.WriteLine(((MIBEZO.MainForm)x).StripElement[k10].ReinforcementPointZRD[n2, i2]);
                    }
                }

                sw.WriteLine(((MIBEZO.MainForm)x).StripElement[k10].stirrupsNumber);
                var loopTo56 = ((MIBEZO.MainForm)x).StripElement[k10].stirrupsNumber;
                for (n2 = 1; n2 <= loopTo56; n2++)
                {
                    sw.WriteLine(((MIBEZO.MainForm)x).StripElement[k10].stirrupInSpan[n2]);
                    sw.WriteLine(((MIBEZO.MainForm)x).StripElement[k10].stirrupInGroup[n2]);
                    sw.WriteLine(((MIBEZO.MainForm)x).StripElement[k10].stirrupInGroupSub[n2]);
                    sw.WriteLine(((MIBEZO.MainForm)x).StripElement[k10].stirrupInNum[n2]);
                    sw.WriteLine(((MIBEZO.MainForm)x).StripElement[k10].stirrupDiameter[n2]);
                    sw.WriteLine(((MIBEZO.MainForm)x).StripElement[k10].stirrupPointNumbers[n2]);
                    int j2;
                    var loopTo57 = ((MIBEZO.MainForm)x).StripElement[k10].stirrupPointNumbers[n2];
                    for (j2 = 1; j2 <= loopTo57; j2++)
                    {
                        sw.WriteLine(((MIBEZO.MainForm)x).StripElement[k10].stirrupPointXR[n2, j2]);
                        sw.WriteLine(((MIBEZO.MainForm)x).StripElement[k10].stirrupPointYR[n2, j2]);
                        sw.WriteLine(((MIBEZO.MainForm)x).StripElement[k10].stirrupPointZR[n2, j2]);
                    }
                }

                sw.WriteLine(((MIBEZO.MainForm)x).StripElement[k10].SectionNumber);
                int j3;
                var loopTo58 = ((MIBEZO.MainForm)x).StripElement[k10].SectionNumber;
                for (j3 = 1; j3 <= loopTo58; j3++)
                {
                    sw.WriteLine(((MIBEZO.MainForm)x).StripElement[k10].SectionDis[j3]);
                }
            }

            // Each rectangular shape writes nine scalars, then four edges of seven values each
            // (cover, then two X, Y, Z endpoints), for 37 lines per shape. Booleans are written as
            // "True" or "False".
            sw.WriteLine(Myglobals.RecShapeNumber);
            var loopTo59 = Myglobals.RecShapeNumber;
            for (int retRec0 = 1; retRec0 <= loopTo59; retRec0++)
            {
                var rs0 = ((MIBEZO.MainForm)x).RecShapeG[retRec0];
                sw.WriteLine(rs0.Height);
                sw.WriteLine(rs0.Width);
                sw.WriteLine(rs0.RotationAngle);
                sw.WriteLine(rs0.CenterX);
                sw.WriteLine(rs0.CenterY);
                sw.WriteLine(rs0.CenterZ);
                sw.WriteLine(rs0.HasReinforcment);
                sw.WriteLine(rs0.Scale);
                sw.WriteLine(rs0.ApplyedToRecBars);

                int k11;
                var loopTo60 = 4;
                for (k11 = 1; k11 <= loopTo60; k11++)
                {
                    sw.WriteLine(rs0.EDCoverR[k11]);
                    sw.WriteLine(rs0.EDX1R[k11]);
                    sw.WriteLine(rs0.EDY1R[k11]);
                    sw.WriteLine(rs0.EDZ1R[k11]);
                    sw.WriteLine(rs0.EDX2R[k11]);
                    sw.WriteLine(rs0.EDY2R[k11]);
                    sw.WriteLine(rs0.EDZ2R[k11]);
                }
            }

            sw.WriteLine(Myglobals.RecBarsNumber);

            int retPitch;
            var loopTo63 = Myglobals.RecBarsNumber;
            for (retPitch = 1; retPitch <= loopTo63; retPitch++)
            {
                // Point-based arrays are written for PointNumbers + 1 entries, 17 values each. A
                // bar with PointNumbers 3 writes 4 × 17 = 68 lines after its point-count line.
                var mlo = ((MIBEZO.MainForm)x).MultiLineBarsG[retPitch];
                int PointNumbers = mlo.PointNumbers;
                sw.WriteLine(PointNumbers);
                int n3;
                var loopTo62 = PointNumbers + 1;
                for (n3 = 1; n3 <= loopTo62; n3++)
                {
                    sw.WriteLine(mlo.PointXR[n3]);
                    sw.WriteLine(mlo.PointYR[n3]);
                    sw.WriteLine(mlo.PointZR[n3]);
                    sw.WriteLine(mlo.PointSide[n3]);
                    sw.WriteLine(mlo.PointOffset[n3]);
                    sw.WriteLine(mlo.CornerDR[n3]);
                    sw.WriteLine(mlo.CornerXR[n3]);
                    sw.WriteLine(mlo.CornerYR[n3]);
                    sw.WriteLine(mlo.CornerZR[n3]);
                    sw.WriteLine(mlo.CornerAngle1[n3]);
                    sw.WriteLine(mlo.CornerAngle2[n3]);
                    sw.WriteLine(mlo.EDX1R[n3]);
                    sw.WriteLine(mlo.EDY1R[n3]);
                    sw.WriteLine(mlo.EDZ1R[n3]);
                    sw.WriteLine(mlo.EDX2R[n3]);
                    sw.WriteLine(mlo.EDY2R[n3]);
                    sw.WriteLine(mlo.EDZ2R[n3]);
                }

                // Twenty-three scalars follow the point block. Then four fixed groups of four
                // values each are written, so each multi-line bar totals 1 + 17 × (PointNumbers +
                // 1) + 23 + 16 lines.
                sw.WriteLine(mlo.Scale);
                sw.WriteLine(mlo.RotationAngle);
                sw.WriteLine(mlo.IsMain);
                sw.WriteLine(mlo.Type);
                sw.WriteLine(mlo.InRecShape);
                sw.WriteLine(mlo.InFlangedWallShape);
                sw.WriteLine(mlo.AnyOneInFlanged);
                sw.WriteLine(mlo.InTeeShape);
                sw.WriteLine(mlo.AnyOneInTee);
                sw.WriteLine(mlo.Width);
                sw.WriteLine(mlo.Height);
                sw.WriteLine(mlo.CenterX);
                sw.WriteLine(mlo.CenterY);
                sw.WriteLine(mlo.CenterZ);
                sw.WriteLine(mlo.ZR);
                sw.WriteLine(mlo.AnyPoint);

                sw.WriteLine(mlo.StartL);
                sw.WriteLine(mlo.StartAngle);
                sw.WriteLine(mlo.StartDIR);
                sw.WriteLine(mlo.EndL);
                sw.WriteLine(mlo.EndAngle);
                sw.WriteLine(mlo.EndDIR);
                sw.WriteLine(mlo.TIEDR);

                int i3;
                var loopTo61 = 4;
                for (i3 = 1; i3 <= loopTo61; i3++)
                {
                    sw.WriteLine(mlo.EDBarsNumbers[i3]);
                    sw.WriteLine(mlo.EDDR[i3]);
                    sw.WriteLine(mlo.EDDistance[i3]);
                    sw.WriteLine(mlo.CORDR[i3]);
                }
            }

            // Each line bar writes twelve values: the end-bars flag, two X, Y, Z endpoints, ZR,
            // DR, distance, bar count and scale.
            sw.WriteLine(Myglobals.LineBarsNumber);

            int retLine;
            var loopTo64 = Myglobals.LineBarsNumber;
            for (retLine = 1; retLine <= loopTo64; retLine++)
            {
                var lbg = ((MIBEZO.MainForm)x).LineBarG[retLine];
                sw.WriteLine(lbg.HasEndBars);
                sw.WriteLine(lbg.X1R);
                sw.WriteLine(lbg.Y1R);
                sw.WriteLine(lbg.Z1R);
                sw.WriteLine(lbg.X2R);
                sw.WriteLine(lbg.Y2R);
                sw.WriteLine(lbg.Z2R);
                sw.WriteLine(lbg.ZR);
                sw.WriteLine(lbg.DR);
                sw.WriteLine(lbg.Distance);
                sw.WriteLine(lbg.BarsNumbers);
                sw.WriteLine(lbg.Scale);
            }

            // Each single bar writes eleven values: position, diameter, four membership values,
            // type, corner and scale.
            sw.WriteLine(Myglobals.BarsNumber);

            int retBar;
            var loopTo65 = Myglobals.BarsNumber;
            for (retBar = 1; retBar <= loopTo65; retBar++)
            {
                var bg = ((MIBEZO.MainForm)x).BarG[retBar];
                sw.WriteLine(bg.XR);
                sw.WriteLine(bg.YR);
                sw.WriteLine(bg.ZR);
                sw.WriteLine(bg.DR);
                sw.WriteLine(bg.InLine);
                sw.WriteLine(bg.InED);
                sw.WriteLine(bg.InREC);
                sw.WriteLine(bg.InCircle);
                sw.WriteLine(bg.Type);
                sw.WriteLine(bg.Corner);
                sw.WriteLine(bg.Scale);
            }

            // Close flushes the writer's buffered text to disk and releases the file. Without it,
            // the tail of the data may never be written.
            sw.Close();
        }

    }
}
