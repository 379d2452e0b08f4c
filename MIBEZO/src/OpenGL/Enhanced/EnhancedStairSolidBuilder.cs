/*
 * Builds stair geometry into an EnhancedArchMesh with the Stair material. EmitAll walks stairs 1
 * to Stair.Number. EmitOne checks the stair record, then runs three passes in order: the stair's
 * SurfaceStair faces, stepped geometry for the first segment whose end heights differ, and edge
 * marks and suppressions along every segment of the stair's point path. Each pass reads the
 * StairElements record for that index and writes into the same mesh.
 */
using System;
using MIBEZO.Analysis;
using MIBEZO.Classes;
using MIBEZO.Core.Model;
using MIBEZO.GeometryCore;

namespace MIBEZO.OpenGL.Enhanced
{
    /// <summary>
    /// Emits stair geometry:
    ///  * the stair's surface faces (quads directly, other polygons tessellated);
    ///  * the first sloped flight as procedural steps (riser, tread and two side triangles
    ///    per step);
    ///  * silhouette feature edges for every flight, with interior seams suppressed.
    /// </summary>
    internal static class EnhancedStairSolidBuilder
    {
        /// <summary>
        /// Only the silhouette pass uses this tolerance. EmitProceduralSteps counts any height
        /// difference above 1e-9 as sloped, so a segment rising 0.03 gets steps but is outlined as
        /// a level segment.
        /// </summary>
        private const double SlopeTol = 0.05;   // |DZR| above this = a flight, not a landing

        /// <summary>
        /// Stair indices are 1-based, so the loop runs through Stair.Number inclusive.
        /// </summary>
        internal static void EmitAll(EnhancedArchMesh mesh)
        {
            if (mesh == null) return;
            for (int stairIndex = 1; stairIndex <= Stair.Number; stairIndex++)
                EmitOne(mesh, stairIndex);
        }

        /// <summary>
        /// Skips a null mesh, an index outside 1..Stair.Number, a stair the store cannot supply,
        /// and a stair whose visible flag is non-zero.
        /// </summary>
        internal static void EmitOne(EnhancedArchMesh mesh, int stairIndex)
        {
            if (mesh == null) return;
            if (stairIndex < 1 || stairIndex > Stair.Number) return;
            StairElements stair;
            if (!StairStoreAccess.TryGetStair(stairIndex, out stair) || stair == null || stair.Visible != 0) return;

            EmitSurfaceFaces(mesh, stairIndex);
            EmitProceduralSteps(mesh, stairIndex);
            MarkStairSilhouettes(mesh, stairIndex);
        }

        private static void EmitSurfaceFaces(EnhancedArchMesh mesh, int stairIndex)
        {
            // Scans every SurfaceStair entry and keeps those owned by this stair. Each skip branch
            // advances surface itself so the loop ends.
            int surface = 1;
            while (surface <= SurfaceStair.Number)
            {
                int owner = SurfaceStair.InStair[surface];
                if (owner != stairIndex) { surface++; continue; }
                StairElements stair;
                if (!StairStoreAccess.TryGetStair(owner, out stair) || stair == null || stair.Visible != 0) { surface++; continue; }
                int pointCount = SurfaceStair.PointNumbers[surface];
                if (pointCount < 3) { surface++; continue; }
                // Quads pass markEdges false, and tessellated triangles are not marked either, so
                // this pass adds no feature edges.
                if (pointCount == 4)
                {
                    EmitQuad(mesh, owner,
                        SurfaceStair.XReal[surface, 1], SurfaceStair.YReal[surface, 1], SurfaceStair.ZReal[surface, 1],
                        SurfaceStair.XReal[surface, 2], SurfaceStair.YReal[surface, 2], SurfaceStair.ZReal[surface, 2],
                        SurfaceStair.XReal[surface, 3], SurfaceStair.YReal[surface, 3], SurfaceStair.ZReal[surface, 3],
                        SurfaceStair.XReal[surface, 4], SurfaceStair.YReal[surface, 4], SurfaceStair.ZReal[surface, 4],
                        false);
                }
                else
                {
                    System.Collections.Generic.List<GeometryPoint3> ring = new System.Collections.Generic.List<GeometryPoint3>(pointCount);
                    for (int p = 1; p <= pointCount; p++)
                    {
                        ring.Add(new GeometryPoint3(
                            SurfaceStair.XReal[surface, p],
                            SurfaceStair.YReal[surface, p],
                            SurfaceStair.ZReal[surface, p]));
                    }
                    foreach (GeometryTriangle tri in PlanarTessellator.Tessellate(ring))
                    {
                        int a = mesh.Vertex(tri.A.X, tri.A.Y, tri.A.Z);
                        int b = mesh.Vertex(tri.B.X, tri.B.Y, tri.B.Z);
                        int c = mesh.Vertex(tri.C.X, tri.C.Y, tri.C.Z);
                        mesh.Triangle(EnhancedArchMaterial.Stair, a, b, c, owner);
                    }
                }
                surface++;
            }
        }

        // ---- slopes (flights) -------------------------------------------------------

        /// <summary>
        /// Builds the steps of the first sloped flight: each step advances by the step width
        /// along the flight direction and rises by the step height.
        /// </summary>
        private static void EmitProceduralSteps(EnhancedArchMesh mesh, int stairIndex)
        {
            StairElements stair;
            if (!StairStoreAccess.TryGetStair(stairIndex, out stair) || stair == null) return;
            if (stair.Visible != 0) return;

            // StepsNumber, StepHeight and StepWidth apply to the single flight built here.
            // PointNumbers counts path points: n points give n−1 segments, and fewer than two
            // means there is nothing to build.
            int numberOfSteps = stair.StepsNumber;
            if (numberOfSteps < 1) return;
            double rise = stair.StepHeight;
            double tread = stair.StepWidth;
            int flights = stair.PointNumbers;
            if (flights < 2) return;

            for (int i = 1; i < flights; i++)
            {
                // Segments with equal end heights are skipped. The first segment that changes
                // height gets the steps, and the return below ends the method, so later sloped
                // segments get none.
                if (Math.Abs(stair.PointZR[i] - stair.PointZR[i + 1]) <= 1e-9) continue;

                // Each step advances by the tread along the plan direction from point i to point
                // i+1 (from i+1 back to i when the flight descends, so the steps always climb).
                // For example, a tread of 0.3 at 90° moves each step 0.3 in +Y.
                double angle = Math.Atan2(stair.PointYR[i + 1] - stair.PointYR[i], stair.PointXR[i + 1] - stair.PointXR[i]);
                bool descending = stair.PointZR[i + 1] < stair.PointZR[i];
                // For a descending segment the start corners become 3 and 2 and the advance is
                // negated, so stepping runs from point i+1 back toward point i.
                int startLeft = descending ? 3 : 1;
                int startRight = descending ? 2 : 4;
                double advanceX = (descending ? -tread : tread) * Math.Cos(angle);
                double advanceY = (descending ? -tread : tread) * Math.Sin(angle);
                // Example: tread 0.28, rise 0.17, ascending along +X (angle 0). Step 3 starts 0.84
                // along X from corner 1. Its bottom sits at that corner's Z plus 0.51 and its top
                // at plus 0.68.
                for (int step = 0; step < numberOfSteps; step++)
                {
                    // Corners 1 and 4 of the flight's sub-polygon (3 and 2 when it descends) are the
                    // left and right start points; step k begins k treads along and k rises up from
                    // the left start corner's Z.
                    double leftX = stair.PointX3dsubR[i, startLeft] + advanceX * step;
                    double leftY = stair.PointY3dsubR[i, startLeft] + advanceY * step;
                    double rightX = stair.PointX3dsubR[i, startRight] + advanceX * step;
                    double rightY = stair.PointY3dsubR[i, startRight] + advanceY * step;
                    // Heights come from the left start corner only, so the right side of each step
                    // is placed level with the left.
                    double bottomZ = stair.PointZ3dsubR[i, startLeft] + rise * step;
                    double topZ = bottomZ + rise;

                    // Riser: its bottom edge is left unmarked and suppressed.
                    EmitQuadSelective(mesh, stairIndex,
                        leftX, leftY, bottomZ, leftX, leftY, topZ,
                        rightX, rightY, topZ, rightX, rightY, bottomZ,
                        true, true, true, false);
                    // Step k's riser bottom edge lies on the far edge of step k−1's tread, which
                    // that tread marked. For step 0 it lies on the segment's start edge.
                    SuppressEdge(mesh, leftX, leftY, bottomZ, rightX, rightY, bottomZ);

                    // Tread.
                    EmitQuad(mesh, stairIndex,
                        leftX, leftY, topZ, leftX + advanceX, leftY + advanceY, topZ,
                        rightX + advanceX, rightY + advanceY, topZ, rightX, rightY, topZ, true);

                    // Side triangles.
                    EmitTri(mesh, stairIndex,
                        leftX, leftY, bottomZ, leftX, leftY, topZ,
                        leftX + advanceX, leftY + advanceY, topZ, false);
                    // Like the left triangle, this one joins the riser's bottom and top points
                    // with the top of the far tread edge. Both triangles pass false, so no side
                    // edges are marked.
                    EmitTri(mesh, stairIndex,
                        rightX, rightY, bottomZ, rightX, rightY, topZ,
                        rightX + advanceX, rightY + advanceY, topZ, false);
                }
                // Ends the method after one flight.
                return;
            }
        }

        /// <summary>
        /// Derives soffit points by lowering each sub-polygon corner by the section depth D,
        /// clamped to at least 0. Each segment always marks its two side edges at soffit level.
        /// Level segments also mark their top outline. The first segment closes its start end and
        /// the last its end. Joints between segments suppress the verticals there, and sloped
        /// segments suppress their top side edges.
        /// </summary>
        private static void MarkStairSilhouettes(EnhancedArchMesh mesh, int stairIndex)
        {
            StairElements stair;
            if (!StairStoreAccess.TryGetStair(stairIndex, out stair) || stair == null) return;
            if (stair.Visible != 0) return;
            int flights = stair.PointNumbers;
            if (flights < 2) return;
            double soffit = 0.0;
            StructuralStairSection section;
            // Without a section, soffit stays 0. Example: corner a at z 3.0 with D 0.2 gives
            // soffitA 2.8.
            if (StairSectionStoreAccess.TryGet(stair.Section, out section) && section != null) soffit = section.D;
            if (soffit < 0.0) soffit = 0.0;
            for (int i = 1; i < flights; i++)
            {
                bool slope = Math.Abs(stair.PointZR[i] - stair.PointZR[i + 1]) > SlopeTol;
                // Corners 1–4 are named a, b, c, d. By the i == 1 and last-segment tests below,
                // a–d is the start edge, b–c the end edge, and a–b and d–c the side edges.
                double ax = stair.PointX3dsubR[i, 1], ay = stair.PointY3dsubR[i, 1], az = stair.PointZ3dsubR[i, 1];
                double bx = stair.PointX3dsubR[i, 2], by = stair.PointY3dsubR[i, 2], bz = stair.PointZ3dsubR[i, 2];
                double cx = stair.PointX3dsubR[i, 3], cy = stair.PointY3dsubR[i, 3], cz = stair.PointZ3dsubR[i, 3];
                double dx = stair.PointX3dsubR[i, 4], dy = stair.PointY3dsubR[i, 4], dz = stair.PointZ3dsubR[i, 4];
                double soffitA = az-soffit, soffitB = bz-soffit, soffitC = cz-soffit, soffitD = dz-soffit;
                if (!slope) {
                    MarkEdge(mesh, ax, ay, az, bx, by, bz);
                    MarkEdge(mesh, bx, by, bz, cx, cy, cz);
                    MarkEdge(mesh, cx, cy, cz, dx, dy, dz);
                    MarkEdge(mesh, dx, dy, dz, ax, ay, az);
                }
                MarkEdge(mesh, ax, ay, soffitA, bx, by, soffitB);
                MarkEdge(mesh, dx, dy, soffitD, cx, cy, soffitC);
                if (i == 1) {
                    MarkEdge(mesh, ax, ay, az, ax, ay, soffitA);
                    MarkEdge(mesh, dx, dy, dz, dx, dy, soffitD);
                    MarkEdge(mesh, ax, ay, soffitA, dx, dy, soffitD);
                    if (!slope) MarkEdge(mesh, ax, ay, az, dx, dy, dz);
                }
                if (i == flights - 1) {
                    MarkEdge(mesh, bx, by, bz, bx, by, soffitB);
                    MarkEdge(mesh, cx, cy, cz, cx, cy, soffitC);
                    MarkEdge(mesh, bx, by, soffitB, cx, cy, soffitC);
                    if (!slope) MarkEdge(mesh, bx, by, bz, cx, cy, cz);
                }
                // Segments after the first suppress their start verticals, and segments before the
                // last suppress their end verticals. This pass therefore leaves no vertical edge
                // at any joint.
                if (i > 1) {
                    SuppressEdge(mesh, ax, ay, az, ax, ay, soffitA);
                    SuppressEdge(mesh, dx, dy, dz, dx, dy, soffitD);
                }
                if (i < flights - 1) {
                    SuppressEdge(mesh, bx, by, bz, bx, by, soffitB);
                    SuppressEdge(mesh, cx, cy, cz, cx, cy, soffitC);
                }
                // On sloped segments the top side edges are suppressed. A level segment marks them
                // in its outline above.
                if (slope) {
                    SuppressEdge(mesh, ax, ay, az, bx, by, bz);
                    SuppressEdge(mesh, dx, dy, dz, cx, cy, cz);
                }
            }
        }

        /// <summary>
        /// Resolves both ends to vertex indices and skips the call when they resolve to the same
        /// index.
        /// </summary>
        private static void MarkEdge(EnhancedArchMesh mesh, double ax, double ay, double az, double bx, double by, double bz)
        {
            int a = mesh.Vertex(ax, ay, az);
            int b = mesh.Vertex(bx, by, bz);
            if (a != b) mesh.MarkFeatureEdge(a, b);
        }

        /// <summary>
        /// Works like MarkEdge but calls SuppressFeatureEdge.
        /// </summary>
        private static void SuppressEdge(EnhancedArchMesh mesh, double ax, double ay, double az, double bx, double by, double bz)
        {
            int a = mesh.Vertex(ax, ay, az);
            int b = mesh.Vertex(bx, by, bz);
            if (a != b) mesh.SuppressFeatureEdge(a, b);
        }

        /// <summary>
        /// Marks either all four edges or none.
        /// </summary>
        private static void EmitQuad(EnhancedArchMesh mesh, int owner,
            double x1, double y1, double z1, double x2, double y2, double z2,
            double x3, double y3, double z3, double x4, double y4, double z4, bool markEdges)
        {
            EmitQuadSelective(mesh, owner, x1, y1, z1, x2, y2, z2, x3, y3, z3, x4, y4, z4,
                markEdges, markEdges, markEdges, markEdges);
        }

        /// <summary>
        /// Splits along 1–3 into (1,2,3) and (1,3,4). The four flags select edges 1–2, 2–3, 3–4 and
        /// 4–1 in that order; the diagonal is never marked.
        /// </summary>
        private static void EmitQuadSelective(EnhancedArchMesh mesh, int owner,
            double x1, double y1, double z1, double x2, double y2, double z2,
            double x3, double y3, double z3, double x4, double y4, double z4,
            bool mark01, bool mark12, bool mark23, bool mark30)
        {
            int ix1 = mesh.Vertex(x1, y1, z1);
            int ix2 = mesh.Vertex(x2, y2, z2);
            int ix3 = mesh.Vertex(x3, y3, z3);
            int ix4 = mesh.Vertex(x4, y4, z4);
            mesh.Triangle(EnhancedArchMaterial.Stair, ix1, ix2, ix3, owner);
            mesh.Triangle(EnhancedArchMaterial.Stair, ix1, ix3, ix4, owner);
            if (mark01) mesh.MarkFeatureEdge(ix1, ix2);
            if (mark12) mesh.MarkFeatureEdge(ix2, ix3);
            if (mark23) mesh.MarkFeatureEdge(ix3, ix4);
            if (mark30) mesh.MarkFeatureEdge(ix4, ix1);
        }

        /// <summary>
        /// markEdges defaults to true; the calls in this class pass false.
        /// </summary>
        private static void EmitTri(EnhancedArchMesh mesh, int owner,
            double x1, double y1, double z1, double x2, double y2, double z2,
            double x3, double y3, double z3, bool markEdges = true)
        {
            int ix1 = mesh.Vertex(x1, y1, z1);
            int ix2 = mesh.Vertex(x2, y2, z2);
            int ix3 = mesh.Vertex(x3, y3, z3);
            mesh.Triangle(EnhancedArchMaterial.Stair, ix1, ix2, ix3, owner);
            if (!markEdges) return;
            mesh.MarkFeatureEdge(ix1, ix2);
            mesh.MarkFeatureEdge(ix2, ix3);
            mesh.MarkFeatureEdge(ix3, ix1);
        }
    }
}
