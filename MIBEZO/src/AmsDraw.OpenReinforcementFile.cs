/*
 * Loads the reinforcement data that goes with the currently open model from a companion text file,
 * and fills the main form's element arrays and several global counters with it. The companion path
 * is built from the model path by swapping its extension. The file is read strictly line by line,
 * one value per line, in a fixed order: beam-like Jaez elements, frame-to-Jaez assignments, Aamood
 * elements, frame-to-Aamood assignments, stair bars, footings, strips, rectangular shapes,
 * multi-line bars, line bars and single bars. Every record block starts with a count line, and the
 * loops that follow trust that count to know how many lines to consume. Any change to the order or
 * number of lines here must be matched exactly in whatever writes the file.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Linq;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    public partial class AmsDraw
    {
        /// <summary>
        /// Reads JAEZ / AAMOOD / stairs / footings / strips / rebar shapes from the reinforcement file
        /// that sits beside the current model file.
        /// </summary>
        public static void OpenJawaezFile()
        {
            // Everything read below is stored on the main form's element arrays, so without a main
            // form there is nowhere to put the data and the method returns before touching the
            // file.
            var mf = MainForm.TryGetMainForm();
            if (mf == null)
                return;

            // The model's own path is the only input; the reinforcement file is found next to it
            // by name, not chosen by the user.
            string tempname = Myglobals.TheFileName;

            // The text from the last dot to the end is the extension, dot included. For a model at
            // C:\m\model.abc, dotIndex points at the dot and originalExt becomes ".abc".
            int dotIndex = tempname.LastIndexOf(".");
            string originalExt = tempname.Substring(dotIndex, tempname.Length - dotIndex);
            string newExt = "Reinforcements";
            // The extension, dot included, is replaced by the bare word, so C:\m\model.abc becomes
            // C:\m\modelReinforcements, with no dot before the new suffix.
            string tempname2 = tempname.Replace(originalExt, newExt);
            // When there is no companion file, nothing is read and every array and counter keeps
            // whatever it held before the call.
            if (File.Exists(tempname2) == true)
            {
                StreamReader ReadFile = new StreamReader(tempname2);
                // The Jaez count is overwritten from the file, and every later Jaez loop,
                // including the Jaez-only frame assignments, relies on this value.
                Jaez.Number = Convert.ToInt32(ReadFile.ReadLine());
                for (int i = 1; i <= Jaez.Number; i++)
                {
                    // The new element is stored in the form's array before any field is read, so
                    // je and mf.JaezElement[i] below are the same object. Code that writes through
                    // either name fills the same record.
                    var je = new JaezElements();
                    mf.JaezElement[i] = je;
                    je.Name = Convert.ToString(ReadFile.ReadLine());
                    je.Type = Convert.ToInt32(ReadFile.ReadLine());
                    // Design-load fields are reset to defaults first. Files that carry no design
                    // snapshot line leave them at these values, and the snapshot parser only has
                    // to set what it finds.
                    je.DesignLoadMode = 0;
                    je.DesignLoadCaseIndex0 = 0;
                    je.DesignLoadComboIndex0 = 0;
                    je.DesignLoadName = "";
                    je.DesignLoadFormula = "";
                    je.DesignModeLabel = "";
                    // The line after the type is optional design data. When it starts with the
                    // ordinal prefix "DES:", the span count follows on the next line. Otherwise
                    // this same line already is the span count. Both kinds of file therefore load
                    // with the same reader.
                    string lineA = ReadFile.ReadLine();
                    if (lineA != null && lineA.StartsWith("DES:", StringComparison.Ordinal))
                    {
                        // Only the text after the four-character prefix is handed to the snapshot
                        // parser, which fills the design fields that were just reset.
                        ParseReinforcementDesSnapshot(je, lineA.Substring(4));
                        je.SpanNumber = Convert.ToInt32(ReadFile.ReadLine());
                    }
                    else
                    {
                        je.SpanNumber = Convert.ToInt32(lineA);
                    }
                    // BeamNumber counts beams across all spans of this one element rather than per
                    // span. That is why anystart has a single index while SpanBeams is indexed by
                    // span and beam.
                    int BeamNumber = 0;
                    for (int s = 1; s <= je.SpanNumber; s++)
                    {
                        // Each span has six fixed lines (length, section index and the four covers
                        // for top, bottom, left and right), then its beam count and that many
                        // beam/start pairs.
                        je.SpanLength[s] = Convert.ToDouble(ReadFile.ReadLine());
                        je.SpanSection[s] = Convert.ToInt32(ReadFile.ReadLine());
                        je.SpanCoverTop[s] = Convert.ToDouble(ReadFile.ReadLine());
                        je.SpanCoverBottom[s] = Convert.ToDouble(ReadFile.ReadLine());
                        je.SpanCoverLeft[s] = Convert.ToDouble(ReadFile.ReadLine());
                        je.SpanCoverRight[s] = Convert.ToDouble(ReadFile.ReadLine());

                        je.SpanBeamsNumber[s] = Convert.ToInt32(ReadFile.ReadLine());
                        for (int b = 1; b <= je.SpanBeamsNumber[s]; b++)
                        {
                            je.SpanBeams[s, b] = Convert.ToInt32(ReadFile.ReadLine());
                            BeamNumber = BeamNumber + 1;
                            // Example: two beams in span 1 and one beam in span 2 fill
                            // anystart[1], anystart[2] and anystart[3], in the same order as their
                            // beam lines appear.
                            je.anystart[BeamNumber] = Convert.ToInt32(ReadFile.ReadLine());
                        }
                    }
                    // Supports are counted one more than spans, so an element with 3 spans reads 4
                    // support number/width pairs. Each pair is read as one int and one double.
                    for (int s = 1; s <= je.SpanNumber + 1; s++)
                    {
                        je.SupportNO[s] = Convert.ToInt32(ReadFile.ReadLine());
                        je.SupportWeidth[s] = Convert.ToDouble(ReadFile.ReadLine());

                    }

                    // The span count is copied once, and all the per-span and per-support blocks
                    // below are bounded by it.
                    int SpN = je.SpanNumber;

                    for (int s = 1; s <= SpN; s++)
                    {
                        // Each span stores three triples of distance, Z1 and Z2 (nine lines)
                        // followed by two X values, for eleven shear-layout lines per span before
                        // its bar groups.
                        for (int d = 1; d <= 3; d++)
                        {
                            mf.JaezElement[i].SpanShearDis[s, d] = Convert.ToDouble(ReadFile.ReadLine());
                            mf.JaezElement[i].SpanShearZ1[s, d] = Convert.ToDouble(ReadFile.ReadLine());
                            mf.JaezElement[i].SpanShearZ2[s, d] = Convert.ToDouble(ReadFile.ReadLine());
                        }
                        mf.JaezElement[i].SpanShearX[s, 1] = Convert.ToDouble(ReadFile.ReadLine());
                        mf.JaezElement[i].SpanShearX[s, 2] = Convert.ToDouble(ReadFile.ReadLine());

                        // Each bar group block is a group count followed by that many groups. Top
                        // and bottom span groups have three int lines each (number, diameter,
                        // kind), and shear groups add a fourth for spacing. A group count of 0
                        // reads no lines for that block.
                        mf.JaezElement[i].BarsSpUpGR[s] = Convert.ToInt32(ReadFile.ReadLine());
                        for (int g = 1; g <= mf.JaezElement[i].BarsSpUpGR[s]; g++)
                        {
                            mf.JaezElement[i].BarsSpUpNo[s, g] = Convert.ToInt32(ReadFile.ReadLine());
                            mf.JaezElement[i].BarsSpUpD[s, g] = Convert.ToInt32(ReadFile.ReadLine());
                            mf.JaezElement[i].BarsSpUpKi[s, g] = Convert.ToInt32(ReadFile.ReadLine());
                        }

                        mf.JaezElement[i].BarsSpDnGR[s] = Convert.ToInt32(ReadFile.ReadLine());
                        for (int g = 1; g <= mf.JaezElement[i].BarsSpDnGR[s]; g++)
                        {
                            mf.JaezElement[i].BarsSpDnNo[s, g] = Convert.ToInt32(ReadFile.ReadLine());
                            mf.JaezElement[i].BarsSpDnD[s, g] = Convert.ToInt32(ReadFile.ReadLine());
                            mf.JaezElement[i].BarsSpDnKi[s, g] = Convert.ToInt32(ReadFile.ReadLine());
                        }

                        // The spacing is read as an integer, like the other three shear-group
                        // values, so a fractional spacing in the file would not parse here.
                        mf.JaezElement[i].ShearBarsSpGR[s] = Convert.ToInt32(ReadFile.ReadLine());
                        for (int g = 1; g <= mf.JaezElement[i].ShearBarsSpGR[s]; g++)
                        {
                            mf.JaezElement[i].ShearBarsSpNo[s, g] = Convert.ToInt32(ReadFile.ReadLine());
                            mf.JaezElement[i].ShearBarsSpD[s, g] = Convert.ToInt32(ReadFile.ReadLine());
                            mf.JaezElement[i].ShearBarsSpKi[s, g] = Convert.ToInt32(ReadFile.ReadLine());
                            mf.JaezElement[i].ShearBarsSpDis[s, g] = Convert.ToInt32(ReadFile.ReadLine());
                        }

                    }


                    // Support-zone blocks run over SpN + 1 supports and come only after all span
                    // blocks are done. Each support has top and bottom bar groups and then
                    // separate left and right shear groups.
                    for (int s = 1; s <= SpN + 1; s++)
                    {
                        mf.JaezElement[i].BarsSuUpGR[s] = Convert.ToInt32(ReadFile.ReadLine());
                        for (int g = 1; g <= mf.JaezElement[i].BarsSuUpGR[s]; g++)
                        {
                            mf.JaezElement[i].BarsSuUpNo[s, g] = Convert.ToInt32(ReadFile.ReadLine());
                            mf.JaezElement[i].BarsSuUpD[s, g] = Convert.ToInt32(ReadFile.ReadLine());
                            mf.JaezElement[i].BarsSuUpKi[s, g] = Convert.ToInt32(ReadFile.ReadLine());
                        }

                        mf.JaezElement[i].BarsSuDnGR[s] = Convert.ToInt32(ReadFile.ReadLine());
                        for (int g = 1; g <= mf.JaezElement[i].BarsSuDnGR[s]; g++)
                        {
                            mf.JaezElement[i].BarsSuDnNo[s, g] = Convert.ToInt32(ReadFile.ReadLine());
                            mf.JaezElement[i].BarsSuDnD[s, g] = Convert.ToInt32(ReadFile.ReadLine());
                            mf.JaezElement[i].BarsSuDnKi[s, g] = Convert.ToInt32(ReadFile.ReadLine());
                        }

                        // Left and right shear groups at a support are stored separately, and each
                        // has the same four-value layout as the span shear groups.
                        mf.JaezElement[i].ShearBarsSuLGR[s] = Convert.ToInt32(ReadFile.ReadLine());
                        for (int g = 1; g <= mf.JaezElement[i].ShearBarsSuLGR[s]; g++)
                        {
                            mf.JaezElement[i].ShearBarsSuLNo[s, g] = Convert.ToInt32(ReadFile.ReadLine());
                            mf.JaezElement[i].ShearBarsSuLD[s, g] = Convert.ToInt32(ReadFile.ReadLine());
                            mf.JaezElement[i].ShearBarsSuLKi[s, g] = Convert.ToInt32(ReadFile.ReadLine());
                            mf.JaezElement[i].ShearBarsSuLDis[s, g] = Convert.ToInt32(ReadFile.ReadLine());
                        }

                        mf.JaezElement[i].ShearBarsSuRGR[s] = Convert.ToInt32(ReadFile.ReadLine());
                        for (int g = 1; g <= mf.JaezElement[i].ShearBarsSuRGR[s]; g++)
                        {
                            mf.JaezElement[i].ShearBarsSuRNo[s, g] = Convert.ToInt32(ReadFile.ReadLine());
                            mf.JaezElement[i].ShearBarsSuRD[s, g] = Convert.ToInt32(ReadFile.ReadLine());
                            mf.JaezElement[i].ShearBarsSuRKi[s, g] = Convert.ToInt32(ReadFile.ReadLine());
                            mf.JaezElement[i].ShearBarsSuRDis[s, g] = Convert.ToInt32(ReadFile.ReadLine());
                        }
                    }


                    // Drawn reinforcement bars: for each bar, four int lines (kind, diameter,
                    // count, point count), then an X, Y, Z triple for each point. Example: a bar
                    // with 3 points takes 4 + 9 = 13 lines.
                    mf.JaezElement[i].ReinforcementBarNumber = Convert.ToInt32(ReadFile.ReadLine());

                    for (int r = 1; r <= mf.JaezElement[i].ReinforcementBarNumber; r++)
                    {
                        mf.JaezElement[i].ReinforcementKind[r] = Convert.ToInt32(ReadFile.ReadLine());
                        mf.JaezElement[i].ReinforcementDiameter[r] = Convert.ToInt32(ReadFile.ReadLine());
                        mf.JaezElement[i].ReinforcementNumber[r] = Convert.ToInt32(ReadFile.ReadLine());
                        mf.JaezElement[i].ReinforcementPointNumbers[r] = Convert.ToInt32(ReadFile.ReadLine());
                        for (int p = 1; p <= mf.JaezElement[i].ReinforcementPointNumbers[r]; p++)
                        {
                            mf.JaezElement[i].ReinforcementPointXR[r, p] = Convert.ToDouble(ReadFile.ReadLine());
                            mf.JaezElement[i].ReinforcementPointYR[r, p] = Convert.ToDouble(ReadFile.ReadLine());
                            mf.JaezElement[i].ReinforcementPointZR[r, p] = Convert.ToDouble(ReadFile.ReadLine());
                        }
                    }

                    // The second bar list has the same shape as the first, except that a group
                    // index takes the place of the bar count among the four header lines.
                    mf.JaezElement[i].ReinforcementBarNumberD = Convert.ToInt32(ReadFile.ReadLine());

                    for (int r = 1; r <= mf.JaezElement[i].ReinforcementBarNumberD; r++)
                    {
                        mf.JaezElement[i].ReinforcementKindD[r] = Convert.ToInt32(ReadFile.ReadLine());
                        mf.JaezElement[i].ReinforcementInGroupD[r] = Convert.ToInt32(ReadFile.ReadLine());
                        mf.JaezElement[i].ReinforcementDiameterD[r] = Convert.ToInt32(ReadFile.ReadLine());
                        mf.JaezElement[i].ReinforcementPointNumbersD[r] = Convert.ToInt32(ReadFile.ReadLine());
                        for (int p = 1; p <= mf.JaezElement[i].ReinforcementPointNumbersD[r]; p++)
                        {
                            mf.JaezElement[i].ReinforcementPointXRD[r, p] = Convert.ToDouble(ReadFile.ReadLine());
                            mf.JaezElement[i].ReinforcementPointYRD[r, p] = Convert.ToDouble(ReadFile.ReadLine());
                            mf.JaezElement[i].ReinforcementPointZRD[r, p] = Convert.ToDouble(ReadFile.ReadLine());
                        }
                    }

                    // Each stirrup has six int header lines (span, group, subgroup, number,
                    // diameter, point count) followed by one X, Y, Z triple per point.
                    mf.JaezElement[i].stirrupsNumber = Convert.ToInt32(ReadFile.ReadLine());

                    for (int r = 1; r <= mf.JaezElement[i].stirrupsNumber; r++)
                    {
                        mf.JaezElement[i].stirrupInSpan[r] = Convert.ToInt32(ReadFile.ReadLine());
                        mf.JaezElement[i].stirrupInGroup[r] = Convert.ToInt32(ReadFile.ReadLine());
                        mf.JaezElement[i].stirrupInGroupSub[r] = Convert.ToInt32(ReadFile.ReadLine());
                        mf.JaezElement[i].stirrupInNum[r] = Convert.ToInt32(ReadFile.ReadLine());
                        mf.JaezElement[i].stirrupDiameter[r] = Convert.ToInt32(ReadFile.ReadLine());
                        mf.JaezElement[i].stirrupPointNumbers[r] = Convert.ToInt32(ReadFile.ReadLine());
                        for (int p = 1; p <= mf.JaezElement[i].stirrupPointNumbers[r]; p++)
                        {
                            mf.JaezElement[i].stirrupPointXR[r, p] = Convert.ToDouble(ReadFile.ReadLine());
                            mf.JaezElement[i].stirrupPointYR[r, p] = Convert.ToDouble(ReadFile.ReadLine());
                            mf.JaezElement[i].stirrupPointZR[r, p] = Convert.ToDouble(ReadFile.ReadLine());
                        }
                    }

                    // The section positions come last in a Jaez record: a count, then one distance
                    // per section. The next Jaez record, or the frame assignments, start on the
                    // line right after them.
                    mf.JaezElement[i].SectionNumber = Convert.ToInt32(ReadFile.ReadLine());

                    for (int r = 1; r <= mf.JaezElement[i].SectionNumber; r++)
                    {
                        mf.JaezElement[i].SectionDis[r] = Convert.ToDouble(ReadFile.ReadLine());
                    }
                }


                // After all Jaez records there is one line per frame in the structural model, and
                // the frame count comes from the bridge, not from the file. The model's frame
                // count must therefore equal the one used when the file was written, or every
                // later section is shifted.
                for (int i = 1; i <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount(); i++)
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameInJaez(i, Convert.ToString(ReadFile.ReadLine()));

                // Runs only after all Jaez records and all frame assignments are in place, so it
                // sees the complete Jaez state before the Aamood section is read.
                JaezAamoodStoreAccess.CompactEmptyJaezes();

                // Aamood elements follow with their own count. Their header has four lines (name,
                // type, location, style) before the optional design-snapshot line.
                Aamood.Number = Convert.ToInt32(ReadFile.ReadLine());

                for (int i = 1; i <= Aamood.Number; i++)
                {
                    var ae = new AamoodElements();
                    mf.AamoodElement[i] = ae;
                    ae.Name = Convert.ToString(ReadFile.ReadLine());
                    ae.Type = Convert.ToInt32(ReadFile.ReadLine());
                    ae.Location = Convert.ToInt32(ReadFile.ReadLine());
                    ae.Style = Convert.ToInt32(ReadFile.ReadLine());
                    // The same design-field reset and optional "DES:" handling used for Jaez
                    // elements applies here, so older Aamood records without a snapshot load
                    // unchanged.
                    ae.DesignLoadMode = 0;
                    ae.DesignLoadCaseIndex0 = 0;
                    ae.DesignLoadComboIndex0 = 0;
                    ae.DesignLoadName = "";
                    ae.DesignLoadFormula = "";
                    ae.DesignModeLabel = "";
                    int cb;
                    string lineA2 = ReadFile.ReadLine();
                    if (lineA2 != null && lineA2.StartsWith("DES:", StringComparison.Ordinal))
                    {
                        ParseReinforcementDesSnapshot(ae, lineA2.Substring(4));
                        ae.SpanNumber = Convert.ToInt32(ReadFile.ReadLine());
                    }
                    else
                    {
                        ae.SpanNumber = Convert.ToInt32(lineA2);
                    }

                    // Aamood spans carry a single cover value instead of four, and their beam list
                    // has no per-beam start flag, so each span takes four lines plus one per beam.
                    for (int s = 1; s <= ae.SpanNumber; s++)
                    {
                        ae.SpanLength[s] = Convert.ToDouble(ReadFile.ReadLine());
                        ae.SpanSection[s] = Convert.ToInt32(ReadFile.ReadLine());
                        ae.SpanCover[s] = Convert.ToDouble(ReadFile.ReadLine());

                        ae.SpanBeamsNumber[s] = Convert.ToInt32(ReadFile.ReadLine());
                        for (int b = 1; b <= ae.SpanBeamsNumber[s]; b++)
                        {
                            ae.SpanBeams[s, b] = Convert.ToInt32(ReadFile.ReadLine());
                        }
                    }
                    // As with Jaez elements, supports number spans + 1, with one number and one
                    // width each.
                    for (int s = 1; s <= mf.AamoodElement[i].SpanNumber + 1; s++)
                    {
                        mf.AamoodElement[i].SupportNO[s] = Convert.ToInt32(ReadFile.ReadLine());
                        mf.AamoodElement[i].SupportWeidth[s] = Convert.ToDouble(ReadFile.ReadLine());
                    }
                    // Each span record has six lines of bar summary (count, two diameters, amount,
                    // ratio, distance). Then come five lines per bar: X, Y, diameter, material and
                    // the ED value.
                    cb = mf.AamoodElement[i].SpanNumber;
                    for (int s = 1; s <= cb; s++)
                    {
                        mf.AamoodElement[i].BarsNumber[s] = Convert.ToInt32(ReadFile.ReadLine());
                        mf.AamoodElement[i].BarsDiameter[s] = Convert.ToInt32(ReadFile.ReadLine());
                        mf.AamoodElement[i].BarsDiameterC[s] = Convert.ToInt32(ReadFile.ReadLine());
                        mf.AamoodElement[i].BarsAmount[s] = Convert.ToDouble(ReadFile.ReadLine());
                        mf.AamoodElement[i].BarsRatio[s] = Convert.ToDouble(ReadFile.ReadLine());
                        mf.AamoodElement[i].BarsDistance[s] = Convert.ToDouble(ReadFile.ReadLine());

                        int BarNum = mf.AamoodElement[i].BarsNumber[s];
                        for (int b = 1; b <= BarNum; b++)
                        {
                            mf.AamoodElement[i].BarXR[s, b] = Convert.ToDouble(ReadFile.ReadLine());
                            mf.AamoodElement[i].BarYR[s, b] = Convert.ToDouble(ReadFile.ReadLine());
                            mf.AamoodElement[i].BarDiR[s, b] = Convert.ToInt32(ReadFile.ReadLine());
                            mf.AamoodElement[i].BarMaterial[s, b] = Convert.ToInt32(ReadFile.ReadLine());
                            mf.AamoodElement[i].BarED[s, b] = Convert.ToInt32(ReadFile.ReadLine());
                        }
                        // Six lines of tie spacing data (top, middle and bottom distances and
                        // spacings), then the tie diameter and tie count, sit between the bar list
                        // and the tie corner coordinates.
                        mf.AamoodElement[i].AsawerDisTop[s] = Convert.ToDouble(ReadFile.ReadLine());
                        mf.AamoodElement[i].AsawerDisMiddle[s] = Convert.ToDouble(ReadFile.ReadLine());
                        mf.AamoodElement[i].AsawerDisBottom[s] = Convert.ToDouble(ReadFile.ReadLine());
                        mf.AamoodElement[i].AsawerSTop[s] = Convert.ToDouble(ReadFile.ReadLine());
                        mf.AamoodElement[i].AsawerSMiddle[s] = Convert.ToDouble(ReadFile.ReadLine());
                        mf.AamoodElement[i].AsawerSBottom[s] = Convert.ToDouble(ReadFile.ReadLine());

                        mf.AamoodElement[i].AsawerDiameter[s] = Convert.ToInt32(ReadFile.ReadLine());
                        mf.AamoodElement[i].AsawerNumber[s] = Convert.ToInt32(ReadFile.ReadLine());

                        BarNum = mf.AamoodElement[i].AsawerNumber[s];

                        // The tie loop starts at 0 and includes AsawerNumber, so it reads one more
                        // tie than the count says, with four X/Y corners each. Example:
                        // AsawerNumber 2 reads ties 0, 1 and 2, which is 3 × 4 × 2 = 24 lines.
                        for (int k = 0; k <= BarNum; k++)
                        {
                            for (int c = 1; c <= 4; c++)
                            {
                                mf.AamoodElement[i].AsawerX[s, k, c] = Convert.ToDouble(ReadFile.ReadLine());
                                mf.AamoodElement[i].AsawerY[s, k, c] = Convert.ToDouble(ReadFile.ReadLine());
                            }
                        }
                    }

                    // Aamood records have only the grouped bar list and the stirrups. There is no
                    // first bar list and no section-distance list, unlike Jaez and strip records.
                    mf.AamoodElement[i].ReinforcementBarNumberD = Convert.ToInt32(ReadFile.ReadLine());

                    for (int r = 1; r <= mf.AamoodElement[i].ReinforcementBarNumberD; r++)
                    {
                        mf.AamoodElement[i].ReinforcementKindD[r] = Convert.ToInt32(ReadFile.ReadLine());
                        mf.AamoodElement[i].ReinforcementInGroupD[r] = Convert.ToInt32(ReadFile.ReadLine());
                        mf.AamoodElement[i].ReinforcementDiameterD[r] = Convert.ToInt32(ReadFile.ReadLine());
                        mf.AamoodElement[i].ReinforcementPointNumbersD[r] = Convert.ToInt32(ReadFile.ReadLine());
                        for (int p = 1; p <= mf.AamoodElement[i].ReinforcementPointNumbersD[r]; p++)
                        {
                            mf.AamoodElement[i].ReinforcementPointXRD[r, p] = Convert.ToDouble(ReadFile.ReadLine());
                            mf.AamoodElement[i].ReinforcementPointYRD[r, p] = Convert.ToDouble(ReadFile.ReadLine());
                            mf.AamoodElement[i].ReinforcementPointZRD[r, p] = Convert.ToDouble(ReadFile.ReadLine());
                        }
                    }

                    mf.AamoodElement[i].stirrupsNumber = Convert.ToInt32(ReadFile.ReadLine());

                    for (int r = 1; r <= mf.AamoodElement[i].stirrupsNumber; r++)
                    {
                        mf.AamoodElement[i].stirrupInSpan[r] = Convert.ToInt32(ReadFile.ReadLine());
                        mf.AamoodElement[i].stirrupInGroup[r] = Convert.ToInt32(ReadFile.ReadLine());
                        mf.AamoodElement[i].stirrupInGroupSub[r] = Convert.ToInt32(ReadFile.ReadLine());
                        mf.AamoodElement[i].stirrupInNum[r] = Convert.ToInt32(ReadFile.ReadLine());
                        mf.AamoodElement[i].stirrupDiameter[r] = Convert.ToInt32(ReadFile.ReadLine());
                        mf.AamoodElement[i].stirrupPointNumbers[r] = Convert.ToInt32(ReadFile.ReadLine());
                        for (int p = 1; p <= mf.AamoodElement[i].stirrupPointNumbers[r]; p++)
                        {
                            mf.AamoodElement[i].stirrupPointXR[r, p] = Convert.ToDouble(ReadFile.ReadLine());
                            mf.AamoodElement[i].stirrupPointYR[r, p] = Convert.ToDouble(ReadFile.ReadLine());
                            mf.AamoodElement[i].stirrupPointZR[r, p] = Convert.ToDouble(ReadFile.ReadLine());
                        }
                    }
                }
                // A second per-frame block, again one line per model frame, assigns frames to
                // Aamood elements. It is followed by the matching Aamood compaction call.
                for (int i = 1; i <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount(); i++)
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameInAamood(i, Convert.ToString(ReadFile.ReadLine()));
                JaezAamoodStoreAccess.CompactEmptyAamoods();

                // The stair count read here is passed to the coordinator and not used as a loop
                // bound. The loops below take Stair.Number and each stair's existing PointNumbers
                // and StepsNumber, so stair geometry must already be loaded before this runs.
                StructuralModelCoordinator.EnsureLegacyStairSlots(Convert.ToInt32(ReadFile.ReadLine()));

                for (int i = 1; i <= Stair.Number; i++)
                {
                    // Each stair point has eight int lines: bar number and diameter, top and
                    // bottom, first for the span and then for the support.
                    for (int p = 1; p <= mf.StairElement[i].PointNumbers; p++)
                    {
                        mf.StairElement[i].SpanBarsNUP[p] = Convert.ToInt32(ReadFile.ReadLine());
                        mf.StairElement[i].SpanBarsDUP[p] = Convert.ToInt32(ReadFile.ReadLine());
                        mf.StairElement[i].SpanBarsNDN[p] = Convert.ToInt32(ReadFile.ReadLine());
                        mf.StairElement[i].SpanBarsDDN[p] = Convert.ToInt32(ReadFile.ReadLine());
                        mf.StairElement[i].SupportBarsNUP[p] = Convert.ToInt32(ReadFile.ReadLine());
                        mf.StairElement[i].SupportBarsDUP[p] = Convert.ToInt32(ReadFile.ReadLine());
                        mf.StairElement[i].SupportBarsNDN[p] = Convert.ToInt32(ReadFile.ReadLine());
                        mf.StairElement[i].SupportBarsDDN[p] = Convert.ToInt32(ReadFile.ReadLine());
                    }
                    // These four values apply to the whole stair (top and bottom bar counts, then
                    // top and bottom diameters), and the diameters are stored as doubles.
                    mf.StairElement[i].BarNumUP = Convert.ToInt32(ReadFile.ReadLine());
                    mf.StairElement[i].BarNumDN = Convert.ToInt32(ReadFile.ReadLine());
                    mf.StairElement[i].DiameterUP = Convert.ToDouble(ReadFile.ReadLine());
                    mf.StairElement[i].DiameterDN = Convert.ToDouble(ReadFile.ReadLine());

                    // Longitudinal bars are 2D. Each has four header lines (type, diameter, count,
                    // point count) and then X, Y pairs only, with no Z.
                    mf.StairElement[i].LongitudinalBarsNumber = Convert.ToInt32(ReadFile.ReadLine());
                    for (int r = 1; r <= mf.StairElement[i].LongitudinalBarsNumber; r++)
                    {
                        mf.StairElement[i].LongitudinalBarType[r] = Convert.ToInt32(ReadFile.ReadLine());
                        mf.StairElement[i].LongitudinalBarD[r] = Convert.ToDouble(ReadFile.ReadLine());
                        mf.StairElement[i].LongitudinalBarN[r] = Convert.ToInt32(ReadFile.ReadLine());
                        mf.StairElement[i].LongitudinalBarPoints[r] = Convert.ToInt32(ReadFile.ReadLine());
                        for (int p = 1; p <= mf.StairElement[i].LongitudinalBarPoints[r]; p++)
                        {
                            mf.StairElement[i].LongitudinalBarX[r, p] = Convert.ToDouble(ReadFile.ReadLine());
                            mf.StairElement[i].LongitudinalBarY[r, p] = Convert.ToDouble(ReadFile.ReadLine());
                        }
                    }

                    // Three stair-wide step values come first. Then, for every existing step, five
                    // lines (shape diameter and point X/Y, diameter, point count) followed by X, Y
                    // pairs for its points.
                    mf.StairElement[i].StepsBarsD = Convert.ToDouble(ReadFile.ReadLine());
                    mf.StairElement[i].StepsBarsDSh = Convert.ToDouble(ReadFile.ReadLine());
                    mf.StairElement[i].StepsBarsPerMeter = Convert.ToInt32(ReadFile.ReadLine());
                    for (int r = 1; r <= mf.StairElement[i].StepsNumber; r++)
                    {
                        mf.StairElement[i].StepBarDSh[r] = Convert.ToDouble(ReadFile.ReadLine());
                        mf.StairElement[i].StepsBarPointXSh[r] = Convert.ToDouble(ReadFile.ReadLine());
                        mf.StairElement[i].StepsBarPointYSh[r] = Convert.ToDouble(ReadFile.ReadLine());
                        mf.StairElement[i].StepBarD[r] = Convert.ToDouble(ReadFile.ReadLine());
                        mf.StairElement[i].StepsBarPoints[r] = Convert.ToInt32(ReadFile.ReadLine());
                        for (int p = 1; p <= mf.StairElement[i].StepsBarPoints[r]; p++)
                        {
                            mf.StairElement[i].StepsBarPointX[r, p] = Convert.ToDouble(ReadFile.ReadLine());
                            mf.StairElement[i].StepsBarPointY[r, p] = Convert.ToDouble(ReadFile.ReadLine());
                        }
                    }

                }

                // The footing count is read and used to size the footing arrays before any footing
                // is filled. Filling them first could index past arrays sized for a different
                // count.
                forFootingDesigner.FootingNumber = Convert.ToInt32(ReadFile.ReadLine());
                forFootingDesigner.SizeFootingArrays(forFootingDesigner.FootingNumber);
                for (int i = 1; i <= forFootingDesigner.FootingNumber; i++)
                {
                    // Each footing has ten lines: shell index, joint index, four double
                    // dimensions, then two bar counts and two bar diameters as ints.
                    forFootingDesigner.FootingInShell[i] = Convert.ToInt32(ReadFile.ReadLine());
                    forFootingDesigner.JointInFooting[i] = Convert.ToInt32(ReadFile.ReadLine());
                    forFootingDesigner.FootingBF[i] = Convert.ToDouble(ReadFile.ReadLine());
                    forFootingDesigner.FootingLF[i] = Convert.ToDouble(ReadFile.ReadLine());
                    forFootingDesigner.FootingdF[i] = Convert.ToDouble(ReadFile.ReadLine());
                    forFootingDesigner.FootingHF[i] = Convert.ToDouble(ReadFile.ReadLine());
                    forFootingDesigner.FootingN1[i] = Convert.ToInt32(ReadFile.ReadLine());
                    forFootingDesigner.FootingN2[i] = Convert.ToInt32(ReadFile.ReadLine());
                    forFootingDesigner.FootingD1[i] = Convert.ToInt32(ReadFile.ReadLine());
                    forFootingDesigner.FootingD2[i] = Convert.ToInt32(ReadFile.ReadLine());
                }


                // The strip loop is bounded by Strip.Number as it already stands, and no strip
                // count is read from the file. The number of strips must match what was saved, or
                // the following shape data is read from the wrong lines.
                for (int i = 1; i <= Strip.Number; i++)
                {
                    var se = new StripElements();
                    mf.StripElement[i] = se;
                    // Each strip first lists its parts: a part count, then eight lines per part
                    // for length, profile type, width, height, SL, section number, support type
                    // and support width.
                    Strip.PartN[i] = Convert.ToInt32(ReadFile.ReadLine());
                    for (int p = 1; p <= Strip.PartN[i]; p++)
                    {
                        Strip.PartL[i, p] = Convert.ToDouble(ReadFile.ReadLine());
                        Strip.PartProType[i, p] = Convert.ToInt32(ReadFile.ReadLine());
                        Strip.PartW[i, p] = Convert.ToDouble(ReadFile.ReadLine());
                        Strip.PartH[i, p] = Convert.ToDouble(ReadFile.ReadLine());
                        Strip.PartSL[i, p] = Convert.ToInt32(ReadFile.ReadLine());
                        Strip.PartSecNumbers[i, p] = Convert.ToInt32(ReadFile.ReadLine());
                        Strip.SupportType[i, p] = Convert.ToInt32(ReadFile.ReadLine());
                        Strip.SupportW[i, p] = Convert.ToDouble(ReadFile.ReadLine());
                    }

                    // From here a strip record has the same layout as a Jaez record: shear layout
                    // and bar groups per span, support groups over SpN + 1 supports, both bar
                    // lists, stirrups and section distances. The part count plays the role of the
                    // span count.
                    int SpN = Strip.PartN[i];

                    for (int s = 1; s <= SpN; s++)
                    {
                        for (int d = 1; d <= 3; d++)
                        {
                            mf.StripElement[i].SpanShearDis[s, d] = Convert.ToDouble(ReadFile.ReadLine());
                            mf.StripElement[i].SpanShearZ1[s, d] = Convert.ToDouble(ReadFile.ReadLine());
                            mf.StripElement[i].SpanShearZ2[s, d] = Convert.ToDouble(ReadFile.ReadLine());
                        }
                        mf.StripElement[i].SpanShearX[s, 1] = Convert.ToDouble(ReadFile.ReadLine());
                        mf.StripElement[i].SpanShearX[s, 2] = Convert.ToDouble(ReadFile.ReadLine());

                        mf.StripElement[i].BarsSpUpGR[s] = Convert.ToInt32(ReadFile.ReadLine());
                        for (int g = 1; g <= mf.StripElement[i].BarsSpUpGR[s]; g++)
                        {
                            mf.StripElement[i].BarsSpUpNo[s, g] = Convert.ToInt32(ReadFile.ReadLine());
                            mf.StripElement[i].BarsSpUpD[s, g] = Convert.ToInt32(ReadFile.ReadLine());
                            mf.StripElement[i].BarsSpUpKi[s, g] = Convert.ToInt32(ReadFile.ReadLine());
                        }

                        mf.StripElement[i].BarsSpDnGR[s] = Convert.ToInt32(ReadFile.ReadLine());
                        for (int g = 1; g <= mf.StripElement[i].BarsSpDnGR[s]; g++)
                        {
                            mf.StripElement[i].BarsSpDnNo[s, g] = Convert.ToInt32(ReadFile.ReadLine());
                            mf.StripElement[i].BarsSpDnD[s, g] = Convert.ToInt32(ReadFile.ReadLine());
                            mf.StripElement[i].BarsSpDnKi[s, g] = Convert.ToInt32(ReadFile.ReadLine());
                        }

                        mf.StripElement[i].ShearBarsSpGR[s] = Convert.ToInt32(ReadFile.ReadLine());
                        for (int g = 1; g <= mf.StripElement[i].ShearBarsSpGR[s]; g++)
                        {
                            mf.StripElement[i].ShearBarsSpNo[s, g] = Convert.ToInt32(ReadFile.ReadLine());
                            mf.StripElement[i].ShearBarsSpD[s, g] = Convert.ToInt32(ReadFile.ReadLine());
                            mf.StripElement[i].ShearBarsSpKi[s, g] = Convert.ToInt32(ReadFile.ReadLine());
                            mf.StripElement[i].ShearBarsSpDis[s, g] = Convert.ToInt32(ReadFile.ReadLine());
                        }

                    }


                    // Support blocks again run one past the part count. A strip with 2 parts reads
                    // 3 support blocks.
                    for (int s = 1; s <= SpN + 1; s++)
                    {
                        mf.StripElement[i].BarsSuUpGR[s] = Convert.ToInt32(ReadFile.ReadLine());
                        for (int g = 1; g <= mf.StripElement[i].BarsSuUpGR[s]; g++)
                        {
                            mf.StripElement[i].BarsSuUpNo[s, g] = Convert.ToInt32(ReadFile.ReadLine());
                            mf.StripElement[i].BarsSuUpD[s, g] = Convert.ToInt32(ReadFile.ReadLine());
                            mf.StripElement[i].BarsSuUpKi[s, g] = Convert.ToInt32(ReadFile.ReadLine());
                        }

                        mf.StripElement[i].BarsSuDnGR[s] = Convert.ToInt32(ReadFile.ReadLine());
                        for (int g = 1; g <= mf.StripElement[i].BarsSuDnGR[s]; g++)
                        {
                            mf.StripElement[i].BarsSuDnNo[s, g] = Convert.ToInt32(ReadFile.ReadLine());
                            mf.StripElement[i].BarsSuDnD[s, g] = Convert.ToInt32(ReadFile.ReadLine());
                            mf.StripElement[i].BarsSuDnKi[s, g] = Convert.ToInt32(ReadFile.ReadLine());
                        }

                        mf.StripElement[i].ShearBarsSuLGR[s] = Convert.ToInt32(ReadFile.ReadLine());
                        for (int g = 1; g <= mf.StripElement[i].ShearBarsSuLGR[s]; g++)
                        {
                            mf.StripElement[i].ShearBarsSuLNo[s, g] = Convert.ToInt32(ReadFile.ReadLine());
                            mf.StripElement[i].ShearBarsSuLD[s, g] = Convert.ToInt32(ReadFile.ReadLine());
                            mf.StripElement[i].ShearBarsSuLKi[s, g] = Convert.ToInt32(ReadFile.ReadLine());
                            mf.StripElement[i].ShearBarsSuLDis[s, g] = Convert.ToInt32(ReadFile.ReadLine());
                        }

                        mf.StripElement[i].ShearBarsSuRGR[s] = Convert.ToInt32(ReadFile.ReadLine());
                        for (int g = 1; g <= mf.StripElement[i].ShearBarsSuRGR[s]; g++)
                        {
                            mf.StripElement[i].ShearBarsSuRNo[s, g] = Convert.ToInt32(ReadFile.ReadLine());
                            mf.StripElement[i].ShearBarsSuRD[s, g] = Convert.ToInt32(ReadFile.ReadLine());
                            mf.StripElement[i].ShearBarsSuRKi[s, g] = Convert.ToInt32(ReadFile.ReadLine());
                            mf.StripElement[i].ShearBarsSuRDis[s, g] = Convert.ToInt32(ReadFile.ReadLine());
                        }
                    }


                    // Both strip bar lists keep the Jaez layout: four header lines per bar, then
                    // one X, Y, Z triple per point.
                    mf.StripElement[i].ReinforcementBarNumber = Convert.ToInt32(ReadFile.ReadLine());

                    for (int r = 1; r <= mf.StripElement[i].ReinforcementBarNumber; r++)
                    {
                        mf.StripElement[i].ReinforcementKind[r] = Convert.ToInt32(ReadFile.ReadLine());
                        mf.StripElement[i].ReinforcementDiameter[r] = Convert.ToInt32(ReadFile.ReadLine());
                        mf.StripElement[i].ReinforcementNumber[r] = Convert.ToInt32(ReadFile.ReadLine());
                        mf.StripElement[i].ReinforcementPointNumbers[r] = Convert.ToInt32(ReadFile.ReadLine());
                        for (int p = 1; p <= mf.StripElement[i].ReinforcementPointNumbers[r]; p++)
                        {
                            mf.StripElement[i].ReinforcementPointXR[r, p] = Convert.ToDouble(ReadFile.ReadLine());
                            mf.StripElement[i].ReinforcementPointYR[r, p] = Convert.ToDouble(ReadFile.ReadLine());
                            mf.StripElement[i].ReinforcementPointZR[r, p] = Convert.ToDouble(ReadFile.ReadLine());
                        }
                    }

                    mf.StripElement[i].ReinforcementBarNumberD = Convert.ToInt32(ReadFile.ReadLine());

                    for (int r = 1; r <= mf.StripElement[i].ReinforcementBarNumberD; r++)
                    {
                        mf.StripElement[i].ReinforcementKindD[r] = Convert.ToInt32(ReadFile.ReadLine());
                        mf.StripElement[i].ReinforcementInGroupD[r] = Convert.ToInt32(ReadFile.ReadLine());
                        mf.StripElement[i].ReinforcementDiameterD[r] = Convert.ToInt32(ReadFile.ReadLine());
                        mf.StripElement[i].ReinforcementPointNumbersD[r] = Convert.ToInt32(ReadFile.ReadLine());
                        for (int p = 1; p <= mf.StripElement[i].ReinforcementPointNumbersD[r]; p++)
                        {
                            mf.StripElement[i].ReinforcementPointXRD[r, p] = Convert.ToDouble(ReadFile.ReadLine());
                            mf.StripElement[i].ReinforcementPointYRD[r, p] = Convert.ToDouble(ReadFile.ReadLine());
                            mf.StripElement[i].ReinforcementPointZRD[r, p] = Convert.ToDouble(ReadFile.ReadLine());
                        }
                    }

                    // Strip stirrups keep the six-line header and the per-point X, Y, Z triples
                    // used for Jaez elements.
                    mf.StripElement[i].stirrupsNumber = Convert.ToInt32(ReadFile.ReadLine());

                    for (int r = 1; r <= mf.StripElement[i].stirrupsNumber; r++)
                    {
                        mf.StripElement[i].stirrupInSpan[r] = Convert.ToInt32(ReadFile.ReadLine());
                        mf.StripElement[i].stirrupInGroup[r] = Convert.ToInt32(ReadFile.ReadLine());
                        mf.StripElement[i].stirrupInGroupSub[r] = Convert.ToInt32(ReadFile.ReadLine());
                        mf.StripElement[i].stirrupInNum[r] = Convert.ToInt32(ReadFile.ReadLine());
                        mf.StripElement[i].stirrupDiameter[r] = Convert.ToInt32(ReadFile.ReadLine());
                        mf.StripElement[i].stirrupPointNumbers[r] = Convert.ToInt32(ReadFile.ReadLine());
                        for (int p = 1; p <= mf.StripElement[i].stirrupPointNumbers[r]; p++)
                        {
                            mf.StripElement[i].stirrupPointXR[r, p] = Convert.ToDouble(ReadFile.ReadLine());
                            mf.StripElement[i].stirrupPointYR[r, p] = Convert.ToDouble(ReadFile.ReadLine());
                            mf.StripElement[i].stirrupPointZR[r, p] = Convert.ToDouble(ReadFile.ReadLine());
                        }
                    }

                    // The section-distance list closes each strip record, and the next strip's
                    // part count follows right after it.
                    mf.StripElement[i].SectionNumber = Convert.ToInt32(ReadFile.ReadLine());

                    for (int r = 1; r <= mf.StripElement[i].SectionNumber; r++)
                    {
                        mf.StripElement[i].SectionDis[r] = Convert.ToDouble(ReadFile.ReadLine());
                    }
                }



                // The graphic sections that follow set their global counters from the file, and
                // each record gets a new object in the main form's array.
                Myglobals.RecShapeNumber = Convert.ToInt32(ReadFile.ReadLine());
                for (int i = 1; i <= Myglobals.RecShapeNumber; i++)
                {
                    var rsGOpen = new RecShapesG();
                    mf.RecShapeG[i] = rsGOpen;
                    mf.RecShapeG[i].Height = Convert.ToDouble(ReadFile.ReadLine());
                    mf.RecShapeG[i].Width = Convert.ToDouble(ReadFile.ReadLine());
                    // Rotation angle and scale are parsed as double and then narrowed to float to
                    // match their fields. Every other value here is kept as double or int.
                    mf.RecShapeG[i].RotationAngle = (float)Convert.ToDouble(ReadFile.ReadLine());
                    mf.RecShapeG[i].CenterX = Convert.ToDouble(ReadFile.ReadLine());
                    mf.RecShapeG[i].CenterY = Convert.ToDouble(ReadFile.ReadLine());
                    mf.RecShapeG[i].CenterZ = Convert.ToDouble(ReadFile.ReadLine());
                    mf.RecShapeG[i].HasReinforcment = Convert.ToInt32(ReadFile.ReadLine());
                    mf.RecShapeG[i].Scale = (float)Convert.ToDouble(ReadFile.ReadLine());
                    mf.RecShapeG[i].ApplyedToRecBars = Convert.ToInt32(ReadFile.ReadLine());
                    // Each rectangle has nine scalar lines and then four edge records. Each edge
                    // record has seven lines (cover and two end points), so one shape takes 9 + 28
                    // = 37 lines.
                    for (int j = 1; j <= 4; j++)
                    {
                        mf.RecShapeG[i].EDCoverR[j] = Convert.ToDouble(ReadFile.ReadLine());
                        mf.RecShapeG[i].EDX1R[j] = Convert.ToDouble(ReadFile.ReadLine());
                        mf.RecShapeG[i].EDY1R[j] = Convert.ToDouble(ReadFile.ReadLine());
                        mf.RecShapeG[i].EDZ1R[j] = Convert.ToDouble(ReadFile.ReadLine());
                        mf.RecShapeG[i].EDX2R[j] = Convert.ToDouble(ReadFile.ReadLine());
                        mf.RecShapeG[i].EDY2R[j] = Convert.ToDouble(ReadFile.ReadLine());
                        mf.RecShapeG[i].EDZ2R[j] = Convert.ToDouble(ReadFile.ReadLine());
                    }
                }

                Myglobals.RecBarsNumber = Convert.ToInt32(ReadFile.ReadLine());
                for (int i = 1; i <= Myglobals.RecBarsNumber; i++)
                {
                    var mlbGOpen = new MultiLineBarsG();
                    mf.MultiLineBarsG[i] = mlbGOpen;
                    // The stored point count is one less than the number of point records read:
                    // the loop runs to pn + 1. Example: pn = 3 reads 4 point records of 17 lines
                    // each, 68 lines in all.
                    int pn = Convert.ToInt32(ReadFile.ReadLine());
                    mf.MultiLineBarsG[i].PointNumbers = pn;
                    for (int p = 1; p <= pn + 1; p++)
                    {
                        mf.MultiLineBarsG[i].PointXR[p] = Convert.ToDouble(ReadFile.ReadLine());
                        mf.MultiLineBarsG[i].PointYR[p] = Convert.ToDouble(ReadFile.ReadLine());
                        mf.MultiLineBarsG[i].PointZR[p] = Convert.ToDouble(ReadFile.ReadLine());
                        mf.MultiLineBarsG[i].PointSide[p] = Convert.ToInt32(ReadFile.ReadLine());
                        mf.MultiLineBarsG[i].PointOffset[p] = Convert.ToDouble(ReadFile.ReadLine());
                        mf.MultiLineBarsG[i].CornerDR[p] = Convert.ToDouble(ReadFile.ReadLine());
                        mf.MultiLineBarsG[i].CornerXR[p] = Convert.ToDouble(ReadFile.ReadLine());
                        mf.MultiLineBarsG[i].CornerYR[p] = Convert.ToDouble(ReadFile.ReadLine());
                        mf.MultiLineBarsG[i].CornerZR[p] = Convert.ToDouble(ReadFile.ReadLine());
                        mf.MultiLineBarsG[i].CornerAngle1[p] = (float)Convert.ToDouble(ReadFile.ReadLine());
                        mf.MultiLineBarsG[i].CornerAngle2[p] = (float)Convert.ToDouble(ReadFile.ReadLine());
                        mf.MultiLineBarsG[i].EDX1R[p] = Convert.ToDouble(ReadFile.ReadLine());
                        mf.MultiLineBarsG[i].EDY1R[p] = Convert.ToDouble(ReadFile.ReadLine());
                        mf.MultiLineBarsG[i].EDZ1R[p] = Convert.ToDouble(ReadFile.ReadLine());
                        mf.MultiLineBarsG[i].EDX2R[p] = Convert.ToDouble(ReadFile.ReadLine());
                        mf.MultiLineBarsG[i].EDY2R[p] = Convert.ToDouble(ReadFile.ReadLine());
                        mf.MultiLineBarsG[i].EDZ2R[p] = Convert.ToDouble(ReadFile.ReadLine());
                    }
                    // After the points come 23 scalar lines (scale, rotation, flags, size, centre,
                    // end lengths, angles and directions, tie diameter) in this exact order.
                    mf.MultiLineBarsG[i].Scale = (float)Convert.ToDouble(ReadFile.ReadLine());
                    mf.MultiLineBarsG[i].RotationAngle = (float)Convert.ToDouble(ReadFile.ReadLine());
                    mf.MultiLineBarsG[i].IsMain = Convert.ToInt32(ReadFile.ReadLine());
                    mf.MultiLineBarsG[i].Type = Convert.ToInt32(ReadFile.ReadLine());
                    mf.MultiLineBarsG[i].InRecShape = Convert.ToInt32(ReadFile.ReadLine());
                    mf.MultiLineBarsG[i].InFlangedWallShape = Convert.ToInt32(ReadFile.ReadLine());
                    mf.MultiLineBarsG[i].AnyOneInFlanged = Convert.ToInt32(ReadFile.ReadLine());
                    mf.MultiLineBarsG[i].InTeeShape = Convert.ToInt32(ReadFile.ReadLine());
                    mf.MultiLineBarsG[i].AnyOneInTee = Convert.ToInt32(ReadFile.ReadLine());
                    mf.MultiLineBarsG[i].Width = Convert.ToDouble(ReadFile.ReadLine());
                    mf.MultiLineBarsG[i].Height = Convert.ToDouble(ReadFile.ReadLine());
                    mf.MultiLineBarsG[i].CenterX = Convert.ToDouble(ReadFile.ReadLine());
                    mf.MultiLineBarsG[i].CenterY = Convert.ToDouble(ReadFile.ReadLine());
                    mf.MultiLineBarsG[i].CenterZ = Convert.ToDouble(ReadFile.ReadLine());
                    mf.MultiLineBarsG[i].ZR = Convert.ToDouble(ReadFile.ReadLine());
                    mf.MultiLineBarsG[i].AnyPoint = Convert.ToInt32(ReadFile.ReadLine());
                    mf.MultiLineBarsG[i].StartL = Convert.ToDouble(ReadFile.ReadLine());
                    mf.MultiLineBarsG[i].StartAngle = Convert.ToDouble(ReadFile.ReadLine());
                    mf.MultiLineBarsG[i].StartDIR = Convert.ToInt32(ReadFile.ReadLine());
                    mf.MultiLineBarsG[i].EndL = Convert.ToDouble(ReadFile.ReadLine());
                    mf.MultiLineBarsG[i].EndAngle = Convert.ToDouble(ReadFile.ReadLine());
                    mf.MultiLineBarsG[i].EndDIR = Convert.ToInt32(ReadFile.ReadLine());
                    mf.MultiLineBarsG[i].TIEDR = Convert.ToDouble(ReadFile.ReadLine());
                    // Four edge-bar records close each multi-line bar, with four lines each: bar
                    // count, diameter, distance and corner diameter.
                    for (int j = 1; j <= 4; j++)
                    {
                        mf.MultiLineBarsG[i].EDBarsNumbers[j] = Convert.ToInt32(ReadFile.ReadLine());
                        mf.MultiLineBarsG[i].EDDR[j] = Convert.ToDouble(ReadFile.ReadLine());
                        mf.MultiLineBarsG[i].EDDistance[j] = Convert.ToDouble(ReadFile.ReadLine());
                        mf.MultiLineBarsG[i].CORDR[j] = Convert.ToDouble(ReadFile.ReadLine());
                    }
                }

                // Each line bar takes twelve lines: an end-bar flag, two end points, ZR, diameter,
                // distance, bar count and scale.
                Myglobals.LineBarsNumber = Convert.ToInt32(ReadFile.ReadLine());
                for (int i = 1; i <= Myglobals.LineBarsNumber; i++)
                {
                    var lbGOpen = new LineBarsG();
                    mf.LineBarG[i] = lbGOpen;
                    mf.LineBarG[i].HasEndBars = Convert.ToInt32(ReadFile.ReadLine());
                    mf.LineBarG[i].X1R = Convert.ToDouble(ReadFile.ReadLine());
                    mf.LineBarG[i].Y1R = Convert.ToDouble(ReadFile.ReadLine());
                    mf.LineBarG[i].Z1R = Convert.ToDouble(ReadFile.ReadLine());
                    mf.LineBarG[i].X2R = Convert.ToDouble(ReadFile.ReadLine());
                    mf.LineBarG[i].Y2R = Convert.ToDouble(ReadFile.ReadLine());
                    mf.LineBarG[i].Z2R = Convert.ToDouble(ReadFile.ReadLine());
                    mf.LineBarG[i].ZR = Convert.ToDouble(ReadFile.ReadLine());
                    mf.LineBarG[i].DR = Convert.ToDouble(ReadFile.ReadLine());
                    mf.LineBarG[i].Distance = Convert.ToDouble(ReadFile.ReadLine());
                    mf.LineBarG[i].BarsNumbers = Convert.ToInt32(ReadFile.ReadLine());
                    mf.LineBarG[i].Scale = (float)Convert.ToDouble(ReadFile.ReadLine());
                }

                // Single bars are the last block. Each has eleven lines: position, diameter, five
                // membership indices, type, corner flag and scale.
                Myglobals.BarsNumber = Convert.ToInt32(ReadFile.ReadLine());
                for (int i = 1; i <= Myglobals.BarsNumber; i++)
                {
                    var barsGOpen = new BarsG();
                    mf.BarG[i] = barsGOpen;
                    mf.BarG[i].XR = Convert.ToDouble(ReadFile.ReadLine());
                    mf.BarG[i].YR = Convert.ToDouble(ReadFile.ReadLine());
                    mf.BarG[i].ZR = Convert.ToDouble(ReadFile.ReadLine());
                    mf.BarG[i].DR = Convert.ToDouble(ReadFile.ReadLine());
                    mf.BarG[i].InLine = Convert.ToInt32(ReadFile.ReadLine());
                    mf.BarG[i].InED = Convert.ToInt32(ReadFile.ReadLine());
                    mf.BarG[i].InREC = Convert.ToInt32(ReadFile.ReadLine());
                    mf.BarG[i].InCircle = Convert.ToInt32(ReadFile.ReadLine());
                    mf.BarG[i].Type = Convert.ToInt32(ReadFile.ReadLine());
                    mf.BarG[i].Corner = Convert.ToInt32(ReadFile.ReadLine());
                    mf.BarG[i].Scale = (float)Convert.ToDouble(ReadFile.ReadLine());
                }

                // The reader is closed only on this normal path, after the last single bar.
                // Anything left in the file after that is ignored.
                ReadFile.Close();
            }
        }

    }
}
