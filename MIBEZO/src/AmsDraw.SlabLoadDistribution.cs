/*
 * Distributes slab loads onto the beams that carry them, in one static pass over every shell of
 * the model. All frame loads are cleared and committed first. Each eligible slab is then bracketed
 * by SlabLoadTransferEngine.BeginShell and EndShell. Two-way slabs either go to the engine's
 * centroid-strip routine, or are cut into tributary regions by corner bisectors and joining lines
 * whose segments are projected onto matching beams, with unclaimed edges sent to their end joints.
 * One-way slabs project the slab depth along their span direction onto each matching beam. The
 * geometry helpers hand back results through shared fields (INTERSECTION, Xdouble, Ydouble,
 * Distance), so each value must be read right after the call that sets it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using NModel = MIBEZO.Core.Model;
using MIBEZO.Classes;
using MIBEZO.Core.Model;
using System.Data;
using System.Linq;
using System.Windows.Forms.DataVisualization.Charting;
using CsvHelper;
using CsvHelper.Configuration;
using Tao.OpenGl;
using ETABSv1;

namespace MIBEZO
    {
    public partial class AmsDraw
    {

        /// <summary>
        /// Works in three stages. First, frame loads are cleared and committed. Next,
        /// shell-by-shell distribution runs between BeginShell and EndShell. Last, FinalizeReport
        /// runs, loads are committed again and the main form's ID values are refreshed. A shell
        /// whose OneWay flag is neither 0 nor 1 still gets a BeginShell/EndShell pair but receives
        /// no loads.
        /// </summary>
        public static void DivideSlabsForLoads()
        {
            // Tolerance in model units for treating two points as the same in every coincidence
            // test of tributary points below; for example, points 0.0004 apart count as equal,
            // while points 0.002 apart do not.
            double Error = 1E-3;
            // Fetched up front but used only at the very end, to refresh the form's ID values
            // after the loads are committed.
            MainForm v_form = MainForm.TryGetMainForm();
            // Starts a fresh report before any shell is begun.
            SlabLoadTransferEngine.ResetReport();
            // Clear the existing loads of every frame.
            for (int F = 1; F <= StructuralModelAnalysisBridge.GetFrameCount(); F++)
                DeleteAllLoadsFromFrame1(F);
            // Stores the cleared state before distribution starts; the new loads are committed
            // again after the report is finalized.
            CommitAllFrameLoadsToStore();

            // Process Area Shells
            for (int i = 1; i <= StructuralModelAnalysisBridge.GetShellCount(); i++)
            {
                // Only shells whose legacy type is 1 take part; any other type is skipped without
                // a BeginShell/EndShell pair.
                if (LegacyShellTypeForLoadTransfer(i) != 1)
                    continue;

                // Area section metadata comes from the slab store.
                int shellSectionNo = LegacyShellSectionForLoadTransfer(i);
                StructuralSlab AM_Slab = null;
                // A failed lookup or a null slab skips the shell, so shells without slab metadata
                // never reach BeginShell.
                if (!SlabStoreAccess.TryGetSlab(shellSectionNo, out AM_Slab) || AM_Slab == null)
                {
                    continue;
                }
                // Only slabs whose MType is 3 are distributed here.
                if ((AM_Slab.MType != 3))
                {
                    continue;
                }

                // Openings are left out before BeginShell, so they open no report entry.
                if (SlabLoadTransferEngine.IsOpeningShell(i))
                    continue;

                // Every path from here must reach EndShell. The centroid-strip branch calls it
                // itself before continue, and all other paths fall through to the shared call at
                // the end of the loop body.
                SlabLoadTransferEngine.BeginShell(i);

                // Two-way slabs use perimeter/corner tributary logic; one-way slabs use strips.
                if (AM_Slab.OneWay == 0)
                {
                    // TransferSlabMethod 1 hands the whole two-way slab to the engine. Because
                    // continue skips the shared EndShell, EndShell is called here instead.
                    if (Myglobals.TransferSlabMethod == 1)
                    {
                        SlabLoadTransferEngine.ApplyTwoWayCentroidStripsStore(i);
                        SlabLoadTransferEngine.EndShell();
                        continue;
                    }

                    // Get Shell Polygon Data
                    int Shell_N = LegacyShellPointCountForLoadTransfer(i);
                    int JointSlabNo = LegacyShellJointForLoadTransfer(i,1);
                    // The Z of the first corner is the floor level; later only beams whose first
                    // joint lies within 1e-3 of it are tried against this slab.
                    double floorZ = StructuralModelAnalysisBridge.GetZ(JointSlabNo);

                    // Data lists for computing Load Area Polygons
                    List<int> Linesnag = new List<int>() { 0 };
                    // These lists are 1-based: index 0 holds a dummy 0, so list index j matches
                    // vertex j. tempX/tempY receive the slab corners, and Linesnag records
                    // vertices whose bisector met neither neighbour's bisector.
                    List<double> tempX = new List<double>() { 0 }, tempY = new List<double>() { 0 };
                    // t_px/t_py hold the start and t_px2/t_py2 the end of each tributary segment
                    // at the same index; all four grow together.
                    List<double> t_px = new List<double>() { 0 }, t_py = new List<double>() { 0 };
                    List<double> t_px2 = new List<double>() { 0 }, t_py2 = new List<double>() { 0 };
                    // Collects the distinct inner end points that the joining passes later
                    // connect.
                    List<double> last_t_px2 = new List<double>() { 0 }, last_t_py2 = new List<double>() { 0 };

                    // Endpoints of each vertex's bisector segment, indexed by vertex number; index
                    // 0 is unused.
                    double[] DX1 = new double[Shell_N + 1];
                    double[] DY1 = new double[Shell_N + 1];
                    double[] DX2 = new double[Shell_N + 1];
                    double[] DY2 = new double[Shell_N + 1];

                    for (int j = 1; j <= Shell_N; j++)
                    {
                        int JointSlabNo1 = LegacyShellJointForLoadTransfer(i,j);
                        int JointSlabNo2 = LegacyShellJointForLoadTransfer(i,j + 1);
                        int JointSlabNo3 = LegacyShellJointForLoadTransfer(i,j - 1);
                        // Neighbours wrap around: the previous vertex of vertex 1 is vertex
                        // Shell_N, and the next vertex of vertex Shell_N is vertex 1.
                        if (j == 1) JointSlabNo3 = LegacyShellJointForLoadTransfer(i,Shell_N);
                        if (j == Shell_N) JointSlabNo2 = LegacyShellJointForLoadTransfer(i,1);

                        double X1 = StructuralModelAnalysisBridge.GetX(JointSlabNo1);
                        double Y1 = StructuralModelAnalysisBridge.GetY(JointSlabNo1);
                        double X2 = StructuralModelAnalysisBridge.GetX(JointSlabNo2);
                        double Y2 = StructuralModelAnalysisBridge.GetY(JointSlabNo2);
                        double X3 = StructuralModelAnalysisBridge.GetX(JointSlabNo3);
                        double Y3 = StructuralModelAnalysisBridge.GetY(JointSlabNo3);

                        // Corner j is stored at tempX[j]/tempY[j]. The list is complete only after
                        // this loop, and the in-slab tests in the next loop rely on it.
                        tempX.Add(X1); tempY.Add(Y1);

                        // Measure angle from current point to two adjoining points 
                        double ag1 = Math.Atan2(Y2 - Y1, X2 - X1);
                        // Both angles are normalised to [0, 2π), so the mean below is taken on one
                        // range.
                        if (ag1 < 0)
                            ag1 = 2 * Math.PI + ag1;
                        double ag2 = Math.Atan2(Y3 - Y1, X3 - X1);
                        if (ag2 < 0)
                            ag2 = 2 * Math.PI + ag2;
                        // The mean of the two edge angles gives the corner's bisector line. For
                        // example, a corner at (0,0) with next point (1,0) and previous point
                        // (0,1) gives ag1 = 0, ag2 = π/2 and agov2 = π/4. If the mean points out
                        // of the slab instead of into it, the same line results, because the
                        // segment is drawn both ways from the corner.
                        double agov2 = (ag2 - ag1) / 2 + ag1;

                        // Generate ray for each vertex
                        double xaxis, yaxis;
                        // This is the length of rays.
                        xaxis = 100;
                        yaxis = 100;
                        // The bisector segment runs 100 units on each side of the corner.
                        // Continuing the example, DX1/DY1 = (70.71, 70.71) and DX2/DY2 = (-70.71,
                        // -70.71).
                        DX1[j] = X1 + xaxis * Math.Cos(agov2);
                        DY1[j] = Y1 + yaxis * Math.Sin(agov2);
                        DX2[j] = X1 - xaxis * Math.Cos(agov2);
                        DY2[j] = Y1 - yaxis * Math.Sin(agov2);
                    }

                    // Check intersection of each vertex ray with the rays of its two neighbours
                    for (int j = 1; j <= Shell_N; j++)
                    {
                        // D1 and D1_last hold the distances from the corner to its meeting points
                        // with the next and previous bisector; the default of 1000 loses any
                        // comparison with a real hit. cond becomes 1 once any in-slab meeting
                        // point is found.
                        double D1 = 1000, D1_last = 1000, t_px_1 = 0, t_py_1 = 0;
                        double t_px_2 = 0, t_py_2 = 0;
                        double t_px_1_las = 0, t_py_1_las = 0;
                        int cond = 0;
                        // The three branches handle middle, last and first vertices so that
                        // neighbour indices wrap; their bodies are otherwise the same.
                        if (j != Shell_N && j != 1)
                        {
                            // Meeting with the next vertex's bisector: the point is kept only if
                            // the helper reports a crossing and the point then passes the in-slab
                            // test, which reuses the same INTERSECTION flag.
                            TwoLinesIntersection2DTrim(0, DX1[j], DY1[j], DX2[j], DY2[j], DX1[j + 1], DY1[j + 1], DX2[j + 1], DY2[j + 1]);
                            if (INTERSECTION == 1)
                            {
                                CheckIfPointInAria2D(Xdouble, Ydouble, Shell_N, tempX, tempY, 1);
                                if (INTERSECTION == 1)
                                {
                                    D1 = Length2D(tempX[j], tempY[j], Xdouble, Ydouble);
                                    t_px_1 = Xdouble; t_py_1 = Ydouble;
                                    cond = 1;
                                }
                            }

                            // Meeting with the previous vertex's bisector, tested the same way.
                            TwoLinesIntersection2DTrim(0, DX1[j], DY1[j], DX2[j], DY2[j], DX1[j - 1], DY1[j - 1], DX2[j - 1], DY2[j - 1]);
                            if (INTERSECTION == 1)
                            {
                                CheckIfPointInAria2D(Xdouble, Ydouble, Shell_N, tempX, tempY, 1);
                                if (INTERSECTION == 1)
                                {
                                    D1_last = Length2D(tempX[j], tempY[j], Xdouble, Ydouble);
                                    t_px_1_las = Xdouble; t_py_1_las = Ydouble;
                                    cond = 1;
                                }
                            }
                        }
                        if (j == Shell_N)
                        {
                            // For the last vertex, the next neighbour is vertex 1.
                            TwoLinesIntersection2DTrim(0, DX1[j], DY1[j], DX2[j], DY2[j], DX1[1], DY1[1], DX2[1], DY2[1]);
                            if (INTERSECTION == 1)
                            {
                                CheckIfPointInAria2D(Xdouble, Ydouble, Shell_N, tempX, tempY, 1);
                                if (INTERSECTION == 1)
                                {
                                    D1 = Length2D(tempX[j], tempY[j], Xdouble, Ydouble);
                                    t_px_1 = Xdouble; t_py_1 = Ydouble;
                                    cond = 1;
                                }
                            }

                            TwoLinesIntersection2DTrim(0, DX1[j], DY1[j], DX2[j], DY2[j], DX1[j - 1], DY1[j - 1], DX2[j - 1], DY2[j - 1]);
                            if (INTERSECTION == 1)
                            {
                                CheckIfPointInAria2D(Xdouble, Ydouble, Shell_N, tempX, tempY, 1);
                                if (INTERSECTION == 1)
                                {
                                    D1_last = Length2D(tempX[j], tempY[j], Xdouble, Ydouble);
                                    t_px_1_las = Xdouble; t_py_1_las = Ydouble;
                                    cond = 1;
                                }
                            }
                        }
                        if (j == 1)
                        {
                            // For the first vertex, the previous neighbour is vertex Shell_N,
                            // handled in the second test below.
                            TwoLinesIntersection2DTrim(0, DX1[j], DY1[j], DX2[j], DY2[j], DX1[j + 1], DY1[j + 1], DX2[j + 1], DY2[j + 1]);
                            if (INTERSECTION == 1)
                            {
                                CheckIfPointInAria2D(Xdouble, Ydouble, Shell_N, tempX, tempY, 1);
                                if (INTERSECTION == 1)
                                {
                                    D1 = Length2D(tempX[j], tempY[j], Xdouble, Ydouble);
                                    t_px_1 = Xdouble; t_py_1 = Ydouble;
                                    cond = 1;
                                }
                            }

                            TwoLinesIntersection2DTrim(0, DX1[j], DY1[j], DX2[j], DY2[j], DX1[Shell_N], DY1[Shell_N], DX2[Shell_N], DY2[Shell_N]);
                            if (INTERSECTION == 1)
                            {
                                CheckIfPointInAria2D(Xdouble, Ydouble, Shell_N, tempX, tempY, 1);
                                if (INTERSECTION == 1)
                                {
                                    D1_last = Length2D(tempX[j], tempY[j], Xdouble, Ydouble);
                                    t_px_1_las = Xdouble; t_py_1_las = Ydouble;
                                    cond = 1;
                                }
                            }
                        }

                        if (cond == 1)
                        {
                            double t_px_ = 0, t_py_ = 0;
                            // The nearer meeting point wins, and on equal distances the previous
                            // neighbour's point is taken. For example, hits at 2.0 (next) and 3.5
                            // (previous) pick the next one.
                            if (D1 < D1_last) { t_px_ = t_px_1; t_py_ = t_py_1; }
                            else { t_px_ = t_px_1_las; t_py_ = t_py_1_las; }
                            // A meeting point within Error of the corner in both coordinates would
                            // give a zero-length segment, so it is dropped; that vertex then
                            // neither starts a segment nor enters Linesnag.
                            if (Math.Abs(tempX[j] - t_px_) > Error || Math.Abs(tempY[j] - t_py_) > Error)
                            {
                                t_px.Add(tempX[j]);
                                t_py.Add(tempY[j]);
                                t_px2.Add(t_px_);
                                t_py2.Add(t_py_);
                            }
                        }
                        else
                        {
                            // This corner's bisector met neither neighbour's bisector inside the
                            // slab, so it is joined later to the finished segments.
                            Linesnag.Add(j);
                        }
                    }

                    // Each segment is trimmed where it crosses any later segment: both end points
                    // move to the crossing, so bisectors that cross share one point. The tests for
                    // segment j all use its end point as it was before this inner loop, while
                    // later segments arrive with ends already moved by earlier passes. A segment
                    // crossed several times keeps the last crossing found in index order.
                    for (int j = 1; j < t_px.Count; j++)
                    {
                        double _t_px = t_px[j], _t_py = t_py[j];
                        double _t_px2 = t_px2[j], _t_py2 = t_py2[j];
                        for (int ju = j; ju < t_px.Count; ju++)
                        {
                            if (ju != j)
                            {
                                double __t_px = t_px[ju], __t_py = t_py[ju];
                                double __t_px2 = t_px2[ju], __t_py2 = t_py2[ju];
                                TwoLinesIntersection2DTrim(0, _t_px, _t_py, _t_px2, _t_py2, __t_px, __t_py, __t_px2, __t_py2);
                                if (INTERSECTION == 1)
                                {
                                    t_px2[j] = Xdouble; t_py2[j] = Ydouble;
                                    t_px2[ju] = Xdouble; t_py2[ju] = Ydouble;
                                }
                            }
                        }
                        // Re-reads the possibly moved end point and records it unless an equal
                        // point, within Error in both coordinates, is already listed.
                        _t_px2 = t_px2[j]; _t_py2 = t_py2[j];
                        int cond = 0;
                        for (int j4 = 1; j4 < last_t_px2.Count; j4++)
                        {
                            if (Math.Abs(last_t_px2[j4] - _t_px2) <= Error && Math.Abs(last_t_py2[j4] - _t_py2) <= Error)
                            {
                                cond = 1;
                                break;
                            }
                        }
                        if (cond == 0)
                        {
                            last_t_px2.Add(_t_px2);
                            last_t_py2.Add(_t_py2);
                        }
                    }

                    // ace lists indices 0 to count_last-1, including the dummy 0. Sorting them by
                    // Y makes the first joining pass visit inner points from lowest to highest Y,
                    // and index 0 is skipped wherever it lands.
                    int count_last = last_t_px2.Count;
                    int[] ace = new int[count_last];
                    for (int i1 = 0; i1 < count_last; i1++)
                        ace[i1] = i1;
                    var j21 = ace.OrderBy(x => last_t_py2[x]).ToList();
                    // For each inner point, the nearest other inner point that can be joined
                    // without conflict is found, and that joining segment is added.
                    for (int i1 = 0; i1 < count_last; i1++)
                    {
                        int ind1 = j21[i1];
                        if (ind1 == 0) continue;
                        double _t_px = last_t_px2[ind1], _t_py = last_t_py2[ind1];
                        // The value 10000 caps how far apart two joined points may be. cond holds
                        // the chosen partner's index in last_t_px2, and 0 means none, since index
                        // 0 is never a partner.
                        double min_d = 10000;
                        double[] t_px_t = new double[100];
                        double[] t_py_t = new double[100];
                        int cond = 0;
                        for (int i2 = 0; i2 < count_last; i2++)
                        {
                            int ind2 = j21[i2];
                            if (ind2 == 0) continue;
                            if (ind1 == ind2) continue;
                            double _t_px2 = last_t_px2[ind2], _t_py2 = last_t_py2[ind2];
                            for (int i3 = 1; i3 < t_px.Count; i3++)
                            {
                                // A candidate joining line is rejected as soon as the helper
                                // reports a crossing with any existing segment.
                                TwoLinesIntersection2DTrim(3, _t_px, _t_py, _t_px2, _t_py2, t_px[i3], t_py[i3], t_px2[i3], t_py2[i3]);
                                if (INTERSECTION == 1) goto L3;
                            }
                            // check if new line cross a vertex or line
                            for (int i3 = 1; i3 <= Shell_N; i3++)
                            {
                                // Slab edges are formed from consecutive corners, and the last
                                // edge closes back to corner 1.
                                if (i3 != Shell_N)
                                    TwoLinesIntersection2DTrim(3, _t_px, _t_py, _t_px2, _t_py2, tempX[i3], tempY[i3], tempX[i3 + 1], tempY[i3 + 1]);
                                else
                                    TwoLinesIntersection2DTrim(3, _t_px, _t_py, _t_px2, _t_py2, tempX[i3], tempY[i3], tempX[1], tempY[1]);
                                if (INTERSECTION == 1) goto L3;
                            }
                            // Duplicate checks run only for a candidate nearer than the best so
                            // far, which keeps the inner loops off farther points.
                            double d1 = Length2D(_t_px, _t_py, _t_px2, _t_py2);
                            if (d1 < min_d)
                            {
                                for (int i3 = 1; i3 < t_px.Count; i3++)
                                {
                                    // Rejects a candidate that already exists as a segment, stored
                                    // in either direction.
                                    if (Math.Abs(_t_px - t_px[i3]) <= Error && Math.Abs(_t_py - t_py[i3]) <= Error && Math.Abs(_t_px2 - t_px2[i3]) <= Error && Math.Abs(_t_py2 - t_py2[i3]) <= Error)
                                        goto L3;
                                    if (Math.Abs(_t_px2 - t_px[i3]) <= Error && Math.Abs(_t_py2 - t_py[i3]) <= Error && Math.Abs(_t_px - t_px2[i3]) <= Error && Math.Abs(_t_py - t_py2[i3]) <= Error)
                                        goto L3;
                                }
                                // Rejects a candidate when two existing segments already link its
                                // two ends through a shared middle point, whichever way each
                                // segment is stored, so no third side of such a triangle is added.
                                for (int i3 = 1; i3 < t_px.Count; i3++)
                                {
                                    double _t_px3 = t_px[i3], _t_py3 = t_py[i3];
                                    double _t_px4 = t_px2[i3], _t_py4 = t_py2[i3];
                                    if (Math.Abs(_t_px - _t_px3) <= Error && Math.Abs(_t_py - _t_py3) <= Error)
                                    {
                                        for (int i6 = 1; i6 < t_px.Count; i6++)
                                        {
                                            double _t_px5 = t_px[i6], _t_py5 = t_py[i6];
                                            double _t_px6 = t_px2[i6], _t_py6 = t_py2[i6];
                                            if (Math.Abs(_t_px4 - _t_px5) <= Error && Math.Abs(_t_py4 - _t_py5) <= Error && Math.Abs(_t_px6 - _t_px2) <= Error && Math.Abs(_t_py6 - _t_py2) <= Error)
                                                goto L3;
                                            if (Math.Abs(_t_px4 - _t_px6) <= Error && Math.Abs(_t_py4 - _t_py6) <= Error && Math.Abs(_t_px5 - _t_px2) <= Error && Math.Abs(_t_py5 - _t_py2) <= Error)
                                                goto L3;
                                        }
                                    }
                                    if (Math.Abs(_t_px - _t_px4) <= Error && Math.Abs(_t_py - _t_py4) <= Error)
                                    {
                                        for (int i6 = 1; i6 < t_px.Count; i6++)
                                        {
                                            double _t_px5 = t_px[i6], _t_py5 = t_py[i6];
                                            double _t_px6 = t_px2[i6], _t_py6 = t_py2[i6];
                                            if (Math.Abs(_t_px3 - _t_px5) <= Error && Math.Abs(_t_py3 - _t_py5) <= Error && Math.Abs(_t_px6 - _t_px2) <= Error && Math.Abs(_t_py6 - _t_py2) <= Error)
                                                goto L3;
                                            if (Math.Abs(_t_px3 - _t_px6) <= Error && Math.Abs(_t_py3 - _t_py6) <= Error && Math.Abs(_t_px5 - _t_px2) <= Error && Math.Abs(_t_py5 - _t_py2) <= Error)
                                                goto L3;
                                        }
                                    }
                                }
                                // The candidate passed every check, so it becomes the best partner
                                // so far.
                                min_d = d1;
                                cond = ind2;
                            }
                        // Every rejection jumps here and moves on to the next candidate without
                        // touching min_d or cond.
                        L3:;
                        }
                        // The new segment is appended at once, so it already blocks crossings and
                        // duplicates for the points visited after it.
                        if (cond != 0)
                        {
                            double t_px_t1 = last_t_px2[cond], t_py_t1 = last_t_py2[cond];
                            t_px.Add(_t_px); t_py.Add(_t_py);
                            t_px2.Add(t_px_t1); t_py2.Add(t_py_t1);
                        }
                    }

                    // A second joining pass, identical except that points are visited in order of
                    // X; its checks run against the segment list as the first pass left it.
                    j21 = ace.OrderBy(x => last_t_px2[x]).ToList();
                    for (int i1 = 0; i1 < count_last; i1++)
                    {
                        int ind1 = j21[i1];
                        if (ind1 == 0) continue;
                        double _t_px = last_t_px2[ind1], _t_py = last_t_py2[ind1];
                        double min_d = 10000;
                        double[] t_px_t = new double[100];
                        double[] t_py_t = new double[100];
                        int cond = 0;
                        for (int i2 = 0; i2 < count_last; i2++)
                        {
                            int ind2 = j21[i2];
                            if (ind2 == 0) continue;
                            if (ind1 == ind2) continue;
                            double _t_px2 = last_t_px2[ind2], _t_py2 = last_t_py2[ind2];
                            for (int i3 = 1; i3 < t_px.Count; i3++)
                            {
                                TwoLinesIntersection2DTrim(3, _t_px, _t_py, _t_px2, _t_py2, t_px[i3], t_py[i3], t_px2[i3], t_py2[i3]);
                                // Same crossing test against existing segments as in the first
                                // pass.
                                if (INTERSECTION == 1) goto L5;
                            }
                            for (int i3 = 1; i3 <= Shell_N; i3++)
                            {
                                if (i3 != Shell_N)
                                    TwoLinesIntersection2DTrim(3, _t_px, _t_py, _t_px2, _t_py2, tempX[i3], tempY[i3], tempX[i3 + 1], tempY[i3 + 1]);
                                else
                                    TwoLinesIntersection2DTrim(3, _t_px, _t_py, _t_px2, _t_py2, tempX[i3], tempY[i3], tempX[1], tempY[1]);
                                // Same crossing test against the slab edges.
                                if (INTERSECTION == 1) goto L5;
                            }
                            double d1 = Length2D(_t_px, _t_py, _t_px2, _t_py2);
                            if (d1 < min_d)
                            {
                                for (int i3 = 1; i3 < t_px.Count; i3++)
                                {
                                    if (Math.Abs(_t_px - t_px[i3]) <= Error && Math.Abs(_t_py - t_py[i3]) <= Error && Math.Abs(_t_px2 - t_px2[i3]) <= Error && Math.Abs(_t_py2 - t_py2[i3]) <= Error)
                                        goto L5;
                                    if (Math.Abs(_t_px2 - t_px[i3]) <= Error && Math.Abs(_t_py2 - t_py[i3]) <= Error && Math.Abs(_t_px - t_px2[i3]) <= Error && Math.Abs(_t_py - t_py2[i3]) <= Error)
                                        goto L5;
                                }
                                for (int i3 = 1; i3 < t_px.Count; i3++)
                                {
                                    double _t_px3 = t_px[i3], _t_py3 = t_py[i3];
                                    double _t_px4 = t_px2[i3], _t_py4 = t_py2[i3];
                                    if (Math.Abs(_t_px - _t_px3) <= Error && Math.Abs(_t_py - _t_py3) <= Error)
                                    {
                                        for (int i6 = 1; i6 < t_px.Count; i6++)
                                        {
                                            double _t_px5 = t_px[i6], _t_py5 = t_py[i6];
                                            double _t_px6 = t_px2[i6], _t_py6 = t_py2[i6];
                                            if (Math.Abs(_t_px4 - _t_px5) <= Error && Math.Abs(_t_py4 - _t_py5) <= Error && Math.Abs(_t_px6 - _t_px2) <= Error && Math.Abs(_t_py6 - _t_py2) <= Error)
                                                goto L5;
                                            if (Math.Abs(_t_px4 - _t_px6) <= Error && Math.Abs(_t_py4 - _t_py6) <= Error && Math.Abs(_t_px5 - _t_px2) <= Error && Math.Abs(_t_py5 - _t_py2) <= Error)
                                                goto L5;
                                        }
                                    }
                                    if (Math.Abs(_t_px - _t_px4) <= Error && Math.Abs(_t_py - _t_py4) <= Error)
                                    {
                                        for (int i6 = 1; i6 < t_px.Count; i6++)
                                        {
                                            double _t_px5 = t_px[i6], _t_py5 = t_py[i6];
                                            double _t_px6 = t_px2[i6], _t_py6 = t_py2[i6];
                                            if (Math.Abs(_t_px3 - _t_px5) <= Error && Math.Abs(_t_py3 - _t_py5) <= Error && Math.Abs(_t_px6 - _t_px2) <= Error && Math.Abs(_t_py6 - _t_py2) <= Error)
                                                goto L5;
                                            if (Math.Abs(_t_px3 - _t_px6) <= Error && Math.Abs(_t_py3 - _t_py6) <= Error && Math.Abs(_t_px5 - _t_px2) <= Error && Math.Abs(_t_py5 - _t_py2) <= Error)
                                                goto L5;
                                        }
                                    }
                                }
                                min_d = d1;
                                cond = ind2;
                            }
                        L5:;
                        }
                        // As in the first pass, the best joining segment is appended immediately.
                        if (cond != 0)
                        {
                            double t_px_t1 = last_t_px2[cond], t_py_t1 = last_t_py2[cond];
                            t_px.Add(_t_px); t_py.Add(_t_py);
                            t_px2.Add(t_px_t1); t_py2.Add(t_py_t1);
                        }
                    }
                    // Check all Lines
                    for (int j = 1; j < Linesnag.Count; j++)
                    {
                        // For each corner whose bisector met no neighbouring bisector, this finds
                        // the in-slab point nearest the corner where its bisector segment crosses
                        // an existing segment.
                        int _Linesnag = Linesnag[j];
                        double X1 = DX1[_Linesnag], Y1 = DY1[_Linesnag];
                        double X2 = DX2[_Linesnag], Y2 = DY2[_Linesnag];
                        double min_d = 10000, _t_px = 0, _t_py = 0;
                        int cond = 0;
                        for (int i1 = 1; i1 < t_px.Count; i1++)
                        {
                            // Segments appended by earlier corners in this loop are also
                            // candidates, because t_px.Count is re-read on every pass.
                            TwoLinesIntersection2DTrim(0, X1, Y1, X2, Y2, t_px[i1], t_py[i1], t_px2[i1], t_py2[i1]);
                            if (INTERSECTION == 1)
                            {
                                CheckIfPointInAria2D(Xdouble, Ydouble, Shell_N, tempX, tempY, 1);
                                if (INTERSECTION == 1)
                                {
                                    double d1 = Length2D(tempX[_Linesnag], tempY[_Linesnag], Xdouble, Ydouble);
                                    if (d1 < min_d)
                                    {
                                        min_d = d1;
                                        cond = i1;
                                        _t_px = Xdouble; _t_py = Ydouble;
                                    }
                                }
                            }
                        }
                        // If min_d is still 10000 there was no hit, and the corner gets no
                        // segment.
                        if (min_d != 10000)
                        {
                            X1 = t_px[cond]; Y1 = t_py[cond];
                            X2 = t_px2[cond]; Y2 = t_py2[cond];
                            // The hit segment is split at the hit point: its end moves to the hit,
                            // a new segment continues from the hit to the old end, and a third
                            // segment joins the corner to the hit. For example, a corner at (0,0)
                            // hitting segment (1,-1)–(1,3) at (1,0) yields (1,-1)–(1,0),
                            // (1,0)–(1,3) and (0,0)–(1,0).
                            t_px2[cond] = _t_px;
                            t_py2[cond] = _t_py;
                            t_px.Add(_t_px);
                            t_py.Add(_t_py);
                            t_px2.Add(X2);
                            t_py2.Add(Y2);
                            X1 = tempX[_Linesnag]; Y1 = tempY[_Linesnag];
                            X2 = _t_px; Y2 = _t_py;
                            t_px.Add(X1);
                            t_py.Add(Y1);
                            t_px2.Add(X2);
                            t_py2.Add(Y2);
                        }
                    }

                    // NN is the number of tributary segments, because the lists hold a dummy at
                    // index 0.
                    int NN = t_px.Count - 1;

                    // Get all frame splits for loads
                    tempX.Add(tempX[1]);
                    // Appending corner 1 again closes the polygon, so tempX[Shell_N + 1] equals
                    // tempX[1] when the list is passed to TryMatchBeamToClosedPolygon.
                    tempY.Add(tempY[1]);

                    // acef[k] becomes 1 when some beam is matched to slab edge k; edges left at 0
                    // are the free edges handled after the beam loop.
                    int[] acef = new int[Shell_N + 1];
                    for (int Ff = 1; Ff <= StructuralModelAnalysisBridge.GetFrameCount(); Ff++)
                    {
                        if (!StructuralModelAnalysisBridge.TryGetFrame(Ff, out StructuralFrameElement _sf)) continue;
                        int FirstPointSlabNo = StructuralModelAnalysisBridge.GetFrameFirstJoint(Ff);
                        // Only existing frames of type 1 with a valid first joint on this slab's
                        // floor level, within 1e-3, are tried.
                        if (StructuralModelAnalysisBridge.GetFrameType(Ff) != 1 || FirstPointSlabNo <= 0 || Math.Abs(StructuralModelAnalysisBridge.GetZ(FirstPointSlabNo) - floorZ) > 1e-3)
                            continue;

                        int SecondPointSlabNo = StructuralModelAnalysisBridge.GetFrameSecondJoint(Ff);
                        double X1 = StructuralModelAnalysisBridge.GetX(FirstPointSlabNo);
                        double Y1 = StructuralModelAnalysisBridge.GetY(FirstPointSlabNo);
                        double X2 = StructuralModelAnalysisBridge.GetX(SecondPointSlabNo);
                        double Y2 = StructuralModelAnalysisBridge.GetY(SecondPointSlabNo);

                        int cond2 = 0, jStart = 0;
                        double FLenScanTol = SlabLoadTransferEngine.ResolveFrameLateralTol(Ff);
                        // A match yields the edge jStart and a claim fraction, and the claim is
                        // registered with the engine before any load is inserted for the beam.
                        if (SlabLoadTransferEngine.TryMatchBeamToClosedPolygon(X1, Y1, X2, Y2, tempX, tempY, Shell_N, FLenScanTol, out jStart, out double claimFraction))
                        {
                            cond2 = 1;
                            SlabLoadTransferEngine.RegisterBeamClaim(Ff, i, jStart, claimFraction);
                        }

                        if (cond2 == 0) continue;
                        // A match with jStart 0 still lets the beam receive loads but marks no
                        // edge as claimed.
                        if (jStart > 0) acef[jStart] = 1;

                        // Beam length, falling back to the chord length.
                        double FLen = StructuralModelAnalysisBridge.GetFrameLength(Ff);
                        // A stored length that is not positive falls back to the plan chord
                        // between the two joints.
                        if (FLen <= 0 && SecondPointSlabNo > 0)
                            FLen = Length2D(X1, Y1, X2, Y2);

                        // Each tributary segment is tested against this beam. Both of its end
                        // points must project within the beam's extent, and the line from its
                        // midpoint to the beam must not cross another segment.
                        for (int jj2 = 1; jj2 <= NN; jj2++)
                        {
                            int cond3 = 0, cond4 = 0;
                            double t_pdx = t_px[jj2], t_pdy = t_py[jj2];
                            double t_pex = t_px2[jj2], t_pey = t_py2[jj2];
                            // Foot of the perpendicular from the segment start to the beam line,
                            // plus its distance; both are copied before the next call overwrites
                            // the shared fields.
                            DistanceFromPointToLine2d(t_pdx, t_pdy, X1, Y1, X2, Y2);
                            double xIntersect = Xdouble, yIntersect = Ydouble, DDDD = Distance;

                            // cond3 becomes 1 when the foot falls outside the beam's bounding box.
                            // The comparison is done at 3 decimals, so a point on the box edge is
                            // not lost to rounding noise; for example, with beam (0,0)–(4,0), a
                            // foot at (4.0004, 0) rounds to 4.000 and stays inside.
                            if (Math.Round(xIntersect, 3) < Math.Round(X1, 3) && Math.Round(xIntersect, 3) < Math.Round(X2, 3) ||
                                Math.Round(yIntersect, 3) < Math.Round(Y1, 3) && Math.Round(yIntersect, 3) < Math.Round(Y2, 3) ||
                                Math.Round(xIntersect, 3) > Math.Round(X1, 3) && Math.Round(xIntersect, 3) > Math.Round(X2, 3) ||
                                Math.Round(yIntersect, 3) > Math.Round(Y1, 3) && Math.Round(yIntersect, 3) > Math.Round(Y2, 3))
                                cond3 = 1;

                            DistanceFromPointToLine2d(t_pex, t_pey, X1, Y1, X2, Y2);

                            double xIntersect1 = Xdouble, yIntersect1 = Ydouble, DDDD1 = Distance;

                            // The same extent test is applied to the foot of the segment's end
                            // point.
                            if (Math.Round(xIntersect1, 3) < Math.Round(X1, 3) && Math.Round(xIntersect1, 3) < Math.Round(X2, 3) ||
                                Math.Round(yIntersect1, 3) < Math.Round(Y1, 3) && Math.Round(yIntersect1, 3) < Math.Round(Y2, 3) ||
                                Math.Round(xIntersect1, 3) > Math.Round(X1, 3) && Math.Round(xIntersect1, 3) > Math.Round(X2, 3) ||
                                Math.Round(yIntersect1, 3) > Math.Round(Y1, 3) && Math.Round(yIntersect1, 3) > Math.Round(Y2, 3))
                                cond4 = 1;

                            if (cond3 == 0 & cond4 == 0)
                            {
                                // The perpendicular from the segment's midpoint to the beam must
                                // not cross any other segment; if it does, the segment is hidden
                                // from this beam and is skipped.
                                double midptX = (t_pdx + t_pex) / 2, midptY = (t_pdy + t_pey) / 2;
                                DistanceFromPointToLine2d(midptX, midptY, X1, Y1, X2, Y2);
                                double xIntersect3 = Xdouble, yIntersect3 = Ydouble;
                                for (int jj = 1; jj <= NN; jj++)
                                {
                                    if (jj == jj2) continue;
                                    double t_px1 = t_px[jj], t_py1 = t_py[jj];
                                    double t_px3 = t_px2[jj], t_py3 = t_py2[jj];
                                    TwoLinesIntersection2DTrim(4, midptX, midptY, xIntersect3, yIntersect3, t_px1, t_py1, t_px3, t_py3);
                                    if (INTERSECTION == 1) cond3 = 1;
                                    if (cond3 == 1 || cond4 == 1) break;
                                }
                                if (cond3 == 1 || cond4 == 1) continue;

                                // Positions of the two feet along the beam, as fractions of FLen
                                // measured from the first joint and clamped to [0, 1]. For
                                // example, beam (0,0)–(4,0) with FLen 4 and segment (1,1)–(3,1)
                                // gives feet at (1,0) and (3,0), so iij = 0.25, jji = 0.75, and
                                // both distances are 1.
                                double iij = Length2D(X1, Y1, xIntersect, yIntersect) / FLen;
                                double jji = Length2D(X1, Y1, xIntersect1, yIntersect1) / FLen;

                                if (iij > 1) iij = 1;
                                if (jji > 1) jji = 1;
                                if (iij < 0) iij = 0;
                                if (jji < 0) jji = 0;
                                // Called once per visible segment, with the two fractions and the
                                // two perpendicular distances for this shell and frame.
                                InsertLoadsFromSlabs(i, Ff, iij, jji, DDDD, DDDD1);
                            }
                        }
                    }

                    // Edges that no beam claimed still need their share of the load;
                    // it is put on the end joints of those edges.
                    for (int j = 1; j <= Shell_N; j++)
                    {
                        // Edges already claimed by a beam are skipped.
                        if (acef[j] != 0) continue;

                        int aJ = LegacyShellJointForLoadTransfer(i, j);
                        // Edge j runs from corner j to the next corner, wrapping from Shell_N to
                        // 1. An invalid joint number or an edge shorter than 1e-9 causes the edge
                        // to be skipped.
                        int bJ1 = LegacyShellJointForLoadTransfer(i, j == Shell_N ? 1 : j + 1);
                        if (aJ < 1 || bJ1 < 1) continue;

                        double EX = StructuralModelAnalysisBridge.GetX(aJ);
                        double EY = StructuralModelAnalysisBridge.GetY(aJ);
                        double EX2 = StructuralModelAnalysisBridge.GetX(bJ1);
                        double EY2 = StructuralModelAnalysisBridge.GetY(bJ1);
                        double EL = Length2D(EX, EY, EX2, EY2);
                        if (EL < 1e-9) continue;

                        double D1mx = 0, D2mx = 0;
                        // Largest distance from the edge line over all segment starts and,
                        // separately, over all segment ends; both maxima go to the engine together
                        // with the edge length and the range 0 to 1.
                        for (int jl = 1; jl <= NN; jl++)
                        {
                            DistanceFromPointToLine2d(t_px[jl], t_py[jl], EX, EY, EX2, EY2);
                            double di = Distance;
                            DistanceFromPointToLine2d(t_px2[jl], t_py2[jl], EX, EY, EX2, EY2);
                            double dj = Distance;
                            if (di > D1mx) D1mx = di;
                            if (dj > D2mx) D2mx = dj;
                        }

                        // If both maxima are zero, no segment lies off this edge, so nothing is
                        // inserted and no warning is added.
                        if (D1mx == 0 && D2mx == 0) continue;

                        SlabLoadTransferEngine.InsertFreeEdgeOnStoreJoints(
                            i, aJ, bJ1, EL, 0.0, 1.0, D1mx, D2mx);
                        // The warning is recorded only when the report has a Warnings list.
                        if (SlabLoadTransferEngine.LastReport.Warnings != null)
                            SlabLoadTransferEngine.LastReport.Warnings.Add(
                                "Shell " + i + ": free edge " + j + " dumped to joints.");
                    }
                }

                // One way Shells
                if (AM_Slab.OneWay == 1)
                {
                    // Get Shell Polygon Data
                    int Shell_N = LegacyShellPointCountForLoadTransfer(i);
                    // Span direction taken from the shell's rotate angle in degrees, converted to
                    // radians; every projection line below runs along it.
                    double ag = LegacyShellRotateAngleForLoadTransfer(i) * Math.PI / 180;
                    int FP_S = LegacyShellJointForLoadTransfer(i,1);
                    // Floor level of this slab, taken from its first joint and used by the beam
                    // filter.
                    double FloorZZ = StructuralModelAnalysisBridge.GetZ(FP_S);
                    double CX = StructuralModelAnalysisBridge.GetShellCenterX(i);
                    double CY = StructuralModelAnalysisBridge.GetShellCenterY(i);
                    double X1 = CX + 1000 * Math.Cos(ag), Y1 = CY + 1000 * Math.Sin(ag);
                    double X2 = CX - 1000 * Math.Cos(ag), Y2 = CY - 1000 * Math.Sin(ag);
                    double error = 1E-3;
                    List<double> tempX = new List<double>() { 0 }, tempY = new List<double>() { 0 };

                    // Corners are read with GetShellJointNo and stored 1-based, then corner 1 is
                    // appended to close the polygon for the beam match.
                    for (int j = 1; j <= Shell_N; j++)
                    {
                        int JointSlabNo1 = StructuralModelAnalysisBridge.GetShellJointNo(i, j);
                        double X1t = StructuralModelAnalysisBridge.GetX(JointSlabNo1);
                        double Y1t = StructuralModelAnalysisBridge.GetY(JointSlabNo1);
                        tempX.Add(X1t);
                        tempY.Add(Y1t);
                    }

                    tempX.Add(tempX[1]);
                    tempY.Add(tempY[1]);
                    List<int> acef1 = new List<int>();
                    for (int jj = 1; jj <= StructuralModelAnalysisBridge.GetFrameCount(); jj++)
                    {
                        if (!StructuralModelAnalysisBridge.TryGetFrame(jj, out StructuralFrameElement _sf)) continue;
                        int FirstPointSlabNo = StructuralModelAnalysisBridge.GetFrameFirstJoint(jj);
                        // Same beam filter as the two-way case: type 1, a valid first joint, and
                        // that joint on this floor level within error.
                        if (StructuralModelAnalysisBridge.GetFrameType(jj) != 1 || FirstPointSlabNo <= 0 || Math.Abs(StructuralModelAnalysisBridge.GetZ(FirstPointSlabNo) - FloorZZ) > error) continue;
                        int SecondPointSlabNo = StructuralModelAnalysisBridge.GetFrameSecondJoint(jj);
                        double X1t = StructuralModelAnalysisBridge.GetX(FirstPointSlabNo);
                        double Y1t = StructuralModelAnalysisBridge.GetY(FirstPointSlabNo);
                        double X2t = StructuralModelAnalysisBridge.GetX(SecondPointSlabNo);
                        double Y2t = StructuralModelAnalysisBridge.GetY(SecondPointSlabNo);
                        
                        int cond2 = 0;
                        double FLenScanTol = SlabLoadTransferEngine.ResolveFrameLateralTol(jj);
                        // A match registers the claim with the engine before any load is inserted;
                        // beams that do not match are skipped.
                        if (SlabLoadTransferEngine.TryMatchBeamToClosedPolygon(X1t, Y1t, X2t, Y2t, tempX, tempY, Shell_N, FLenScanTol, out int jStart, out double claimFraction))
                        {
                            cond2 = 1;
                            SlabLoadTransferEngine.RegisterBeamClaim(jj, i, jStart, claimFraction);
                        }

                        if (cond2 == 0) continue;
                        double FLen = StructuralModelAnalysisBridge.GetFrameLength(jj);
                        // A stored length that is not positive falls back to the plan chord
                        // between the two joints.
                        if (FLen <= 0 && SecondPointSlabNo > 0)
                            FLen = Length2D(X1t, Y1t, X2t, Y2t);
                        
                        // beamAngNormal is the beam direction minus the span direction, normalised
                        // to [0, 2π). Only |sin| of it is used, so both beam orientations give the
                        // same result. For example, a beam along +X with the span at 90° gives 0 −
                        // π/2 → 3π/2, sin = −1 and |sin| = 1, while a beam parallel to the span
                        // gives sin 0 and no load.
                        var beamAng = Math.Atan2(Y2t - Y1t, X2t - X1t);
                        var beamAngNormal = beamAng;
                        if (beamAngNormal < 0) beamAngNormal = 2*Math.PI + beamAngNormal;
                        beamAngNormal -= ag;
                        if (beamAngNormal < 0) beamAngNormal = 2*Math.PI + beamAngNormal;
                        
                        // There is room for the two beam ends plus one split point per slab
                        // vertex; index 0 is unused.
                        double[] cpX = new double[Shell_N + 3];
                        double[] cpY = new double[Shell_N + 3];
                        double[] maxD = new double[Shell_N + 3];
                        double[] maxD2 = new double[Shell_N + 3];
                        double[] maxD3 = new double[Shell_N + 3];
                        // Split points along the beam: cpX[1] is the first joint, then one point
                        // for each corner whose span-direction line crosses the beam, in corner
                        // order rather than along the beam, and finally the second joint; nx ends
                        // up as their count.
                        int nx = 1;
                        cpX[1] = X1t;
                        cpY[1] = Y1t;
                        for (int j = 1; j <= Shell_N; j++)
                        {
                            int JointSlabNo1 = StructuralModelAnalysisBridge.GetShellJointNo(i, j);
                            double XJ1 = StructuralModelAnalysisBridge.GetX(JointSlabNo1);
                            double YJ1 = StructuralModelAnalysisBridge.GetY(JointSlabNo1);
                            double NX1 = XJ1 + 1000 * Math.Cos(ag), NY1 = YJ1 + 1000 * Math.Sin(ag);
                            double NX2 = XJ1 - 1000 * Math.Cos(ag), NY2 = YJ1 - 1000 * Math.Sin(ag);
                            TwoLinesIntersection2DTrim(4, X1t, Y1t, X2t, Y2t, NX1, NY1, NX2, NY2);
                            if (INTERSECTION == 1)
                            {
                                nx = nx + 1;
                                cpX[nx] = Xdouble;
                                cpY[nx] = Ydouble;
                            }
                        }
                        nx = nx + 1;
                        cpX[nx] = X2t;
                        cpY[nx] = Y2t;

                        // For each split point, maxD[j] becomes the distance to the farthest
                        // slab-edge crossing along the span-direction line through it; it stays 0
                        // when no crossing is found.
                        for (int j = 1; j <= nx; j++)
                        {
                            double X11 = cpX[j] + 1000 * Math.Cos(ag), Y11 = cpY[j] + 1000 * Math.Sin(ag);
                            double X12 = cpX[j] - 1000 * Math.Cos(ag), Y12 = cpY[j] - 1000 * Math.Sin(ag);
                            for (int j2 = 1; j2 <= Shell_N; j2++)
                            {
                                int JointSlabNo1 = StructuralModelAnalysisBridge.GetShellJointNo(i, j2);
                                int JointSlabNo2 = StructuralModelAnalysisBridge.GetShellJointNo(i, j2 + 1);
                                if (j2 == Shell_N) JointSlabNo2 = StructuralModelAnalysisBridge.GetShellJointNo(i, 1);
                                double SX1 = StructuralModelAnalysisBridge.GetX(JointSlabNo1);
                                double SY1 = StructuralModelAnalysisBridge.GetY(JointSlabNo1);
                                double SX2 = StructuralModelAnalysisBridge.GetX(JointSlabNo2);
                                double SY2 = StructuralModelAnalysisBridge.GetY(JointSlabNo2);
                                TwoLinesIntersection2DTrim(0, X11, Y11, X12, Y12, SX1, SY1, SX2, SY2);
                                if (INTERSECTION == 1)
                                {
                                    // A crossing at the split point itself, within error in both
                                    // coordinates, is ignored.
                                    if (Math.Abs(Xdouble - cpX[j]) > error || Math.Abs(Ydouble - cpY[j]) > error)
                                    {
                                        double DDD = Length2D(cpX[j], cpY[j], Xdouble, Ydouble);
                                        if (DDD > maxD[j]) maxD[j] = DDD;
                                    }
                                }
                            }
                        }

                        // Only the two beam ends exist, so the load covers the whole beam from 0
                        // to 1. Each end's value is the perpendicular slab depth maxD·|sin| halved
                        // and rounded to 3 decimals; for example, maxD 6 with |sin| 1 gives 3.000.
                        // The load is inserted only if either value is non-zero.
                        if (nx == 2)
                        {
                            double Mx1 = Math.Round(Math.Abs(maxD[1] * Math.Sin(beamAngNormal) / 2), 3);
                            double Mx2 = Math.Round(Math.Abs(maxD[2] * Math.Sin(beamAngNormal) / 2), 3);
                            if (Mx1 != 0 || Mx2 != 0)
                                InsertLoadsFromSlabs(i, jj, 0.0, 1.0, Mx1, Mx2);
                        }

                        // With several split points, each gets its rounded value and its position
                        // along the beam as a fraction of FLen clamped to [0, 1]. If every value
                        // is zero, continue moves on to the next frame.
                        if (nx > 2)
                        {
                            double[] myDouble = new double[nx + 1];
                            double[] myDouble2 = new double[nx + 1];
                            var acef = new int[nx + 1];
                            int hfound = 0;
                            for (int j = 1; j <= nx; j++)
                            {
                                maxD3[j] = Math.Round(Math.Abs(maxD[j] * Math.Sin(beamAngNormal) / 2), 3);
                                myDouble2[j] = Length2D(X1t, Y1t, cpX[j], cpY[j]) / FLen;
                                if (myDouble2[j] < 0) myDouble2[j] = 0;
                                if (myDouble2[j] > 1) myDouble2[j] = 1;
                                acef[j] = j;
                                if (maxD3[j] != 0) hfound = 1;
                            }
                            if (hfound != 1) continue;
                            // acef[0] and myDouble2[0] are both 0, no position is below 0, and
                            // OrderBy keeps equal keys in input order, so index 0 sorts first. The
                            // loop therefore starts at position 1 and joins each split point to
                            // the next one along the beam; for example, positions 0, 0.5 and 1
                            // give two loads, 0–0.5 and 0.5–1.
                            var sortedIndices = acef.OrderBy(x => myDouble2[x]).ToList();
                            for (int j = 1; j < nx; j++)
                            {
                                int ind = sortedIndices[j];
                                int ind2 = sortedIndices[j + 1];
                                InsertLoadsFromSlabs(i, jj, myDouble2[ind], myDouble2[ind2], maxD3[ind], maxD3[ind2]);
                            }
                        }
                    }
                }
                // Closes the shell on every path except the centroid-strip branch, which closes it
                // itself.
                SlabLoadTransferEngine.EndShell();
            }
            // The report is finalised only after every shell is done; then the new frame loads are
            // committed and the main form's ID values are refreshed.
            SlabLoadTransferEngine.FinalizeReport();
            CommitAllFrameLoadsToStore();
            v_form.SetIDValues();
        }
    }
}
