/*
 * Groups a selected column and the columns stacked straight above it into one new entry of the
 * main form's AamoodElement array. For each span it records length, section, cover and the deepest
 * horizontal frame meeting the span's top joint. It then sets a Location code from the plan angles
 * of the beams at the chain's top joint. The frame tags set through
 * StructuralModelAnalysisBridge.SetFrameInAamood are the shared state that ties frames to an entry
 * by name: OrderSingleColumns sets them and only picks untagged frames, and DeleteAamoodFromBeam
 * clears them and compacts the array. Two helpers clean and read '|'-separated design-load
 * snapshot text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using MIBEZO.Core.Model;
using MIBEZO.Classes;

namespace MIBEZO
{
    public partial class AmsDraw
    {
        /// <summary>
        /// Acts only when frame i is selected and untagged. A type-1 frame is just tagged "JAEZ",
        /// with no entry. Any other frame is built into an entry only if its start joint lies at
        /// theZ, compared after rounding to Myglobals.RoundingL places. When Type is 1, theName is
        /// replaced by a generated unique name; otherwise the caller's name is used as given.
        /// </summary>
        public static void OrderSingleColumns(int i, double theZ, int Type, string theName)
        {
            Form tryGetMainForm = MainForm.TryGetMainForm();
            // An empty tag means the frame belongs to no aamood; frames tagged by earlier calls
            // are skipped here and in the candidate scan below.
            if (StructuralModelAnalysisBridge.GetFrameInAamood(i) == "" & StructuralModelAnalysisBridge.GetFrameSelected(i) == 1)
            {
                int B1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(i);
                int B2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(i);

                double X1 = StructuralModelAnalysisBridge.GetX(B1);
                double X2 = StructuralModelAnalysisBridge.GetY(B1);
                double X3 = StructuralModelAnalysisBridge.GetZ(B1);
                double X4 = StructuralModelAnalysisBridge.GetX(B2);
                double X5 = StructuralModelAnalysisBridge.GetY(B2);
                double X6 = StructuralModelAnalysisBridge.GetZ(B2);

                if (StructuralModelAnalysisBridge.GetFrameType(i) == 1)
                {
                    // jaez design
                    StructuralModelAnalysisBridge.SetFrameInAamood(i, "JAEZ");
                }
                else
                {
                    // Only this start elevation is rounded; the chain search below compares raw
                    // doubles, so stacked columns must share coordinates exactly to be joined.
                    if (System.Math.Round(X3, Myglobals.RoundingL) == System.Math.Round(theZ, Myglobals.RoundingL))
                    {
                        // B is 1-based: slots 1..C hold the candidate column frame numbers, and
                        // slot 0 is unused.
                        int[] B = new int[StructuralModelAnalysisBridge.GetFrameCount() + 1];
                        int C = 0;
                        //we want to order the columns first
                        for (int j = 1; j <= StructuralModelAnalysisBridge.GetFrameCount(); j++)
                        {
                            // Candidates are all selected, untagged type-2 frames in the model;
                            // frame i itself can be among them.
                            if (StructuralModelAnalysisBridge.GetFrameInAamood(j) == "" & StructuralModelAnalysisBridge.GetFrameSelected(j) == 1)//this is not part of another aamood
                            {
                                if (StructuralModelAnalysisBridge.GetFrameType(j) == 2)
                                {// this is a column 
                                    C += 1;
                                    B[C] = j;
                                }
                            }
                        }
                        // D holds the ordered chain 1-based, with D[1] = i; E is its length and
                        // later becomes SpanNumber. Z tracks the top elevation of the last column
                        // added.
                        int[] D = new int[100];
                        int E = 1;
                        D[E] = i;
                        double Z = X6;
                        // Each outer pass appends at most one column: the first candidate whose
                        // bottom joint sits at the current top Z, at frame i's bottom X and Y. Z
                        // then moves to that column's top. Example: i runs from z 0 to 3; a column
                        // at the same plan point from 3 to 6 is found on the first pass and one
                        // from 6 to 9 on the second, giving E = 3.
                        for (int k = 1; k <= C; k++) //make the list
                        {
                            for (int l = 1; l <= C; l++)
                            {
                                int N = B[l];
                                int I1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(N);
                                int I2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(N);
                                double I3 = StructuralModelAnalysisBridge.GetX(I1);
                                double I4 = StructuralModelAnalysisBridge.GetY(I1);
                                double I5 = StructuralModelAnalysisBridge.GetZ(I1);
                                double I6 = StructuralModelAnalysisBridge.GetX(I2);
                                double I7 = StructuralModelAnalysisBridge.GetY(I2);
                                double I8 = StructuralModelAnalysisBridge.GetZ(I2);
                                if (I5 == Z & I3 == X1 & I4 == X2)
                                {
                                    E += 1;
                                    D[E] = N;
                                    Z = I8;
                                    break;
                                }
                            }
                        }
                        //mark aamood
                        Aamood.Number += 1;
                        // The new entry goes in slot Aamood.Number after the increment, so slots
                        // 1..Aamood.Number stay filled in order.
                        AamoodElements newTemp = new AamoodElements();
                        ((MainForm)tryGetMainForm).AamoodElement[Aamood.Number] = newTemp;
                        ((MainForm)tryGetMainForm).AamoodElement[Aamood.Number].Type = Type;

                        ((MainForm)tryGetMainForm).AamoodElement[Aamood.Number].Style = 5;
                        // Each name clash bumps AamoodNumber and restarts the scan, until "C" plus
                        // the counter matches no entry's Name. Example: with AamoodNumber at 2 and
                        // "C3" taken, the first try "C3" clashes and "C4" is used. The new entry's
                        // Name is not yet set during this scan.
                        if (Type == 1)
                        {
                            AamoodNumber++;
                            bool nameTaken = true;
                            while (nameTaken)
                            {
                                nameTaken = false;
                                theName = "C" + AamoodNumber;
                                for (int l = 1; l <= Aamood.Number; l++)
                                {
                                    if (((MainForm)tryGetMainForm).AamoodElement[l].Name == theName)
                                    {
                                        AamoodNumber++;
                                        nameTaken = true;
                                        break;
                                    }
                                }
                            }
                        }
                        //the next finds the beams of the stories.

                        List<int> allHoriz = new System.Collections.Generic.List<int>();
                        // A frame counts as horizontal when both its joints have exactly equal Z;
                        // every frame is scanned, whatever its selection or tag.
                        for (int fi = 1; fi <= StructuralModelAnalysisBridge.GetFrameCount(); fi++)
                        {
                            int fic = StructuralModelAnalysisBridge.GetFrameFirstJoint(fi);
                            int fie = StructuralModelAnalysisBridge.GetFrameSecondJoint(fi);
                            double zi = StructuralModelAnalysisBridge.GetZ(fic);
                            double za = StructuralModelAnalysisBridge.GetZ(fie);
                            if (zi == za) allHoriz.Add(fi);
                        }

                        ((MainForm)tryGetMainForm).AamoodElement[Aamood.Number].Name = theName;
                        // For span k the column is tagged with the aamood name. Support k+1, the
                        // span's top joint, gets the deepest horizontal frame ending at that
                        // joint. Support 1, at the chain's bottom, is not filled by this loop.
                        for (int k = 1; k <= E; k++)
                        {
                            double wide = 0;
                            int wh = 0;
                            StructuralModelAnalysisBridge.SetFrameInAamood(D[k], theName);
                            //the next calculates the spanlengths for each span

                            int H1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(D[k]);
                            int H2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(D[k]);
                            int H3 = StructuralModelAnalysisBridge.GetFrameSection(D[k]);
                            X1 = StructuralModelAnalysisBridge.GetX(H1);
                            X2 = StructuralModelAnalysisBridge.GetY(H1);
                            X3 = StructuralModelAnalysisBridge.GetZ(H1);
                            X4 = StructuralModelAnalysisBridge.GetX(H2);
                            X5 = StructuralModelAnalysisBridge.GetY(H2);
                            X6 = StructuralModelAnalysisBridge.GetZ(H2);
                            int I;
                            for (I = 0; I < allHoriz.Count; I++)
                            {
                                int A = allHoriz[I];
                                int C1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(A);
                                int C2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(A);
                                double C3 = StructuralModelAnalysisBridge.GetZ(C1);
                                // Only the beam's first-joint Z is compared with the column top,
                                // which is enough because allHoriz frames are level.
                                if (C3 == X6)//the beam is part of this story
                                {
                                    // Depth is the section's D, and a missing section counts as 0.
                                    // Because wide starts at 0 and the test is strict, zero-depth
                                    // beams are never picked, and wh stays 0 if no beam has
                                    // positive depth. On equal depths the earlier frame in
                                    // allHoriz wins.
                                    if (H2 == C1 || H2 == C2)
                                    {
                                        //now we calculate the width for the node at the end.
                                        if (wide < (SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(A), out var depthSection2) && depthSection2 != null ? depthSection2.D : 0))
                                        {
                                            wide = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(A), out var depthSection) && depthSection != null ? depthSection.D : 0;
                                            wh = A;
                                        }
                                    }
                                }
                            }
                            // Straight 3D distance between the column's joints; a vertical column
                            // from z 3 to z 6 gives 3. The cover stored below is the section's
                            // ClearCover divided by 1000, or 0 when the section is not found.
                            double D1 = System.Math.Sqrt(System.Math.Pow(X1 - X4, 2) + System.Math.Pow(X2 - X5, 2) + System.Math.Pow(X3 - X6, 2));
                            ((MainForm)tryGetMainForm).AamoodElement[Aamood.Number].SpanLength[k] = D1;

                            ((MainForm)tryGetMainForm).AamoodElement[Aamood.Number].SpanSection[k] = H3;
                            ((MainForm)tryGetMainForm).AamoodElement[Aamood.Number].SpanCover[k] = (SectionStoreAccess.TryGetSection(H3, out var clearCoverSection) && clearCoverSection != null ? clearCoverSection.ClearCover : 0) / 1000;
                            ((MainForm)tryGetMainForm).AamoodElement[Aamood.Number].SpanBeamsNumber[k] = 1;
                            ((MainForm)tryGetMainForm).AamoodElement[Aamood.Number].SpanBeams[k, 1] = D[k];
                            ((MainForm)tryGetMainForm).AamoodElement[Aamood.Number].SupportNO[k + 1] = wh;
                            ((MainForm)tryGetMainForm).AamoodElement[Aamood.Number].SupportWeidth[k + 1] = wide;

                        }



                        //now the supports width of the end two 
                        int LI2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(D[E]);
                        // LI2 is the top joint of the last column in the chain. The steps below
                        // sort the horizontal frames meeting it by plan direction.
                        double LX = StructuralModelAnalysisBridge.GetX(LI2);
                        double LY = StructuralModelAnalysisBridge.GetY(LI2);
                        double LZ = StructuralModelAnalysisBridge.GetZ(LI2);
                        List<double> alpha = new List<double>();
                        int Location = 0;
                        //this collects the angles of the beams connected at the end joint.
                        for (int m = 1; m <= StructuralModelAnalysisBridge.GetFrameCount(); m++)
                        {
                            int M1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(m);
                            int M2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(m);
                            X1 = StructuralModelAnalysisBridge.GetX(M1);
                            X2 = StructuralModelAnalysisBridge.GetY(M1);
                            X3 = StructuralModelAnalysisBridge.GetZ(M1);
                            X4 = StructuralModelAnalysisBridge.GetX(M2);
                            X5 = StructuralModelAnalysisBridge.GetY(M2);
                            X6 = StructuralModelAnalysisBridge.GetZ(M2);
                            // Counted frames are horizontal at LZ with one end at LI2 and a far
                            // joint reporting more than one beam connection. The angle is measured
                            // in plan from LI2 toward the far joint, in degrees folded into
                            // 0..360. Example: a far joint at +Y gives 90, and one at -Y gives -90
                            // from Atan2, which becomes 270.
                            if (X3 == X6 & X3 == LZ)
                            {
                                if (LI2 == M1)
                                {
                                    if (StructuralModelAnalysisBridge.GetBeamConnectionCount(M2) > 1)
                                    {
                                        double A = System.Math.Atan2(X5 - LY, X4 - LX) * 180 / System.Math.PI;
                                        if (A < 0) A = 360 + A;
                                        alpha.Add(A);
                                    }

                                }
                                if (LI2 == M2) // in M1 the beam is connected from the start 
                                {
                                    if (StructuralModelAnalysisBridge.GetBeamConnectionCount(M1) > 1)
                                    {
                                        double A = System.Math.Atan2(X2 - LY, X1 - LX) * 180 / System.Math.PI;
                                        if (A < 0) A = 360 + A;
                                        alpha.Add(A);
                                    }

                                }
                            }
                        }
                        int C0 = alpha.Count;
                        int[] order = new int[C0];
                        double[] sortedAlpha = new double[C0];
                        //sort to find the minimum angle and the range.
                        for (int Q = 0; Q < C0; Q++)
                            order[Q] = Q;
                        // Indices are ordered by angle so sortedAlpha is ascending; OrderBy is
                        // stable, so equal angles keep their scan order.
                        var sortedIndices = order.OrderBy(x => alpha[x]).ToList();
                        for (int Q = 0; Q < C0; Q++)
                        {
                            sortedAlpha[Q] = alpha[sortedIndices[Q]];
                        }
                        //this loop calculates the ranges 
                        //then we see if any beams are placed between 0 and 180
                        double[] BR = new double[4];
                        int[] ll = new int[4];
                        int[] hh = new int[4];
                        double[] lll = new double[4];
                        double[] hhh = new double[4];
                        hhh[1] = 361;
                        hhh[2] = 361;
                        hhh[3] = 361;
                        // With a single angle the loop does not run, so all bands stay empty.
                        if (C0 > 0)
                        {
                            double f1 = sortedAlpha[0];
                            for (int k2 = 1; k2 < C0; k2++)
                            {
                                double range = sortedAlpha[k2] - f1;
                                if (range >= 0 & range < 120)
                                {
                                    BR[1] = 1;
                                    if (range > lll[1])
                                    {
                                        lll[1] = range;
                                        ll[1] = k2;
                                    }
                                    if (range < hhh[1])
                                    {
                                        hhh[1] = range;
                                        hh[1] = k2;
                                    }
                                }
                                if (range >= 120 & range < 240)
                                {
                                    BR[2] = 1;
                                    if (range > lll[2])
                                    {
                                        lll[2] = range;
                                        ll[2] = k2;
                                    }
                                    if (range < hhh[2])
                                    {
                                        hhh[2] = range;
                                        hh[2] = k2;
                                    }
                                }
                                if (range >= 240 & range < 360)
                                {
                                    BR[3] = 1;
                                    if (range > lll[3])
                                    {
                                        lll[3] = range;
                                        ll[3] = k2;
                                    }
                                    if (range < hhh[3])
                                    {
                                        hhh[3] = range;
                                        hh[3] = k2;
                                    }
                                }
                            }

                        }
                        // No band, band 1 alone or band 3 alone gives 2. Band 2 without both other
                        // bands gives 1. Example: beams at 0 and 180 put 180 in band 2, giving 1;
                        // beams at 0 and 90 fill only band 1, giving 2.
                        if (BR[1] == 0 & BR[2] == 0 & BR[3] == 0)
                            Location = 2;
                        if (BR[1] == 1 & BR[2] == 0 & BR[3] == 0)
                            Location = 2;
                        if (BR[1] == 0 & BR[2] == 0 & BR[3] == 1)
                            Location = 2;
                        if (BR[1] == 0 & BR[2] == 1 & BR[3] == 0)
                            Location = 1;
                        if (BR[1] == 1 & BR[2] == 1 & BR[3] == 0)
                            Location = 1;
                        if (BR[1] == 0 & BR[2] == 1 & BR[3] == 1)
                            Location = 1;
                        // With all three bands, both gaps are checked: band 2's smallest angle
                        // minus band 1's largest, and band 3's smallest minus band 2's largest.
                        // Location is 0 only if both gaps are under 120, otherwise 1. Example:
                        // beams at 0, 90, 180 and 270 give gaps of 90 and 90, so 0.
                        if (BR[1] == 1 & BR[2] == 1 & BR[3] == 1)
                        {
                            int L1 = 0;
                            int L2 = 0;
                            double L3 = (double)(sortedAlpha[hh[2]] - sortedAlpha[ll[1]]);
                            if (L3 < 120) L1 = 1; //in between
                            L3 = (double)(sortedAlpha[hh[3]] - sortedAlpha[ll[2]]);
                            if (L3 < 120) L2 = 1; //in between
                            if (L1 == 1 & L2 == 1) { Location = 0; } else { Location = 1; }
                        }
                        // With bands 1 and 3 only, GG is band 3's smallest angle minus band 1's
                        // largest. Example: 0, 90 and 270 give GG 180, so 1; 0, 10 and 300 give GG
                        // 290, so 2.
                        if (BR[1] == 1 & BR[2] == 0 & BR[3] == 1)
                        {
                            double GG = (double)(sortedAlpha[hh[3]] - sortedAlpha[ll[1]]);
                            if (GG < 120) Location = 0;
                            if (GG >= 120 & GG < 240) Location = 1;
                            if (GG >= 240) Location = 2;
                        }
                        // When no beam meets the top joint, the result is 2.
                        if (C0 == 0) Location = 2;
                        ((MainForm)tryGetMainForm).AamoodElement[Aamood.Number].Location = Location;
                        ((MainForm)tryGetMainForm).AamoodElement[Aamood.Number].SpanNumber = E;


                    }
                }


            }

        }
        
        /// <summary>
        /// When the user deletes an aamood, the beams that belonged to it must drop their
        /// aamood assignment, and the remaining aamoods shuffle down so indices stay 1..N.
        /// </summary>
        public static void DeleteAamoodFromBeam(int i)
        {
            Form tryGetMainForm = MainForm.TryGetMainForm();
            int AamIndex = 0;
            // The entry is found by the name frame i is tagged with, and the first match is taken;
            // if no entry matches, nothing changes.
            string aamName = StructuralModelAnalysisBridge.GetFrameInAamood(i);
            for (int a = 1; a <= Aamood.Number; a++)
            {
                if (((MainForm)tryGetMainForm).AamoodElement[a].Name == aamName) { AamIndex = a; break; }
            }
            if (AamIndex != 0)
            {
                // clear beam tags for this aamood's spans
                for (int k = 1; k <= ((MainForm)tryGetMainForm).AamoodElement[AamIndex].SpanNumber; k++)
                {
                    // Every beam in every span is untagged, so OrderSingleColumns can pick those
                    // frames again.
                    for (int b = 1; b <= ((MainForm)tryGetMainForm).AamoodElement[AamIndex].SpanBeamsNumber[k]; b++)
                    {
                        int bi = ((MainForm)tryGetMainForm).AamoodElement[AamIndex].SpanBeams[k, b];
                        StructuralModelAnalysisBridge.SetFrameInAamood(bi, "");
                    }
                }
                // shift remaining aamoods down one slot
                Aamood.Number -= 1;
                // After the decrement, slot a+1 is copied into slot a up to the new count, which
                // overwrites the removed entry. That count is then passed to TrimAamoodsToCount.
                for (int a = AamIndex; a <= Aamood.Number; a++)
                {
                    ((MainForm)tryGetMainForm).AamoodElement[a] = ((MainForm)tryGetMainForm).AamoodElement[a + 1];
                }
                // trim the stored aamoods to the new count
                JaezAamoodStoreAccess.TrimAamoodsToCount(Aamood.Number);
            }
        }

        /// <summary>
        /// Returns "" for null or empty input. Replacing '|' and line breaks keeps a field from
        /// adding separators to the '|'-split format that ParseReinforcementDesSnapshot reads.
        /// </summary>
        private static string SanitizeReinforcementDesField(string s)
        {
            if (string.IsNullOrEmpty(s)) return "";
            return s.Replace('|', '/').Replace('\r', ' ').Replace('\n', ' ');
        }

        /// <summary>
        /// Reads the form "mode,caseIndex,comboIndex|name|formula|label" into the element's
        /// design-load fields. A null element or an empty payload leaves it untouched. Example:
        /// "2,0,3|A|B|C" sets mode 2, case 0, combo 3, name A, formula B and label C.
        /// </summary>
        private static void ParseReinforcementDesSnapshot(StructuralJaezElement jz, string payload)
        {
            if (jz == null || string.IsNullOrEmpty(payload)) return;
            string[] sec = payload.Split('|');
            string head = sec.Length > 0 ? sec[0] : "";
            string[] hp = head.Split(',');
            int lm = 0, ci = 0, co = 0;
            // A missing or unparsable number ends up as 0, because TryParse sets its out value to
            // 0 on failure.
            if (hp.Length >= 1) int.TryParse(hp[0], out lm);
            if (hp.Length >= 2) int.TryParse(hp[1], out ci);
            if (hp.Length >= 3) int.TryParse(hp[2], out co);
            jz.DesignLoadMode = lm;
            jz.DesignLoadCaseIndex0 = ci;
            jz.DesignLoadComboIndex0 = co;
            // Missing trailing sections become "", and sections past the fourth are ignored.
            jz.DesignLoadName = sec.Length > 1 ? sec[1] : "";
            jz.DesignLoadFormula = sec.Length > 2 ? sec[2] : "";
            jz.DesignModeLabel = sec.Length > 3 ? sec[3] : "";
        }

        /// <summary>
        /// Same parsing and defaults as the StructuralJaezElement overload, writing the same fields
        /// on an aamood element.
        /// </summary>
        private static void ParseReinforcementDesSnapshot(StructuralAamoodElement am, string payload)
        {
            if (am == null || string.IsNullOrEmpty(payload)) return;
            string[] sec = payload.Split('|');
            string head = sec.Length > 0 ? sec[0] : "";
            string[] hp = head.Split(',');
            int lm = 0, ci = 0, co = 0;
            if (hp.Length >= 1) int.TryParse(hp[0], out lm);
            if (hp.Length >= 2) int.TryParse(hp[1], out ci);
            if (hp.Length >= 3) int.TryParse(hp[2], out co);
            am.DesignLoadMode = lm;
            am.DesignLoadCaseIndex0 = ci;
            am.DesignLoadComboIndex0 = co;
            am.DesignLoadName = sec.Length > 1 ? sec[1] : "";
            am.DesignLoadFormula = sec.Length > 2 ? sec[2] : "";
            am.DesignModeLabel = sec.Length > 3 ? sec[3] : "";
        }
    }
}
