/*
 * Builds the finite-element mesh for one structural shell. It adds de-duplicated joints to the
 * shared JointMesh store and quadrilateral or polygonal elements to the shared ShellMesh store.
 * For grid-style shells, CalculateMeshJoints intersects every X mesh line with every Y mesh line
 * and forms quads directly from the ordered joint grid. For other type-1 shells, it gathers
 * corner, edge-crossing and interior-crossing joints and fills the LineX1Real…/AllLine fields.
 * FindAriasMesh then polygonizes those lines and fills AriaNo and the AriaPoint arrays, which are
 * mapped back to joints. Openings are dropped and the shell is committed last.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using MIBEZO.Analysis;
using MIBEZO.Core.Model;
using NetTopologySuite.Geometries;
using NetTopologySuite.Operation.Polygonize;
namespace MIBEZO
{
    partial class DROWcls
    {
        /// <summary>
        /// Meshes shell i, reading geometry through StructuralModelAnalysisBridge and appending to
        /// JointMesh and ShellMesh. If a joint or element allocation fails, it returns at once,
        /// which also skips the opening cleanup and CommitShell at the end. When meshing is not
        /// enabled, it still runs that cleanup and commits the shell.
        /// </summary>
        public void CalculateMeshJoints(int i)
        {
            // Meshing is turned on for every type-2 shell, but for types 1 and 4 only when
            // FloorOrFootingWantsFeMesh(i) agrees. Any other type is left unmeshed.
            int meshEnabled = 0;
            int shellSection = StructuralModelAnalysisBridge.GetShellSection(i);
            int shellType = StructuralModelAnalysisBridge.GetShellType(i);
            if (shellType == 1 && FloorOrFootingWantsFeMesh(i))
                meshEnabled = 1;
            if (shellType == 2)
                meshEnabled = 1;
            if (shellType == 4 && FloorOrFootingWantsFeMesh(i))
                meshEnabled = 1;
            if (meshEnabled == 1)
            {


                double x1 = 0d;
                double y1 = 0d;
                double z1 = 0d;
                double x2 = 0d;
                double y2 = 0d;
                double z2 = 0d;
                double x3 = 0d;
                double y3 = 0d;
                double z3 = 0d;
                double x4 = 0d;
                double y4 = 0d;
                double z4 = 0d;
                int jointCount = 0;
                int meshType = StructuralModelAnalysisBridge.GetShellMeshType(i);
                // A four-point type-1 shell that wants an FE mesh and has mesh type 0, 3 or 4 is
                // sent down the regular grid path below instead of the polygonizing path. This
                // flag also excludes it from the type-1 block further down.
                bool isLShapedFloorWallAttach = shellType == 1
                    && StructuralModelAnalysisBridge.GetShellPointNumbers(i) == 4
                    && FloorOrFootingWantsFeMesh(i)
                    && (meshType == 0
                        || meshType == 3
                        || meshType == 4);
                if (shellType == 2 || shellType == 4 || isLShapedFloorWallAttach)
                {
                    // Holds the JointMesh index of each X/Y line crossing, in X-major order. Index
                    // (lineX-1)*nY + lineY is used, with slot 0 unused. Quad building below relies
                    // on that exact order. It assumes every X line meets every Y line, since a
                    // missed crossing shifts all later entries.
                    int[] gridJoints = new int[10000];
                    for (int lineX = 1; lineX <= StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesX(i); lineX++)
                    {
                        x1 = StructuralModelAnalysisBridge.GetShellMeshLineXx1(i, lineX);
                        y1 = StructuralModelAnalysisBridge.GetShellMeshLineXy1(i, lineX);
                        z1 = StructuralModelAnalysisBridge.GetShellMeshLineXz1(i, lineX);
                        x2 = StructuralModelAnalysisBridge.GetShellMeshLineXx2(i, lineX);
                        y2 = StructuralModelAnalysisBridge.GetShellMeshLineXy2(i, lineX);
                        z2 = StructuralModelAnalysisBridge.GetShellMeshLineXz2(i, lineX);
                        for (int lineY = 1; lineY <= StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesY(i); lineY++)
                        {
                            x3 = StructuralModelAnalysisBridge.GetShellMeshLineYx1(i, lineY);
                            y3 = StructuralModelAnalysisBridge.GetShellMeshLineYy1(i, lineY);
                            z3 = StructuralModelAnalysisBridge.GetShellMeshLineYz1(i, lineY);
                            x4 = StructuralModelAnalysisBridge.GetShellMeshLineYx2(i, lineY);
                            y4 = StructuralModelAnalysisBridge.GetShellMeshLineYy2(i, lineY);
                            z4 = StructuralModelAnalysisBridge.GetShellMeshLineYz2(i, lineY);
                            // If a Y mesh line has both endpoints within 0.001 on every axis, it
                            // is treated as a point. Its start is then used directly as the
                            // crossing rather than asking the 3D line intersection to handle a
                            // zero-length segment.
                            if (Math.Abs(x3 - x4) < 0.001 & Math.Abs(y3 - y4) < 0.001 & Math.Abs(z3 - z4) < 0.001)
                            {
                                TheX0 = x3;
                                TheY0 = y3;
                                TheZ0 = z3;
                                INTERSECTION = 1;
                            }
                            else
                            {
                                INTERSECTION = 0;
                                // AmsDraw returns its result through its Xdouble/Ydouble/Zdouble
                                // and INTERSECTION fields. These are copied into this class's
                                // shared TheX0/TheY0/TheZ0 and INTERSECTION before the next call
                                // overwrites them.
                                AmsDraw.TwoLinesIntersection3D(1, x1, y1, z1, x2, y2, z2, x3, y3, z3, x4, y4, z4);
                                TheX0 = AmsDraw.Xdouble;
                                TheY0 = AmsDraw.Ydouble;
                                TheZ0 = AmsDraw.Zdouble;
                                INTERSECTION = AmsDraw.INTERSECTION;
                            }
                            if (INTERSECTION == 1)
                            {
                                int found = 0;
                                int jointIndex = 0;
                                // This is a linear search for an existing joint within 0.001 on
                                // each axis. It lets neighbouring shells and repeated crossings
                                // share one joint instead of creating duplicates.
                                for (int k = 1; k <= JointMesh.Number; k++)
                                {
                                    if (Math.Abs(JointMesh.XReal[k] - TheX0) < 0.001 &
                                        Math.Abs(JointMesh.YReal[k] - TheY0) < 0.001 &
                                        Math.Abs(JointMesh.ZReal[k] - TheZ0) < 0.001)
                                    {
                                        found = 1;
                                        jointIndex = k;
                                        break;
                                    }
                                }
                                if (found == 0)
                                {
                                    // After a successful allocation, the new joint is written at
                                    // slot JointMesh.Number. That slot becomes the joint's index.
                                    if (!LegacyJointMeshAllocator.TryAllocateNext(true))
                                        return;
                                    JointMesh.XReal[JointMesh.Number] = TheX0;
                                    JointMesh.YReal[JointMesh.Number] = TheY0;
                                    JointMesh.ZReal[JointMesh.Number] = TheZ0;
                                    JointMesh.InShell[JointMesh.Number] = i;
                                    jointIndex = JointMesh.Number;
                                }
                                jointCount = jointCount + 1;
                                gridJoints[jointCount] = jointIndex;
                            }
                        }
                    }
                    // A grid of nX by nY lines has (nX-1)*(nY-1) cells. For example, 4 X lines and
                    // 3 Y lines give 3*2 = 6 quads. Room is reserved for all of them, even though
                    // cells inside openings are skipped below.
                    int cellsX = StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesX(i) - 1;
                    int cellsY = StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesY(i) - 1;
                    int cellCount = cellsX * cellsY;
                    if (!LegacyShellMeshAllocator.EnsureAdditional(cellCount, true))
                        return;
                    int gridIndex = 0;
                    // gridIndex points at the cell's lower-left joint, (cx-1)*(cellsY+1)+cy.
                    // Corners are that joint, the next one on the same X line, and the matching
                    // two on the next X line, nY = cellsY+1 slots further on. With 3x3 lines, cell
                    // (1,1) uses joints 1,2,5,4 and cell (2,1) uses 4,5,8,7.
                    for (int cx = 1; cx <= cellsX; cx++)
                    {
                        for (int cy = 1; cy <= cellsY; cy++)
                        {
                            gridIndex = gridIndex + 1;
                            // gridIndex has already been advanced, so skipping a cell inside a
                            // wall or slab opening leaves the numbering of the following cells
                            // aligned.
                            if (WallOpeningRemesh.QuadInsideOpening(i, cx, cy,
                                       cellsX + 1, cellsY + 1)
                                || SlabOpeningRemesh.QuadInsideOpening(i, cx, cy,
                                       cellsX + 1, cellsY + 1))
                                continue;
                            if (!LegacyShellMeshAllocator.TryAllocateNext(true))
                                return;
                            ShellMesh.PointNumbers[ShellMesh.Number] = 4;
                            ShellMesh.JointNo[ShellMesh.Number, 1] = gridJoints[gridIndex];
                            ShellMesh.JointNo[ShellMesh.Number, 2] = gridJoints[gridIndex + 1];
                            ShellMesh.JointNo[ShellMesh.Number, 3] = gridJoints[gridIndex + 2 + cellsY];
                            ShellMesh.JointNo[ShellMesh.Number, 4] = gridJoints[gridIndex + 1 + cellsY];
                            ShellMesh.InShell[ShellMesh.Number] = i;
                        }
                        // This extra step moves past the last joint of the current X line, which
                        // starts no cell. Without it, the next column would be offset by one.
                        gridIndex = gridIndex + 1;
                    }
                }

                // This is the polygonizing path for type-1 shells not handled by the grid. It
                // works in plan, in 2D at a single elevation.
                if (shellType == 1 && !isLShapedFloorWallAttach)
                {


                    // These are 1-based parallel arrays over the collected joints. jointList holds
                    // the JointMesh index. The other arrays record the last mesh line X, mesh line
                    // Y or shell edge found through that joint.
                    int[] meshLineXOfJoint = new int[10000];
                    int[] meshLineYOfJoint = new int[10000];
                    int[] edgeOfJoint = new int[10000];
                    int[] jointList = new int[10000];
                    jointCount = 0;
                    // Every joint made on this path takes the Z of the shell's first corner, so
                    // the shell is treated as flat at that elevation.
                    double shellZ = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetShellJointNo(i, 1));
                    // The shell's own corners are collected first, so they always head jointList
                    // and carry their corner number as edge.
                    for (int corner = 1; corner <= StructuralModelAnalysisBridge.GetShellPointNumbers(i); corner++)
                    {
                        int cornerJoint = StructuralModelAnalysisBridge.GetShellJointNo(i, corner);
                        x1 = StructuralModelAnalysisBridge.GetX(cornerJoint);
                        y1 = StructuralModelAnalysisBridge.GetY(cornerJoint);
                        int found = 0;
                        int jointIndex = 0;
                        for (int k = 1; k <= JointMesh.Number; k++)
                        {
                            if (Math.Abs(JointMesh.XReal[k] - x1) < 0.001 &
                                Math.Abs(JointMesh.YReal[k] - y1) < 0.001 &
                                Math.Abs(JointMesh.ZReal[k] - shellZ) < 0.001)
                            {
                                found = 1;
                                jointIndex = k;
                                break;
                            }
                        }
                        if (found == 0)
                        {
                            if (!LegacyJointMeshAllocator.TryAllocateNext(true))
                                return;
                            JointMesh.XReal[JointMesh.Number] = x1;
                            JointMesh.YReal[JointMesh.Number] = y1;
                            JointMesh.ZReal[JointMesh.Number] = shellZ;
                            JointMesh.InShell[JointMesh.Number] = i;
                            jointIndex = JointMesh.Number;
                        }
                        jointCount = jointCount + 1;
                        jointList[jointCount] = jointIndex;
                        edgeOfJoint[jointCount] = corner;
                    }

                    // Each shell edge runs from corner edge to corner edge+1, wrapping from the
                    // last corner back to corner 1. Each edge is crossed with every X line and
                    // every Y line to add the boundary joints where mesh lines meet it.
                    for (int edge = 1; edge <= StructuralModelAnalysisBridge.GetShellPointNumbers(i); edge++)
                    {
                        int startJoint = StructuralModelAnalysisBridge.GetShellJointNo(i, edge);
                        int endJoint = StructuralModelAnalysisBridge.GetShellJointNo(i, edge + 1);
                        if (edge == StructuralModelAnalysisBridge.GetShellPointNumbers(i))
                            endJoint = StructuralModelAnalysisBridge.GetShellJointNo(i, 1);
                        x1 = StructuralModelAnalysisBridge.GetX(startJoint);
                        y1 = StructuralModelAnalysisBridge.GetY(startJoint);
                        x2 = StructuralModelAnalysisBridge.GetX(endJoint);
                        y2 = StructuralModelAnalysisBridge.GetY(endJoint);
                        for (int lineX = 1;
                             lineX <= StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesX(i);
                             lineX++)
                        {
                            x3 = StructuralModelAnalysisBridge.GetShellMeshLineXx1(i, lineX);
                            y3 = StructuralModelAnalysisBridge.GetShellMeshLineXy1(i, lineX);
                            x4 = StructuralModelAnalysisBridge.GetShellMeshLineXx2(i, lineX);
                            y4 = StructuralModelAnalysisBridge.GetShellMeshLineXy2(i, lineX);
                            INTERSECTION = 0;
                            AmsDraw.TwoLinesIntersection2D(x1, y1, x2, y2, x3, y3, x4, y4);
                            TheX0 = AmsDraw.Xdouble;
                            TheY0 = AmsDraw.Ydouble;
                            INTERSECTION = AmsDraw.INTERSECTION;
                            if (INTERSECTION == 1)
                            {
                                int found = 0;
                                int jointIndex = 0;
                                for (int k = 1; k <= JointMesh.Number; k++)
                                {
                                    if (Math.Abs(JointMesh.XReal[k] - TheX0) < 0.001 &
                                        Math.Abs(JointMesh.YReal[k] - TheY0) < 0.001 &
                                        Math.Abs(JointMesh.ZReal[k] - shellZ) < 0.001)
                                    {
                                        found = 1;
                                        jointIndex = k;
                                        break;
                                    }
                                }
                                if (found == 0)
                                {
                                    if (!LegacyJointMeshAllocator.TryAllocateNext(true))
                                        return;
                                    JointMesh.XReal[JointMesh.Number] = TheX0;
                                    JointMesh.YReal[JointMesh.Number] = TheY0;
                                    JointMesh.ZReal[JointMesh.Number] = shellZ;
                                    JointMesh.InShell[JointMesh.Number] = i;
                                    jointIndex = JointMesh.Number;
                                }
                                // A crossing may land on a joint already listed, such as a corner
                                // or a point where an X and a Y line meet on the edge. In that
                                // case only its line and edge tags are updated, so each joint
                                // appears once in jointList.
                                bool alreadyListed = false;
                                for (int n = 1; n <= jointCount; n++)
                                {
                                    if (jointIndex == jointList[n])
                                    {
                                        meshLineXOfJoint[n] = lineX;
                                        edgeOfJoint[n] = edge;
                                        alreadyListed = true;
                                        break;
                                    }
                                }
                                if (!alreadyListed)
                                {
                                    jointCount = jointCount + 1;
                                    jointList[jointCount] = jointIndex;
                                    meshLineXOfJoint[jointCount] = lineX;
                                    edgeOfJoint[jointCount] = edge;
                                }
                            }
                        }

                        for (int lineY = 1;
                             lineY <= StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesY(i);
                             lineY++)
                        {
                            x3 = StructuralModelAnalysisBridge.GetShellMeshLineYx1(i, lineY);
                            y3 = StructuralModelAnalysisBridge.GetShellMeshLineYy1(i, lineY);
                            x4 = StructuralModelAnalysisBridge.GetShellMeshLineYx2(i, lineY);
                            y4 = StructuralModelAnalysisBridge.GetShellMeshLineYy2(i, lineY);
                            INTERSECTION = 0;
                            AmsDraw.TwoLinesIntersection2D(x1, y1, x2, y2, x3, y3, x4, y4);
                            TheX0 = AmsDraw.Xdouble;
                            TheY0 = AmsDraw.Ydouble;
                            INTERSECTION = AmsDraw.INTERSECTION;
                            if (INTERSECTION == 1)
                            {
                                int found = 0;
                                int jointIndex = 0;
                                for (int k = 1; k <= JointMesh.Number; k++)
                                {
                                    if (Math.Abs(JointMesh.XReal[k] - TheX0) < 0.001 &
                                        Math.Abs(JointMesh.YReal[k] - TheY0) < 0.001 &
                                        Math.Abs(JointMesh.ZReal[k] - shellZ) < 0.001)
                                    {
                                        found = 1;
                                        jointIndex = k;
                                        break;
                                    }
                                }
                                if (found == 0)
                                {
                                    if (!LegacyJointMeshAllocator.TryAllocateNext(true))
                                        return;
                                    JointMesh.XReal[JointMesh.Number] = TheX0;
                                    JointMesh.YReal[JointMesh.Number] = TheY0;
                                    JointMesh.ZReal[JointMesh.Number] = shellZ;
                                    JointMesh.InShell[JointMesh.Number] = i;
                                    jointIndex = JointMesh.Number;
                                }
                                bool alreadyListed = false;
                                for (int n = 1; n <= jointCount; n++)
                                {
                                    if (jointIndex == jointList[n])
                                    {
                                        meshLineYOfJoint[n] = lineY;
                                        edgeOfJoint[n] = edge;
                                        alreadyListed = true;
                                        break;
                                    }
                                }
                                if (!alreadyListed)
                                {
                                    jointCount = jointCount + 1;
                                    jointList[jointCount] = jointIndex;
                                    meshLineYOfJoint[jointCount] = lineY;
                                    edgeOfJoint[jointCount] = edge;
                                }
                            }
                        }
                    }

                    // Adds the interior joints where X and Y mesh lines cross. A crossing already
                    // listed, for instance on an edge, gets both its line tags set rather than a
                    // new entry.
                    for (int lineX = 1;
                         lineX <= StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesX(i);
                         lineX++)
                    {
                        x1 = StructuralModelAnalysisBridge.GetShellMeshLineXx1(i, lineX);
                        y1 = StructuralModelAnalysisBridge.GetShellMeshLineXy1(i, lineX);
                        x2 = StructuralModelAnalysisBridge.GetShellMeshLineXx2(i, lineX);
                        y2 = StructuralModelAnalysisBridge.GetShellMeshLineXy2(i, lineX);
                        for (int lineY = 1;
                             lineY <= StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesY(i);
                             lineY++)
                        {
                            x3 = StructuralModelAnalysisBridge.GetShellMeshLineYx1(i, lineY);
                            y3 = StructuralModelAnalysisBridge.GetShellMeshLineYy1(i, lineY);
                            x4 = StructuralModelAnalysisBridge.GetShellMeshLineYx2(i, lineY);
                            y4 = StructuralModelAnalysisBridge.GetShellMeshLineYy2(i, lineY);
                            INTERSECTION = 0;
                            AmsDraw.TwoLinesIntersection2D(x1, y1, x2, y2, x3, y3, x4, y4);
                            TheX0 = AmsDraw.Xdouble;
                            TheY0 = AmsDraw.Ydouble;
                            INTERSECTION = AmsDraw.INTERSECTION;
                            if (INTERSECTION == 1)
                            {
                                int found = 0;
                                int jointIndex = 0;
                                for (int k = 1; k < JointMesh.Number + 1; k++)
                                {
                                    if (Math.Abs(JointMesh.XReal[k] - TheX0) < 0.001 &
                                        Math.Abs(JointMesh.YReal[k] - TheY0) < 0.001 &
                                        Math.Abs(JointMesh.ZReal[k] - shellZ) < 0.001)
                                    {
                                        found = 1;
                                        jointIndex = k;
                                        break;
                                    }
                                }
                                if (found == 0)
                                {
                                    if (!LegacyJointMeshAllocator.TryAllocateNext(true))
                                        return;
                                    JointMesh.XReal[JointMesh.Number] = TheX0;
                                    JointMesh.YReal[JointMesh.Number] = TheY0;
                                    JointMesh.ZReal[JointMesh.Number] = shellZ;
                                    JointMesh.InShell[JointMesh.Number] = i;
                                    jointIndex = JointMesh.Number;
                                }
                                bool alreadyListed = false;
                                for (int n = 1; n <= jointCount; n++)
                                {
                                    if (jointIndex == jointList[n])
                                    {
                                        meshLineXOfJoint[n] = lineX;
                                        meshLineYOfJoint[n] = lineY;
                                        alreadyListed = true;
                                        break;
                                    }
                                }
                                if (!alreadyListed)
                                {
                                    jointCount = jointCount + 1;
                                    jointList[jointCount] = jointIndex;
                                    meshLineXOfJoint[jointCount] = lineX;
                                    meshLineYOfJoint[jointCount] = lineY;
                                }
                            }
                        }
                    }

                    // The collected joints are copied into the 1-based PointXReal/PointYReal
                    // fields, with slot 0 unused. Areas found later are matched back to jointList
                    // through them.
                    PointNumber2d = jointCount;
                    PointXReal = new double[PointNumber2d + 1];
                    PointYReal = new double[PointNumber2d + 1];
                    for (int p = 1; p <= PointNumber2d; p++)
                    {
                        int jointIndex = jointList[p];
                        PointXReal[p] = JointMesh.XReal[jointIndex];
                        PointYReal[p] = JointMesh.YReal[jointIndex];
                    }
                    AllLine = StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesX(i) +
                              StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesY(i) +
                              StructuralModelAnalysisBridge.GetShellPointNumbers(i);
                    LineX1Real = new double[AllLine + 1];
                    LineY1Real = new double[AllLine + 1];
                    LineX2Real = new double[AllLine + 1];
                    LineY2Real = new double[AllLine + 1];

                    int first = 0;
                    int last = StructuralModelAnalysisBridge.GetShellPointNumbers(i);
                    for (int edge = first + 1; edge <= last; edge++)
                    {
                        int startJoint = StructuralModelAnalysisBridge.GetShellJointNo(i, edge);
                        int endJoint = StructuralModelAnalysisBridge.GetShellJointNo(i, edge + 1);
                        if (edge == last)
                        {
                            endJoint = StructuralModelAnalysisBridge.GetShellJointNo(i, 1);
                        }
                        else
                        {
                            endJoint = StructuralModelAnalysisBridge.GetShellJointNo(i, edge + 1);
                        }

                        x1 = StructuralModelAnalysisBridge.GetX(startJoint);
                        y1 = StructuralModelAnalysisBridge.GetY(startJoint);
                        x2 = StructuralModelAnalysisBridge.GetX(endJoint);
                        y2 = StructuralModelAnalysisBridge.GetY(endJoint);
                        LineX1Real[edge] = x1;
                        LineY1Real[edge] = y1;
                        LineX2Real[edge] = x2;
                        LineY2Real[edge] = y2;
                    }

                    // first and last are reused to shift each group of lines behind the previous
                    // one. meshLine = lineIndex - first then gives the mesh line's own 1-based
                    // number.
                    first = last;
                    last = first + StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesX(i);
                    for (int lineIndex = first + 1; lineIndex <= last; lineIndex++)
                    {
                        int meshLine = lineIndex - first;
                        LineX1Real[lineIndex] = StructuralModelAnalysisBridge.GetShellMeshLineXx1(i, meshLine);
                        LineY1Real[lineIndex] = StructuralModelAnalysisBridge.GetShellMeshLineXy1(i, meshLine);
                        LineX2Real[lineIndex] = StructuralModelAnalysisBridge.GetShellMeshLineXx2(i, meshLine);
                        LineY2Real[lineIndex] = StructuralModelAnalysisBridge.GetShellMeshLineXy2(i, meshLine);
                    }

                    first = last;
                    last = first + StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesY(i);
                    for (int lineIndex = first + 1; lineIndex <= last; lineIndex++)
                    {
                        int meshLine = lineIndex - first;
                        LineX1Real[lineIndex] = StructuralModelAnalysisBridge.GetShellMeshLineYx1(i, meshLine);
                        LineY1Real[lineIndex] = StructuralModelAnalysisBridge.GetShellMeshLineYy1(i, meshLine);
                        LineX2Real[lineIndex] = StructuralModelAnalysisBridge.GetShellMeshLineYx2(i, meshLine);
                        LineY2Real[lineIndex] = StructuralModelAnalysisBridge.GetShellMeshLineYy2(i, meshLine);
                    }

                    // FindAriasMesh reads AllLine and the LineX1Real… arrays filled above. It
                    // writes AriaNo, AriaPointNo and AriaPointX/AriaPointY, which the loop below
                    // consumes.
                    forarias = 1;
                    FindAriasMesh();
                    // The areas are written straight into slots ShellMesh.Number+1 to
                    // ShellMesh.Number+AriaNo. ShellMesh.Number is then advanced once at the end,
                    // instead of allocating each element.
                    if (!LegacyShellMeshAllocator.EnsureAdditional(AriaNo, true))
                        return;

                    for (int meshIndex = ShellMesh.Number + 1; meshIndex <= ShellMesh.Number + AriaNo; meshIndex++)
                    {
                        int area = meshIndex - ShellMesh.Number;
                        // Polygon coordinate rings from NetTopologySuite close by repeating the
                        // first point. A triangle therefore arrives as 4 coordinates and is stored
                        // as 3 corners.
                        ShellMesh.PointNumbers[meshIndex] = AriaPointNo[area] - 1;
                        for (int corner = 1; corner <= ShellMesh.PointNumbers[meshIndex]; corner++)
                        {
                            // Each area vertex is mapped back to a joint by matching its plan
                            // coordinates within 0.001 against the collected points. The first
                            // match wins.
                            for (int p = 1; p <= PointNumber2d; p++)
                            {
                                if (Math.Abs(PointXReal[p] - AriaPointX[area, corner]) < 0.001 &
                                    Math.Abs(PointYReal[p] - AriaPointY[area, corner]) < 0.001)
                                {
                                    ShellMesh.JointNo[meshIndex, corner] = jointList[p];
                                    break;
                                }
                            }
                        }

                        ShellMesh.InShell[meshIndex] = i;
                    }

                    // This step must follow the loop, because meshIndex and area are both computed
                    // from the old ShellMesh.Number.
                    ShellMesh.Number = ShellMesh.Number + AriaNo;
                }
            }

            // Elements inside slab openings are removed for both paths. Any exception there is
            // swallowed, so CommitShell still runs.
            try
            {
                SlabOpeningRemesh.DropShellMeshInsideOpenings(i);
            }
            catch { }

            // This commit is reached whether or not the shell was meshed. It is skipped only by
            // the early returns on failed allocation.
            StructuralModelMutationService.CommitShell(i);
        }

        /// <summary>
        /// An alternative area finder over the same line fields. Unlike FindAriasMesh, it keeps the
        /// polygonizer's order rather than sorting by area, and it accepts the result only when
        /// more than one polygon is found. On any exception it also resets Myglobals.AriaNo.
        /// </summary>
        private void FindAriasMesh0()
        {
            try
            {
                AriaNo = 0;
                // With no lines, AriaNo stays 0 and the caller creates no elements.
                if (AllLine <= 0) return;

                var precisionModel = new NetTopologySuite.Geometries.PrecisionModel(1000);
                var geometryFactory = new NetTopologySuite.Geometries.GeometryFactory(precisionModel);

                List<Geometry> geometries = new List<Geometry>();
                for (int i = 1; i <= AllLine; i++)
                {
                    var start = new Coordinate(LineX1Real[i], LineY1Real[i]);
                    var end = new Coordinate(LineX2Real[i], LineY2Real[i]);
                    if (start.Distance(end) > 0.001)
                    {
                        var lineString = new LineString(new[] { start, end });
                        geometries.Add(lineString);
                    }
                }

                // If every segment was shorter than 0.001, geometries is empty. The index then
                // throws, and the catch leaves AriaNo at 0.
                Geometry unionedGeometry = geometries[0];
                for (int i = 1; i < geometries.Count; i++)
                {
                    // Unioning line strings one by one nodes them at their crossings. The
                    // polygonizer needs segments split at every intersection to close the
                    // individual cells.
                    unionedGeometry = unionedGeometry.Union(geometries[i]);
                }

                List<Geometry> lines = new List<Geometry>();
                for (int i = 0; i < unionedGeometry.NumGeometries; i++)
                {
                    lines.Add(unionedGeometry.GetGeometryN(i));
                }

                Polygonizer polygonizer = new Polygonizer();
                polygonizer.Add(lines);

                var polygons = polygonizer.GetPolygons();
                // A single polygon is not used here. AriaNo stays 0, and only the dangle count is
                // logged.
                if (polygons.Count > 1)
                {
                    AriaNo = polygons.Count;

                    int polygonIndex = 1;
                    foreach (Polygon polygon in polygons)
                    {
                        var coords = polygon.Coordinates;
                        int nhalfarias = coords.Length;
                        // The point count includes the closing repeat of the first vertex.
                        // Vertices are stored from index 1.
                        AriaPointNo[polygonIndex] = nhalfarias;
                        int tnhalfarias = 0;
                        while (tnhalfarias < nhalfarias)
                        {
                            AriaPointX[polygonIndex, tnhalfarias + 1] = coords[tnhalfarias].X;
                            AriaPointY[polygonIndex, tnhalfarias + 1] = coords[tnhalfarias].Y;
                            tnhalfarias++;
                        }

                        polygonIndex++;
                    }
                }
                else
                {
                    var danglingLines = polygonizer.GetDangles();
                    Debug.WriteLine($"Dangles count: {danglingLines.Count}");
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine("خطأ: " + ex.Message);
                AriaNo = 0;
                Myglobals.AriaNo = 0;
            }
        }

        /// <summary>
        /// Turns the AllLine segments in LineX1Real/LineY1Real/LineX2Real/LineY2Real (1-based) into
        /// closed plan areas. It does this by noding them with a union and running the
        /// NetTopologySuite polygonizer. It fills AriaNo, AriaPointNo and AriaPointX/AriaPointY in
        /// ascending-area order. AriaNo is 0 when there are no lines, no usable segments, no
        /// polygons or an exception.
        /// </summary>
        private void FindAriasMesh()
        {
            try
            {
                AriaNo = 0;
                if (AllLine <= 0) return;
                var geometries = new List<Geometry>();
                for (int i = 1; i <= AllLine; i++)
                {
                    var start = new Coordinate(LineX1Real[i], LineY1Real[i]);
                    var end = new Coordinate(LineX2Real[i], LineY2Real[i]);
                    // Segments of 0.001 or less are dropped. This tolerance matches the one used
                    // when collecting joints.
                    if (DistanceBetweenPoints(start, end) > 0.001)
                    {
                        var lineString = new LineString(new[] { start, end });
                        geometries.Add(lineString);
                    }
                }

                // This guard prevents indexing an empty list below when every segment was
                // degenerate.
                if (geometries.Count == 0) return;

                // The list returned here, not the raw segments, is what gets unioned and
                // polygonized. It is built with the same 0.001 tolerance.
                var extendedGeometries = ExtendLinesToNearbyPoints(geometries, 0.001);

                Geometry unionedGeometry = extendedGeometries[0];
                for (int i = 1; i < extendedGeometries.Count; i++)
                {
                    // Successive unions node the lines at every crossing. The Polygonizer only
                    // closes rings whose segments meet at shared endpoints.
                    unionedGeometry = unionedGeometry.Union(extendedGeometries[i]);
                }

                // Unwrap MultiLineString children into their single lines.
                var lines = new List<Geometry>();
                for (int i = 0; i < unionedGeometry.NumGeometries; i++)
                {
                    Geometry child = unionedGeometry.GetGeometryN(i);
                    if (child is NetTopologySuite.Geometries.MultiLineString multiLine)
                    {
                        for (int j = 0; j < multiLine.NumGeometries; j++)
                        {
                            lines.Add(multiLine.GetGeometryN(j));
                        }
                    }
                    else
                    {
                        lines.Add(child);
                    }
                }

                var polygonizer = new Polygonizer();
                polygonizer.Add(lines);
                var polygons = polygonizer.GetPolygons();

                // With no closed area, the dangling lines are counted in the debug output to help
                // diagnose mesh lines that fail to meet. AriaNo remains 0.
                if (polygons.Count < 1)
                {
                    var danglingLines = polygonizer.GetDangles();
                    Debug.WriteLine($"Dangles count: {danglingLines.Count}");
                    return;
                }

                // The polygons are sorted by ascending area, so area 1 is the smallest cell. The
                // caller numbers the new ShellMesh elements in this order. Take(polygons.Count)
                // keeps all of them.
                var ordered = polygons.Cast<Polygon>()
                    .OrderBy(p => p.Area)
                    .Take(polygons.Count)
                    .ToList();
                AriaNo = ordered.Count;

                int areaSortedIndex = 1;
                foreach (Polygon polygon in ordered)
                {
                    var coords = polygon.Coordinates;
                    int nhalfarias = coords.Length;
                    // The stored count includes the ring's closing point. The caller subtracts one
                    // to get the element's corner count.
                    AriaPointNo[areaSortedIndex] = nhalfarias;
                    int tnhalfarias = 0;
                    while (tnhalfarias < nhalfarias)
                    {
                        AriaPointX[areaSortedIndex, tnhalfarias + 1] =
                            coords[tnhalfarias].X;
                        AriaPointY[areaSortedIndex, tnhalfarias + 1] =
                            coords[tnhalfarias].Y;
                        tnhalfarias++;
                    }

                    areaSortedIndex++;
                }
            }
            catch (Exception ex)
            {
                // Any failure in noding or polygonizing leaves no areas, so the caller adds no
                // elements for this shell.
                Debug.WriteLine("خطأ: " + ex.Message);
                AriaNo = 0;
            }
        }
    }
}
