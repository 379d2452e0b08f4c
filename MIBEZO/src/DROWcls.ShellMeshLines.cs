/*
 * Computes the mesh lines of one shell and stores them through StructuralModelAnalysisBridge,
 * reading joint numbers and coordinates from the same bridge. Walls, and floors or footings for
 * which FloorOrFootingWantsFeMesh holds, are meshed; any other shell is left untouched. Floors not
 * meshed as a four-point quad take a polygon route: lines are cast through every corner in X and
 * in Y, clipped to the outline with AmsDraw, padded with evenly spaced extra lines wherever a gap
 * exceeds the mesh distance, and deduplicated. Walls, footings and qualifying four-point floors
 * instead get lines spread evenly between opposite edges of the quad, after which the wall and
 * slab opening refinements run on the result.
 */
using MIBEZO.Analysis;
using MIBEZO.Classes;
using MIBEZO.Core.Model;
using System;
using System.Linq;

namespace MIBEZO
{
    partial class DROWcls
    {
        /// <summary>
        /// i is the shell index passed to every bridge call. alhala only matters in the quad
        /// branch, where a nonzero value makes the division counts and distance start from the
        /// values already stored for this shell rather than from Myglobals. Nothing is returned:
        /// all results, including the line counts, are written to the bridge, and the method also
        /// assigns the class fields forarias, INTERSECTION, TheX0 and TheY0 as it goes.
        /// </summary>
        public void CalculateShellMeshLines(int i, int alhala)
        {
            // ............. Build Mesh Lines for SHELL OBJECTS ...................
            // ...............S L A B    A N D    W A L L........................

            int ignore = 0;

            int ThIsSection = 0;

            ThIsSection = StructuralModelAnalysisBridge.GetShellSection(i);
            // The shell type decides everything below: walls, floors and footings each follow
            // their own rules, and any other type never sets the flag that enables meshing.
            int pInT = StructuralModelAnalysisBridge.GetShellType(i);

            bool isSlabShell = pInT == (int)enumShellType.Floor
                               && SlabStoreAccess.TryGetSlab(ThIsSection, out var thisSlabResolved)
                               && thisSlabResolved != null;

            // ignore works as an enable flag. It becomes 1 for every wall and for floors or
            // footings that want an FE mesh, and only then is any mesh line computed. With 0 the
            // method ends without writing anything to the bridge.
            if (pInT == (int)enumShellType.Floor && FloorOrFootingWantsFeMesh(i))
                ignore = 1;
            if (pInT == (int)enumShellType.Wall)
                ignore = 1;
            if (pInT == (int)enumShellType.Footing && FloorOrFootingWantsFeMesh(i))
                ignore = 1;

            if (ignore == 1)
            {
                double dirX = 0, dirY = 0, dirZ = 0, STEP = 0;
                double Xx1 = 0, Xy1 = 0, Xz1 = 0, Xx2 = 0, Xy2 = 0, Xz2 = 0, Yx1 = 0, Yy1 = 0, Yx2 = 0, Yy2 = 0;
                double LENGTH = 0;
                int MESHTYPE = StructuralModelAnalysisBridge.GetShellMeshType(i);
                // isFloorType0 sends floors and footings to the quad branch. Inside this block a
                // footing always qualifies, since it only gets here when FloorOrFootingWantsFeMesh
                // holds. A floor qualifies only with exactly four joints and one of the three
                // listed mesh types. A floor with five joints, or with four joints and any other
                // mesh type, goes to the polygon branch instead.
                bool isFloorType0 = pInT == (int)enumShellType.Footing
                    || (pInT == (int)enumShellType.Floor && StructuralModelAnalysisBridge.GetShellPointNumbers(i) == 4
                        && FloorOrFootingWantsFeMesh(i)
                        && (MESHTYPE == (int)enumMeshType.Structural
                            || MESHTYPE == (int)enumMeshType.StructuralPlusAuxiliary
                            || MESHTYPE == (int)enumMeshType.SpandrelTo4x8InFEView));
                // distancex is the largest allowed gap between neighbouring lines in the polygon
                // branch; the quad branch also reuses it for floors and footings with a
                // max-distance mesh type. Walls take the global Myglobals.MeshDictance here.
                double distancex = (pInT == (int)enumShellType.Floor || pInT == (int)enumShellType.Footing)
                    ? ResolveFloorFootingMeshDistance(i)
                    : Myglobals.MeshDictance;

                // SLAB MESH (polygon outline, bridge data only — no ETABS shell API calls)
                if (pInT == (int)enumShellType.Floor && !isFloorType0)
                {
                    // Every polygon line is written at the Z of the shell's first joint, so the
                    // outline is treated as flat at that level; only X and Y of the other joints
                    // are read.
                    double SHELLZSTART = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetShellJointNo(i, 1));
                    System.Collections.Generic.List<double> X = new System.Collections.Generic.List<double>();
                    System.Collections.Generic.List<double> Y = new System.Collections.Generic.List<double>();

                    // The dummy 0 at index 0 makes vertex j of the outline sit at X[j] and Y[j],
                    // matching the 1-based joint numbering. CheckIfPointInAria2D receives these
                    // lists together with noktaSayi as the vertex count.
                    X.Add(0);
                    Y.Add(0);

                    int noktaSayi = StructuralModelAnalysisBridge.GetShellPointNumbers(i);
                    for (int j = 1; j <= noktaSayi; j++)
                    {
                        int jNo = StructuralModelAnalysisBridge.GetShellJointNo(i, j);
                        X.Add(StructuralModelAnalysisBridge.GetX(jNo));
                        Y.Add(StructuralModelAnalysisBridge.GetY(jNo));
                    }

                    int iObj = 0, iYObj = 0;

                    // The buffers are filled from index 1 because every counter is incremented
                    // before it is written, so index 0 stays unused and at most 999 entries fit;
                    // one more raises IndexOutOfRangeException. Corner lines and extra lines share
                    // the same buffers, so their combined count is bound by that limit.
                    double[] MeshLineXx1 = new double[1000];
                    double[] MeshLineXy1 = new double[1000];
                    double[] MeshLineXx2 = new double[1000];
                    double[] MeshLineXy2 = new double[1000];
                    double[] MeshLineYx1 = new double[1000];
                    double[] MeshLineYy1 = new double[1000];
                    double[] MeshLineYx2 = new double[1000];
                    double[] MeshLineYy2 = new double[1000];

                    int NumberOfIntersections = 0;
                    double[] IntersectionX = new double[1000];
                    double[] IntersectionY = new double[1000];

                    int[] _MinMax = new int[1000];
                    int[] _MinMaxY = new int[1000];

                    // forarias is 2 while lines are cast through corners and 0 while the evenly
                    // spaced extra lines are cast, in both the X and the Y pass.
                    forarias = 2;

                    // pJoints is also 1-based, so slot 0 keeps the value 0. After sorting by X
                    // that zero entry sits wherever GetX(0) sorts. This is why the corner loop
                    // skips a zero joint number, and why the start and end joint lookups below
                    // fall back to the neighbouring entry when they land on it.
                    int[] pJoints = new int[StructuralModelAnalysisBridge.GetShellPointNumbers(i) + 1];
                    for (int _k = 1; _k <= StructuralModelAnalysisBridge.GetShellPointNumbers(i); _k++)
                        pJoints[_k] = StructuralModelAnalysisBridge.GetShellJointNo(i, _k);
                    var DIZISIFX = System.Linq.Enumerable.ToList(
                        System.Linq.Enumerable.OrderBy<int, double>(pJoints, x => StructuralModelAnalysisBridge.GetX(x)));

                    // Each pass casts one vertical line through a corner, in ascending X order of
                    // the corners, and clips it to the outline. The intersection list restarts at
                    // each corner and always begins with the corner itself.
                    for (int jJoints = 0; jJoints < StructuralModelAnalysisBridge.GetShellPointNumbers(i); jJoints++)
                    {
                        NumberOfIntersections = 0;

                        // A corner is processed even when another corner has the same X. The
                        // duplicate lines this produces are removed by the deduplication step
                        // further down.
                        int tempJointNo = DIZISIFX[jJoints];
                        if (tempJointNo != 0)
                        {
                            int cornerJoint = tempJointNo;
                            NumberOfIntersections++;

                            IntersectionX[NumberOfIntersections] = StructuralModelAnalysisBridge.GetX(cornerJoint);
                            IntersectionY[NumberOfIntersections] = StructuralModelAnalysisBridge.GetY(cornerJoint);

                            // The cast line spans Y from -10000 to 10000, so it only reaches
                            // across outlines whose Y coordinates lie inside that range.
                            Xx1 = StructuralModelAnalysisBridge.GetX(cornerJoint);
                            Xy1 = -10000;
                            Xx2 = StructuralModelAnalysisBridge.GetX(cornerJoint);
                            Xy2 = 10000;
                            for (int j = 1; j <= StructuralModelAnalysisBridge.GetShellPointNumbers(i); j++)
                            {
                                int pointNo = StructuralModelAnalysisBridge.GetShellJointNo(i, j);
                                // Skipping the edge that starts at the corner avoids testing an
                                // edge that already holds the corner's own point. The edge that
                                // ends at the corner is still tested, and its hit at the corner is
                                // dropped by the Y tolerance check below.
                                if (pointNo == cornerJoint) continue;

                                Yx1 = StructuralModelAnalysisBridge.GetX(pointNo);
                                Yy1 = StructuralModelAnalysisBridge.GetY(pointNo);
                                // The last joint is paired with joint 1, so the edges walk the
                                // outline as a closed ring.
                                if (j != StructuralModelAnalysisBridge.GetShellPointNumbers(i))
                                {
                                    int nextNo = StructuralModelAnalysisBridge.GetShellJointNo(i, j + 1);
                                    Yx2 = StructuralModelAnalysisBridge.GetX(nextNo);
                                    Yy2 = StructuralModelAnalysisBridge.GetY(nextNo);
                                }
                                else
                                {
                                    Yx2 = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetShellJointNo(i, 1));
                                    Yy2 = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetShellJointNo(i, 1));
                                }

                                INTERSECTION = 0;
                                // TwoLinesIntersection2D reports through AmsDraw.Xdouble,
                                // AmsDraw.Ydouble and AmsDraw.INTERSECTION instead of a return
                                // value. Those fields are copied right after the call, before the
                                // next call overwrites them.
                                AmsDraw.TwoLinesIntersection2D(Xx1, Xy1, Xx2, Xy2, Yx1, Yy1, Yx2, Yy2);

                                TheX0 = AmsDraw.Xdouble;
                                TheY0 = AmsDraw.Ydouble;
                                INTERSECTION = AmsDraw.INTERSECTION;
                                if (INTERSECTION == 1)
                                {
                                    // A hit within 0.001 in Y of the corner is treated as the
                                    // corner itself, which is already stored as the first
                                    // intersection, so it is not added twice.
                                    if (Math.Abs(StructuralModelAnalysisBridge.GetY(cornerJoint) - TheY0) > 0.001)
                                    {
                                        NumberOfIntersections++;
                                        IntersectionX[NumberOfIntersections] = TheX0;
                                        IntersectionY[NumberOfIntersections] = TheY0;
                                    }
                                }
                            }

                            // _MinMax is rebuilt as the intersection numbers 1..N and ordered by
                            // their Y, which puts the points in order along the vertical line.
                            _MinMax = new int[NumberOfIntersections];
                            for (int _i = 0; _i < NumberOfIntersections; _i++) _MinMax[_i] = _i + 1;
                            var MINMAX = System.Linq.Enumerable.ToList(
                                System.Linq.Enumerable.OrderBy<int, double>(_MinMax, x => IntersectionY[x]));

                            // Consecutive sorted points are paired into candidate segments, and a
                            // segment is kept only if its midpoint passes CheckIfPointInAria2D.
                            // For example, sorted hits at Y = 0, 3 and 6 give the candidates 0–3
                            // and 3–6. On a notched outline where the midpoint 4.5 falls outside,
                            // only 0–3 is stored. With a single intersection no segment is
                            // produced.
                            for (int j = 1; j < NumberOfIntersections; j++)
                            {
                                int _prev = MINMAX[j - 1];
                                int _cur = MINMAX[j];

                                Xx1 = IntersectionX[_prev];
                                Xy1 = IntersectionY[_prev];
                                Xx2 = IntersectionX[_cur];
                                Xy2 = IntersectionY[_cur];

                                // Both end points lie on the outline, so the midpoint is the point
                                // tested for being inside.
                                double MIDDLEX = (Xx1 + Xx2) / 2;
                                double MIDDLEY = (Xy1 + Xy2) / 2;

                                AmsDraw.CheckIfPointInAria2D(MIDDLEX, MIDDLEY, noktaSayi, X, Y, 3);
                                if (AmsDraw.INTERSECTION == 1)
                                {
                                    iObj++;
                                    MeshLineXx1[iObj] = Xx1;
                                    MeshLineXy1[iObj] = Xy1;
                                    MeshLineXx2[iObj] = Xx2;
                                    MeshLineXy2[iObj] = Xy2;
                                }
                            }
                        }
                    }

                    // The corner lines are written to the bridge before the extra-line pass,
                    // because that pass reads their X start coordinates and their count back from
                    // the bridge to measure the gaps between them.
                    for (int j = 1; j <= iObj; j++)
                    {
                        StructuralModelAnalysisBridge.SetShellMeshLineXx1(i, j, MeshLineXx1[j]);
                        StructuralModelAnalysisBridge.SetShellMeshLineXy1(i, j, MeshLineXy1[j]);
                        StructuralModelAnalysisBridge.SetShellMeshLineXx2(i, j, MeshLineXx2[j]);
                        StructuralModelAnalysisBridge.SetShellMeshLineXy2(i, j, MeshLineXy2[j]);
                        StructuralModelAnalysisBridge.SetShellMeshLineXz1(i, j, SHELLZSTART);
                        StructuralModelAnalysisBridge.SetShellMeshLineXz2(i, j, SHELLZSTART);
                    }

                    StructuralModelAnalysisBridge.SetShellNumberOfMeshLinesX(i, iObj);

                    // EK MESH LINES
                    forarias = 0;
                    // With the joints sorted by X, the first and last entries give the smallest
                    // and largest X of the outline. When either lands on the zero placeholder, the
                    // entry next to it is used.
                    int startJoint = DIZISIFX[0];
                    if (startJoint == 0) startJoint = DIZISIFX[1];

                    int endJoint = DIZISIFX[StructuralModelAnalysisBridge.GetShellPointNumbers(i)];
                    if (endJoint == 0) endJoint = DIZISIFX[StructuralModelAnalysisBridge.GetShellPointNumbers(i) - 1];

                    double SHELLXSTART = StructuralModelAnalysisBridge.GetX(startJoint);
                    double SHELLXEND = StructuralModelAnalysisBridge.GetX(endJoint);

                    // This loop measures the gap in X from the previous line to line j, and on the
                    // last pass from the last corner line to the largest X of the outline.
                    // GetShellNumberOfMeshLinesX still returns the corner-line count here, because
                    // the extra lines only go into the local buffers. When that count is 0, the
                    // only gap is the full width from SHELLXSTART to SHELLXEND.
                    for (int j = 1; j <= StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesX(i) + 1; j++)
                    {
                        double DISPLACE = Math.Abs(StructuralModelAnalysisBridge.GetShellMeshLineXx1(i, j) - SHELLXSTART);
                        double FARKAMAIN, KATSAAYI;

                        // On the pass j = count + 1 the start moves to the last corner line's X,
                        // when there is one, and the gap becomes the distance from there to
                        // SHELLXEND, replacing the value computed just above.
                        if (j == StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesX(i) + 1)
                        {
                            if (StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesX(i) != 0)
                                SHELLXSTART = StructuralModelAnalysisBridge.GetShellMeshLineXx1(i, j - 1);
                            DISPLACE = Math.Abs(SHELLXSTART - SHELLXEND);
                        }

                        // A gap larger than distancex is split into KATSAAYI equal pieces, and
                        // KATSAAYI - 1 new lines are cast at the inner division points. For
                        // example, a gap of 5 with distancex 2 gives ceil(2.5) = 3 pieces of
                        // 1.667, so new lines go at +1.667 and +3.333 from SHELLXSTART. A gap
                        // equal to distancex or smaller adds nothing.
                        if (DISPLACE > distancex)
                        {
                            KATSAAYI = Convert.ToInt32(Math.Ceiling(DISPLACE / distancex));
                            FARKAMAIN = DISPLACE / KATSAAYI;

                            for (int hhh = 1; hhh < KATSAAYI; hhh++)
                            {
                                SHELLXSTART += FARKAMAIN;
                                Xx1 = SHELLXSTART; Xy1 = -10000;
                                Xx2 = SHELLXSTART; Xy2 = 10000;

                                // Extra lines pass through no corner, so the intersection list
                                // starts empty and every edge hit is kept without the corner
                                // tolerance check. Clipping by midpoint then works as in the
                                // corner pass.
                                NumberOfIntersections = 0;
                                for (int jY = 1; jY <= StructuralModelAnalysisBridge.GetShellPointNumbers(i); jY++)
                                {
                                    int pointNo = StructuralModelAnalysisBridge.GetShellJointNo(i, jY);
                                    Yx1 = StructuralModelAnalysisBridge.GetX(pointNo);
                                    Yy1 = StructuralModelAnalysisBridge.GetY(pointNo);
                                    if (jY != StructuralModelAnalysisBridge.GetShellPointNumbers(i))
                                    {
                                        int nextNo = StructuralModelAnalysisBridge.GetShellJointNo(i, jY + 1);
                                        Yx2 = StructuralModelAnalysisBridge.GetX(nextNo);
                                        Yy2 = StructuralModelAnalysisBridge.GetY(nextNo);
                                    }
                                    else
                                    {
                                        Yx2 = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetShellJointNo(i, 1));
                                        Yy2 = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetShellJointNo(i, 1));
                                    }

                                    INTERSECTION = 0;
                                    AmsDraw.TwoLinesIntersection2D(Xx1, Xy1, Xx2, Xy2, Yx1, Yy1, Yx2, Yy2);
                                    TheX0 = AmsDraw.Xdouble;
                                    TheY0 = AmsDraw.Ydouble;
                                    INTERSECTION = AmsDraw.INTERSECTION;
                                    if (INTERSECTION == 1)
                                    {
                                        NumberOfIntersections++;
                                        IntersectionX[NumberOfIntersections] = TheX0;
                                        IntersectionY[NumberOfIntersections] = TheY0;
                                    }
                                }

                                _MinMax = new int[NumberOfIntersections];
                                for (int _i2 = 0; _i2 < NumberOfIntersections; _i2++) _MinMax[_i2] = _i2 + 1;
                                var MINMAX = System.Linq.Enumerable.ToList(
                                    System.Linq.Enumerable.OrderBy<int, double>(_MinMax, x => IntersectionY[x]));

                                for (int jY = 1; jY < NumberOfIntersections; jY++)
                                {
                                    int _prev2 = MINMAX[jY - 1];
                                    int _cur2 = MINMAX[jY];

                                    Xx1 = IntersectionX[_prev2]; Xy1 = IntersectionY[_prev2];
                                    Xx2 = IntersectionX[_cur2]; Xy2 = IntersectionY[_cur2];

                                    double MIDDLEX = (Xx1 + Xx2) / 2;
                                    double MIDDLEY = (Xy1 + Xy2) / 2;

                                    AmsDraw.CheckIfPointInAria2D(MIDDLEX, MIDDLEY, noktaSayi, X, Y, 3);
                                    if (AmsDraw.INTERSECTION == 1)
                                    {
                                        iObj++;
                                        MeshLineXx1[iObj] = Xx1; MeshLineXy1[iObj] = Xy1;
                                        MeshLineXx2[iObj] = Xx2; MeshLineXy2[iObj] = Xy2;
                                    }
                                }
                            }
                        }

                        // SHELLXSTART moves to line j's X so the next gap is measured from it.
                        // Lines that share an X, such as several segments cast from one corner,
                        // give a gap of 0 and add nothing.
                        SHELLXSTART = StructuralModelAnalysisBridge.GetShellMeshLineXx1(i, j);
                    }

                    // _MinMax now holds the numbers 0..iObj with slot 0 left at 0. The x != 0
                    // filter below ignores that slot, so the search covers bridge slots 1..iObj.
                    _MinMax = new int[iObj + 1];
                    for (int j = 1; j < iObj + 1; j++) _MinMax[j] = j;

                    int uniqueCount = 0;
                    // Bridge slots 1..iObj are cleared first, so the search below only matches
                    // lines already copied back during this step.
                    for (int j = 1; j <= iObj; j++)
                    {
                        StructuralModelAnalysisBridge.SetShellMeshLineXx1(i, j, 0);
                        StructuralModelAnalysisBridge.SetShellMeshLineXy1(i, j, 0);
                        StructuralModelAnalysisBridge.SetShellMeshLineXx2(i, j, 0);
                        StructuralModelAnalysisBridge.SetShellMeshLineXy2(i, j, 0);
                    }
                    // Lines are copied back in buffer order, corner lines first and extra lines
                    // after, and a line is dropped when an earlier copy has exactly equal start
                    // and end X and Y. Exact double equality is used, so lines that differ only by
                    // rounding are both kept. For example, two corners of a rectangle with the
                    // same X cast the same vertical line, and only the first copy survives.
                    for (int j = 1; j <= iObj; j++)
                    {
                        var aktarilacakMeshLine = _MinMax.Where(x => x != 0 && StructuralModelAnalysisBridge.GetShellMeshLineXx1(i, x) == MeshLineXx1[j] && StructuralModelAnalysisBridge.GetShellMeshLineXy1(i, x) == MeshLineXy1[j] && StructuralModelAnalysisBridge.GetShellMeshLineXx2(i, x) == MeshLineXx2[j] && StructuralModelAnalysisBridge.GetShellMeshLineXy2(i, x) == MeshLineXy2[j]).ToArray();
                        if (aktarilacakMeshLine.Length == 0)
                        {
                            uniqueCount++;
                            StructuralModelAnalysisBridge.SetShellMeshLineXx1(i, uniqueCount, MeshLineXx1[j]);
                            StructuralModelAnalysisBridge.SetShellMeshLineXy1(i, uniqueCount, MeshLineXy1[j]);
                            StructuralModelAnalysisBridge.SetShellMeshLineXx2(i, uniqueCount, MeshLineXx2[j]);
                            StructuralModelAnalysisBridge.SetShellMeshLineXy2(i, uniqueCount, MeshLineXy2[j]);
                            StructuralModelAnalysisBridge.SetShellMeshLineXz1(i, uniqueCount, SHELLZSTART);
                            StructuralModelAnalysisBridge.SetShellMeshLineXz2(i, uniqueCount, SHELLZSTART);
                        }
                    }

                    // The stored X count becomes the number of distinct lines, replacing the
                    // corner-only count written earlier.
                    StructuralModelAnalysisBridge.SetShellNumberOfMeshLinesX(i, uniqueCount);

                    // Y -----------------------
                    forarias = 2;

                    // The Y pass repeats the same steps with X and Y swapped: corners sorted by Y,
                    // horizontal lines from X = -10000 to 10000, points ordered along X, and the
                    // same midpoint clipping, extra-line spacing and deduplication into the Y line
                    // slots.
                    DIZISIFX = System.Linq.Enumerable.ToList(
                        System.Linq.Enumerable.OrderBy<int, double>(pJoints, x => StructuralModelAnalysisBridge.GetY(x)));

                    for (int jJoints = 0; jJoints < StructuralModelAnalysisBridge.GetShellPointNumbers(i); jJoints++)
                    {
                        NumberOfIntersections = 0;
                        int tempJointNo = DIZISIFX[jJoints];
                        if (tempJointNo != 0)
                        {
                            int cornerJoint = tempJointNo;
                            NumberOfIntersections++;

                            IntersectionX[NumberOfIntersections] = StructuralModelAnalysisBridge.GetX(cornerJoint);
                            IntersectionY[NumberOfIntersections] = StructuralModelAnalysisBridge.GetY(cornerJoint);

                            Xy1 = StructuralModelAnalysisBridge.GetY(cornerJoint);
                            Xx1 = -10000;
                            Xy2 = StructuralModelAnalysisBridge.GetY(cornerJoint);
                            Xx2 = 10000;
                            // Unlike the X pass, no edge is skipped here. Every edge is tested,
                            // and hits at the corner itself are removed only by the 0.001
                            // tolerance on X.
                            for (int j = 1; j <= StructuralModelAnalysisBridge.GetShellPointNumbers(i); j++)
                            {
                                int pointNo = StructuralModelAnalysisBridge.GetShellJointNo(i, j);
                                Yx1 = StructuralModelAnalysisBridge.GetX(pointNo);
                                Yy1 = StructuralModelAnalysisBridge.GetY(pointNo);
                                if (j != StructuralModelAnalysisBridge.GetShellPointNumbers(i))
                                {
                                    int nextNo = StructuralModelAnalysisBridge.GetShellJointNo(i, j + 1);
                                    Yx2 = StructuralModelAnalysisBridge.GetX(nextNo);
                                    Yy2 = StructuralModelAnalysisBridge.GetY(nextNo);
                                }
                                else
                                {
                                    Yx2 = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetShellJointNo(i, 1));
                                    Yy2 = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetShellJointNo(i, 1));
                                }

                                INTERSECTION = 0;
                                AmsDraw.TwoLinesIntersection2D(Xx1, Xy1, Xx2, Xy2, Yx1, Yy1, Yx2, Yy2);
                                TheX0 = AmsDraw.Xdouble;
                                TheY0 = AmsDraw.Ydouble;
                                INTERSECTION = AmsDraw.INTERSECTION;
                                if (INTERSECTION == 1)
                                {
                                    if (Math.Abs(StructuralModelAnalysisBridge.GetX(cornerJoint) - TheX0) > 0.001)
                                    {
                                        NumberOfIntersections++;
                                        IntersectionX[NumberOfIntersections] = TheX0;
                                        IntersectionY[NumberOfIntersections] = TheY0;
                                    }
                                }
                            }

                            // _MinMax2 orders the intersection numbers by X, so segments run from
                            // left to right along the horizontal line.
                            int[] _MinMax2 = new int[NumberOfIntersections];
                            for (int _i2 = 0; _i2 < NumberOfIntersections; _i2++) _MinMax2[_i2] = _i2 + 1;
                            var MINMAX2 = System.Linq.Enumerable.ToList(
                                System.Linq.Enumerable.OrderBy<int, double>(_MinMax2, x => IntersectionX[x]));

                            for (int j = 1; j < NumberOfIntersections; j++)
                            {
                                int _prev3 = MINMAX2[j - 1];
                                int _cur3 = MINMAX2[j];

                                Xx1 = IntersectionX[_prev3]; Xy1 = IntersectionY[_prev3];
                                Xx2 = IntersectionX[_cur3]; Xy2 = IntersectionY[_cur3];

                                double MIDDLEX = (Xx1 + Xx2) / 2;
                                double MIDDLEY = (Xy1 + Xy2) / 2;

                                AmsDraw.CheckIfPointInAria2D(MIDDLEX, MIDDLEY, noktaSayi, X, Y, 3);
                                if (AmsDraw.INTERSECTION == 1)
                                {
                                    iYObj++;
                                    MeshLineYx1[iYObj] = Xx1; MeshLineYy1[iYObj] = Xy1;
                                    MeshLineYx2[iYObj] = Xx2; MeshLineYy2[iYObj] = Xy2;
                                }
                            }
                        }
                    }

                    // The corner-line count is stored first and the lines after it. Both happen
                    // before the extra pass, which reads Yy1 and the count back from the bridge.
                    StructuralModelAnalysisBridge.SetShellNumberOfMeshLinesY(i, iYObj);
                    for (int j = 1; j <= iYObj; j++)
                    {
                        StructuralModelAnalysisBridge.SetShellMeshLineYx1(i, j, MeshLineYx1[j]);
                        StructuralModelAnalysisBridge.SetShellMeshLineYy1(i, j, MeshLineYy1[j]);
                        StructuralModelAnalysisBridge.SetShellMeshLineYx2(i, j, MeshLineYx2[j]);
                        StructuralModelAnalysisBridge.SetShellMeshLineYy2(i, j, MeshLineYy2[j]);
                        StructuralModelAnalysisBridge.SetShellMeshLineYz1(i, j, SHELLZSTART);
                        StructuralModelAnalysisBridge.SetShellMeshLineYz2(i, j, SHELLZSTART);
                    }

                    forarias = 0;
                    // DIZISIFX now holds the joints sorted by Y, so these entries give the
                    // smallest and largest Y of the outline, with the same fallback around the
                    // zero placeholder.
                    startJoint = DIZISIFX[0];
                    if (startJoint == 0) startJoint = DIZISIFX[1];

                    endJoint = DIZISIFX[StructuralModelAnalysisBridge.GetShellPointNumbers(i)];
                    if (endJoint == 0) endJoint = DIZISIFX[StructuralModelAnalysisBridge.GetShellPointNumbers(i) - 1];

                    double SHELLYSTART = StructuralModelAnalysisBridge.GetY(startJoint);
                    double SHELLYEND = StructuralModelAnalysisBridge.GetY(endJoint);

                    // Gaps in Y between consecutive lines, and from the last line to the largest
                    // Y, are split exactly as in the X pass. KATSAAYI is an int here, which yields
                    // the same piece count.
                    for (int j = 1; j <= StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesY(i) + 1; j++)
                    {
                        double DISPLACE = Math.Abs(StructuralModelAnalysisBridge.GetShellMeshLineYy1(i, j) - SHELLYSTART);
                        if (j == StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesY(i) + 1)
                        {
                            if (StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesY(i) != 0)
                                SHELLYSTART = StructuralModelAnalysisBridge.GetShellMeshLineYy1(i, j - 1);
                            DISPLACE = Math.Abs(SHELLYSTART - SHELLYEND);
                        }

                        if (DISPLACE > distancex)
                        {
                            int KATSAAYI = Convert.ToInt32(Math.Ceiling(DISPLACE / distancex));
                            double FARKAMAIN = DISPLACE / KATSAAYI;

                            for (int hhh = 1; hhh < KATSAAYI; hhh++)
                            {
                                SHELLYSTART += FARKAMAIN;
                                Xy1 = SHELLYSTART; Xx1 = -10000;
                                Xy2 = SHELLYSTART; Xx2 = 10000;

                                NumberOfIntersections = 0;
                                for (int jX = 1; jX <= StructuralModelAnalysisBridge.GetShellPointNumbers(i); jX++)
                                {
                                    int pointNo = StructuralModelAnalysisBridge.GetShellJointNo(i, jX);
                                    Yx1 = StructuralModelAnalysisBridge.GetX(pointNo);
                                    Yy1 = StructuralModelAnalysisBridge.GetY(pointNo);
                                    if (jX != StructuralModelAnalysisBridge.GetShellPointNumbers(i))
                                    {
                                        int nextNo = StructuralModelAnalysisBridge.GetShellJointNo(i, jX + 1);
                                        Yx2 = StructuralModelAnalysisBridge.GetX(nextNo);
                                        Yy2 = StructuralModelAnalysisBridge.GetY(nextNo);
                                    }
                                    else
                                    {
                                        Yx2 = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetShellJointNo(i, 1));
                                        Yy2 = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetShellJointNo(i, 1));
                                    }

                                    INTERSECTION = 0;
                                    AmsDraw.TwoLinesIntersection2D(Xx1, Xy1, Xx2, Xy2, Yx1, Yy1, Yx2, Yy2);
                                    TheX0 = AmsDraw.Xdouble;
                                    TheY0 = AmsDraw.Ydouble;
                                    INTERSECTION = AmsDraw.INTERSECTION;
                                    if (INTERSECTION == 1)
                                    {
                                        NumberOfIntersections++;
                                        IntersectionX[NumberOfIntersections] = TheX0;
                                        IntersectionY[NumberOfIntersections] = TheY0;
                                    }
                                }

                                int[] _MinMax2 = new int[NumberOfIntersections];
                                for (int _i2 = 0; _i2 < NumberOfIntersections; _i2++) _MinMax2[_i2] = _i2 + 1;
                                var MINMAX2 = System.Linq.Enumerable.ToList(
                                    System.Linq.Enumerable.OrderBy<int, double>(_MinMax2, x => IntersectionX[x]));

                                for (int jX = 1; jX < NumberOfIntersections; jX++)
                                {
                                    int _prev4 = MINMAX2[jX - 1];
                                    int _cur4 = MINMAX2[jX];

                                    Xx1 = IntersectionX[_prev4]; Xy1 = IntersectionY[_prev4];
                                    Xx2 = IntersectionX[_cur4]; Xy2 = IntersectionY[_cur4];

                                    double MIDDLEX = (Xx1 + Xx2) / 2;
                                    double MIDDLEY = (Xy1 + Xy2) / 2;

                                    AmsDraw.CheckIfPointInAria2D(MIDDLEX, MIDDLEY, noktaSayi, X, Y, 3);
                                    if (AmsDraw.INTERSECTION == 1)
                                    {
                                        iYObj++;
                                        MeshLineYx1[iYObj] = Xx1; MeshLineYy1[iYObj] = Xy1;
                                        MeshLineYx2[iYObj] = Xx2; MeshLineYy2[iYObj] = Xy2;
                                    }
                                }
                            }
                        }

                        SHELLYSTART = StructuralModelAnalysisBridge.GetShellMeshLineYy1(i, j);
                    }

                    // _MinMaxY plays the role _MinMax had in the X pass. Slot 0 stays 0 and is
                    // filtered out, so bridge slots 1..iYObj are searched for an exact duplicate
                    // before each line is copied back.
                    _MinMaxY = new int[iYObj + 1];
                    for (int j = 1; j < iYObj + 1; j++) _MinMaxY[j] = j;

                    uniqueCount = 0;
                    for (int j = 1; j <= iYObj; j++)
                    {
                        StructuralModelAnalysisBridge.SetShellMeshLineYx1(i, j, 0);
                        StructuralModelAnalysisBridge.SetShellMeshLineYy1(i, j, 0);
                        StructuralModelAnalysisBridge.SetShellMeshLineYx2(i, j, 0);
                        StructuralModelAnalysisBridge.SetShellMeshLineYy2(i, j, 0);
                    }
                    for (int j = 1; j <= iYObj; j++)
                    {
                        var aktarilacakMeshLine = _MinMaxY.Where(x => x != 0 && StructuralModelAnalysisBridge.GetShellMeshLineYx1(i, x) == MeshLineYx1[j] && StructuralModelAnalysisBridge.GetShellMeshLineYy1(i, x) == MeshLineYy1[j] && StructuralModelAnalysisBridge.GetShellMeshLineYx2(i, x) == MeshLineYx2[j] && StructuralModelAnalysisBridge.GetShellMeshLineYy2(i, x) == MeshLineYy2[j]).ToArray();
                        if (aktarilacakMeshLine.Length == 0)
                        {
                            uniqueCount++;
                            StructuralModelAnalysisBridge.SetShellMeshLineYx1(i, uniqueCount, MeshLineYx1[j]);
                            StructuralModelAnalysisBridge.SetShellMeshLineYy1(i, uniqueCount, MeshLineYy1[j]);
                            StructuralModelAnalysisBridge.SetShellMeshLineYx2(i, uniqueCount, MeshLineYx2[j]);
                            StructuralModelAnalysisBridge.SetShellMeshLineYy2(i, uniqueCount, MeshLineYy2[j]);
                            StructuralModelAnalysisBridge.SetShellMeshLineYz1(i, uniqueCount, SHELLZSTART);
                            StructuralModelAnalysisBridge.SetShellMeshLineYz2(i, uniqueCount, SHELLZSTART);
                        }
                    }

                    // The stored Y count becomes the number of distinct Y lines.
                    StructuralModelAnalysisBridge.SetShellNumberOfMeshLinesY(i, uniqueCount);
                }
                else if (pInT == (int)enumShellType.Wall || isFloorType0)
                {
                    // WALL / 4-point FLOOR / FOOTING: mesh lines along the four edges
                    int joint1 = StructuralModelAnalysisBridge.GetShellJointNo(i, 4);
                    // The corners are taken with a rotated start: joint1 is the shell's fourth
                    // joint, joint2 its first, joint3 its second and joint4 its third. After the
                    // swap further down, X lines join matching points on shell edges 4→1 and 3→2,
                    // and Y lines join matching points on edges 4→3 and 1→2.
                    int joint2 = StructuralModelAnalysisBridge.GetShellJointNo(i, 1);
                    int joint3 = StructuralModelAnalysisBridge.GetShellJointNo(i, 2);
                    int joint4 = StructuralModelAnalysisBridge.GetShellJointNo(i, 3);

                    // numberOfX and numberOfY are division counts, not line counts. When alhala is
                    // nonzero they start from the stored counts minus 1, because a finished run
                    // stores one more line than it has divisions.
                    int numberOfX = Myglobals.NumberOfMeshLinesX;
                    int numberOfY = Myglobals.NumberOfMeshLinesY;
                    double distance = Myglobals.MeshDictance;
                    if (alhala != 0)
                    {
                        numberOfX = StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesX(i) - 1;
                        numberOfY = StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesY(i) - 1;
                        distance = StructuralModelAnalysisBridge.GetShellMeshDistance(i);
                    }
                    // A stored distance above 1e-9 replaces both the global distance and the
                    // alhala distance. Floors and footings with a max-distance type replace it
                    // again below.
                    double storedDistancePw = StructuralModelAnalysisBridge.GetShellMeshDistance(i);
                    if (storedDistancePw > 1e-9)
                        distance = storedDistancePw;

                    // Counts are clamped to at least one division, so even a shell with nothing
                    // stored gets its two boundary lines in each direction.
                    if (numberOfX < 1) numberOfX = 1;
                    if (numberOfY < 1) numberOfY = 1;

                    int shellMeshType = StructuralModelAnalysisBridge.GetShellMeshType(i);
                    bool useLineCounts, useMaxDistance;
                    // For a wall, Spandrel2x2InSAP uses the line counts, MaxDistance derives the
                    // counts from the edge lengths, and Structural forces one division each way,
                    // giving only the boundary lines. Any other wall mesh type sets neither flag,
                    // so the counts already stored for the shell are used unchanged.
                    if (pInT == (int)enumShellType.Wall)
                    {
                        useLineCounts = shellMeshType == (int)enumMeshType.Spandrel2x2InSAP;
                        useMaxDistance = shellMeshType == (int)enumMeshType.MaxDistance;
                        if (shellMeshType == (int)enumMeshType.Structural)
                        {
                            StructuralModelAnalysisBridge.SetShellNumberOfMeshLinesX(i, 1);
                            StructuralModelAnalysisBridge.SetShellNumberOfMeshLinesY(i, 1);
                        }
                    }
                    else
                    {
                        // For a floor or footing, StructuralPlusAuxiliary uses line counts, while
                        // Structural and SpandrelTo4x8InFEView derive counts from distancex, or
                        // from ResolveFloorFootingMeshDistance when distancex is not above 1e-9.
                        // With line counts and alhala 0, counts already stored for the shell take
                        // priority over the global ones.
                        useLineCounts = shellMeshType == (int)enumMeshType.StructuralPlusAuxiliary;
                        useMaxDistance = shellMeshType == (int)enumMeshType.Structural
                                         || shellMeshType == (int)enumMeshType.SpandrelTo4x8InFEView;
                        if (useMaxDistance)
                            distance = distancex > 1e-9 ? distancex : ResolveFloorFootingMeshDistance(i);
                        if (useLineCounts && alhala == 0)
                        {
                            int storedX = StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesX(i);
                            int storedY = StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesY(i);
                            if (storedX >= 1) numberOfX = storedX;
                            if (storedY >= 1) numberOfY = storedY;
                        }
                        if (numberOfX < 1) numberOfX = 1;
                        if (numberOfY < 1) numberOfY = 1;
                    }

                    if (useLineCounts)
                    {
                        StructuralModelAnalysisBridge.SetShellNumberOfMeshLinesX(i, numberOfX);
                        StructuralModelAnalysisBridge.SetShellNumberOfMeshLinesY(i, numberOfY);
                    }

                    // Number of divisions from the maximum mesh distance
                    if (useMaxDistance)
                    {
                        // A distance that is still about zero falls back to 1.25, so the division
                        // below stays finite. The X count comes from edge joint1→joint2 and the Y
                        // count from joint1→joint4, which at this point is the shell's third
                        // joint. For example, an edge of 7.5 with distance 2 gives ceil(3.75) = 4
                        // divisions, and Math.Max keeps at least one.
                        if (distance < 1e-9) distance = 1.25;
                        Xx1 = StructuralModelAnalysisBridge.GetX(joint1);
                        Xy1 = StructuralModelAnalysisBridge.GetY(joint1);
                        Xz1 = StructuralModelAnalysisBridge.GetZ(joint1);
                        Xx2 = StructuralModelAnalysisBridge.GetX(joint2);
                        Xy2 = StructuralModelAnalysisBridge.GetY(joint2);
                        Xz2 = StructuralModelAnalysisBridge.GetZ(joint2);
                        LENGTH = Math.Sqrt(Math.Pow((Xx2 - Xx1), 2) + Math.Pow((Xy2 - Xy1), 2) + Math.Pow((Xz2 - Xz1), 2));
                        StructuralModelAnalysisBridge.SetShellNumberOfMeshLinesX(i, Math.Max(1, Convert.ToInt32(Math.Ceiling(LENGTH / distance))));

                        Xx1 = StructuralModelAnalysisBridge.GetX(joint1);
                        Xy1 = StructuralModelAnalysisBridge.GetY(joint1);
                        Xz1 = StructuralModelAnalysisBridge.GetZ(joint1);
                        Xx2 = StructuralModelAnalysisBridge.GetX(joint4);
                        Xy2 = StructuralModelAnalysisBridge.GetY(joint4);
                        Xz2 = StructuralModelAnalysisBridge.GetZ(joint4);
                        LENGTH = Math.Sqrt(Math.Pow((Xx2 - Xx1), 2) + Math.Pow((Xy2 - Xy1), 2) + Math.Pow((Xz2 - Xz1), 2));
                        StructuralModelAnalysisBridge.SetShellNumberOfMeshLinesY(i, Math.Max(1, Convert.ToInt32(Math.Ceiling(LENGTH / distance))));
                    }

                    // X lines, first end points: joint1 -> joint2
                    Xx1 = StructuralModelAnalysisBridge.GetX(joint1); Xy1 = StructuralModelAnalysisBridge.GetY(joint1); Xz1 = StructuralModelAnalysisBridge.GetZ(joint1);
                    // The first end point of each X line lies on joint1→joint2. Slot 1 is joint1,
                    // slot N+1 is joint2, and slots 2..N step by LENGTH / N along the unit
                    // direction, where N is the division count still stored in the bridge. With N
                    // = 4 on a length of 8, the inner points sit 2, 4 and 6 from joint1. A
                    // zero-length edge makes the direction NaN, which reaches only slots 2..N.
                    Xx2 = StructuralModelAnalysisBridge.GetX(joint2); Xy2 = StructuralModelAnalysisBridge.GetY(joint2); Xz2 = StructuralModelAnalysisBridge.GetZ(joint2);
                    LENGTH = Math.Sqrt(Math.Pow((Xx2 - Xx1), 2) + Math.Pow((Xy2 - Xy1), 2) + Math.Pow((Xz2 - Xz1), 2));
                    dirX = (Xx2 - Xx1) / LENGTH; dirY = (Xy2 - Xy1) / LENGTH; dirZ = (Xz2 - Xz1) / LENGTH;
                    STEP = LENGTH / StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesX(i);
                    StructuralModelAnalysisBridge.SetShellMeshLineXx1(i, 1, Xx1); StructuralModelAnalysisBridge.SetShellMeshLineXy1(i, 1, Xy1); StructuralModelAnalysisBridge.SetShellMeshLineXz1(i, 1, Xz1);
                    StructuralModelAnalysisBridge.SetShellMeshLineXx1(i, StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesX(i) + 1, Xx2);
                    StructuralModelAnalysisBridge.SetShellMeshLineXy1(i, StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesX(i) + 1, Xy2);
                    StructuralModelAnalysisBridge.SetShellMeshLineXz1(i, StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesX(i) + 1, Xz2);
                    for (int KKK = 2; KKK <= StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesX(i); KKK++)
                    {
                        StructuralModelAnalysisBridge.SetShellMeshLineXx1(i, KKK, Xx1 + dirX * (KKK - 1) * STEP);
                        StructuralModelAnalysisBridge.SetShellMeshLineXy1(i, KKK, Xy1 + dirY * (KKK - 1) * STEP);
                        StructuralModelAnalysisBridge.SetShellMeshLineXz1(i, KKK, Xz1 + dirZ * (KKK - 1) * STEP);
                    }

                    // swap joint3 / joint4
                    int swapJoint = joint4;
                    // After the swap joint3 is the shell's third joint and joint4 its second. The
                    // second end points therefore run along the edge opposite joint1→joint2 in the
                    // same sense, and line k joins the k-th points of both edges.
                    joint4 = joint3;
                    joint3 = swapJoint;

                    // X lines, second end points: joint3 -> joint4
                    Xx1 = StructuralModelAnalysisBridge.GetX(joint3); Xy1 = StructuralModelAnalysisBridge.GetY(joint3); Xz1 = StructuralModelAnalysisBridge.GetZ(joint3);
                    // The second end points reuse the same division count, so both edges are split
                    // into the same number of parts even when their lengths differ.
                    Xx2 = StructuralModelAnalysisBridge.GetX(joint4); Xy2 = StructuralModelAnalysisBridge.GetY(joint4); Xz2 = StructuralModelAnalysisBridge.GetZ(joint4);
                    LENGTH = Math.Sqrt(Math.Pow((Xx2 - Xx1), 2) + Math.Pow((Xy2 - Xy1), 2) + Math.Pow((Xz2 - Xz1), 2));
                    dirX = (Xx2 - Xx1) / LENGTH; dirY = (Xy2 - Xy1) / LENGTH; dirZ = (Xz2 - Xz1) / LENGTH;
                    STEP = LENGTH / StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesX(i);
                    StructuralModelAnalysisBridge.SetShellMeshLineXx2(i, 1, Xx1); StructuralModelAnalysisBridge.SetShellMeshLineXy2(i, 1, Xy1); StructuralModelAnalysisBridge.SetShellMeshLineXz2(i, 1, Xz1);
                    StructuralModelAnalysisBridge.SetShellMeshLineXx2(i, StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesX(i) + 1, Xx2);
                    StructuralModelAnalysisBridge.SetShellMeshLineXy2(i, StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesX(i) + 1, Xy2);
                    StructuralModelAnalysisBridge.SetShellMeshLineXz2(i, StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesX(i) + 1, Xz2);
                    for (int KKK = 2; KKK <= StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesX(i); KKK++)
                    {
                        StructuralModelAnalysisBridge.SetShellMeshLineXx2(i, KKK, Xx1 + dirX * (KKK - 1) * STEP);
                        StructuralModelAnalysisBridge.SetShellMeshLineXy2(i, KKK, Xy1 + dirY * (KKK - 1) * STEP);
                        StructuralModelAnalysisBridge.SetShellMeshLineXz2(i, KKK, Xz1 + dirZ * (KKK - 1) * STEP);
                    }
                    // Only after both end-point sets are written does the count become the number
                    // of lines, N + 1. A later call with nonzero alhala subtracts that 1 back.
                    StructuralModelAnalysisBridge.SetShellNumberOfMeshLinesX(i, StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesX(i) + 1);

                    // Y lines, first end points: joint1 -> joint3
                    Xx1 = StructuralModelAnalysisBridge.GetX(joint1); Xy1 = StructuralModelAnalysisBridge.GetY(joint1); Xz1 = StructuralModelAnalysisBridge.GetZ(joint1);
                    // Y lines start on joint1→joint3, which is now the shell's fourth-to-third
                    // edge, and end on joint2→joint4, the first-to-second edge. Each edge is split
                    // into the stored Y division count in the same way as for X.
                    Xx2 = StructuralModelAnalysisBridge.GetX(joint3); Xy2 = StructuralModelAnalysisBridge.GetY(joint3); Xz2 = StructuralModelAnalysisBridge.GetZ(joint3);
                    LENGTH = Math.Sqrt(Math.Pow((Xx2 - Xx1), 2) + Math.Pow((Xy2 - Xy1), 2) + Math.Pow((Xz2 - Xz1), 2));
                    dirX = (Xx2 - Xx1) / LENGTH; dirY = (Xy2 - Xy1) / LENGTH; dirZ = (Xz2 - Xz1) / LENGTH;
                    STEP = LENGTH / StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesY(i);
                    StructuralModelAnalysisBridge.SetShellMeshLineYx1(i, 1, Xx1); StructuralModelAnalysisBridge.SetShellMeshLineYy1(i, 1, Xy1); StructuralModelAnalysisBridge.SetShellMeshLineYz1(i, 1, Xz1);
                    StructuralModelAnalysisBridge.SetShellMeshLineYx1(i, StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesY(i) + 1, Xx2);
                    StructuralModelAnalysisBridge.SetShellMeshLineYy1(i, StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesY(i) + 1, Xy2);
                    StructuralModelAnalysisBridge.SetShellMeshLineYz1(i, StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesY(i) + 1, Xz2);
                    for (int KKK = 2; KKK <= StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesY(i); KKK++)
                    {
                        StructuralModelAnalysisBridge.SetShellMeshLineYx1(i, KKK, Xx1 + dirX * (KKK - 1) * STEP);
                        StructuralModelAnalysisBridge.SetShellMeshLineYy1(i, KKK, Xy1 + dirY * (KKK - 1) * STEP);
                        StructuralModelAnalysisBridge.SetShellMeshLineYz1(i, KKK, Xz1 + dirZ * (KKK - 1) * STEP);
                    }

                    // Y lines, second end points: joint2 -> joint4
                    Xx1 = StructuralModelAnalysisBridge.GetX(joint2); Xy1 = StructuralModelAnalysisBridge.GetY(joint2); Xz1 = StructuralModelAnalysisBridge.GetZ(joint2);
                    Xx2 = StructuralModelAnalysisBridge.GetX(joint4); Xy2 = StructuralModelAnalysisBridge.GetY(joint4); Xz2 = StructuralModelAnalysisBridge.GetZ(joint4);
                    LENGTH = Math.Sqrt(Math.Pow((Xx2 - Xx1), 2) + Math.Pow((Xy2 - Xy1), 2) + Math.Pow((Xz2 - Xz1), 2));
                    dirX = (Xx2 - Xx1) / LENGTH; dirY = (Xy2 - Xy1) / LENGTH; dirZ = (Xz2 - Xz1) / LENGTH;
                    STEP = LENGTH / StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesY(i);
                    StructuralModelAnalysisBridge.SetShellMeshLineYx2(i, 1, Xx1); StructuralModelAnalysisBridge.SetShellMeshLineYy2(i, 1, Xy1); StructuralModelAnalysisBridge.SetShellMeshLineYz2(i, 1, Xz1);
                    StructuralModelAnalysisBridge.SetShellMeshLineYx2(i, StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesY(i) + 1, Xx2);
                    StructuralModelAnalysisBridge.SetShellMeshLineYy2(i, StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesY(i) + 1, Xy2);
                    StructuralModelAnalysisBridge.SetShellMeshLineYz2(i, StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesY(i) + 1, Xz2);
                    for (int KKK = 2; KKK <= StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesY(i); KKK++)
                    {
                        StructuralModelAnalysisBridge.SetShellMeshLineYx2(i, KKK, Xx1 + dirX * (KKK - 1) * STEP);
                        StructuralModelAnalysisBridge.SetShellMeshLineYy2(i, KKK, Xy1 + dirY * (KKK - 1) * STEP);
                        StructuralModelAnalysisBridge.SetShellMeshLineYz2(i, KKK, Xz1 + dirZ * (KKK - 1) * STEP);
                    }
                    // As with X, the Y count is raised to the number of lines only after both
                    // end-point sets are written.
                    StructuralModelAnalysisBridge.SetShellNumberOfMeshLinesY(i, StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesY(i) + 1);
                    // The opening refinements run last, once both line sets and counts are final.
                    // Both are called for every shell in this branch, whether it is a wall, a
                    // footing or a floor.
                    WallOpeningRemesh.RefineWallMeshLinesAfterBuild(i);
                    SlabOpeningRemesh.RefineSlabMeshLinesAfterBuild(i);
                }
            }
        }
    }
}
