/*
 * Rebuilds the model's groups of stacked vertical frames (Aamoods) from frame geometry, and
 * removes a Jaez group from the frames. OrderColumns selects every frame, turns Type 0 Aamoods
 * into Type 1, deletes all Type 1 Aamoods and releases their frames, calls OrderSingleColumns for
 * every frame at every level elevation, then deselects all frames and flags the file as changed.
 * OrderSingleColumns0000 takes one unassigned, selected vertical frame that starts at a given
 * elevation and stacks the vertical frames above it into a new Aamood. For each span it records
 * length, section, cover and supporting beam, and it classifies the top joint from the beams
 * meeting there. A frame's Aamood name and selection flag are the shared state that decides which
 * frames are still candidates. The element arrays on the main form are 1-based, use Jaez.Number
 * and Aamood.Number as live counts, and are kept compact by shifting later entries down after a
 * removal.
 */
using System;
using MIBEZO.Core;
using MIBEZO.Core.Model;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using NetTopologySuite.Geometries;
using ETABSv1;
using Tao.OpenGl;
using System.Collections.Generic;
using MIBEZO.Classes;
using System.Linq;

namespace MIBEZO
{
    public partial class AmsDraw
    {
        /// <summary>
        /// Removes the Jaez that frame i belongs to. It looks up that Jaez by name in
        /// JaezElement[1..Jaez.Number]; if found, it clears the name from every frame, closes the
        /// gap in the array and passes the new count to the store. If no element matches frame i's
        /// Jaez name, nothing changes.
        /// </summary>
        public static void DeleteJaezFromBeam(int i)
        {
            Form MyForm = MainForm.TryGetMainForm();
            int JaezNumberSelected = 0;
            // The search is by name and stops at the first match; JaezNumberSelected stays 0 when
            // nothing matches, and 0 is never visited by the 1-based loop.
            string JaezNameSelected = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameInJaez(i);
            for (int j = 1; j <= Jaez.Number; j++)
            {
                if (((MainForm)MyForm).JaezElement[j].Name == JaezNameSelected)
                {
                    JaezNumberSelected = j;
                    break;
                }
            }

            if (JaezNumberSelected != 0)
            {
                string name = ((MainForm)MyForm).JaezElement[JaezNumberSelected].Name;
                for (int j = 1; j <= StructuralModelAnalysisBridge.GetFrameCount(); j++)
                {
                    // Every frame carrying this name is released, not only frame i, so the group
                    // is cleared from the whole model.
                    if (StructuralModelAnalysisBridge.GetFrameInJaez(j) == name) StructuralModelAnalysisBridge.SetFrameInJaez(j, "");
                }

                // The count is decremented before shifting. Example: with 5 elements and the 2nd
                // removed, Number becomes 4 and slots 2..4 take the former entries 3..5.
                Jaez.Number -= 1;
                for (int j = JaezNumberSelected; j <= Jaez.Number; j++)
                {
                    ((MainForm)MyForm).JaezElement[j] = ((MainForm)MyForm).JaezElement[j + 1];
                }
                // Runs after the shift so the store is trimmed to the same count as the compacted
                // array.
                MIBEZO.Core.Model.JaezAamoodStoreAccess.TrimJaezesToCount(Jaez.Number);
            }
        }

        //-------------------------------------------------------------------------
        // OrderColumns — rebuilds the column Aamoods level by level.
        // -------------------------------------------------------------------------
        public static void OrderColumns()
        {
            Form MyForm = MainForm.TryGetMainForm();
            // AamoodNumber is the counter that OrderSingleColumns0000 uses to build names "C" + n;
            // resetting it makes the next generated number start at 1.
            AamoodNumber = 0;

            // ── Step 1: Select all frames ───────────────────────────────
            for (int i = 1; i <= StructuralModelAnalysisBridge.GetFrameCount(); i++)
            {
                // Frame selection must come before Step 4, because the tracing in
                // OrderSingleColumns0000 only considers frames that are selected and have an empty
                // Aamood name.
                StructuralModelAnalysisBridge.SetFrameSelected(i, 1);
                StructuralModelAnalysisBridge.SetFrameInAamood(i, StructuralModelAnalysisBridge.GetFrameInAamood(i));
            }

            // ── Step 2: Set unassigned (Type==0) Aamoods to Type==1 ─────
            for (int k = 1; k <= Aamood.Number; k++)
            {
                // Folding Type 0 into Type 1 makes Step 3 delete unassigned Aamoods too. Aamoods
                // of any other Type survive with their frames still named, so tracing skips those
                // frames.
                if (((MainForm)MyForm).AamoodElement[k].Type == 0)
                    ((MainForm)MyForm).AamoodElement[k].Type = 1;
            }

            // ── Step 3: Delete Type==1 Aamoods and release their frames ──
            {
                // Each pass deletes at most one Aamood, so count0, the original count, is enough
                // passes to remove them all.
                int count0 = Aamood.Number;
                int co2 = 0;
                // ok keeps the slot of the last deletion. After the shift, the next element sits
                // in that same slot, so the next pass resumes there rather than rescanning from 1
                // or skipping it with e++.
                int e = 1;
                int ok = 1;
                bool nextAamood = true;
                // Example: Types [1,2,1] with count0 = 3. Pass 1 deletes slot 1, leaving [2,1]
                // with ok = 1. Pass 2 scans from 1, keeps the Type 2 and deletes slot 2, leaving
                // [2] with ok = 2. Pass 3 starts at 2, which exceeds Number 1, so it finds nothing
                // and the loop ends.
                while (nextAamood)
                {
                    nextAamood = false;
                    co2 += 1;
                    e = ok;
                    for (; e <= Aamood.Number; e++)
                    {
                        if (((MainForm)MyForm).AamoodElement[e].Type == 1)
                        {
                            ok = e;
                            for (int t = 1; t <= ((MainForm)MyForm).AamoodElement[e].SpanNumber; t++)
                            {
                                for (int o = 1; o <= ((MainForm)MyForm).AamoodElement[e].SpanBeamsNumber[t]; o++)
                                {
                                    int nn = ((MainForm)MyForm).AamoodElement[e].SpanBeams[t, o];
                                    // Clearing a frame's Aamood name makes it a candidate again
                                    // for tracing in Step 4.
                                    StructuralModelAnalysisBridge.SetFrameInAamood(nn, "");
                                }
                            }
                            Aamood.Number -= 1;
                            for (int o = e; o <= Aamood.Number; o++)
                            {
                                ((MainForm)MyForm).AamoodElement[o] = ((MainForm)MyForm).AamoodElement[o + 1];
                            }
                            MIBEZO.Core.Model.JaezAamoodStoreAccess.TrimAamoodsToCount(Aamood.Number);
                            // The scan restarts after each deletion while passes remain. When the
                            // for loop ends without finding a Type 1, nextAamood stays false and
                            // the while loop stops.
                            if (co2 < count0 + 1)
                            {
                                nextAamood = true;
                                break;
                            }
                        }
                    }
                }
            }

            // ── Step 4: Order the columns of every level ────────────────
            for (int ii = 1; ii <= DROWcls.AllLevels; ii++)
            {
                // Every frame is passed with this level's elevation, Type 1 and an empty name,
                // once for each level in turn.
                double a1 = DROWcls.levelValue[ii];
                for (int i = 1; i <= StructuralModelAnalysisBridge.GetFrameCount(); i++)
                    OrderSingleColumns(i, a1, 1,"");
            }

            // ── Step 5: Deselect frames ─────────────────────────────────
            for (int i = 1; i <= StructuralModelAnalysisBridge.GetFrameCount(); i++)
            {
                StructuralModelAnalysisBridge.SetFrameSelected(i, 0);
            }

            Myglobals.TheFileIsChanged = 1;
        }
        /// <summary>
        /// Traces one column from frame i. If i is unassigned, selected, vertical and has its first
        /// joint at theZ, the method collects the vertical frames stacked above it and stores them
        /// as spans of a new Aamood of the given Type. It then sets the Aamood's Location from the
        /// beams at the top joint. An unassigned, selected frame that is not vertical is tagged
        /// "JAEZ", which removes it from later tracing. With Type 1 the name is generated and
        /// theName is overwritten; any other Type uses theName as given.
        /// </summary>
        public static void OrderSingleColumns0000(int i, double theZ, int Type, string theName)
        {

            Form MyForm = MainForm.TryGetMainForm();


            // Both conditions use & and are always evaluated; the frame is handled only if it has
            // no Aamood name and is selected.
            if (StructuralModelAnalysisBridge.GetFrameInAamood(i) == "" & StructuralModelAnalysisBridge.GetFrameSelected(i) == 1)
            {
                int point1Index = StructuralModelAnalysisBridge.GetFrameFirstJoint(i);
                int point2Index = StructuralModelAnalysisBridge.GetFrameSecondJoint(i);
                double X1 = StructuralModelAnalysisBridge.GetX(point1Index);
                double Y1 = StructuralModelAnalysisBridge.GetY(point1Index);
                double Z1 = StructuralModelAnalysisBridge.GetZ(point1Index);
                double X2 = StructuralModelAnalysisBridge.GetX(point2Index);
                double Y2 = StructuralModelAnalysisBridge.GetY(point2Index);
                double Z2 = StructuralModelAnalysisBridge.GetZ(point2Index);
                // Vertical means different Z with exactly equal X and Y. A vertical frame whose
                // first joint is not at theZ is left untouched for another level.
                if (!(Z1 != Z2 & X1 == X2 & Y1 == Y2))
                {
                    StructuralModelAnalysisBridge.SetFrameInAamood(i, "JAEZ");
                }
                else if (Z1 == theZ)
                {
                    //========================================================
                    //    Find Frames Under This Column
                    //========================================================
                    int[] IframeC = new int[StructuralModelAnalysisBridge.GetFrameCount() + 1];
                    int totalFrameC = 0;
                    // Candidates are every unassigned, selected vertical frame in the model, frame
                    // i included, stored 1-based; the array size of FrameCount + 1 fits all of
                    // them.
                    for (int k = 1; k <= StructuralModelAnalysisBridge.GetFrameCount(); k++)
                    {
                        if (StructuralModelAnalysisBridge.GetFrameInAamood(k) == "" & StructuralModelAnalysisBridge.GetFrameSelected(k) == 1)
                        {
                            int point1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(k);
                            int point2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(k);
                            double x1 = StructuralModelAnalysisBridge.GetX(point1);
                            double y1 = StructuralModelAnalysisBridge.GetY(point1);
                            double z1 = StructuralModelAnalysisBridge.GetZ(point1);
                            double x2 = StructuralModelAnalysisBridge.GetX(point2);
                            double y2 = StructuralModelAnalysisBridge.GetY(point2);
                            double z2 = StructuralModelAnalysisBridge.GetZ(point2);
                            if ((z2 != z1 & x1 == x2 & y1 == y2))
                            {
                                totalFrameC += 1;
                                IframeC[totalFrameC] = k;
                            }
                        }
                    }

                    // The chain is stored 1-based with frame i first; the fixed size leaves room
                    // for 99 segments.
                    int[] Iframe1 = new int[100];
                    int i1 = 1;
                    Iframe1[i1] = i;
                    double z1q = Z2;
                    // Each outer pass finds the candidate whose first joint is at the current top
                    // elevation z1q and at frame i's plan position X1, Y1. It appends that
                    // candidate and moves z1q to its second joint. totalFrameC passes bound the
                    // chain length. Example: frames at plan (0,0) spanning 0-3, 3-6 and 6-9, with
                    // i the lowest, move z1q through 3, 6 and 9 and give a chain of three.
                    for (int ii = 1; ii <= totalFrameC; ii++)
                    {
                        for (int k = 1; k <= totalFrameC; k++)
                        {
                            int frame2 = IframeC[k];
                            int point1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(frame2);
                            int point2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(frame2);
                            double x1 = StructuralModelAnalysisBridge.GetX(point1);
                            double y1 = StructuralModelAnalysisBridge.GetY(point1);
                            double z1 = StructuralModelAnalysisBridge.GetZ(point1);
                            double x2 = StructuralModelAnalysisBridge.GetX(point2);
                            double y2 = StructuralModelAnalysisBridge.GetY(point2);
                            double z2 = StructuralModelAnalysisBridge.GetZ(point2);
                            // Only the first joint is matched and the chain advances to the second
                            // joint, so it follows frames whose first joint is the lower end.
                            if (z1 == z1q & x1 == X1 & y1 == Y1)
                            {
                                i1 += 1;
                                Iframe1[i1] = frame2;
                                z1q = z2;
                                break;
                            }
                        }
                    }

                    // The new Aamood is appended after the last element; Style is always 5.
                    Aamood.Number += 1;
                    AamoodElements AamoodElement1 = new AamoodElements();
                    ((MainForm)MyForm).AamoodElement[Aamood.Number] = AamoodElement1;
                    ((MainForm)MyForm).AamoodElement[Aamood.Number].Type = Type;
                    ((MainForm)MyForm).AamoodElement[Aamood.Number].Style = 5;
                    // Names are "C" + AamoodNumber, increased until no element in 1..Aamood.Number
                    // has that name. Example: with C1 and C2 kept from Step 3 and AamoodNumber at
                    // 0, C1 and C2 are rejected, and the name becomes C3 with AamoodNumber 3.
                    if (Type == 1)
                    {
                        AamoodNumber += 1;
                        bool nameTaken = true;
                        while (nameTaken)
                        {
                            nameTaken = false;
                            theName = "C" + AamoodNumber;
                            for (int k = 1; k <= Aamood.Number; k++)
                            {
                                if (((MainForm)MyForm).AamoodElement[k].Name == theName)
                                {
                                    AamoodNumber += 1;
                                    nameTaken = true;
                                    break;
                                }
                            }
                        }
                    }

                    // Get all horizontal frames
                    List<int> IFrame0 = new List<int>();
                    // Horizontal frames, those with equal Z at both joints, are gathered
                    // regardless of selection or Aamood name; they are the support candidates for
                    // every span.
                    for (int k = 1; k <= StructuralModelAnalysisBridge.GetFrameCount(); k++)
                    {
                        int point1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(k);
                        int point2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(k);
                        double z1 = StructuralModelAnalysisBridge.GetZ(point1);
                        double z2 = StructuralModelAnalysisBridge.GetZ(point2);
                        if (z1 == z2)
                            IFrame0.Add(k);
                    }
                    ((MainForm)MyForm).AamoodElement[Aamood.Number].Name = theName;
                    // For each span k, the frame is tagged with the Aamood name and the span
                    // arrays are filled. Support data goes to slot k+1, so support k+1 describes
                    // the top joint of span k, and support slot 1 is not written here.
                    for (int k = 1; k <= i1; k++)
                    {
                        double KoofWidth = 0;
                        int SupNo = 0;
                        StructuralModelAnalysisBridge.SetFrameInAamood(Iframe1[k], theName);
                        int point1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(Iframe1[k]);
                        int point2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(Iframe1[k]);
                        int sectionIndex = StructuralModelAnalysisBridge.GetFrameSection(Iframe1[k]);
                        // X1..Z2 are overwritten with this span's joints; frame i's earlier values
                        // are no longer used.
                        X1 = StructuralModelAnalysisBridge.GetX(point1); Y1 = StructuralModelAnalysisBridge.GetY(point1); Z1 = StructuralModelAnalysisBridge.GetZ(point1);
                        X2 = StructuralModelAnalysisBridge.GetX(point2); Y2 = StructuralModelAnalysisBridge.GetY(point2); Z2 = StructuralModelAnalysisBridge.GetZ(point2);
                        for (int k1 = 0, loopTo = IFrame0.Count - 1; k1 <= loopTo; k1++)
                        {
                            int frame2 = IFrame0[k1];
                            int beamFirstJoint = StructuralModelAnalysisBridge.GetFrameFirstJoint(frame2);
                            int beamSecondJoint = StructuralModelAnalysisBridge.GetFrameSecondJoint(frame2);
                            double zz12 = StructuralModelAnalysisBridge.GetZ(beamFirstJoint);
                            // A horizontal frame supports this span when it lies at the span's top
                            // elevation and has the top joint at either end. Of those, the one
                            // with the largest section D is kept. If none qualifies or the section
                            // lookup fails, the width and support frame stay 0.
                            if (zz12 == Z2)
                            {
                                if (point2 == beamFirstJoint || point2 == beamSecondJoint)
                                {
                                    if (KoofWidth < (SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(frame2), out var _byIndexSec) && _byIndexSec != null ? _byIndexSec.D : 0d))
                                    {
                                        KoofWidth = SectionStoreAccess.TryGetSection(StructuralModelAnalysisBridge.GetFrameSection(frame2), out var _tmpSec) && _tmpSec != null ? _tmpSec.D : 0d;
                                        SupNo = frame2;
                                    }
                                }
                            }
                        }

                        // Span length is the 3D distance between the joints; joints at Z 0 and 3
                        // with equal X and Y give 3.
                        double L12 = Math.Sqrt(Math.Pow(X1 - X2, 2d) + Math.Pow(Y1 - Y2, 2d) + Math.Pow(Z1 - Z2, 2d)); ((MainForm)MyForm).AamoodElement[Aamood.Number].SpanLength[k] = L12;
                        ((MainForm)MyForm).AamoodElement[Aamood.Number].SpanSection[k] = sectionIndex;
                        ((MainForm)MyForm).AamoodElement[Aamood.Number].SpanCover[k] =
                            (SectionStoreAccess.TryGetSection(sectionIndex, out var _pSec2) && _pSec2 != null ? _pSec2.ClearCover : 0d) / 1000d;
                        ((MainForm)MyForm).AamoodElement[Aamood.Number].SpanBeamsNumber[k] = 1;
                        ((MainForm)MyForm).AamoodElement[Aamood.Number].SpanBeams[k, 1] = Iframe1[k];
                        ((MainForm)MyForm).AamoodElement[Aamood.Number].SupportNO[k + 1] = SupNo;
                        ((MainForm)MyForm).AamoodElement[Aamood.Number].SupportWeidth[k + 1] = KoofWidth;
                    }

                    // From here on, the top joint of the last span is classified by the directions
                    // of the horizontal beams that leave it at its own elevation.
                    int stackTopJoint = StructuralModelAnalysisBridge.GetFrameSecondJoint(Iframe1[i1]);
                    double X0 = StructuralModelAnalysisBridge.GetX(stackTopJoint);
                    double Y0 = StructuralModelAnalysisBridge.GetY(stackTopJoint);
                    double Z0 = StructuralModelAnalysisBridge.GetZ(stackTopJoint);
                    List<double> Alfa0 = new List<double>();
                    int Location = 0;
                    for (int k = 1; k <= StructuralModelAnalysisBridge.GetFrameCount(); k++)
                    {
                        int point1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(k);
                        int point2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(k);
                        X1 = StructuralModelAnalysisBridge.GetX(point1); Y1 = StructuralModelAnalysisBridge.GetY(point1); Z1 = StructuralModelAnalysisBridge.GetZ(point1);
                        X2 = StructuralModelAnalysisBridge.GetX(point2); Y2 = StructuralModelAnalysisBridge.GetY(point2); Z2 = StructuralModelAnalysisBridge.GetZ(point2);
                        if (Z1 == Z2 & Z1 == Z0)
                        {
                            if (stackTopJoint == point1)
                            {
                                // A beam counts only when GetBeamConnectionCount reports more than
                                // one for its far joint.
                                if (StructuralModelAnalysisBridge.GetBeamConnectionCount(point2) > 1)
                                {
                                    // The direction is in degrees, shifted into 0..360: a far
                                    // joint toward -X gives 180, and one toward -Y gives -90,
                                    // which becomes 270.
                                    double angle = Math.Atan2(Y2 - Y0, X2 - X0) * 180d / Math.PI;
                                    if (angle < 0d) angle = 360d + angle;
                                    Alfa0.Add(angle);
                                }
                            }

                            if (stackTopJoint == point2)
                            {
                                if (StructuralModelAnalysisBridge.GetBeamConnectionCount(point1) > 1)
                                {
                                    double angle = Math.Atan2(Y1 - Y0, X1 - X0) * 180d / Math.PI;
                                    if (angle < 0d) angle = 360d + angle;
                                    Alfa0.Add(angle);
                                }
                            }
                        }
                    }

                    int totalAlfa = Alfa0.Count;
                    int[] iq = new int[totalAlfa];
                    double[] Alfa = new double[totalAlfa];
                    for (int k = 0, loopTo3 = totalAlfa - 1; k <= loopTo3; k++)
                        iq[k] = k;
                    // Indices are sorted by angle and the sorted angles are copied to Alfa, so
                    // Alfa[0] is the smallest angle.
                    List<int> i0 = iq.OrderBy(x => Alfa0[x]).ToList();
                    for (int k = 0, loopTo4 = totalAlfa - 1; k <= loopTo4; k++)
                        Alfa[k] = Alfa0[i0[k]];
                    // These arrays are used at indices 1..3, one per 120-degree sector of offset
                    // from the smallest angle. IJA flags a filled sector. KoofA1 and MinAlfa keep
                    // a sector's largest offset and its Alfa index; KoofA2 and MaxAlfa keep the
                    // smallest. KoofA2 starts at 361 so the first offset always replaces it.
                    double[] IJA = new double[4];
                    int[] MinAlfa = new int[4];
                    int[] MaxAlfa = new int[4];
                    double[] KoofA1 = new double[4];
                    double[] KoofA2 = new double[4];
                    KoofA2[1] = 361d;
                    KoofA2[2] = 361d;
                    KoofA2[3] = 361d;
                    if (totalAlfa > 0)
                    {
                        double AlfaMin = Alfa[0];
                        // The loop starts at 1, so the smallest angle serves as the reference and
                        // is never placed in a sector.
                        for (int k = 1, loopTo5 = totalAlfa - 1; k <= loopTo5; k++)
                        {
                            double alfaCheck = Alfa[k] - AlfaMin;
                            if (alfaCheck >= 0d & alfaCheck < 120d)
                            {
                                IJA[1] = 1d;
                                if (alfaCheck > KoofA1[1])
                                {
                                    KoofA1[1] = alfaCheck;
                                    MinAlfa[1] = k;
                                }

                                if (alfaCheck < KoofA2[1])
                                {
                                    KoofA2[1] = alfaCheck;
                                    MaxAlfa[1] = k;
                                }
                            }

                            if (alfaCheck >= 120d & alfaCheck < 240d)
                            {
                                IJA[2] = 1d;
                                if (alfaCheck > KoofA1[2])
                                {
                                    KoofA1[2] = alfaCheck;
                                    MinAlfa[2] = k;
                                }

                                if (alfaCheck < KoofA2[2])
                                {
                                    KoofA2[2] = alfaCheck;
                                    MaxAlfa[2] = k;
                                }
                            }

                            if (alfaCheck >= 240d & alfaCheck < 360d)
                            {
                                IJA[3] = 1d;
                                if (alfaCheck > KoofA1[3])
                                {
                                    KoofA1[3] = alfaCheck;
                                    MinAlfa[3] = k;
                                }

                                if (alfaCheck < KoofA2[3])
                                {
                                    KoofA2[3] = alfaCheck;
                                    MaxAlfa[3] = k;
                                }
                            }
                        }
                    }

                    // When no sector is filled, or only the first, or only the third, Location is
                    // 2. Any pattern that includes the second sector but not all three gives 1.
                    if (IJA[1] == 0d & IJA[2] == 0d & IJA[3] == 0d)
                        Location = 2;
                    if (IJA[1] == 1d & IJA[2] == 0d & IJA[3] == 0d)
                        Location = 2;
                    if (IJA[1] == 0d & IJA[2] == 0d & IJA[3] == 1d)
                        Location = 2;
                    if (IJA[1] == 0d & IJA[2] == 1d & IJA[3] == 0d)
                        Location = 1;
                    if (IJA[1] == 1d & IJA[2] == 1d & IJA[3] == 0d)
                        Location = 1;
                    if (IJA[1] == 0d & IJA[2] == 1d & IJA[3] == 1d)
                        Location = 1;
                    // With all three sectors filled, Location is 0 only when both gaps are under
                    // 120: largest in sector 1 to smallest in sector 2, and largest in sector 2 to
                    // smallest in sector 3. Otherwise it is 1. Example: beams at 0, 90, 180 and
                    // 270 give offsets 90, 180 and 270, both gaps are 90, so Location is 0.
                    if (IJA[1] == 1d & IJA[2] == 1d & IJA[3] == 1d)
                    {
                        int TT2 = 0;
                        int TT3 = 0;
                        double as0 = Alfa[MaxAlfa[2]] - Alfa[MinAlfa[1]];
                        if (as0 < 120d)
                            TT2 = 1;
                        as0 = Alfa[MaxAlfa[3]] - Alfa[MinAlfa[2]];
                        if (as0 < 120d)
                            TT3 = 1;
                        if (TT2 == 1 & TT3 == 1)
                        {
                            Location = 0;
                        }
                        else
                        {
                            Location = 1;
                        }
                    }

                    // With the first and third sectors filled, the gap from the largest
                    // first-sector angle to the smallest third-sector angle decides: under 120
                    // gives 0, under 240 gives 1, otherwise 2. Example: beams at 0, 100 and 250
                    // give a gap of 150, so Location is 1.
                    if (IJA[1] == 1d & IJA[2] == 0d & IJA[3] == 1d)
                    {
                        double as0 = Alfa[MaxAlfa[3]] - Alfa[MinAlfa[1]];
                        if (as0 < 120d) Location = 0;
                        if (as0 >= 120d & as0 < 240d) Location = 1;
                        if (as0 >= 240d) Location = 2;
                    }

                    // No qualifying beam gives 2. A single beam also ends at 2, because with only
                    // one angle no sector is filled.
                    if (totalAlfa == 0) Location = 2;
                    ((MainForm)MyForm).AamoodElement[Aamood.Number].Location = Location;
                    ((MainForm)MyForm).AamoodElement[Aamood.Number].SpanNumber = i1;
                }
            }
        }
    }
}
