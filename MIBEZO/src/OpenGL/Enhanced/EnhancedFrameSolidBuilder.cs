/*
 * Builds render triangles and feature edges for structural frame members from the faces stored in
 * SurfaceFrame. EmitAll walks the frame indices and EmitOne scans all stored faces for the ones
 * owned by a frame, looks up that frame's section and hands each face with at least three points
 * to EmitFace. EmitFace picks a routine from the section designation and from whether the face is
 * an end face. Side faces become one quad. End caps are split into quads whose inner seams and
 * split diagonals are suppressed while the outer profile ring is marked. Circular faces, and
 * three-point faces of other shapes, are tessellated. Each triangle goes to the mesh with the
 * StructuralFrame material and the frame index as its owner.
 */
using System;
using System.Collections.Generic;
using MIBEZO.Classes;
using MIBEZO.Core.Model;
using MIBEZO.GeometryCore;

namespace MIBEZO.OpenGL.Enhanced
{
    /// <summary>
    /// Structural frame members built from their surface faces: side faces as quads,
    /// end caps by section shape (T, L, I/W, C), circular and other faces tessellated.
    /// </summary>
    internal static class EnhancedFrameSolidBuilder
    {
        internal static void EmitAll(EnhancedArchMesh mesh)
        {
            // A null mesh emits nothing. Frame indices start at 1, so the loop runs from 1 up to
            // and including the count.
            if (mesh == null) return;
            for (int frame = 1; frame <= StructuralModelAnalysisBridge.GetFrameCount(); frame++)
                EmitOne(mesh, frame);
        }

        internal static void EmitOne(EnhancedArchMesh mesh, int frameIndex)
        {
            // Indices below 1 are rejected. Frames excluded by the preview scope, and frames whose
            // visibility value is anything other than zero, produce no geometry.
            if (mesh == null || frameIndex <= 0) return;
            if (!GlPreviewScope.IsFrameAllowed(frameIndex)) return;
            if (StructuralModelAnalysisBridge.GetFrameVisible(frameIndex) != 0) return;
            int section = StructuralModelAnalysisBridge.GetFrameSection(frameIndex);
            StructuralSection sec = null;
            SectionStoreAccess.TryGetSection(section, out sec);
            // If no section object comes back, the designation is empty and D and TF are 0, so
            // every face of the frame goes through the generic branch of EmitFace.
            string secShape = sec != null ? sec.Designation : string.Empty;
            double secD = sec != null ? sec.D : 0;
            double secTF = sec != null ? sec.TF : 0;
            // Every stored face is scanned for each frame, so emitting all frames costs frames
            // times faces. Only faces whose InFrame equals this frame are kept, and a face with
            // fewer than three points cannot form a surface.
            for (int face = 1; face <= SurfaceFrame.Number; face++)
            {
                if (SurfaceFrame.InFrame[face] != frameIndex) continue;
                int faceType = SurfaceFrame.Type[face];
                int np = SurfaceFrame.PointNumbers[face];
                if (np < 3) continue;
                EmitFace(mesh, face, secShape, faceType, np, secD, secTF, frameIndex);
            }
        }

        private static void EmitFace(EnhancedArchMesh mesh, int i, string sec, int faceType, int np, double secD, double secTF, int owner)
        {
            // Face types 0 and 5 count as the two end faces of a member; any other type is treated
            // as a side face.
            bool isEnd = faceType == 0 || faceType == 5;
            if (sec == "T")
            {
                if (!isEnd) EmitQuadPts(mesh, owner, i, 1, 2, 3, 4);
                else EmitTEndCap(mesh, owner, i);
            }
            else if (sec == "L" || sec == "2L")
            {
                if (!isEnd) EmitQuadPts(mesh, owner, i, 1, 2, 3, 4);
                else EmitLEndCap(mesh, owner, i, secD, secTF);
            }
            else if (sec == "I" || sec == "W")
            {
                if (!isEnd) EmitQuadPts(mesh, owner, i, 1, 2, 3, 4);
                else EmitIEndCap(mesh, owner, i);
            }
            else if (sec == "CR")
            {
                // CR faces are tessellated from their de-duplicated point loop, whether they are
                // end faces or side faces.
                EmitTessellated(mesh, owner, LoopRangeUnique(i, np));
            }
            else if (sec == "C" || sec == "2C")
            {
                if (!isEnd) EmitQuadPts(mesh, owner, i, 1, 2, 3, 4);
                else EmitCEndCap(mesh, owner, i, secD, secTF);
            }
            else if (np >= 4)
            {
                EmitQuadPts(mesh, owner, i, 1, 2, 3, 4);
            }
            else
            {
                EmitTessellated(mesh, owner, LoopRangeUnique(i, np));
            }
        }

        // T end cap: flange and stem as two quads; the seams between them are suppressed
        // so that only the 8-point profile outline is edged.
        private static void EmitTEndCap(EnhancedArchMesh mesh, int owner, int i)
        {
            // These quads are emitted without their own edges, so that only the profile ring below
            // is edged.
            EmitQuadPts(mesh, owner, i, 1, 2, 3, 8, false);
            EmitQuadPts(mesh, owner, i, 7, 4, 5, 6, false);
            // 3–8 and 7–4 are the seams between the two quads. 1–3 and 7–5 are the a–c diagonals
            // along which EmitQuadRaw splits each quad, so suppressing them keeps triangulation
            // lines off the cap.
            SuppressEdgePts(mesh, i, 3, 8);
            SuppressEdgePts(mesh, i, 7, 4);
            SuppressEdgePts(mesh, i, 1, 3);
            SuppressEdgePts(mesh, i, 7, 5);
            // Mark only the original 8-point ring.
            MarkProfileRing(mesh, i,
                1, 2, 3, 4, 5, 6, 7, 8);
        }

        // I/W (wide-flange) end cap: 12-point profile as three quads.
        private static void EmitIEndCap(EnhancedArchMesh mesh, int owner, int i)
        {
            // The 12-point profile splits into quads 1-2-3-12, 4-5-10-11 and 6-7-8-9, none of them
            // edged on their own.
            EmitQuadPts(mesh, owner, i, 1, 2, 3, 12, false);
            EmitQuadPts(mesh, owner, i, 4, 5, 10, 11, false);
            EmitQuadPts(mesh, owner, i, 6, 7, 8, 9, false);
            // 3–12, 4–11, 5–10 and 6–9 are the seams between the three quads. 1–3, 4–10 and 6–8
            // are the a–c split diagonals of each quad.
            SuppressEdgePts(mesh, i, 3, 12);
            SuppressEdgePts(mesh, i, 4, 11);
            SuppressEdgePts(mesh, i, 5, 10);
            SuppressEdgePts(mesh, i, 6, 9);
            SuppressEdgePts(mesh, i, 1, 3);
            SuppressEdgePts(mesh, i, 4, 10);
            SuppressEdgePts(mesh, i, 6, 8);
            MarkProfileRing(mesh, i, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12);
        }

        // L end cap: two quads sharing an inner corner interpolated between points 1 and 6;
        // without a section depth it falls back to two triangles.
        private static void EmitLEndCap(EnhancedArchMesh mesh, int owner, int i, double secD, double secTF)
        {
            // The inner corner lies at fraction (D − TF)/D of the way from point 1 to point 6. For
            // D = 100 and TF = 10 that fraction is 0.9, so the corner sits 90% along the segment.
            double inX = secD - secTF, inY = secD;
            // A depth of zero or less, as set when the section is missing, would divide by zero,
            // so the cap is drawn as triangles 1-2-3 and 4-5-6 and still gets its profile ring.
            if (inY <= 1e-12)
            {
                EmitTriPts(mesh, owner, i, 1, 2, 3, false);
                EmitTriPts(mesh, owner, i, 4, 5, 6, false);
                MarkProfileRing(mesh, i, 1, 2, 3, 4, 5, 6);
                return;
            }
            double p1x, p1y, p1z, p6x, p6y, p6z;
            Pt(i, 1, out p1x, out p1y, out p1z);
            Pt(i, 6, out p6x, out p6y, out p6z);
            double ix = p1x - (inX / inY) * (p1x - p6x);
            double iy = p1y - (inX / inY) * (p1y - p6y);
            double iz = p1z - (inX / inY) * (p1z - p6z);
            // Both quads close on the computed corner. The corner–3 and corner–4 seams and the
            // diagonals 1–3 and 4–6 are therefore suppressed below.
            EmitQuadPts3(mesh, owner, i, 1, 2, 3, ix, iy, iz, false);
            EmitQuadPts3(mesh, owner, i, 4, 5, 6, ix, iy, iz, false);
            SuppressEdgeRaw(mesh, ix, iy, iz, PtX(i, 3), PtY(i, 3), PtZ(i, 3));
            SuppressEdgeRaw(mesh, ix, iy, iz, PtX(i, 4), PtY(i, 4), PtZ(i, 4));
            SuppressEdgePts(mesh, i, 1, 3);
            SuppressEdgePts(mesh, i, 4, 6);
            MarkProfileRing(mesh, i, 1, 2, 3, 4, 5, 6);
        }

        // C (channel) end cap: two flange quads and a web quad, with inner corners interpolated
        // between points 1 and 8; the seams are suppressed and only the 8-point profile is edged.
        private static void EmitCEndCap(EnhancedArchMesh mesh, int owner, int i, double secD, double secTF)
        {
            // With tf = TF and t = D − TF, the inner corners sit at fractions tf/D and t/D along
            // point 1 to point 8. For D = 200 and TF = 15, i1 is 7.5% and i8 is 92.5% of the way.
            double tf = secTF;
            double t = secD - secTF;
            double D = secD;
            // Without a positive depth the interpolation would divide by zero. Points 1 to 4 are
            // then emitted as one ordinary quad with its edges marked and no profile ring.
            if (D <= 1e-12) { EmitQuadPts(mesh, owner, i, 1, 2, 3, 4); return; }
            double p1x, p1y, p1z, p8x, p8y, p8z;
            Pt(i, 1, out p1x, out p1y, out p1z);
            Pt(i, 8, out p8x, out p8y, out p8z);
            double i1x = p1x - (tf / D) * (p1x - p8x), i1y = p1y - (tf / D) * (p1y - p8y), i1z = p1z - (tf / D) * (p1z - p8z);
            double i8x = p1x - (t / D) * (p1x - p8x), i8y = p1y - (t / D) * (p1y - p8y), i8z = p1z - (t / D) * (p1z - p8z);
            double o4x, o4y, o4z, o5x, o5y, o5z;
            Pt(i, 4, out o4x, out o4y, out o4z);
            Pt(i, 5, out o5x, out o5y, out o5z);
            EmitQuadPts3(mesh, owner, i, 1, 2, 3, i1x, i1y, i1z, false);
            EmitQuadPts3(mesh, owner, i, 6, 7, 8, i8x, i8y, i8z, false);
            // The web quad runs i1, point 4, point 5, i8. Its a–c diagonal is i1–o5, which is
            // suppressed last below.
            EmitQuadRaw(mesh, owner, i1x, i1y, i1z, o4x, o4y, o4z, o5x, o5y, o5z, i8x, i8y, i8z, false);
            // Suppressed here are the seams from the inner corners to points 3 and 6, the web
            // sides i1–o4 and i8–o5, the inner edge i1–i8, and the flange diagonals 1–3 and 6–8.
            // Edge 4–5 stays marked through the ring.
            SuppressEdgeRaw(mesh, i1x, i1y, i1z, PtX(i, 3), PtY(i, 3), PtZ(i, 3));
            SuppressEdgeRaw(mesh, i8x, i8y, i8z, PtX(i, 6), PtY(i, 6), PtZ(i, 6));
            SuppressEdgeRaw(mesh, i1x, i1y, i1z, o4x, o4y, o4z);
            SuppressEdgeRaw(mesh, i8x, i8y, i8z, o5x, o5y, o5z);
            SuppressEdgeRaw(mesh, i1x, i1y, i1z, i8x, i8y, i8z);
            SuppressEdgePts(mesh, i, 1, 3);
            SuppressEdgePts(mesh, i, 6, 8);
            SuppressEdgeRaw(mesh, i1x, i1y, i1z, o5x, o5y, o5z);
            MarkProfileRing(mesh, i, 1, 2, 3, 4, 5, 6, 7, 8);
        }

        private static void MarkProfileRing(EnhancedArchMesh mesh, int face, params int[] ring)
        {
            // Fewer than two points cannot form an edge, so nothing is marked.
            if (ring == null || ring.Length < 2) return;
            // ring is a closed profile; the final pair wraps back to the first point.
            for (int p = 0; p < ring.Length; p++)
            {
                // Ring entries are point numbers on the face, not mesh indices. With eight
                // entries, the last pass marks 8–1.
                int ia = ring[p];
                int ib = ring[(p + 1) % ring.Length];
                MarkEdgePts(mesh, face, ia, ib);
            }
        }

        /// <summary>
        /// The coordinate arrays are indexed by face and by point number starting at 1.
        /// </summary>
        private static double PtX(int face, int j) { return SurfaceFrame.XReal[face, j]; }
        private static double PtY(int face, int j) { return SurfaceFrame.YReal[face, j]; }
        private static double PtZ(int face, int j) { return SurfaceFrame.ZReal[face, j]; }

        /// <summary>
        /// Reads four face points by number and emits them as a quad. The end caps pass markEdges
        /// false because they mark only the profile ring.
        /// </summary>
        private static void EmitQuadPts(EnhancedArchMesh mesh, int owner, int face, int a, int b, int c, int d, bool markEdges = true)
        {
            double px, py, pz, qx, qy, qz;
            Pt(face, a, out px, out py, out pz); Pt(face, b, out qx, out qy, out qz);
            double rx, ry, rz, sx, sy, sz;
            Pt(face, c, out rx, out ry, out rz); Pt(face, d, out sx, out sy, out sz);
            EmitQuadRaw(mesh, owner, px, py, pz, qx, qy, qz, rx, ry, rz, sx, sy, sz, markEdges);
        }

        /// <summary>
        /// Like EmitQuadPts, but the fourth corner is given as coordinates, for the interpolated
        /// inner corners.
        /// </summary>
        private static void EmitQuadPts3(EnhancedArchMesh mesh, int owner, int face, int a, int b, int c,
            double dx, double dy, double dz, bool markEdges = true)
        {
            double px, py, pz, qx, qy, qz;
            Pt(face, a, out px, out py, out pz); Pt(face, b, out qx, out qy, out qz);
            double rx, ry, rz;
            Pt(face, c, out rx, out ry, out rz);
            EmitQuadRaw(mesh, owner, px, py, pz, qx, qy, qz, rx, ry, rz, dx, dy, dz, markEdges);
        }

        private static void EmitTriPts(EnhancedArchMesh mesh, int owner, int face, int a, int b, int c, bool markEdges = true)
        {
            double ax, ay, az, bx, by, bz, cx, cy, cz;
            Pt(face, a, out ax, out ay, out az);
            Pt(face, b, out bx, out by, out bz);
            Pt(face, c, out cx, out cy, out cz);
            // Vertices are obtained from the mesh by coordinates, so the returned indices can
            // repeat.
            int u = mesh.Vertex(ax, ay, az), v = mesh.Vertex(bx, by, bz), w = mesh.Vertex(cx, cy, cz);
            mesh.Triangle(EnhancedArchMaterial.StructuralFrame, u, v, w, owner);
            if (markEdges) MarkTriEdges(mesh, u, v, w);
        }

        private static void EmitQuadRaw(EnhancedArchMesh mesh, int owner,
            double ax, double ay, double az, double bx, double by, double bz,
            double cx, double cy, double cz, double dx, double dy, double dz, bool markEdges = true)
        {
            int a = mesh.Vertex(ax, ay, az), b = mesh.Vertex(bx, by, bz), c = mesh.Vertex(cx, cy, cz), d = mesh.Vertex(dx, dy, dz);
            // mesh.Vertex can return one index for two corners. If a–b, b–c or c–d coincide, the
            // whole quad and its edges are dropped; d–a is not checked.
            if (a == b || b == c || c == d) return;
            // The quad is split along the a–c diagonal into a-b-c and a-c-d. The end-cap methods
            // rely on this split when they suppress diagonals.
            mesh.Triangle(EnhancedArchMaterial.StructuralFrame, a, b, c, owner);
            mesh.Triangle(EnhancedArchMaterial.StructuralFrame, a, c, d, owner);
            if (markEdges) MarkQuadEdges(mesh, a, b, c, d);
        }

        private static void MarkEdgePts(EnhancedArchMesh mesh, int face, int a, int b)
        {
            double ax, ay, az, bx, by, bz;
            Pt(face, a, out ax, out ay, out az);
            Pt(face, b, out bx, out by, out bz);
            int u = mesh.Vertex(ax, ay, az), v = mesh.Vertex(bx, by, bz);
            // Points that map to one mesh vertex would give a zero-length edge, so that edge is
            // not marked.
            if (u != v) mesh.MarkFeatureEdge(u, v);
        }

        private static void SuppressEdgePts(EnhancedArchMesh mesh, int face, int a, int b)
        {
            double ax, ay, az, bx, by, bz;
            Pt(face, a, out ax, out ay, out az);
            Pt(face, b, out bx, out by, out bz);
            SuppressEdgeRaw(mesh, ax, ay, az, bx, by, bz);
        }

        private static void SuppressEdgeRaw(EnhancedArchMesh mesh, double ax, double ay, double az, double bx, double by, double bz)
        {
            int u = mesh.Vertex(ax, ay, az), v = mesh.Vertex(bx, by, bz);
            // Same guard as for marking: coincident endpoints are skipped.
            if (u != v) mesh.SuppressFeatureEdge(u, v);
        }
        private static void MarkQuadEdges(EnhancedArchMesh mesh, int a, int b, int c, int d)
        {
            if (a != b) mesh.MarkFeatureEdge(a, b);
            if (b != c) mesh.MarkFeatureEdge(b, c);
            if (c != d) mesh.MarkFeatureEdge(c, d);
            if (d != a) mesh.MarkFeatureEdge(d, a);
        }

        private static void MarkTriEdges(EnhancedArchMesh mesh, int a, int b, int c)
        {
            if (a != b) mesh.MarkFeatureEdge(a, b);
            if (b != c) mesh.MarkFeatureEdge(b, c);
            if (c != a) mesh.MarkFeatureEdge(c, a);
        }

        private static void EmitTessellated(EnhancedArchMesh mesh, int owner, List<GeometryPoint3> contour)
        {
            if (contour == null || contour.Count < 3) return;
            // Contour indices are collected before tessellation so that the closed outline can be
            // marked afterwards.
            List<int> ids = new List<int>(contour.Count);
            for (int k = 0; k < contour.Count; k++) ids.Add(mesh.Vertex(contour[k].X, contour[k].Y, contour[k].Z));
            // Triangle corners are looked up again by coordinates. Interior tessellation edges are
            // never marked; only the contour is.
            foreach (GeometryTriangle tri in PlanarTessellator.Tessellate(contour))
            {
                int a = mesh.Vertex(tri.A.X, tri.A.Y, tri.A.Z), b = mesh.Vertex(tri.B.X, tri.B.Y, tri.B.Z), c = mesh.Vertex(tri.C.X, tri.C.Y, tri.C.Z);
                mesh.Triangle(EnhancedArchMaterial.StructuralFrame, a, b, c, owner);
            }
            for (int k = 0; k < ids.Count; k++)
            {
                // The index wraps so that the last contour point connects back to the first.
                int u = ids[k], v = ids[(k + 1) % ids.Count];
                if (u != v) mesh.MarkFeatureEdge(u, v);
            }
        }

        private static void Pt(int face, int j, out double x, out double y, out double z)
        {
            x = SurfaceFrame.XReal[face, j];
            y = SurfaceFrame.YReal[face, j];
            z = SurfaceFrame.ZReal[face, j];
        }

        // Profile corners j = 1..n; a point equal to the one before it is skipped, and a
        // closing point equal to the first is dropped.
        private static List<GeometryPoint3> LoopRangeUnique(int face, int n)
        {
            // Points closer than 1e-8 are merged. Squared distances are compared with eps squared,
            // which avoids a square root.
            const double eps = 1e-8;
            List<GeometryPoint3> list = new List<GeometryPoint3>(n);
            for (int j = 1; j <= n; j++)
            {
                double x, y, z;
                Pt(face, j, out x, out y, out z);
                if (list.Count > 0)
                {
                    GeometryPoint3 last = list[list.Count - 1];
                    double dx = last.X - x, dy = last.Y - y, dz = last.Z - z;
                    if (dx * dx + dy * dy + dz * dz < eps * eps) continue;
                }
                list.Add(new GeometryPoint3(x, y, z));
            }
            // For example, points A, A, B, C, A become A, B, C: the repeated A is skipped in the
            // loop and the closing A is removed here.
            if (list.Count >= 2)
            {
                GeometryPoint3 first = list[0];
                GeometryPoint3 last = list[list.Count - 1];
                double dx = first.X - last.X, dy = first.Y - last.Y, dz = first.Z - last.Z;
                if (dx * dx + dy * dy + dz * dz < eps * eps) list.RemoveAt(list.Count - 1);
            }
            return list;
        }
    }
}
