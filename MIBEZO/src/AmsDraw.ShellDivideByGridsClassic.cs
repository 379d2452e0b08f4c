/*
 * Splits a type 1 shell into the cells that the active grid lines cut out of it, and computes a
 * shell's perimeter, area and center. DivideShellsByGrids01 first gathers candidate points: shell
 * vertices, points where edges cross grid lines, and grid points inside the outline. From each
 * point it walks its line-connected neighbours in angle order to close rings. It drops degenerate
 * and repeated rings by area and centroid, then either stores the rings in DivideCollectedRings or
 * marks the shell and adds new shells through addshells. The geometry helpers return results
 * through shared fields such as INTERSECTION, Xdouble and Ydouble, and FindPointOnLine3D writes to
 * TheX0/TheY0/TheZ0 and Xr5/Yr5/Zr5, so each result must be read before the next call overwrites
 * it. CalculatePropertiesShell reads a shell's joints, writes perimeter, area and center back, and
 * then recomputes local axes and commits the shell.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using MIBEZO.Classes;
using static MIBEZO.Core.Model.StructuralModelAnalysisBridge;


namespace MIBEZO
{
    public partial class AmsDraw
    {
        /// <summary>
        /// Shells whose type is not 1 are left untouched. All working arrays are 1-based with index
        /// 0 unused, so candidate points and cells must stay within 9999 and each stored ring
        /// within 99 points.
        /// </summary>
        public static void DivideShellsByGrids01(int ioh, int hala)
        {
            var main = MainForm.TryGetMainForm();

            if (GetShellType(ioh) != 1)
            {
                return;
            }

            // Every piece gets this single elevation, taken from the shell's first joint, while
            // all cutting is done in XY.
            double z = Math.Round(GetZ(GetShellJointNo(ioh, 1)), rounding);

            int cnt = 0;
            // deltaN is the tolerance for merging coincident ring points and for matching ring
            // areas.
            double deltaN = 0.001; //diafora askisis metaxi protaseon
            double x01 = 0, y01 = 0;
            double x02 = 0, y02 = 0;
            double x1 = 0, y1 = 0;
            double x2 = 0, y2 = 0;

            // Per accepted cell: ThesiGramis holds the ring's point count including the closing
            // repeat of its start, PolyXtotal/PolyYtotal hold its coordinates, and
            // AreaNet/XCen/YCen hold the area and centroid used to reject repeats. XC/YC hold the
            // candidate points.
            int[] ThesiGramis = new int[10000];
            double[,] PolyXtotal = new double[10000, 100];
            double[,] PolyYtotal = new double[10000, 100];
            double[] AreaNet = new double[10000];
            double[] XCen = new double[10000];
            double[] YCen = new double[10000];
            double[] XC = new double[10000];
            double[] YC = new double[10000];

            // Line table: indices 1 up to the grid line count hold grid segments, and the shell
            // edges are appended after them below. VisLine stays 0 for the appended entries, and
            // only entries with VisLine 0 take part in any test.
            double[] X1Net1 = new double[10000];
            double[] Y1Net1 = new double[10000];
            double[] X2Net1 = new double[10000];
            double[] Y2Net1 = new double[10000];

            int[] VisLine = new int[10000];

            int PointCounter = 0, PointCounter0 = 0;
            int PointCounter1 = 0, PointCounter2 = 0;
            int PrevIndex = 0;
            PointCounter0 = GridLine.OnX + GridLine.OnY + GridLine.OnXY;

            // Grid lines are read by 1-based index, up to the sum OnX + OnY + OnXY.
            for (int i = 1; i <= PointCounter0; i++)
            {
                var ln = MIBEZO.Core.Model.GridStoreAccess.EnsureGridLine(i);
                VisLine[i] = ln.Visible;
                X1Net1[i] = ln.X1Real;
                Y1Net1[i] = ln.Y1Real;
                X2Net1[i] = ln.X2Real;
                Y2Net1[i] = ln.Y2Real;
            }


            //*********************
            // Ektelei ta zitoumena
            //*********************

            List<double> X001 = new List<double>();
            List<double> Y001 = new List<double>();

            // Placeholder so the outline occupies indices 1..m, matching the count m passed to
            // CheckIfPointInAria2D.
            X001.Add(0); Y001.Add(0);

            int m = GetShellPointNumbers(ioh);
            // Grid-only line count taken before edges are appended, so edges are intersected only
            // with grid lines and never with one another.
            int PointCounter20 = PointCounter0;

            for (int i = 1; i <= m; i++)
            {
                int jointNo1 = GetShellJointNo(ioh, i);
                int jointNo2 = GetShellJointNo(ioh, i + 1);

                // The last edge closes back to joint 1.
                if (i == m)
                {
                    jointNo2 = GetShellJointNo(ioh, 1);
                }
                x01 = Math.Round(GetX(jointNo1), rounding);
                y01 = Math.Round(GetY(jointNo1), rounding);
                x02 = Math.Round(GetX(jointNo2), rounding);
                y02 = Math.Round(GetY(jointNo2), rounding);



                for (int q = 1; q <= PointCounter20; q++)
                {
                    if (VisLine[q] != 0)
                    {
                        continue;
                    }
                    x1 = X1Net1[q];
                    y1 = Y1Net1[q];
                    x2 = X2Net1[q];
                    y2 = Y2Net1[q];

                    // INTERSECTION, Xdouble and Ydouble are set by this call and read right after
                    // it.
                    TwoLinesIntersection2DTrim(4, x01, y01, x02, y02, x1, y1, x2, y2);
                    if (INTERSECTION == 1)
                    {
                        int In1 = CheckIfPointOnLine2D(x01, y01, x1, y1, x2, y2, 1);
                        int In2 = CheckIfPointOnLine2D(x02, y02, x1, y1, x2, y2, 1);
                        // An edge lying along a grid line, with both endpoints on it, adds no
                        // crossing point; its vertices still enter as shell vertices.
                        if (!(In1 == 0 || In2 == 0))
                        {
                            continue;
                        }


                        PointCounter2++;
                        XC[PointCounter2] = Xdouble;
                        YC[PointCounter2] = Ydouble;
                    }
                }
                // The edge's start vertex is added after that edge's crossings, so every vertex
                // becomes a candidate.
                PointCounter2++;
                XC[PointCounter2] = x01;
                YC[PointCounter2] = y01;
                // The edge becomes a line in the table, so rings can run and close along the shell
                // boundary.
                PointCounter0++;
                X1Net1[PointCounter0] = x01;
                Y1Net1[PointCounter0] = y01;
                X2Net1[PointCounter0] = x02;
                Y2Net1[PointCounter0] = y02;

                X001.Add(x01);
                Y001.Add(y01);
            }

            // Grid points that CheckIfPointInAria2D flags with INTERSECTION 1 are added as well,
            // so interior grid crossings can become cell corners.
            for (int i = 1; i <= GridPoint.Number2d; i++)
            {
                var gp = MIBEZO.Core.Model.GridStoreAccess.EnsureGridPoint(i);
                x01 = gp.XReal;
                y01 = gp.YReal;
                CheckIfPointInAria2D(x01, y01, m, X001, Y001, 3);
                if (INTERSECTION != 1)
                {
                    continue;
                }
                PointCounter2++;
                XC[PointCounter2] = x01;
                YC[PointCounter2] = y01;
            }
            //**********************************

            for (int v = 1; v <= PointCounter2; v++)
            {
                double[] PYT = new double[PointCounter2 + 2];
                double[] PXT = new double[PointCounter2 + 2];
                int[] PCtemp = new int[PointCounter2 + 1];
                int[] PCtemp2 = new int[PointCounter2 + 1];

                int PointNumber = 0;
                x01 = XC[v];
                y01 = YC[v];

                PointCounter = 1;
                PXT[PointCounter] = x01;
                PYT[PointCounter] = y01;
                PointCounter1 = 0;

                // Neighbours of v are the other candidates whose segment to v meets no active
                // line, except lines the segment itself lies along.
                for (int i = 1; i <= PointCounter2; i++)
                {
                    if (i == v)
                    {
                        continue;
                    }
                    x02 = XC[i];
                    y02 = YC[i];

                    bool crosses = false;
                    // The appended shell edges are among these lines, so a segment that crosses
                    // the outline is blocked by it.
                    for (int p = 1; p <= PointCounter0; p++)
                    {
                        if (VisLine[p] != 0)
                        {
                            continue;
                        }

                        x1 = X1Net1[p];
                        y1 = Y1Net1[p];
                        x2 = X2Net1[p];
                        y2 = Y2Net1[p];

                        int In1 = CheckIfPointOnLine2D(x01, y01, x1, y1, x2, y2, 0);
                        int In2 = CheckIfPointOnLine2D(x02, y02, x1, y1, x2, y2, 0);
                        // When both points lie on line p, the segment runs along p, and p cannot
                        // block it.
                        if (!(In1 == 1 && In2 == 1))
                        {
                            TwoLinesIntersection2DTrim(4, x01, y01, x02, y02, x1, y1, x2, y2);

                            if (INTERSECTION == 1)
                            {
                                crosses = true;
                                break;
                            }
                        }



                    }
                    if (crosses)
                    {
                        continue;
                    }
                    PointCounter1++;
                    PCtemp[PointCounter1] = i;

                }
                //**********************
                PointNumber = v;
                //**********************

                //****************************
                //TAXINOMHSH ARITHMWN APO AKRI MEXRI TELOS
                //******************************
                double[] ATanA = new double[PointCounter1 + 1];

                for (int i = 1; i <= PointCounter1; i++)
                {
                    // Angles are mapped into (0, 2π]. A neighbour straight right of v gives Atan2
                    // 0 and becomes 2π, so it sorts last; one straight above gives π/2.
                    ATanA[i] = Math.Atan2(YC[PCtemp[i]] - YC[PointNumber], XC[PCtemp[i]] - XC[PointNumber]);
                    if (ATanA[i] <= 0)
                    {
                        ATanA[i] = 2 * Math.PI + ATanA[i];
                    }
                }
                //Sort the number
                int[] numbers = new int[PointCounter1];
                for (int i = 0; i < PointCounter1; i++)
                {
                    numbers[i] = i + 1;
                }
                // OrderBy is a stable sort, so neighbours at equal angles keep the order in which
                // they were found.
                var orderedList = numbers.OrderBy(x => ATanA[x]).ToList();
                for (int i = 1; i <= PointCounter1; i++)
                {
                    PCtemp2[i] = PCtemp[orderedList[i - 1]];
                }

                for (int i = 1; i <= PointCounter1; i++)
                {
                    PCtemp[i] = PCtemp2[i];
                }



                // Marks neighbours already used as a ring's first step, so each pass tries a
                // different first edge.
                int[] emfanizeiTOpoint = new int[PointCounter1 + 1];

                // Each pass attempts one ring: v, then the first unused neighbour that shares a
                // line with v, then further neighbours in angle order.
                for (int pass = 1; pass <= PointCounter1; pass++)
                {
                    PointCounter = 1;
                    PXT[PointCounter] = XC[v];
                    PYT[PointCounter] = YC[v];
                    int emf = 0;

                    // The first unused neighbour in angle order that lies on a common line with v
                    // becomes the second ring point. If none is left, the pass produces no ring.
                    for (int j = 1; j <= PointCounter1; j++)
                    {
                        if (emfanizeiTOpoint[j] != 0)
                        {
                            continue;
                        }
                        x02 = XC[PCtemp[j]];
                        y02 = YC[PCtemp[j]];
                        int In1 = 0, In2 = 0;
                        bool onSameLine = false;
                        for (int p = 1; p <= PointCounter0; p++)
                        {
                            if (VisLine[p] != 0)
                            {
                                continue;
                            }
                            x1 = X1Net1[p];
                            y1 = Y1Net1[p];
                            x2 = X2Net1[p];
                            y2 = Y2Net1[p];

                            In1 = CheckIfPointOnLine2D(x01, y01, x1, y1, x2, y2, 0);
                            In2 = CheckIfPointOnLine2D(x02, y02, x1, y1, x2, y2, 0);

                            if (In1 == 1 && In2 == 1)
                            {
                                onSameLine = true;
                                break;
                            }

                        }
                        if (!onSameLine)
                        {
                            continue;
                        }


                        emfanizeiTOpoint[j] = 1;

                        //pernei ta akrou analoga ta akrou

                        //***************************
                        //Please do NOT remove this part
                        //***************************
                        PrevIndex = PointCounter1;
                        // PCtemp2 becomes PCtemp rotated to start just after j and to end with j.
                        // For example, with 4 neighbours and j = 2 it holds neighbours 3, 4, 1, 2,
                        // so PrevIndex = PointCounter1 points at j as the walk's previous point.
                        int m0 = 0;

                        for (int k = 1; k <= PointCounter1; k++)
                        {
                            if (k > j)
                            {
                                m0++;
                                PCtemp2[m0] = PCtemp[k];
                            }
                        }
                        int n0 = m0;
                        for (int k = 1; k <= PointCounter1 - n0; k++)
                        {
                            m0++;
                            PCtemp2[m0] = PCtemp[k];
                        }
                        //********************************
                        PointCounter++;
                        PXT[PointCounter] = x02;
                        PYT[PointCounter] = y02;

                        emf = 1;
                        break;
                    }
                    if (emf == 0)
                    {
                        continue;
                    }
                    // METAFORES becomes 1 only when the walk reaches a point on a line through v
                    // and the ring is closed with v.
                    int METAFORES = 0;
                    // Each next neighbour must share a line with the previous ring point. The
                    // first one that does not ends the walk with the ring left open.
                    for (int i0 = 1; i0 <= PointCounter1; i0++)
                    {
                        x02 = XC[PCtemp2[i0]];
                        y02 = YC[PCtemp2[i0]];

                        bool fromPrevious = false;
                        for (int q = 1; q <= PointCounter0; q++)
                        {
                            if (VisLine[q] != 0)
                            {
                                continue;
                            }

                            x1 = X1Net1[q];
                            y1 = Y1Net1[q];
                            x2 = X2Net1[q];
                            y2 = Y2Net1[q];
                            // PrevIndex indexes PCtemp2, so the previous point is read through the
                            // rotated order.
                            double xpr = XC[PCtemp2[PrevIndex]];
                            double ypr = YC[PCtemp2[PrevIndex]];

                            int In1 = CheckIfPointOnLine2D(xpr, ypr, x1, y1, x2, y2, 0);
                            int In2 = CheckIfPointOnLine2D(x02, y02, x1, y1, x2, y2, 0);
                            if (In1 == 1 && In2 == 1)
                            {
                                fromPrevious = true;
                                break;
                            }
                        }
                        if (!fromPrevious)
                        {
                            break;
                        }

                        // If this neighbour also lies on a common line with v, the ring closes:
                        // the neighbour is appended and then v itself, so the last point repeats
                        // the first.
                        bool closesRing = false;
                        for (int q = 1; q <= PointCounter0; q++)
                        {
                            if (VisLine[q] != 0)
                            {
                                continue;
                            }

                            x1 = X1Net1[q];
                            y1 = Y1Net1[q];
                            x2 = X2Net1[q];
                            y2 = Y2Net1[q];
                            int In1 = CheckIfPointOnLine2D(x01, y01, x1, y1, x2, y2, 0);
                            int In2 = CheckIfPointOnLine2D(x02, y02, x1, y1, x2, y2, 0);
                            if (In1 == 1 && In2 == 1)
                            {
                                closesRing = true;
                                break;
                            }
                        }
                        if (!closesRing)
                        {
                            // The walk is not yet back at v, so the point is accepted and becomes
                            // the previous point for the next step.
                            PrevIndex = i0;
                            PointCounter++;
                            PXT[PointCounter] = x02;
                            PYT[PointCounter] = y02;
                            continue;
                        }

                        PointCounter++;
                        PXT[PointCounter] = x02;
                        PYT[PointCounter] = y02;

                        PointCounter++;
                        PXT[PointCounter] = x01;
                        PYT[PointCounter] = y01;
                        METAFORES = 1;
                        break;
                    }

                    // A closed ring needs v, at least two more points and the closing v, which
                    // makes four entries.
                    if (!(PointCounter > 3 && METAFORES == 1))
                    {
                        continue;
                    }

                    // For each point not yet marked, every other point within deltaN in both X and
                    // Y is marked as a copy. The closing point is left out of the comparison, so
                    // it stays as the repeat of the start. For example, A, B, B', C, A with B'
                    // near B becomes A, B, C, A. The fixed size of 200 limits ring length.
                    int[] metrisi = new int[200];
                    int metrisi1;

                    for (int i = 1; i < PointCounter; i++)
                    {
                        if (metrisi[i] != 0)
                        {
                            continue;
                        }

                        for (int j = 1; j < PointCounter; j++)
                        {
                            if (!(i != j && Math.Abs(PXT[i] - PXT[j]) <= deltaN && Math.Abs(PYT[i] - PYT[j]) <= deltaN))
                            {
                                continue;
                            }

                            metrisi[j] = 1;

                        }
                    }
                    metrisi1 = 0;
                    double[] PointX = new double[200];
                    double[] PointY = new double[200];



                    for (int ipoint = 1; ipoint < PointCounter; ipoint++)
                    {
                        if (metrisi[ipoint] != 0)
                        {
                            continue;
                        }

                        metrisi1++;
                        PointX[metrisi1] = PXT[ipoint];
                        PointY[metrisi1] = PYT[ipoint];

                    }
                    metrisi1++;
                    PointX[metrisi1] = PXT[PointCounter];
                    PointY[metrisi1] = PYT[PointCounter];
                    PointCounter = metrisi1;

                    for (int i = 1; i <= PointCounter; i++)
                    {
                        PXT[i] = PointX[i];
                        PYT[i] = PointY[i];
                    }

                    // Fewer than three distinct corners after merging enclose no area.
                    if (PointCounter <= 3)
                    {
                        continue;
                    }
                    // Shoelace sums: AN and A22 collect x_i·y_{i+1} and y_i·x_{i+1}, A11/A12
                    // collect the corner coordinates, and XC2/YC2 collect the centroid moments
                    // with weight 1/6.
                    double AN = 0, A22 = 0, A11 = 0, A12 = 0;
                    double XAN = (double)1 / 6;
                    double XC2 = 0, YC2 = 0, AE1N1, AE2N2;
                    int SAN1 = 1, SAN2 = 1, SA11 = 1, SA12 = 1;
                    for (int i = 1; i < PointCounter; i++)
                    {
                        AN += PXT[i] * PYT[i + 1];
                        A22 += PYT[i] * PXT[i + 1];
                        A11 += PXT[i];
                        A12 += PYT[i];
                        AE1N1 = XAN * (PXT[i] + PXT[i + 1]) * (PXT[i] * PYT[i + 1] - PYT[i] * PXT[i + 1]);
                        AE2N2 = XAN * (PYT[i] + PYT[i + 1]) * (PYT[i] * PXT[i + 1] - PXT[i] * PYT[i + 1]);
                        XC2 += AE1N1;
                        YC2 += AE2N2;
                    }

                    // The square root of the square is the absolute value, so the area is unsigned
                    // while XC2/YC2 keep the winding's sign. For example, the square
                    // (0,0),(2,0),(2,2),(0,2) gives area 4, XC2 = 4/4 = 1 and YC2 = −4/4 = −1.
                    AN = 0.5 * Math.Sqrt(Math.Pow(AN - A22, 2));
                    if (AN < 1e-2)
                    {
                        // Rings under 0.01 in area are dropped.
                        continue;
                    }

                    // A11/A12 become the mean of the corners, with the closing repeat excluded.
                    A11 /= PointCounter - 1;
                    A12 /= PointCounter - 1;

                    XC2 /= AN;
                    YC2 /= AN;

                    if (A11 != 0)
                    {
                        SA11 = (int)(A11 / Math.Abs(A11));
                    }

                    if (A12 != 0)
                    {
                        SA12 = (int)(A12 / Math.Abs(A12));
                    }

                    if (XC2 != 0)
                    {
                        SAN1 = (int)(XC2 / Math.Abs(XC2));
                    }

                    if (YC2 != 0)
                    {
                        SAN2 = (int)(YC2 / Math.Abs(YC2));
                    }

                    // When a centroid coordinate's sign disagrees with the corner mean's, the
                    // integer ratio of the two signs is −1 and negates it. In the square example,
                    // YC2 = −1 meets a mean of 1 and becomes 1.
                    if (SAN1 != SA11)
                    {
                        XC2 *= SAN1 / SA11;
                    }

                    if (SAN2 != SA12)
                    {
                        YC2 *= SAN2 / SA12;

                    }
                    //OneMore

                    bool duplicate = false;
                    // A ring counts as a repeat when its area matches a stored one within deltaN
                    // and its centroid matches within 0.01 on both axes.
                    for (int i = 0; i <= cnt; i++)
                    {
                        if (Math.Abs(AreaNet[i] - AN) <= deltaN && Math.Abs(XCen[i] - XC2) <= 1e-2 && Math.Abs(YCen[i] - YC2) <= 1e-2)
                        {
                            duplicate = true;
                            break;
                        }
                    }
                    if (duplicate)
                    {
                        continue;
                    }

                    // Emp and Emp1 require that some edge changes X and some edge changes Y, which
                    // rejects rings that collapse onto one line parallel to an axis. They also
                    // require that the last point equals the first exactly.
                    int Emp = 0, Emp1 = 0;
                    for (int i = 1; i <= (PointCounter - 1); i++)
                    {
                        if (PXT[i] != PXT[i + 1])
                        {
                            Emp = 1;
                        }
                        if (PYT[i] != PYT[i + 1])
                        {
                            Emp1 = 1;
                        }

                    }
                    if (PXT[1] != PXT[PointCounter])
                    {
                        Emp = 0;
                    }

                    if (PYT[1] != PYT[PointCounter])
                    {
                        Emp1 = 0;
                    }

                    if (!(Emp != 0 && Emp1 != 0))
                    {
                        continue;
                    }
                    cnt++;
                    // The stored count includes the closing point.
                    ThesiGramis[cnt] = PointCounter;
                    for (int i = 1; i <= PointCounter; i++)
                    {
                        PolyXtotal[cnt, i] = PXT[i];
                        PolyYtotal[cnt, i] = PYT[i];
                    }

                    AreaNet[cnt] = AN;
                    XCen[cnt] = XC2;
                    YCen[cnt] = YC2;
                }

            //****************************

            }

            //************************************
            //To Value of lines to ~ lines new lines
            //***********************************
            if (cnt <= 1)
            {
                // With one cell or none there is nothing to split into, so the shell is left as it
                // is.
                return;
            }

            // In collect mode the rings are only appended to DivideCollectedRings as arrays of [x,
            // y] pairs without the closing repeat, and the model is not changed.
            if (DivideCollectRingsOnly)
            {
                if (DivideCollectedRings == null) DivideCollectedRings = new List<double[][]>();
                for (int i = 1; i <= cnt; i++)
                {
                    // Drops the closing repeat; for example, a stored count of 5 gives a
                    // four-corner ring.
                    int n01 = ThesiGramis[i] - 1;
                    if (n01 < 3) continue;
                    var ring = new double[n01][];
                    for (int j = 1; j <= n01; j++) ring[j - 1] = new double[] { PolyXtotal[i, j], PolyYtotal[i, j] };
                    DivideCollectedRings.Add(ring);
                }
            }
            else
            {
                // Slab.SelectedToDraw is saved, set to the source shell's section for the
                // addshells calls, and restored afterwards.
                int plac = Slab.SelectedToDraw;
                // The source shell gets selection state 3 and is committed before its pieces are
                // added.
                SetShellSelected(ioh, 3);
                MIBEZO.Core.Model.StructuralModelMutationService.CommitShell(ioh);
                Slab.SelectedToDraw = GetShellSection(ioh);
                for (int i = 1; i <= cnt; i++)
                {
                    // Each piece is passed through the Myglobals temp point arrays, without the
                    // closing repeat and at elevation z, and is added with the source shell's
                    // rotate angle.
                    Myglobals.PointNumbersTemp = ThesiGramis[i] - 1;
                    for (int j = 1; j <= Myglobals.PointNumbersTemp; j++)
                    {
                        Myglobals.PointXTemp[j] = PolyXtotal[i, j];
                        Myglobals.PointYTemp[j] = PolyYtotal[i, j];
                        Myglobals.PointZTemp[j] = z;
                    }
                    addshells(1, ioh, 0, GetShellRotateAngle(ioh));
                }
                Slab.SelectedToDraw = plac;
            }
        }



        /// <summary>
        /// Projects P3 onto the infinite line through P1 and P2 and writes the foot point, rounded
        /// to 3 decimals, to TheX0/TheY0/TheZ0. Xr5/Yr5/Zr5 get the point one unit from P1 toward
        /// P2. For example, P1 (0,0,0), P2 (10,0,0) and P3 (4,5,0) give A = −4, C = 4, foot (4,0,0)
        /// and unit point (1,0,0). If P1 equals P2, Dist is 0 and every output is NaN.
        /// </summary>
        public static void FindPointOnLine3D(double X1, double Y1, double Z1, double X2, double Y2, double Z2, double X3, double Y3, double Z3)
        {
            double DeltaX, DeltaY, DeltaZ, Dist, A, B, C, T1;
            Dist = Math.Sqrt(Math.Pow((X2 - X1), 2) + Math.Pow((Y2 - Y1), 2) + Math.Pow((Z2 - Z1), 2));

            DeltaX = (X2 - X1) / Dist; DeltaY = (Y2 - Y1) / Dist; DeltaZ = (Z2 - Z1) / Dist;

            A = (X1 - X3) * DeltaX + (Y1 - Y3) * DeltaY + (Z1 - Z3) * DeltaZ;
            // B is the squared length of the unit direction, 1 up to rounding, so C is the signed
            // distance from P1 to the foot along the line.
            B = Math.Pow(DeltaX, 2) + Math.Pow(DeltaY, 2) + Math.Pow(DeltaZ, 2);
            C = -A / B;
            TheX0 = X1 + DeltaX * C;
            TheX0 = Math.Round(TheX0, 3);

            TheY0 = Y1 + DeltaY * C;
            TheY0 = Math.Round(TheY0, 3);

            TheZ0 = Z1 + DeltaZ * C;
            TheZ0 = Math.Round(TheZ0, 3);

            // C is reused with the fixed value 1, giving the point one unit along the direction.
            T1 = 1.0;
            C = T1;

            Xr5 = X1 + DeltaX * C; Yr5 = Y1 + DeltaY * C; Zr5 = Z1 + DeltaZ * C;
            Xr5 = Math.Round(Xr5, 3); Yr5 = Math.Round(Yr5, 3); Zr5 = Math.Round(Zr5, 3);

        }



        /// <summary>
        /// Stores perimeter, area and center from the shell's joints in their stored order, and
        /// only then runs CalculateLocalAxesShell and the commit.
        /// </summary>
        public static void CalculatePropertiesShell(int i)
        {

            int pointNumber = GetShellPointNumbers(i);

            double sumXs = 0, sumXl = 0, sumYs = 0;
            double sumYl = 0, sumZs = 0, sumZl = 0;
            int JointNo1 = 0, JointNo2 = 0;
            double Z01 = 0, Z02 = 0;
            double X1 = 0, Y1 = 0, Z1 = 0;
            double A2 = 0;

            // The arrays hold corners 1..n plus corner 1 repeated at n+1, so the centroid loop can
            // read j+1 without wrapping.
            double[] XT = new double[pointNumber + 2];
            double[] YT = new double[pointNumber + 2];
            double[] ZT = new double[pointNumber + 2];
            int IS1 = 1, IS2 = 1;
            int ISA1 = 1, ISA2 = 1;
            double SX = 0.16666666666666666;

            // This loop covers edges 1→2 through (n−1)→n; the closing edge n→1 is added after it.
            for (int i1 = 1; i1 < pointNumber; i1++)
            {

                JointNo1 = GetShellJointNo(i, i1);
                JointNo2 = GetShellJointNo(i, i1 + 1);
                XT[i1] = GetX(JointNo1);
                YT[i1] = GetY(JointNo1);
                ZT[i1] = GetZ(JointNo1);

                // Cross-product sums in the XY, XZ and YZ planes. Their differences are the
                // components of twice the polygon's vector area.
                sumXs += GetX(JointNo1) * GetY(JointNo2);
                sumXl += GetY(JointNo1) * GetX(JointNo2);
                sumYs += GetX(JointNo1) * GetZ(JointNo2);
                sumYl += GetZ(JointNo1) * GetX(JointNo2);
                sumZs += GetY(JointNo1) * GetZ(JointNo2);
                sumZl += GetZ(JointNo1) * GetY(JointNo2);

                X1 += GetX(JointNo1);
                Y1 += GetY(JointNo1);
                Z1 += GetZ(JointNo1);

                A2 += Math.Sqrt(Math.Pow(GetX(JointNo1) - GetX(JointNo2), 2) +
                                Math.Pow(GetY(JointNo1) - GetY(JointNo2), 2) +
                                Math.Pow(GetZ(JointNo1) - GetZ(JointNo2), 2));
            }

            JointNo1 = GetShellJointNo(i, pointNumber);
            JointNo2 = GetShellJointNo(i, 1);

            XT[pointNumber] = GetX(JointNo1);
            YT[pointNumber] = GetY(JointNo1);
            ZT[pointNumber] = GetZ(JointNo1);

            XT[pointNumber + 1] = GetX(JointNo2);
            YT[pointNumber + 1] = GetY(JointNo2);
            ZT[pointNumber + 1] = GetZ(JointNo2);

            X1 += GetX(JointNo1);
            Y1 += GetY(JointNo1);
            Z1 += GetZ(JointNo1);

            X1 = X1 / pointNumber;
            Y1 = Y1 / pointNumber;
            Z1 = Z1 / pointNumber;

            sumXs += GetX(JointNo1) * GetY(JointNo2);
            sumXl += GetY(JointNo1) * GetX(JointNo2);
            sumYs += GetX(JointNo1) * GetZ(JointNo2);
            sumYl += GetZ(JointNo1) * GetX(JointNo2);
            sumZs += GetY(JointNo1) * GetZ(JointNo2);
            sumZl += GetZ(JointNo1) * GetY(JointNo2);

            // Half the length of that vector is the area of a planar polygon in any orientation.
            // For example, triangle (0,0,0),(4,0,0),(0,3,0) gives an XY difference of 12 and 0 for
            // the others, so area 6, with perimeter 3+4+5 = 12.
            double totA = 0.5 * Math.Sqrt(Math.Pow(sumXs - sumXl, 2) +
                                          Math.Pow(sumYs - sumYl, 2) +
                                          Math.Pow(sumZs - sumZl, 2));

            A2 += Math.Sqrt(Math.Pow(GetX(JointNo1) - GetX(JointNo2), 2) +
                            Math.Pow(GetY(JointNo1) - GetY(JointNo2), 2) +
                            Math.Pow(GetZ(JointNo1) - GetZ(JointNo2), 2));

            for (int j = 1; j <= pointNumber; j++)
            {

                // The centroid moments use only X and Y but are divided by the 3D area totA; the Y
                // moment carries the opposite sign by construction.
                Z01 += SX * (XT[j] + XT[j + 1]) * (XT[j] * YT[j + 1] - YT[j] * XT[j + 1]);
                Z02 += SX * (YT[j] + YT[j + 1]) * (YT[j] * XT[j + 1] - XT[j] * YT[j + 1]);

            }
            Z01 = Z01 / totA;
            Z02 = Z02 / totA;

            if (X1 != 0)
                IS1 = (int)(X1 / Math.Abs(X1));
            if (Y1 != 0)
                IS2 = (int)(Y1 / Math.Abs(Y1));

            if (Z01 != 0)
                ISA1 = (int)(Z01 / Math.Abs(Z01));
            if (Z02 != 0)
                ISA2 = (int)(Z02 / Math.Abs(Z02));

            // Same sign correction as in the split: a centroid coordinate whose sign disagrees
            // with the corner mean's is negated.
            if (ISA1 != IS1)
                Z01 = Z01 * (ISA1 / IS1);
            if (ISA2 != IS2)
                Z02 = Z02 * (ISA2 / IS2);

            SetShellPerimeter(i, A2);
            SetShellArea(i, totA);
            // Type 2 shells take the corner mean as center. Every other type takes the XY centroid
            // with the first corner's Z.
            if (GetShellType(i) != 2)
            {
                SetShellCenterX(i, Z01);
                SetShellCenterY(i, Z02);
                SetShellCenterZ(i, ZT[1]);
            }
            else
            {
                SetShellCenterX(i, X1);
                SetShellCenterY(i, Y1);
                SetShellCenterZ(i, Z1);
            }

            // Snaps a center coordinate to 3 decimals only when rounding to 3 and to 9 decimals
            // agree. This clears float noise, so 1.0000000001 becomes 1.0, while 2.5004 is kept as
            // it is.
            if (Math.Round(GetShellCenterX(i), 3) == Math.Round(GetShellCenterX(i), 9))
            {
                SetShellCenterX(i, Math.Round(GetShellCenterX(i), 3));
            }

            if (Math.Round(GetShellCenterY(i), 3) == Math.Round(GetShellCenterY(i), 9))
            {
                SetShellCenterY(i, Math.Round(GetShellCenterY(i), 3));
            }

            if (Math.Round(GetShellCenterZ(i), 3) == Math.Round(GetShellCenterZ(i), 9))
            {
                SetShellCenterZ(i, Math.Round(GetShellCenterZ(i), 3));
            }
            // Local axes are recomputed after the new values are stored, and the commit comes
            // last.
            CalculateLocalAxesShell(i);
            MIBEZO.Core.Model.StructuralModelMutationService.CommitShell(i);

        }



    }
}
