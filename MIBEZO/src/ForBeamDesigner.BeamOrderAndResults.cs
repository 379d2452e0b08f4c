/*
 * Builds per-beam result tables for the designer. OrderBeams lays the beams of the chosen
 * JaezElement entry out as one 1-based list, setting mBeams, selectedBeams2 and anystart.
 * CalculateValues then fills ten 2-D tables indexed by list position and analysis station, so
 * OrderBeams must run first. A load pattern copies results from
 * StructuralModelAnalysisBridge.FrameResults at a single result index, while a combination sums
 * each component case's results times its scale factor. Myglobals.IfAnalysisBeam chooses between
 * two families of source arrays and section counts, and strip mode indexes by part number instead
 * of frame number.
 */
using System;
using ETABSv1;
using System.Windows.Forms;
using ShadowEngine;
using MIBEZO.Core.Model;


namespace MIBEZO
{
    internal partial class ForBeamDesigner
    {
        /// <summary>
        /// In beam mode, walks spans 1..SpanNumber and each span's beams 1..SpanBeamsNumber[k] in
        /// order, giving every beam the next consecutive position; strip mode only sets the count
        /// of parts.
        /// </summary>
        public void OrderBeams(int SelectedJaez)
        {
            //////////////////  if Beam
            if (Myglobals.ItIsStripDesigner == 0)
            {
                // Reset so the running position restarts at 1; the flattened list is rebuilt from
                // scratch on each call.
                mBeams = 0;
                for (int k = 1; k <= ((MainForm)(object)Fm).JaezElement[SelectedJaez].SpanNumber; k++)
                {
                    for (int j = 1; j <= ((MainForm)(object)Fm).JaezElement[SelectedJaez].SpanBeamsNumber[k]; j++)
                    {
                        mBeams++;
                        selectedBeams2[mBeams] = ((MainForm)(object)Fm).JaezElement[SelectedJaez].SpanBeams[k, j];
                        // anystart is read at the running position mBeams, not at [k, j], so the
                        // source array must already be laid out in the same span-then-beam order.
                        // Example: two spans with 2 and 3 beams give positions 1..5, and the third
                        // beam of span 2 lands at position 5.
                        anystart[mBeams] = ((MainForm)(object)Fm).JaezElement[SelectedJaez].anystart[mBeams];
                    }
                }
            }
            else
            {
                ////////// For Strip Designer  (mBeams = part number)
                mBeams = Strip.PartN[SelectedJaez];
            }
        }

        /// <summary>
        /// Reads mBeams and selectedBeams2 from OrderBeams; any early return still leaves freshly
        /// allocated, all-zero tables behind.
        /// </summary>
        public void CalculateValues()
        {
            DesignFromExtremes = false;
            int LoadForAnlyse = 1;
            if (Myglobals.IfAnalysisBeam == 0)
            {
                // Row 0 and column 0 are included in the size: rows are used from 1 and stations
                // from 0. New arrays start at zero, which the combination branch relies on when it
                // accumulates with +=.
                ResultL = new double[mBeams + 1, Frame.AnalisesSecNumbers + 1];
                ResultValue1D = new double[mBeams + 1, Frame.AnalisesSecNumbers + 1];
                ResultValue2D = new double[mBeams + 1, Frame.AnalisesSecNumbers + 1];
                ResultValue3D = new double[mBeams + 1, Frame.AnalisesSecNumbers + 1];
                ResultValue4D = new double[mBeams + 1, Frame.AnalisesSecNumbers + 1];
                ResultValue5D = new double[mBeams + 1, Frame.AnalisesSecNumbers + 1];
                ResultValue6D = new double[mBeams + 1, Frame.AnalisesSecNumbers + 1];
                ResultValue7D = new double[mBeams + 1, Frame.AnalisesSecNumbers + 1];
                ResultValue8D = new double[mBeams + 1, Frame.AnalisesSecNumbers + 1];
                ResultValue9D = new double[mBeams + 1, Frame.AnalisesSecNumbers + 1];
            }
            else
            {
                // Beam-analysis mode sizes columns by AnalisesSecNumbersBeam; every per-beam
                // station count anlsc below must not exceed the count chosen here, or the writes
                // go out of range.
                ResultL = new double[mBeams + 1, Frame.AnalisesSecNumbersBeam + 1];
                ResultValue1D = new double[mBeams + 1, Frame.AnalisesSecNumbersBeam + 1];
                ResultValue2D = new double[mBeams + 1, Frame.AnalisesSecNumbersBeam + 1];
                ResultValue3D = new double[mBeams + 1, Frame.AnalisesSecNumbersBeam + 1];
                ResultValue4D = new double[mBeams + 1, Frame.AnalisesSecNumbersBeam + 1];
                ResultValue5D = new double[mBeams + 1, Frame.AnalisesSecNumbersBeam + 1];
                ResultValue6D = new double[mBeams + 1, Frame.AnalisesSecNumbersBeam + 1];
                ResultValue7D = new double[mBeams + 1, Frame.AnalisesSecNumbersBeam + 1];
                ResultValue8D = new double[mBeams + 1, Frame.AnalisesSecNumbersBeam + 1];
                ResultValue9D = new double[mBeams + 1, Frame.AnalisesSecNumbersBeam + 1];
            }
            // Returning here and on the next two checks keeps the tables zeroed rather than
            // filled.
            if (Myglobals.ItIsModalResaults == 1) return;
            if (AnalysisModel.TcStaleBlock()) return;
            // A type-1 case in pattern mode gets no result copy at all; in combination mode type-1
            // cases are skipped when indices are counted below.
            if ((LoadsStoreAccess.EnsureLoadCase(SelectedLoadPattern + 1).Type == 1) & (PatternOrCompination == 1))
            {
                return;
            }
            // SelectedLoadPattern is a 0-based selection, while EnsureLoadCase takes a 1-based
            // number, hence the +1; by default it serves directly as the result index.
            int pattern = SelectedLoadPattern;
            if (LoadsStoreAccess.EnsureLoadCase(SelectedLoadPattern + 1).Type == 2)
            {
                // Type-2 results sit after every pattern slot, offset by IsAnyResponse. Example:
                // PatternsNumberAll = 8 and IsAnyResponse = 2 give index 10.
                int k = LoadsStoreAccess.EnsureLoadCase(SelectedLoadPattern + 1).IsAnyResponse;                       
                pattern = Globals.PatternsNumberAll + k;
            }
            if (LoadsStoreAccess.EnsureLoadCase(SelectedLoadPattern + 1).Type == 0)
            {
                // If no pattern name matches, it stays 1 and the first pattern's slots are used.
                int it = 1;
                for (int k = 1; k <= Loads.Number; k++)
                {
                    if (LoadsStoreAccess.EnsureLoadCase(SelectedLoadPattern + 1).AnyLoadPattern == LoadsStoreAccess.EnsureLoadPattern(k).Name)
                    {
                        it = k;
                        break;
                    }
                }
                // LoadForAnlyse is fixed at 1 and clamped to the matched pattern's DirNum, so a
                // pattern with DirNum 0 yields copy 0.
                int copy = LoadForAnlyse;
                if (copy > LoadsStoreAccess.EnsureLoadPattern(it).Asce.DirNum) copy = LoadsStoreAccess.EnsureLoadPattern(it).Asce.DirNum;
                int pt = 0;
                // Each earlier pattern takes DirNum consecutive result slots. Example: DirNum 2
                // and 3 for patterns 1 and 2, with it = 3, give pt = 5 and pattern = 5 + 1 - 1 =
                // 5.
                for (int k = 1; k < it; k++) pt += LoadsStoreAccess.EnsureLoadPattern(k).Asce.DirNum;
                pattern = pt + copy - 1;
            }
            int anlsc = 0;
            for (int s1 = 1; s1 <= mBeams; s1++)
            {
                int nr = selectedBeams2[s1];
                // Beam mode reads the station count from the frame number stored by OrderBeams.
                if (Myglobals.ItIsStripDesigner == 0) anlsc = StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(nr);
                if (Myglobals.ItIsStripDesigner == 1)
                {
                    // Strip mode ignores selectedBeams2; the part number s1 becomes the result
                    // row, and stations come from the currently selected strip.
                    nr = s1;
                    anlsc = Strip.PartSecNumbers[Myglobals.selectedstrip, nr];
                }
                /////////////Load Pattern
                if (PatternOrCompination == 1)
                {
                    if (Myglobals.IfAnalysisBeam == 0)
                    {
                        // Stations run inclusively from 0 to anlsc, which is anlsc + 1 points.
                        for (int s2 = 0; s2 <= anlsc; s2++)
                        {
                            ResultL[s1, s2] = StructuralModelAnalysisBridge.FrameResults.ResultL[nr, s2];
                            ResultValue1D[s1, s2] = StructuralModelAnalysisBridge.FrameResults.ResultValue1[nr, pattern, s2];
                            ResultValue2D[s1, s2] = StructuralModelAnalysisBridge.FrameResults.ResultValue2[nr, pattern, s2];
                            ResultValue3D[s1, s2] = StructuralModelAnalysisBridge.FrameResults.ResultValue3[nr, pattern, s2];
                            ResultValue4D[s1, s2] = StructuralModelAnalysisBridge.FrameResults.ResultValue4[nr, pattern, s2];
                            ResultValue5D[s1, s2] = StructuralModelAnalysisBridge.FrameResults.ResultValue5[nr, pattern, s2];
                            ResultValue6D[s1, s2] = StructuralModelAnalysisBridge.FrameResults.ResultValue6[nr, pattern, s2];
                            ResultValue7D[s1, s2] = StructuralModelAnalysisBridge.FrameResults.ResultValue7L[nr, pattern, s2];
                            ResultValue8D[s1, s2] = StructuralModelAnalysisBridge.FrameResults.ResultValue8L[nr, pattern, s2];
                            ResultValue9D[s1, s2] = StructuralModelAnalysisBridge.FrameResults.ResultValue9L[nr, pattern, s2];
                        }
                    }
                    else
                    {
                        // The beam-analysis family has no station-position source, so ResultL
                        // keeps the zeros from allocation in this branch.
                        for (int s2 = 0; s2 <= anlsc; s2++)
                        {
                            ResultValue1D[s1, s2] = StructuralModelAnalysisBridge.FrameResults.ResultValue1B[nr, pattern, s2];
                            ResultValue2D[s1, s2] = StructuralModelAnalysisBridge.FrameResults.ResultValue2B[nr, pattern, s2];
                            ResultValue3D[s1, s2] = StructuralModelAnalysisBridge.FrameResults.ResultValue3B[nr, pattern, s2];
                            ResultValue4D[s1, s2] = StructuralModelAnalysisBridge.FrameResults.ResultValue4B[nr, pattern, s2];
                            ResultValue5D[s1, s2] = StructuralModelAnalysisBridge.FrameResults.ResultValue5B[nr, pattern, s2];
                            ResultValue6D[s1, s2] = StructuralModelAnalysisBridge.FrameResults.ResultValue6B[nr, pattern, s2];
                            ResultValue7D[s1, s2] = StructuralModelAnalysisBridge.FrameResults.ResultValue7B[nr, pattern, s2];
                            ResultValue8D[s1, s2] = StructuralModelAnalysisBridge.FrameResults.ResultValue8B[nr, pattern, s2];
                            ResultValue9D[s1, s2] = StructuralModelAnalysisBridge.FrameResults.ResultValue9B[nr, pattern, s2];
                        }
                    }
                }
                //////////////Load Combination
                else
                {
                    // kterm counts matched terms from 1 upward; with fixed 40-slot arrays, at most
                    // 39 terms fit.
                    int kterm = 0;
                    int[] kpattern = new int[40];
                    double[] scale = new double[40];
                    for (int j = 1; j <= LoadsStoreAccess.EnsureLoadCombination(SelectedLoadCompination + 1).NumberRow; j++)
                    {
                        int caseNumberE = 0;
                        for (int k = 1; k <= LoadsCase.Number; k++)
                        {
                            // Counted before the name check, so a matching type-1 case also counts
                            // itself.
                            if (LoadsStoreAccess.EnsureLoadCase(k).Type == 1) caseNumberE++;
                            if (LoadsStoreAccess.EnsureLoadCase(k).Name == LoadsStoreAccess.EnsureLoadCombination(SelectedLoadCompination + 1).LoadName[j])
                            {
                                kterm++;
                                // Converts the case number into a position among cases that are
                                // not type 1. Example: cases 1 (type 0), 2 (type 1), 3 (type 0,
                                // matching) give caseNumberE = 1 and kpattern = 2, read below as
                                // result index 1.
                                kpattern[kterm] = k - caseNumberE;
                                scale[kterm] = LoadsStoreAccess.EnsureLoadCombination(SelectedLoadCompination + 1).ScaleFactor[j];
                                // When maxmin is 1, type-2 terms enter the sum with the opposite
                                // sign. A case name listed in more than one row adds one term for
                                // each row.
                                if (((LoadsStoreAccess.EnsureLoadCase(k).Type == 2) & (maxmin == 1))) scale[kterm] *= -1;
                            }
                        }
                    }
                    if (Myglobals.IfAnalysisBeam == 0)
                    {
                        // kterm is passed by ref, so the loop below uses whatever term count this
                        // call leaves. The beam-analysis branch sums without making this call.
                        AnalysisModel.TcGuiRedirect(SelectedLoadCompination + 1, 0, maxmin, ref kterm, kpattern, null, scale);
                        for (int s2 = 0; s2 <= anlsc; s2++)
                        {
                            // Station positions are copied once per station, outside the term
                            // loop, since they do not depend on the load.
                            ResultL[s1, s2] = StructuralModelAnalysisBridge.FrameResults.ResultL[nr, s2];
                            for (int s3 = 1; s3 <= kterm; s3++)
                            {
                                int pt = kpattern[s3] - 1;
                                // Accumulates onto the zeros set at allocation. Example: terms 1.2
                                // and 1.6 with values 10 and 5 at a station give 1.2·10 + 1.6·5 =
                                // 20.
                                ResultValue1D[s1, s2] += scale[s3] * StructuralModelAnalysisBridge.FrameResults.ResultValue1[nr, pt, s2];
                                ResultValue2D[s1, s2] += scale[s3] * StructuralModelAnalysisBridge.FrameResults.ResultValue2[nr, pt, s2];
                                ResultValue3D[s1, s2] += scale[s3] * StructuralModelAnalysisBridge.FrameResults.ResultValue3[nr, pt, s2];
                                ResultValue4D[s1, s2] += scale[s3] * StructuralModelAnalysisBridge.FrameResults.ResultValue4[nr, pt, s2];
                                ResultValue5D[s1, s2] += scale[s3] * StructuralModelAnalysisBridge.FrameResults.ResultValue5[nr, pt, s2];
                                ResultValue6D[s1, s2] += scale[s3] * StructuralModelAnalysisBridge.FrameResults.ResultValue6[nr, pt, s2];
                                ResultValue7D[s1, s2] += scale[s3] * StructuralModelAnalysisBridge.FrameResults.ResultValue7L[nr, pt, s2];
                                ResultValue8D[s1, s2] += scale[s3] * StructuralModelAnalysisBridge.FrameResults.ResultValue8L[nr, pt, s2];
                                ResultValue9D[s1, s2] += scale[s3] * StructuralModelAnalysisBridge.FrameResults.ResultValue9L[nr, pt, s2];
                            }
                        }
                    }
                    else
                    {
                        // Same scaled sum as above but read from the B-suffixed arrays, with the
                        // same 0-based index pt = kpattern - 1.
                        for (int s2 = 0; s2 <= anlsc; s2++)
                        {
                            for (int s3 = 1; s3 <= kterm; s3++)
                            {
                                int pt = kpattern[s3] - 1;
                                ResultValue1D[s1, s2] += scale[s3] * StructuralModelAnalysisBridge.FrameResults.ResultValue1B[nr, pt, s2];
                                ResultValue2D[s1, s2] += scale[s3] * StructuralModelAnalysisBridge.FrameResults.ResultValue2B[nr, pt, s2];
                                ResultValue3D[s1, s2] += scale[s3] * StructuralModelAnalysisBridge.FrameResults.ResultValue3B[nr, pt, s2];
                                ResultValue4D[s1, s2] += scale[s3] * StructuralModelAnalysisBridge.FrameResults.ResultValue4B[nr, pt, s2];
                                ResultValue5D[s1, s2] += scale[s3] * StructuralModelAnalysisBridge.FrameResults.ResultValue5B[nr, pt, s2];
                                ResultValue6D[s1, s2] += scale[s3] * StructuralModelAnalysisBridge.FrameResults.ResultValue6B[nr, pt, s2];
                                ResultValue7D[s1, s2] += scale[s3] * StructuralModelAnalysisBridge.FrameResults.ResultValue7B[nr, pt, s2];
                                ResultValue8D[s1, s2] += scale[s3] * StructuralModelAnalysisBridge.FrameResults.ResultValue8B[nr, pt, s2];
                                ResultValue9D[s1, s2] += scale[s3] * StructuralModelAnalysisBridge.FrameResults.ResultValue9B[nr, pt, s2];
                            }
                        }
                    }
                }
            }
        }

    }
}
