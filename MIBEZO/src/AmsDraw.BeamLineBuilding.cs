/*
 * Collects a straight run of selected beam frames at the picked beam's level into one beam line,
 * orders it from one free end, and records it as a new element in the main form's JaezElement
 * table. That element's spans split at supports, section changes, bends and the line's end. Model
 * data is read through StructuralModelAnalysisBridge. Each frame's InJaez mark is written, so
 * frames already assigned to a line are skipped on later calls. Point-on-segment tests report
 * through the shared INTERSECTION field, and the counters Jaez.Number and JaezNumber are shared
 * across calls.
 */
using System;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Core.Model;
using Tao.OpenGl;

namespace MIBEZO
{
    public partial class AmsDraw
    {
        /// <summary>
        /// Builds one line starting from frame i, stores Type on the new element, and names it from
        /// theName unless Type is 1, in which case a unique "B" plus counter name replaces it. All
        /// frame, joint, shell and span indices used here start at 1.
        /// </summary>
        public static void OrderSingleBeams(int i, double theZ, int Type, string theName)
        {
            // zz is the 0.001 tolerance for comparing levels and for deciding whether the two line
            // ends differ in x.
            double zz;
            int k, j, J0, J1, J2;
            double x0, y0, z0, x1, y1, z_1, x2, y2, z2;
            double x11, y11, z11, x12, y12, z12;
            double spanX1 = 0, spanY1 = 0, spanZ1 = 0, spanX2 = 0, spanY2 = 0, spanZ2 = 0;
            // These arrays are used from index 1, so a line can hold at most 99 frames; a 100th
            // would throw IndexOutOfRangeException.
            int[] TListt = new int[100];
            int[] Type1 = new int[100];
            int[] BeamOrdered = new int[100];
            int BeamOrder;
            MainForm f = MainForm.TryGetMainForm();

            zz = 0.001;

            // Any non-beam frame passed in is tagged "COLUMN" and nothing more is done.
            if (StructuralModelAnalysisBridge.GetFrameType(i) != (int)eFrameType.Beam)
            {
                StructuralModelAnalysisBridge.SetFrameInJaez(i, "COLUMN");
                return;
            }
            // A beam still carrying a stale "COLUMN" tag is cleared first, so the membership test
            // below does not reject it.
            if (StructuralModelAnalysisBridge.GetFrameInJaez(i) == "COLUMN") StructuralModelAnalysisBridge.SetFrameInJaez(i, "");
            // The non-short-circuit | evaluates every call; the method stops if the beam already
            // belongs to a line or is not selected.
            if ((StructuralModelAnalysisBridge.GetFrameInJaez(i) != "" | StructuralModelAnalysisBridge.GetFrameType(i) != (int)eFrameType.Beam | StructuralModelAnalysisBridge.GetFrameSelected(i) != (int)eSelection.Selected))
            {
                return;
            }

            // z0 is the level of the picked beam's first joint; candidates must have their second
            // joint within zz of it.
            int pn = StructuralModelAnalysisBridge.GetFrameFirstJoint(i);
            int qn = StructuralModelAnalysisBridge.GetFrameSecondJoint(i);
            z0 = StructuralModelAnalysisBridge.GetZ(pn);

            // BeamOrdered lists the collected frames in the order they were found, seeded with the
            // picked beam.
            BeamOrder = 1;
            BeamOrdered[BeamOrder] = i;
            // 15 degrees in radians, about 0.2618, is the largest direction change still treated
            // as straight at a shared joint.
            double ad = 15 / 180.0 * Math.PI;
            // check both joints of the selected beam to find out any connections
            int Joint1Of1 = pn, Joint1Of2 = qn;
            int lastBeam = i;

            if (Math.Abs(spanZ1 - spanZ2) <= zz)
            {
                // extend the beam line beyond the second joint
                bool extended;
                // Each pass adds at most one frame and then rescans from frame 1, until a pass
                // adds none. Example: picked A(1-2), with B(2-3) and C(3-4) also selected: pass 1
                // adds B and moves the end to 3, pass 2 adds C, and pass 3 finds nothing, so the
                // loop ends.
                do
                {
                    extended = false;
                    for (j = 1; j <= StructuralModelAnalysisBridge.GetFrameCount(); j++)
                    {
                        // Only unassigned, selected beams can join the line.
                        if (StructuralModelAnalysisBridge.GetFrameInJaez(j) != "" |
                            StructuralModelAnalysisBridge.GetFrameSelected(j) == 0 |
                            StructuralModelAnalysisBridge.GetFrameSelected(j) == (int)eSelection.UnSelected |
                            StructuralModelAnalysisBridge.GetFrameType(j) != (int)eFrameType.Beam) { continue; }
                        bool ordered = false;
                        // A linear membership test over the collected list keeps a frame from
                        // being added twice.
                        for (k = 1; k <= BeamOrder; k++)
                        {
                            if (j == BeamOrdered[k]) { ordered = true; break; }
                        }
                        if (ordered) continue;
                        // find the two joints of the element of the specified beam
                        J0 = StructuralModelAnalysisBridge.GetFrameFirstJoint(j); J1 = StructuralModelAnalysisBridge.GetFrameSecondJoint(j);
                        if (Math.Abs(z0 - StructuralModelAnalysisBridge.GetZ(J1)) <= zz)
                        {
                            // If the candidate's first joint meets the current end, its second
                            // joint becomes the new end; the next test handles the reversed
                            // orientation.
                            if (JointsCoincide(J0, Joint1Of2, 0.01) && AreBeamsStraightAtJoint(Joint1Of2, lastBeam, j, ad))
                            {
                                BeamOrder++; BeamOrdered[BeamOrder] = j;
                                lastBeam = j;
                                Joint1Of1 = J0;
                                Joint1Of2 = J1;
                                extended = true;
                                break;
                            }
                            if (JointsCoincide(J1, Joint1Of2, 0.01) && AreBeamsStraightAtJoint(Joint1Of2, lastBeam, j, ad))
                            {
                                BeamOrder++; BeamOrdered[BeamOrder] = j;
                                lastBeam = j;
                                Joint1Of1 = J1;
                                Joint1Of2 = J0;
                                extended = true;
                                break;
                            }
                        }
                    }
                } while (extended);

                // Check the other joint of the selected beam
                Joint1Of1 = pn;
                Joint1Of2 = qn;
                lastBeam = i;
                do
                {
                    extended = false;
                    for (j = 1; j <= StructuralModelAnalysisBridge.GetFrameCount(); j++)
                    {
                        if (StructuralModelAnalysisBridge.GetFrameInJaez(j) != "" |
                            StructuralModelAnalysisBridge.GetFrameSelected(j) == 0 |
                            StructuralModelAnalysisBridge.GetFrameSelected(j) == (int)eSelection.UnSelected |
                            StructuralModelAnalysisBridge.GetFrameType(j) != (int)eFrameType.Beam) { continue; }
                        bool ordered = false;
                        for (k = 1; k <= BeamOrder; k++)
                        {
                            if (j == BeamOrdered[k]) { ordered = true; break; }
                        }
                        if (ordered) continue;
                        J0 = StructuralModelAnalysisBridge.GetFrameFirstJoint(j); J1 = StructuralModelAnalysisBridge.GetFrameSecondJoint(j);
                        if (Math.Abs(z0 - StructuralModelAnalysisBridge.GetZ(J1)) <= zz)
                        {
                            if (JointsCoincide(J1, Joint1Of1, 0.01) && AreBeamsStraightAtJoint(Joint1Of1, lastBeam, j, ad))
                            {
                                BeamOrder++; BeamOrdered[BeamOrder] = j;
                                lastBeam = j;
                                Joint1Of1 = J0;
                                Joint1Of2 = J1;
                                extended = true;
                                break;
                            }
                            if (JointsCoincide(J0, Joint1Of1, 0.01) && AreBeamsStraightAtJoint(Joint1Of1, lastBeam, j, ad))
                            {
                                // Pre-increment here has the same effect as the separate increment
                                // used in the other branches.
                                BeamOrdered[++BeamOrder] = j;
                                lastBeam = j;
                                Joint1Of1 = J1;
                                Joint1Of2 = J0;
                                extended = true;
                                break;
                            }
                        }
                    }
                } while (extended);
            }

            // find the two free ends of the beam line
            J1 = 0; J2 = 0;
            // A free end is a joint of a collected frame that coincides with no joint of any other
            // collected frame.
            for (j = 1; j <= BeamOrder; j++)
            {
                int PP1Of1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(BeamOrdered[j]);
                int QQ2Of1 = StructuralModelAnalysisBridge.GetFrameSecondJoint(BeamOrdered[j]);
                int YY3Of1 = 0;
                int ZZ4Of1 = 0;
                for (k = 1; k <= BeamOrder; k++)
                {
                    if (j != k)
                    {
                        if (JointsCoincide(PP1Of1, StructuralModelAnalysisBridge.GetFrameFirstJoint(BeamOrdered[k]), 0.01))
                        {
                            YY3Of1 = 1;
                        }
                        if (JointsCoincide(PP1Of1, StructuralModelAnalysisBridge.GetFrameSecondJoint(BeamOrdered[k]), 0.01))
                        {
                            YY3Of1 = 1;
                        }
                    }
                }
                // The first free joint goes to J1 and later ones to J2; the second-joint test
                // fills J2 first. Example: a single-frame line gives J1 = first joint and J2 =
                // second joint.
                if (YY3Of1 == 0 & J1 != 0)
                {
                    J2 = PP1Of1;
                }
                if (YY3Of1 == 0 & J1 == 0)
                {
                    J1 = PP1Of1;
                }
                for (k = 1; k <= BeamOrder; k++)
                {
                    if (j != k)
                    {
                        if (JointsCoincide(QQ2Of1, StructuralModelAnalysisBridge.GetFrameFirstJoint(BeamOrdered[k]), 0.01))
                        {
                            ZZ4Of1 = 1;
                        }
                        if (JointsCoincide(QQ2Of1, StructuralModelAnalysisBridge.GetFrameSecondJoint(BeamOrdered[k]), 0.01))
                        {
                            ZZ4Of1 = 1;
                        }
                    }
                }
                if ((ZZ4Of1 == 0 & J2 != 0))
                {
                    J1 = QQ2Of1;
                }
                if ((ZZ4Of1 == 0 & J2 == 0))
                {
                    J2 = QQ2Of1;
                }
                // The scan stops as soon as both ends are known.
                if ((J1 != 0 & J2 != 0))
                {
                    break;
                }
            }

            // CHECK TO FIND OUT WHICH END IS LEFT AND WHICH ONE IS RIGHT
            int endA = J1, endB = J2;
            // Ends are ordered by rounded x when they differ in x by more than zz, otherwise by
            // rounded y.
            if (Math.Abs(StructuralModelAnalysisBridge.GetX(endB) - StructuralModelAnalysisBridge.GetX(endA)) > zz)
            {
                // compare the values of x
                if (Math.Round(StructuralModelAnalysisBridge.GetX(endB), Myglobals.RoundingL) < Math.Round(StructuralModelAnalysisBridge.GetX(endA), Myglobals.RoundingL))
                {
                    J1 = endA; J2 = endB;
                }
                else
                {
                    J1 = endB; J2 = endA;
                }
            }
            else
            {
                // compare the values of y
                if (Math.Round(StructuralModelAnalysisBridge.GetY(endB), Myglobals.RoundingL) < Math.Round(StructuralModelAnalysisBridge.GetY(endA), Myglobals.RoundingL))
                {
                    J1 = endA; J2 = endB;
                }
                else
                {
                    J1 = endB; J2 = endA;
                }
            }
            // After the if/else, J1 holds the larger coordinate, and this swap puts the smaller
            // one in J1. Example: ends at x = 5 and x = 2 give startJoint at x = 2.
            endA = J1; endB = J2;
            J1 = endB; J2 = endA;
            int startJoint = J1;

            // search based on the left joint J1
            int RestartNew = 0;
            // BeamOrdered2 stores positions within BeamOrdered, not frame numbers, so the used
            // test compares against j.
            int[] BeamOrdered2 = new int[100];
            bool linked;
            // Walks from startJoint, taking each pass one unused frame that touches the current
            // joint and moving J1 to that frame's other joint. Type1 records 1 when the frame runs
            // forward from the joint and 2 when it runs backward.
            do
            {
                linked = false;
                for (j = 1; j <= BeamOrder; j++)
                {
                    bool used = false;
                    for (k = 1; k <= BeamOrder; k++)
                    {
                        if (j == BeamOrdered2[k]) { used = true; break; }
                    }
                    if (used) continue;
                    int x0New = StructuralModelAnalysisBridge.GetFrameFirstJoint(BeamOrdered[j]);
                    int x1New = StructuralModelAnalysisBridge.GetFrameSecondJoint(BeamOrdered[j]);
                    if (JointsCoincide(x0New, J1, 0.01))
                    {
                        RestartNew++;
                        BeamOrdered2[RestartNew] = j;
                        TListt[RestartNew] = BeamOrdered[j];
                        J1 = x1New;
                        Type1[RestartNew] = 1;
                        linked = true;
                        break;
                    }
                    if (JointsCoincide(x1New, J1, 0.01))
                    {
                        RestartNew++;
                        BeamOrdered2[RestartNew] = j;
                        TListt[RestartNew] = BeamOrdered[j];
                        J1 = x0New;
                        Type1[RestartNew] = 2;
                        linked = true;
                        break;
                    }
                }
            } while (linked);
            // If the walk did not reach every collected frame, the collection order is used
            // instead, with every frame marked as forward.
            if (RestartNew < BeamOrder)
            {
                RestartNew = 0;
                for (j = 1; j <= BeamOrder; j++) { RestartNew++; TListt[RestartNew] = BeamOrdered[j]; Type1[RestartNew] = 1; }
            }
            if (RestartNew < 1) return;

            int anystart = 1;
            // The new element takes the next slot in the 1-based JaezElement table.
            Jaez.Number++;
            JaezElements pom = new JaezElements();
            f.JaezElement[Jaez.Number] = pom;
            f.JaezElement[Jaez.Number].Type = Type;

            if (Type == 1) // Type = 1 -> Beam
            {
                JaezNumber++;
                bool duplicate;
                // The counter advances until "B" plus the counter matches no existing element
                // name. Example: if B3 and B4 exist and the counter was 2, it tries 3, then 4, and
                // settles on B5.
                do
                {
                    duplicate = false;
                    theName = "B" + JaezNumber.ToString();
                    for (j = 1; j <= Jaez.Number; j++)
                    {
                        if (f.JaezElement[j].Name == theName)
                        {
                            JaezNumber++;
                            duplicate = true;
                            break;
                        }
                    }
                } while (duplicate);
            }
            f.JaezElement[Jaez.Number].Name = theName;

            // spancount is the span being filled, BeamPieces counts its frames, and spanLength
            // sums their lengths.
            int spancount = 1;
            int BeamPieces = 0;
            double spanLength = 0;

            //read start support dimensions at start joint
            f.JaezElement[Jaez.Number].SupportNO[spancount] = 0;
            // A column whose second joint meets the start joint is the start support, and its
            // width comes from the first frame's end connectivity.
            for (j = 1; j <= StructuralModelAnalysisBridge.GetFrameCount(); j++)
            {
                if (StructuralModelAnalysisBridge.GetFrameType(j) == (int)eFrameType.Column)
                {
                    int J2New = StructuralModelAnalysisBridge.GetFrameSecondJoint(j);
                    if (JointsCoincide(startJoint, J2New, 0.01))
                    {
                        f.JaezElement[Jaez.Number].SupportNO[spancount] = j;
                        f.JaezElement[Jaez.Number].SupportWeidth[spancount] =
                            FrameConnectivityEndOffsets.BeamSupportWidthAtJointMeters(TListt[1], startJoint);
                        break;
                    }
                }
            }
            if ((f.JaezElement[Jaez.Number].SupportNO[spancount] == 0))
            {
                bool wallFound = false;
                // wallFound ends the outer loop, because the inner break only leaves the edge
                // loop.
                for (j = 1; j <= StructuralModelAnalysisBridge.GetShellCount() && !wallFound; j++)
                {
                    if (StructuralModelAnalysisBridge.GetShellType(j) == 2)
                    {
                        // Edges run between consecutive shell points and close back to point 1.
                        // Example: a 4-point shell gives edges 1-2, 2-3, 3-4 and 4-1.
                        for (int jj = 1; jj <= StructuralModelAnalysisBridge.GetShellPointNumbers(j); jj++)
                        {
                            J2 = StructuralModelAnalysisBridge.GetShellJointNo(j, jj);
                            x0 = StructuralModelAnalysisBridge.GetX(J2);
                            y0 = StructuralModelAnalysisBridge.GetY(J2);
                            z0 = StructuralModelAnalysisBridge.GetZ(J2);
                            if (jj != StructuralModelAnalysisBridge.GetShellPointNumbers(j))
                            {
                                J2 = StructuralModelAnalysisBridge.GetShellJointNo(j, jj + 1);
                            }
                            else
                            {
                                J2 = StructuralModelAnalysisBridge.GetShellJointNo(j, 1);
                            }
                            x1 = StructuralModelAnalysisBridge.GetX(J2);
                            y1 = StructuralModelAnalysisBridge.GetY(J2);
                            z_1 = StructuralModelAnalysisBridge.GetZ(J2);

                            //search for intersection of the shell edge with the start joint of the beam
                            x2 = StructuralModelAnalysisBridge.GetX(startJoint);
                            y2 = StructuralModelAnalysisBridge.GetY(startJoint);
                            z2 = StructuralModelAnalysisBridge.GetZ(startJoint);
                            CheckIfPointOnLine3dTrim(x0, y0, z0, x1, y1, z_1, x2, y2, z2);
                            if (INTERSECTION == 1)
                            {
                                f.JaezElement[Jaez.Number].SupportNO[spancount] = -j;
                                int currentShellSection = StructuralModelAnalysisBridge.GetShellSection(j);
                                // If the wall section lookup fails, the support number is still
                                // set but no width is written.
                                if (WallStoreAccess.TryGetWall(currentShellSection, out var WalNum) && WalNum != null)
                                    f.JaezElement[Jaez.Number].SupportWeidth[spancount] = WalNum.Thickness;
                                wallFound = true;
                                break;
                            }
                        }
                    }
                }
            }

            // As a last resort, a primary beam outside this line that ends at or passes through
            // the start joint becomes the start support, with width 0.
            if (f.JaezElement[Jaez.Number].SupportNO[spancount] == 0 & anystart == 1)
            {
                //search for intersection of other beams with the start joint of the beam
                for (j = 1; j <= StructuralModelAnalysisBridge.GetFrameCount(); j++)
                {
                    if (StructuralModelAnalysisBridge.GetFrameSecondary(j) == 0 & StructuralModelAnalysisBridge.GetFrameType(j) == (int)eFrameType.Beam)
                    {
                        bool ordered = false;
                        for (k = 1; k <= BeamOrder; k++)
                        {
                            if (j == BeamOrdered[k]) { ordered = true; break; }
                        }
                        if (ordered) continue;
                        int J11 = StructuralModelAnalysisBridge.GetFrameFirstJoint(j);
                        int J12 = StructuralModelAnalysisBridge.GetFrameSecondJoint(j);
                        if (JointsCoincide(startJoint, J11, 0.01) | JointsCoincide(startJoint, J12, 0.01))
                        {
                            f.JaezElement[Jaez.Number].SupportNO[spancount] = j;
                            f.JaezElement[Jaez.Number].SupportWeidth[spancount] = 0.0;
                            break;
                        }
                        x11 = StructuralModelAnalysisBridge.GetX(J11);
                        y11 = StructuralModelAnalysisBridge.GetY(J11);
                        z11 = StructuralModelAnalysisBridge.GetZ(J11);
                        x12 = StructuralModelAnalysisBridge.GetX(J12);
                        y12 = StructuralModelAnalysisBridge.GetY(J12);
                        z12 = StructuralModelAnalysisBridge.GetZ(J12);
                        x2 = StructuralModelAnalysisBridge.GetX(startJoint);
                        y2 = StructuralModelAnalysisBridge.GetY(startJoint);
                        z2 = StructuralModelAnalysisBridge.GetZ(startJoint);
                        CheckIfPointOnLine3dTrim(x11, y11, z11, x12, y12, z12, x2, y2, z2);
                        if (INTERSECTION == 1)
                        {
                            f.JaezElement[Jaez.Number].SupportNO[spancount] = j;
                            f.JaezElement[Jaez.Number].SupportWeidth[spancount] = 0.0;
                            break;
                        }
                    }
                }
            }

            // Walks the ordered frames and closes a span whenever a support, section change, bend
            // or the line's end is reached.
            for (j = 1; j <= RestartNew; j++) // search all beams of the line from the start joint
            {
                J2 = 0;
                // The next support slot is cleared first, so a span that closes without a support
                // leaves 0 there.
                f.JaezElement[Jaez.Number].SupportNO[spancount + 1] = 0;
                f.JaezElement[Jaez.Number].anystart[j] = Type1[j];
                BeamPieces++;
                // Tagging each frame with the element name keeps later calls from collecting it
                // again.
                StructuralModelAnalysisBridge.SetFrameInJaez(TListt[j], f.JaezElement[Jaez.Number].Name);

                int joi = StructuralModelAnalysisBridge.GetFrameFirstJoint(TListt[j]);
                int joj = StructuralModelAnalysisBridge.GetFrameSecondJoint(TListt[j]);
                int joiS = 0;
                int jojS = 0;
                int SectionNO22 = StructuralModelAnalysisBridge.GetFrameSection(TListt[j]);
                int SectionNO22b = SectionNO22;
                // Looking ahead at the next frame lets the code find the shared joint and detect a
                // section change.
                if (j < RestartNew)
                {
                    joiS = StructuralModelAnalysisBridge.GetFrameFirstJoint(TListt[j + 1]);
                    jojS = StructuralModelAnalysisBridge.GetFrameSecondJoint(TListt[j + 1]);
                    SectionNO22b = StructuralModelAnalysisBridge.GetFrameSection(TListt[j + 1]);
                }

                if (j < RestartNew && TryGetSharedJoint(TListt[j], TListt[j + 1], out int sharedJointNew)) J2 = sharedJointNew;
                else
                {
                    if (JointsCoincide(joi, joiS, 0.01)) J2 = joi;
                    if (JointsCoincide(joi, jojS, 0.01)) J2 = joi;
                    if (JointsCoincide(joj, joiS, 0.01)) J2 = joj;
                    if (JointsCoincide(joj, jojS, 0.01)) J2 = joj;
                }
                // With no joint found, the end joint is the one away from startJoint, or the
                // second joint when neither end touches startJoint.
                if (J2 == 0)
                {
                    if (JointsCoincide(startJoint, joi, 0.01)) J2 = joj;
                    if (JointsCoincide(startJoint, joj, 0.01)) J2 = joi;
                    if (!JointsCoincide(startJoint, joj, 0.01) & !JointsCoincide(startJoint, joi, 0.01)) J2 = joj;
                }
                //  J2 = end joint of the beam piece
                int supnew = 0;
                int SupType = 0;
                //check if a column ends at this joint
                for (k = 1; k <= StructuralModelAnalysisBridge.GetFrameCount(); k++)
                {
                    if (StructuralModelAnalysisBridge.GetFrameType(k) == (int)eFrameType.Column)
                    {
                        int J3New = StructuralModelAnalysisBridge.GetFrameSecondJoint(k);
                        if (JointsCoincide(J2, J3New, 0.01))
                        {
                            supnew = k;
                            SupType = 1;
                            break;
                        }
                    }
                }
                if (supnew == 0)
                {
                    // A type-2 shell edge passing through J2 gives a support stored as the
                    // negative shell number.
                    for (k = 1; k <= StructuralModelAnalysisBridge.GetShellCount() && supnew == 0; k++)
                    {
                        if (StructuralModelAnalysisBridge.GetShellType(k) == 2)
                        {
                            for (int ll = 1; ll <= StructuralModelAnalysisBridge.GetShellPointNumbers(k); ll++)
                            {
                                int J3 = StructuralModelAnalysisBridge.GetShellJointNo(k, ll);
                                x0 = StructuralModelAnalysisBridge.GetX(J3);
                                y0 = StructuralModelAnalysisBridge.GetY(J3);
                                z0 = StructuralModelAnalysisBridge.GetZ(J3);
                                if (ll != StructuralModelAnalysisBridge.GetShellPointNumbers(k))
                                {
                                    J3 = StructuralModelAnalysisBridge.GetShellJointNo(k, ll + 1);
                                }
                                else
                                {
                                    J3 = StructuralModelAnalysisBridge.GetShellJointNo(k, 1);
                                }
                                x1 = StructuralModelAnalysisBridge.GetX(J3);
                                y1 = StructuralModelAnalysisBridge.GetY(J3);
                                z_1 = StructuralModelAnalysisBridge.GetZ(J3);
                                x2 = StructuralModelAnalysisBridge.GetX(J2);
                                y2 = StructuralModelAnalysisBridge.GetY(J2);
                                z2 = StructuralModelAnalysisBridge.GetZ(J2);
                                CheckIfPointOnLine3dTrim(x0, y0, z0, x1, y1, z_1, x2, y2, z2);
                                if (INTERSECTION == 1)
                                {
                                    supnew = -k;
                                    break;
                                }
                            }
                        }
                    }
                }
                // Any primary frame outside this line that meets or passes through J2 is a support
                // of SupType 0, with width 0.
                if (supnew == 0 & anystart == 1)
                {
                    //check if the joint lies on any other primary beam
                    for (k = 1; k <= StructuralModelAnalysisBridge.GetFrameCount(); k++)
                    {
                        if (StructuralModelAnalysisBridge.GetFrameSecondary(k) == 0)
                        {
                            bool ordered = false;
                            for (int j1 = 1; j1 <= BeamOrder; j1++)
                            {
                                if (k == BeamOrdered[j1]) { ordered = true; break; }
                            }
                            if (ordered) continue;
                            int JJ1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(k);
                            int JJ2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(k);
                            if (JointsCoincide(J2, JJ1, 0.01) || JointsCoincide(J2, JJ2, 0.01))
                            {
                                supnew = k;
                                SupType = 0;
                                break;
                            }
                            x11 = StructuralModelAnalysisBridge.GetX(JJ1);
                            y11 = StructuralModelAnalysisBridge.GetY(JJ1);
                            z11 = StructuralModelAnalysisBridge.GetZ(JJ1);
                            x12 = StructuralModelAnalysisBridge.GetX(JJ2);
                            y12 = StructuralModelAnalysisBridge.GetY(JJ2);
                            z12 = StructuralModelAnalysisBridge.GetZ(JJ2);
                            x2 = StructuralModelAnalysisBridge.GetX(J2);
                            y2 = StructuralModelAnalysisBridge.GetY(J2);
                            z2 = StructuralModelAnalysisBridge.GetZ(J2);
                            CheckIfPointOnLine3dTrim(x11, y11, z11, x12, y12, z12, x2, y2, z2);
                            if (INTERSECTION == 1)
                            {
                                supnew = k;
                                SupType = 0;
                                break;
                            }
                        }
                    }
                }

                spanX1 = StructuralModelAnalysisBridge.GetX(joi);
                spanY1 = StructuralModelAnalysisBridge.GetY(joi);
                spanZ1 = StructuralModelAnalysisBridge.GetZ(joi);
                spanX2 = StructuralModelAnalysisBridge.GetX(joj);
                spanY2 = StructuralModelAnalysisBridge.GetY(joj);
                spanZ2 = StructuralModelAnalysisBridge.GetZ(joj);
                // Each piece adds its straight 3D joint-to-joint length to the span.
                double wj = Math.Sqrt(Math.Pow(spanX1 - spanX2, 2) + Math.Pow(spanY1 - spanY2, 2) + Math.Pow(spanZ1 - spanZ2, 2));
                spanLength += wj;
                bool AngleChanged = false;
                int angMid;
                // A bend over 15 degrees at the joint shared with the next frame closes the span.
                if (j < RestartNew && TryGetSharedJoint(TListt[j], TListt[j + 1], out angMid))
                    AngleChanged = !AreBeamsStraightAtJoint(angMid, TListt[j], TListt[j + 1], 15 / 180.0 * Math.PI);
                bool globendnew = j == RestartNew;
                // Example: pieces P1, P2, P3 with a column under the P1/P2 joint give span 1 = P1,
                // and span 2 = P2 + P3 closed by the line's end.
                if (supnew != 0 | SectionNO22 != SectionNO22b | AngleChanged | globendnew)
                {
                    f.JaezElement[Jaez.Number].SpanLength[spancount] = spanLength;
                    f.JaezElement[Jaez.Number].SpanSection[spancount] = SectionNO22;

                    // Covers are scaled by 1/1000 (40 becomes 0.04), and a missing section gives
                    // 0.
                    double SectionNO22Cover = SectionStoreAccess.TryGetSection(SectionNO22, out var ash3) && ash3 != null
                        ? ash3.CoverTop : 0.0;
                    f.JaezElement[Jaez.Number].SpanCoverTop[spancount] = SectionNO22Cover / 1000.0;

                    SectionNO22Cover = SectionStoreAccess.TryGetSection(SectionNO22, out var ash4) && ash4 != null
                        ? ash4.CoverBottom : 0.0;
                    f.JaezElement[Jaez.Number].SpanCoverBottom[spancount] = SectionNO22Cover / 1000.0;
                    SectionNO22Cover = SectionStoreAccess.TryGetSection(SectionNO22, out var ash5) && ash5 != null
                        ? ash5.CoverTop : 0.0;
                    // Side covers take the larger of top and bottom. Example: top 30 and bottom 40
                    // give 0.04 on both sides.
                    if ((SectionStoreAccess.TryGetSection(SectionNO22, out var ash6) && ash6 != null
                        ? ash6.CoverBottom : 0.0) > SectionNO22Cover)
                    {
                        SectionNO22Cover = SectionStoreAccess.TryGetSection(SectionNO22, out var ash7) && ash7 != null
                            ? ash7.CoverBottom : 0.0;
                    }
                    f.JaezElement[Jaez.Number].SpanCoverLeft[spancount] = SectionNO22Cover / 1000.0;
                    f.JaezElement[Jaez.Number].SpanCoverRight[spancount] = SectionNO22Cover / 1000.0;
                    f.JaezElement[Jaez.Number].SpanBeamsNumber[spancount] = BeamPieces;
                    // The closing piece is stored at position BeamPieces; earlier pieces of the
                    // span were stored by the else branch.
                    f.JaezElement[Jaez.Number].SpanBeams[spancount, BeamPieces] = TListt[j];

                    // finishing off the span: adding a new span
                    spancount++;
                    //add end support dimensions
                    if ((supnew > 0))
                    {
                        f.JaezElement[Jaez.Number].SupportNO[spancount] = supnew;
                        if ((SupType == 1))
                        {
                            // Only column supports get a computed width; beam supports get 0.
                            f.JaezElement[Jaez.Number].SupportWeidth[spancount] =
                                FrameConnectivityEndOffsets.BeamSupportWidthAtJointMeters(TListt[j], J2);
                        }
                        else
                        {
                            f.JaezElement[Jaez.Number].SupportWeidth[spancount] = 0.0;
                        }
                    }
                    else
                    {
                        // Otherwise the slot gets supnew as it is: 0 when the span ended for
                        // another reason, negative for a wall. The width comes from shell
                        // -supnew's wall section when that lookup succeeds.
                        f.JaezElement[Jaez.Number].SupportNO[spancount] = supnew;
                        int currentShellSection = StructuralModelAnalysisBridge.GetShellSection(-supnew);
                        if (WallStoreAccess.TryGetWall(currentShellSection, out var WalNum) && WalNum != null)
                            f.JaezElement[Jaez.Number].SupportWeidth[spancount] = WalNum.Thickness;
                    }
                    // Length and piece count restart for the next span.
                    spanLength = 0; BeamPieces = 0;
                }
                else
                {
                    f.JaezElement[Jaez.Number].SpanBeams[spancount, BeamPieces] = TListt[j];
                }
            }
            // spancount is one past the last closed span, so this stores the number of spans, and
            // SupportNO runs from slot 1 to SpanNumber + 1.
            f.JaezElement[Jaez.Number].SpanNumber = spancount - 1;
        }
    }
}
