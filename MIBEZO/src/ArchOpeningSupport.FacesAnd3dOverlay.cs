/*
 * Builds and draws wall openings in two ways, working in wall coordinates where S is the distance
 * from reference corner 1 toward corner 2 and Z is absolute height. EmitFaceStrips, the jamb
 * emitters, EmitDoorLeaf and EmitWindowGlass turn wall faces and OpeningRect records into quads,
 * and AddQuad appends each quad to the static SurfaceArchWall store. Every emitter takes a ref
 * order counter that AddQuad increments once per quad, so callers thread one counter through all
 * of them. DrawOpenings3dOverlay instead paints tubes, outlines, glass and door leaves straight
 * onto a Graphics, with each 3D point projected through AmsDraw's static output fields.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// Architectural openings on wall faces: on-demand face strips (no pre-partitioning),
    /// 3D jambs, door panels and window glazing. Geometry is stored in wall-local (S, Z)
    /// coordinates on the center-line reference plane and mapped back to world space.
    /// </summary>
    public static partial class ArchOpeningSupport
    {
        /// <summary>
        /// Builds one wall face from rectangles that leave the openings empty, so the face needs no
        /// pre-split mesh. Every opening's Z0/Z1 cuts the face into horizontal bands. Inside each
        /// band, every opening's S0/S1 cuts the band into cells. A cell is emitted unless its
        /// midpoint lies in an opening that overlaps the band. Example: wall 0..4, zBase 0, zTop 3,
        /// one opening S 1..2, Z 0.9..2.1 gives bands 0-0.9, 0.9-2.1 and 2.1-3, with three cells
        /// each; only the middle cell of the middle band is dropped, so eight rectangles are
        /// emitted.
        /// </summary>
        private static void EmitFaceStrips(int isu, int face, double[] X, double[] Y, double[] Z,
            double len, double zBase, double zTop, List<OpeningRect> openings,
            int R, int G, int B, int tr, int tex, int sel, int vis, ref int order)
        {
            // The wall's own base and top always bound the band list, so a face with no openings
            // still yields one full band.
            var zBreaks = new List<double> { zBase, zTop };
            foreach (var op in openings)
            {
                // Only edges strictly inside the wall height (1e-6 margin) are added; an edge on
                // the base or top would duplicate a bound.
                if (op.Z0 > zBase + 1e-6 && op.Z0 < zTop - 1e-6) zBreaks.Add(op.Z0);
                if (op.Z1 > zBase + 1e-6 && op.Z1 < zTop - 1e-6) zBreaks.Add(op.Z1);
            }
            // Sorting and then dropping values within 1e-6 of the previous kept value leaves
            // strictly increasing band bounds, so each adjacent pair is a band with positive
            // height.
            zBreaks.Sort();
            var zuni = new List<double>(); // dedupe tolerance 1e-6
            foreach (double v in zBreaks) { if (zuni.Count == 0 || Math.Abs(v - zuni[zuni.Count - 1]) > 1e-6) zuni.Add(v); }

            for (int zi = 0; zi < zuni.Count - 1; zi++)
            {
                double zLo = zuni[zi], zHi = zuni[zi + 1];
                // Bands thinner than 0.1 mm are skipped, so near-coincident opening edges give no
                // sliver quads.
                if (zHi - zLo < 1e-4) continue;
                // Openings spanning this Z band, merged over S
                var spans = new List<(double S0, double S1)>();
                foreach (var op in openings)
                {
                    // An opening counts for the band only if its Z range overlaps the band by more
                    // than 1e-6. An opening that just touches the band's edge does not cut a hole
                    // in it.
                    if (op.Z1 <= zLo + 1e-6 || op.Z0 >= zHi - 1e-6) continue;
                    spans.Add((op.S0, op.S1));
                }
                // After sorting by S0, an overlapping or touching span extends the last merged
                // span. For example, [1,2] and [1.5,3] merge to [1,3], while [1,2] and [2.5,3]
                // stay separate.
                spans.Sort((a, b) => a.S0.CompareTo(b.S0));
                var merged = new List<(double S0, double S1)>();
                foreach (var s in spans)
                {
                    if (merged.Count == 0 || s.S0 > merged[merged.Count - 1].S1 + 1e-6) merged.Add(s);
                    else { var last = merged[merged.Count - 1]; last = (last.S0, Math.Max(last.S1, s.S1)); merged[merged.Count - 1] = last; }
                }
                // S break points from the edges of all openings
                var sUnion = new List<double> { 0, len };
                // S cuts come from every opening, including openings outside this band. The solid
                // parts of a band can therefore be split into several rectangles that together
                // still cover it.
                foreach (var op in openings) { if (op.S0 > 1e-6 && op.S0 < len - 1e-6) sUnion.Add(op.S0); if (op.S1 > 1e-6 && op.S1 < len - 1e-6) sUnion.Add(op.S1); }
                sUnion.Sort();
                var su = new List<double>();
                foreach (double v in sUnion) { if (su.Count == 0 || Math.Abs(v - su[su.Count - 1]) > 1e-6) su.Add(v); }

                // Same scheme as the Z bands: sorted and deduplicated S cuts, with cells narrower
                // than 1e-4 skipped.
                for (int si = 0; si < su.Count - 1; si++)
                {
                    double s0 = su[si], s1 = su[si + 1];
                    if (s1 - s0 < 1e-4) continue;
                    // Testing the cell midpoint against the merged spans is enough, because no
                    // merged span edge falls strictly inside a cell: each cell lies either fully
                    // inside a span or fully outside all spans.
                    double sm = 0.5 * (s0 + s1);
                    bool inOpening = false;
                    foreach (var m in merged)
                    {
                        if (sm > m.S0 + 1e-9 && sm < m.S1 - 1e-9) { inOpening = true; break; }
                    }
                    if (inOpening) continue;
                    // Each solid cell becomes one quad through AddFaceRect, which advances order.
                    AddFaceRect(isu, X, Y, Z, len, s0, s1, zLo, zHi, R, G, B, tr, tex, sel, vis, ref order);
                }
            }
        }

        /// <summary>
        /// Maps one (S, Z) rectangle on a face to world space and appends it as a quad. Plan
        /// positions at s0 and s1 come from FacePlanAtS for the bottom and top corner pairs. Each
        /// vertex is interpolated between them by the fraction of its height between the face's
        /// mid-bottom and mid-top heights. Returns early for rectangles under 1e-4 in either
        /// direction.
        /// </summary>
        private static void AddFaceRect(int isu, double[] X, double[] Y, double[] Z,
            double len, double s0, double s1, double z0, double z1,
            int R, int G, int B, int tr, int tex, int sel, int vis, ref int order)
        {
            if (s1 - s0 < 1e-4 || z1 - z0 < 1e-4) return;
            FacePlanAtS(isu, X, Y, len, s0, false, out double bot0x, out double bot0y);
            FacePlanAtS(isu, X, Y, len, s1, false, out double bot1x, out double bot1y);
            FacePlanAtS(isu, X, Y, len, s0, true, out double crn0x, out double crn0y);
            FacePlanAtS(isu, X, Y, len, s1, true, out double crn1x, out double crn1y);
            // Reference heights are taken at the middle of the bottom edge (corners 1 and 2) and
            // the top edge (corners 4 and 3). The same height fraction is used at both s0 and s1.
            double zlo = Lerp(Z[1], Z[2], 0.5), zhi = Lerp(Z[4], Z[3], 0.5);
            // The 1e-6 floor keeps the division finite when the top and bottom heights coincide.
            double spanZ = Math.Max(1e-6, zhi - zlo);
            // Example: zlo 0, zhi 3, z0 0.9 gives tAtZ0 = 0.3. The world Z written is still the
            // exact z0, not an interpolated value.
            double tAtZ0 = (z0 - zlo) / spanZ, tAtZ1 = (z1 - zlo) / spanZ;
            double v0x = Lerp(bot0x, crn0x, tAtZ0), v0y = Lerp(bot0y, crn0y, tAtZ0), v0zw = z0;
            double v1x = Lerp(bot1x, crn1x, tAtZ0), v1y = Lerp(bot1y, crn1y, tAtZ0), v1zw = z0;
            double v2x = Lerp(bot1x, crn1x, tAtZ1), v2y = Lerp(bot1y, crn1y, tAtZ1), v2zw = z1;
            double v3x = Lerp(bot0x, crn0x, tAtZ1), v3y = Lerp(bot0y, crn0y, tAtZ1), v3zw = z1;

            // The vertices go bottom-left, bottom-right, top-right, top-left, so consecutive
            // vertices trace the rectangle's outline.
            AddQuad(isu, sel, vis, ref order, R, G, B, tr, tex,
                v0x, v0y, v0zw, v1x, v1y, v1zw, v2x, v2y, v2zw, v3x, v3y, v3zw);
        }

        /// <summary>
        /// Lines an opening's reveal with two sets of quads spanning the gap between face 1 and
        /// face 2: an inner set inset by jt/jz and an outer set at the exact opening edges. Each
        /// inset is 2 % of the opening size, clamped to 2..12 mm. A 1.0 wide opening gives 0.02,
        /// clamped to 0.012. A 0.3 wide opening gives 0.006.
        /// </summary>
        private static void EmitJambs(int isu, double[] X1, double[] Y1, double[] Z1, double[] X2, double[] Y2, double[] Z2,
            double len, OpeningRect op, int R, int G, int B, int sel, int vis, ref int order)
        {
            double jt = Math.Min(0.012, Math.Max(0.002, (op.S1 - op.S0) * 0.02));
            double jz = Math.Min(0.012, Math.Max(0.002, (op.Z1 - op.Z0) * 0.02));
            EmitJambAtS(isu, X1, Y1, Z1, X2, Y2, Z2, len, op.S0 + jt, op.Z0 + jz, op.Z1 - jz, R, G, B, sel, vis, ref order);
            EmitJambAtS(isu, X1, Y1, Z1, X2, Y2, Z2, len, op.S1 - jt, op.Z0 + jz, op.Z1 - jz, R, G, B, sel, vis, ref order);
            // Sill and head quads are emitted only where the opening is closed, so an opening that
            // runs to the wall base or top gets no horizontal reveal at that end.
            if (!op.OpenBottom) EmitJambAtZ(isu, X1, Y1, Z1, X2, Y2, Z2, len, op.S0 + jt, op.S1 - jt, op.Z0 + jz, R, G, B, sel, vis, ref order);
            if (!op.OpenTop) EmitJambAtZ(isu, X1, Y1, Z1, X2, Y2, Z2, len, op.S0 + jt, op.S1 - jt, op.Z1 - jz, R, G, B, sel, vis, ref order);
            // The outer set sits exactly on the opening boundary and spans the full S and Z range.
            EmitJambAtS(isu, X1, Y1, Z1, X2, Y2, Z2, len, op.S0, op.Z0, op.Z1, R, G, B, sel, vis, ref order);
            EmitJambAtS(isu, X1, Y1, Z1, X2, Y2, Z2, len, op.S1, op.Z0, op.Z1, R, G, B, sel, vis, ref order);
            if (!op.OpenBottom) EmitJambAtZ(isu, X1, Y1, Z1, X2, Y2, Z2, len, op.S0, op.S1, op.Z0, R, G, B, sel, vis, ref order);
            if (!op.OpenTop) EmitJambAtZ(isu, X1, Y1, Z1, X2, Y2, Z2, len, op.S0, op.S1, op.Z1, R, G, B, sel, vis, ref order);
        }

        /// <summary>
        /// Emits a vertical quad across the wall thickness at position s, from height z0 to z1,
        /// joining face 1 (X1/Y1/Z1) to face 2 (X2/Y2/Z2). The optional tex lets window frames use
        /// their own texture code. Returns without output for heights under 1e-4 or a wall length
        /// under 1e-9.
        /// </summary>
        private static void EmitJambAtS(int isu, double[] X1, double[] Y1, double[] Z1, double[] X2, double[] Y2, double[] Z2,
            double len, double s, double z0, double z1, int R, int G, int B, int sel, int vis, ref int order, int tex = 0)
        {
            if (z1 - z0 < 1e-4 || len < 1e-9) return;
            var p0 = PointOnFaceAtS(isu, X1, Y1, Z1, len, s, z0);
            var p1 = PointOnFaceAtS(isu, X1, Y1, Z1, len, s, z1);
            var p2 = PointOnFaceAtS(isu, X2, Y2, Z2, len, s, z0);
            var p3 = PointOnFaceAtS(isu, X2, Y2, Z2, len, s, z1);
            double dx = p0.X - p2.X, dy = p0.Y - p2.Y, dz = p0.Z - p2.Z;
            // When both faces map to nearly the same point (under 1e-6 apart), the quad would have
            // no width and is skipped.
            if (dx * dx + dy * dy + dz * dz < 1e-12) return;
            // The vertices go face1 bottom, face1 top, face2 top, face2 bottom, so the quad's
            // edges follow its outline. Transparency is 255.
            AddQuad(isu, sel, vis, ref order, R, G, B, 255, tex,
                p0.X, p0.Y, p0.Z, p1.X, p1.Y, p1.Z, p3.X, p3.Y, p3.Z, p2.X, p2.Y, p2.Z);
        }

        /// <summary>
        /// Horizontal counterpart of EmitJambAtS: a quad at height z spanning s0..s1 across the
        /// thickness, used for sills and heads. Skipped for spans under 1e-4, when the faces
        /// coincide, or for a wall length under 1e-9.
        /// </summary>
        private static void EmitJambAtZ(int isu, double[] X1, double[] Y1, double[] Z1, double[] X2, double[] Y2, double[] Z2,
            double len, double s0, double s1, double z, int R, int G, int B, int sel, int vis, ref int order)
        {
            if (s1 - s0 < 1e-4 || len < 1e-9) return;
            var p0 = PointOnFaceAtS(isu, X1, Y1, Z1, len, s0, z);
            var p1 = PointOnFaceAtS(isu, X1, Y1, Z1, len, s1, z);
            var p2 = PointOnFaceAtS(isu, X2, Y2, Z2, len, s0, z);
            var p3 = PointOnFaceAtS(isu, X2, Y2, Z2, len, s1, z);
            double dx = p0.X - p2.X, dy = p0.Y - p2.Y, dz = p0.Z - p2.Z;
            if (dx * dx + dy * dy + dz * dz < 1e-12) return;
            // Horizontal reveal quads always get texture 0, including those emitted for window
            // frames.
            AddQuad(isu, sel, vis, ref order, R, G, B, 255, 0,
                p0.X, p0.Y, p0.Z, p1.X, p1.Y, p1.Z, p3.X, p3.Y, p3.Z, p2.X, p2.Y, p2.Z);
        }

        /// <summary>
        /// Emits door leaves for one opening. ArchDoorTypeSketch.NormalizedLeafCount decides
        /// between a single leaf across S0..S1 and a pair of half-width leaves.
        /// </summary>
        private static void EmitDoorLeaf(int isu, double[] X1, double[] Y1, double[] Z1, double[] X2, double[] Y2, double[] Z2,
            double len, double thick, OpeningRect op, int sel, int vis, ref int order)
        {
            int n = ArchDoorTypeSketch.NormalizedLeafCount(op.DoorLeafCount);
            // Single leaf: hinge position S0, free edge S1, with the opening's SwingSide passed as
            // the hinge side that sets the swing direction.
            if (n <= 1)
            {
                EmitOneDoorLeaf(isu, X1, Y1, Z1, X2, Y2, Z2, len, op, op.SwingSide, op.S0, op.S1, sel, vis, ref order);
                return;
            }

            // Double door: two leaves meet at center, each hings at its own jamb
            double sMid = 0.5 * (op.S0 + op.S1);
            // Left leaf (hinge A=0): free edge at center
            EmitOneDoorLeaf(isu, X1, Y1, Z1, X2, Y2, Z2, len, op, 0, op.S0, sMid, sel, vis, ref order);
            // Right leaf (hinge B=1): free edge at center
            EmitOneDoorLeaf(isu, X1, Y1, Z1, X2, Y2, Z2, len, op, 1, op.S1, sMid, sel, vis, ref order);
        }

        /// <summary>
        /// Emits one opened door leaf as a vertical quad. The leaf is hinged on the opening's
        /// swing-out face at hingeS and rotated away from the wall. Its width is the hinge-to-free
        /// distance, with EndMargin as the minimum. The opening angle is 80 % of SwingDegrees, with
        /// 90 used when SwingDegrees is zero or negative.
        /// </summary>
        private static void EmitOneDoorLeaf(int isu, double[] X1, double[] Y1, double[] Z1, double[] X2, double[] Y2, double[] Z2,
            double len, OpeningRect op, int hingeSide, double hingeS, double freeS, int sel, int vis, ref int order)
        {
            double leafW = Math.Max(EndMargin, Math.Abs(freeS - hingeS));
            double swing = op.SwingDegrees <= 0 ? 90.0 : op.SwingDegrees;
            // Example: SwingDegrees 90 gives 72 degrees, about 1.2566 radians.
            double theta = swing * Math.PI / 180.0 * 0.8;

            // SwingOut 0 hinges the leaf on face 1, and any other value on face 2.
            int outFace = op.SwingOut;
            double[] Xout = outFace == 0 ? X1 : X2;
            double[] Yout = outFace == 0 ? Y1 : Y2;
            double[] Zout = outFace == 0 ? Z1 : Z2;

            var hingeBot = PointOnFaceAtS(isu, Xout, Yout, Zout, len, hingeS, op.Z0);
            var hingeTop = PointOnFaceAtS(isu, Xout, Yout, Zout, len, hingeS, op.Z1);

            // Wall direction and its perpendicular
            var wallEl = ShellArchStoreAccess.EnsureShellArch(isu);
            // The wall direction comes from the shell element's reference corners 1 to 2, and its
            // length is recomputed here. The leaf is skipped when that length is under 1e-9.
            double dS = wallEl.PointXReal[2] - wallEl.PointXReal[1];
            double dB = wallEl.PointYReal[2] - wallEl.PointYReal[1];
            double spanLen = Math.Sqrt(dS * dS + dB * dB);
            if (spanLen < 1e-9) return;
            double nSx = dS / spanLen, nSy = dB / spanLen;
            // A leaf hinged at the B side (1) closes toward decreasing S, so the along-wall
            // direction is reversed.
            if (hingeSide == 1) { nSx = -nSx; nSy = -nSy; }

            double perpX = -dB / spanLen, perpY = dS / spanLen;
            // The perpendicular is the left normal (-dB, dS) of the wall direction, flipped for
            // SwingOut 0 so the leaf swings toward that side.
            if (outFace == 0) { perpX = -perpX; perpY = -perpY; }

            double ct = Math.Cos(theta), st = Math.Sin(theta);
            // w is the unit leaf direction: cos(theta) along the wall plus sin(theta) across it.
            // At 72 degrees that is about 0.309 along and 0.951 across.
            double wX = nSx * ct + perpX * st;
            double wY = nSy * ct + perpY * st;

            // Shift by half the leaf thickness toward the wall centre
            double leafTh = op.LeafThickness;
            // Points from the out face's corner 1 toward the midpoint of both faces' corner 1,
            // then is scaled to half the leaf thickness. This puts the leaf's plane half a leaf
            // inside the face. A zero-length vector gives no shift.
            double faceX = 0.5 * (X1[1] + X2[1]) - Xout[1];
            double faceY = 0.5 * (Y1[1] + Y2[1]) - Yout[1];
            double faceMag = Math.Sqrt(faceX * faceX + faceY * faceY);
            if (faceMag > 1e-9) { faceX = faceX / faceMag * (leafTh * 0.5); faceY = faceY / faceMag * (leafTh * 0.5); }
            else { faceX = 0; faceY = 0; }
            var q0 = new Point3(hingeBot.X + faceX, hingeBot.Y + faceY, hingeBot.Z);
            var q1 = new Point3(hingeBot.X + faceX + wX * leafW, hingeBot.Y + faceY + wY * leafW, hingeBot.Z);
            var q2 = new Point3(hingeTop.X + faceX + wX * leafW, hingeTop.Y + faceY + wY * leafW, hingeTop.Z);
            var q3 = new Point3(hingeTop.X + faceX, hingeTop.Y + faceY, hingeTop.Z);

            // Wood colour
            int cR = 120, cG = 70, cB = 30;
            // Opaque quad, transparency 255, texture code 1. The fixed colour ignores the R/G/B
            // used for the wall.
            AddQuad(isu, sel, vis, ref order, cR, cG, cB, 255, 1, q0.X, q0.Y, q0.Z, q1.X, q1.Y, q1.Z, q2.X, q2.Y, q2.Z, q3.X, q3.Y, q3.Z);
        }

        /// <summary>
        /// Emits a translucent glass pane midway through the wall thickness, then a frame made of
        /// reveal quads at the exact opening edges.
        /// </summary>
        private static void EmitWindowGlass(int isu, double[] X1, double[] Y1, double[] Z1, double[] X2, double[] Y2, double[] Z2,
            double len, OpeningRect op, int sel, int vis, ref int order)
        {
            // A single inset, 10 % of the opening width capped at 0.04, shrinks the pane on all
            // four sides. Width 1.2 gives 0.04, and width 0.3 gives 0.03 for both the S and Z
            // edges.
            double inset = Math.Min(0.04, (op.S1 - op.S0) * 0.1);
            double s0 = op.S0 + inset, s1 = op.S1 - inset;
            double z0 = op.Z0 + inset, z1 = op.Z1 - inset;
            // Each pane corner is the midpoint of the matching points on face 1 and face 2.
            var q0 = LerpPt(PointOnFaceAtS(isu, X1, Y1, Z1, len, s0, z0), PointOnFaceAtS(isu, X2, Y2, Z2, len, s0, z0), 0.5);
            var q1 = LerpPt(PointOnFaceAtS(isu, X1, Y1, Z1, len, s1, z0), PointOnFaceAtS(isu, X2, Y2, Z2, len, s1, z0), 0.5);
            var q2 = LerpPt(PointOnFaceAtS(isu, X1, Y1, Z1, len, s1, z1), PointOnFaceAtS(isu, X2, Y2, Z2, len, s1, z1), 0.5);
            var q3 = LerpPt(PointOnFaceAtS(isu, X1, Y1, Z1, len, s0, z1), PointOnFaceAtS(isu, X2, Y2, Z2, len, s0, z1), 0.5);
            int cR = 120, cG = 190, cB = 235;
            // Transparency 140 and texture code 2 mark the pane.
            AddQuad(isu, sel, vis, ref order, cR, cG, cB, 140, 2,
                q0.X, q0.Y, q0.Z, q1.X, q1.Y, q1.Z, q2.X, q2.Y, q2.Z, q3.X, q3.Y, q3.Z);
            // Frame
            int fR = 80, fG = 80, fB = 80;
            // Side frame pieces use texture code 3. The sill and head below use EmitJambAtZ, which
            // always writes texture 0.
            EmitJambAtS(isu, X1, Y1, Z1, X2, Y2, Z2, len, op.S0, op.Z0, op.Z1, fR, fG, fB, sel, vis, ref order, 3);
            EmitJambAtS(isu, X1, Y1, Z1, X2, Y2, Z2, len, op.S1, op.Z0, op.Z1, fR, fG, fB, sel, vis, ref order, 3);
            if (!op.OpenBottom) EmitJambAtZ(isu, X1, Y1, Z1, X2, Y2, Z2, len, op.S0, op.S1, op.Z0, fR, fG, fB, sel, vis, ref order);
            if (!op.OpenTop) EmitJambAtZ(isu, X1, Y1, Z1, X2, Y2, Z2, len, op.S0, op.S1, op.Z1, fR, fG, fB, sel, vis, ref order);
        }

        /// <summary>
        /// Returns the plan (x, y) of a face at distance s along the wall. At either end the face's
        /// own corner point is returned: corners 1/2 for bottom, 4/3 for top. Between the ends, the
        /// point is the reference line point at s, offset sideways by half the wall thickness
        /// toward the face's side, so at interior s the top flag does not change the result.
        /// </summary>
        private static void FacePlanAtS(int isu, double[] X, double[] Y, double len, double s, bool top, out double x, out double y)
        {
            int p0 = top ? 4 : 1, p1 = top ? 3 : 2;
            // Within 1e-6 of either end, the face corner is returned unchanged and no wall lookup
            // happens.
            if (s <= 1e-6) { x = X[p0]; y = Y[p0]; return; }
            if (s >= len - 1e-6) { x = X[p1]; y = Y[p1]; return; }

            var wall = ShellArchStoreAccess.EnsureShellArch(isu);
            double s0x = wall.PointXReal[1], s0y = wall.PointYReal[1];
            double s1x = wall.PointXReal[2], s1y = wall.PointYReal[2];
            // Dividing by len assumes len is the length of the reference segment from corner 1 to
            // corner 2. The normal (-dirY, dirX) is the left normal.
            double dirX = (s1x - s0x) / len, dirY = (s1y - s0y) / len;
            double nx = -dirY, ny = dirX;

            int secIndex = wall.SectionIndex;
            double halfT = 0.0;
            // The section's half thickness is used when the section index is valid and the value
            // is over 1e-9.
            if (ArchWallStoreAccess.IsValidSection(secIndex))
                halfT = ArchWallStoreAccess.GetHalfThickness(secIndex);
            if (halfT <= 1e-9)
            {
                double midSX = 0.5 * (X[1] + X[2]), midSY = 0.5 * (Y[1] + Y[2]);
                double mid0x = 0.5 * (s0x + s1x), mid0y = 0.5 * (s0y + s1y);
                // Otherwise the half thickness is the distance of the face's bottom-edge midpoint
                // from the reference line's midpoint along the normal.
                halfT = Math.Abs((midSX - mid0x) * nx + (midSY - mid0y) * ny);
            }
            double midSx = 0.5 * (X[1] + X[2]), midSy = 0.5 * (Y[1] + Y[2]);
            double mid0x2 = 0.5 * (s0x + s1x), mid0y2 = 0.5 * (s0y + s1y);
            // The sign is +1 when that midpoint lies on the normal's side, including exactly on
            // the line, and -1 otherwise. This picks which side the offset goes.
            double sign = ((midSx - mid0x2) * nx + (midSy - mid0y2) * ny) >= 0.0 ? 1.0 : -1.0;
            double refX = s0x + dirX * s;
            double refY = s0y + dirY * s;
            x = refX + nx * sign * halfT;
            y = refY + ny * sign * halfT;
        }

        /// <summary>
        /// Returns the world point on a face at (s, zAbs). It takes the bottom and top plan points
        /// at s and interpolates between them by where zAbs falls between the face's bottom and top
        /// heights at s. Z is returned as zAbs exactly.
        /// </summary>
        private static Point3 PointOnFaceAtS(int isu, double[] X, double[] Y, double[] Z,
            double len, double s, double zAbs)
        {
            FacePlanAtS(isu, X, Y, len, s, false, out double x0, out double y0);
            FacePlanAtS(isu, X, Y, len, s, true, out double x1, out double y1);
            // The along-wall fraction is clamped to 0..1 for the height lookup. Plan positions
            // come from FacePlanAtS, which handles s outside the wall by itself.
            double t = len < 1e-9 ? 0.0 : Math.Max(0.0, Math.Min(1.0, s / len));
            double zb = Lerp(Z[1], Z[2], t), zt = Lerp(Z[4], Z[3], t);
            double zspan = zt - zb;
            // A face with zero height at s gives fraction 0, so the bottom plan point is used.
            double tz = Math.Abs(zspan) < 1e-9 ? 0.0 : (zAbs - zb) / zspan;
            return new Point3(Lerp(x0, x1, tz), Lerp(y0, y1, tz), zAbs);
        }

        /// <summary>
        /// Interpolates all three coordinates with the same t; t = 0.5 gives the midpoint.
        /// </summary>
        private static Point3 LerpPt(Point3 a, Point3 b, double t)
        {
            return new Point3(Lerp(a.X, b.X, t), Lerp(a.Y, b.Y, t), Lerp(a.Z, b.Z, t));
        }

        /// <summary>
        /// Linear interpolation; t outside 0..1 extrapolates.
        /// </summary>
        private static double Lerp(double a, double b, double t)
        {
            return a + (b - a) * t;
        }

        /// <summary>
        /// Appends one quad to the static SurfaceArchWall store. It sets owner wall, selection,
        /// visibility, draw order, four corners, polygon type, colour, transparency and texture.
        /// </summary>
        private static void AddQuad(int isu, int sel, int vis, ref int order, int R, int G, int B, int tr, int tex,
            double x1, double y1, double z1, double x2, double y2, double z2, double x3, double y3, double z3, double x4, double y4, double z4)
        {
            // The count is incremented before use, so slots are 1-based and the new quad's index
            // equals the new count.
            SurfaceArchWall.Number++;
            int i = SurfaceArchWall.Number;
            SurfaceArchWall.InShellArch[i] = isu;
            SurfaceArchWall.Selected[i] = sel;
            SurfaceArchWall.Visible[i] = vis;
            // order is shared with the caller by ref, so quads emitted in sequence get consecutive
            // order values.
            order = order + 1;
            SurfaceArchWall.Order[i] = order;
            SurfaceArchWall.PointNumbers[i] = 4;

            SurfaceArchWall.XReal[i, 1] = x1;
            SurfaceArchWall.YReal[i, 1] = y1;
            SurfaceArchWall.ZReal[i, 1] = z1;
            SurfaceArchWall.XReal[i, 2] = x2;
            SurfaceArchWall.YReal[i, 2] = y2;
            SurfaceArchWall.ZReal[i, 2] = z2;
            SurfaceArchWall.XReal[i, 3] = x3;
            SurfaceArchWall.YReal[i, 3] = y3;
            SurfaceArchWall.ZReal[i, 3] = z3;
            SurfaceArchWall.XReal[i, 4] = x4;
            SurfaceArchWall.YReal[i, 4] = y4;
            SurfaceArchWall.ZReal[i, 4] = z4;

            // Type 20 when any edge changes in Z, otherwise 10
            int polyType = 10;
            // The edge list wraps from corner 4 back to corner 1. A vertical jamb quad has edges
            // that rise, so its type is 20. A flat sill quad at one height gets type 10.
            for (int k = 1; k <= 4; k++)
            {
                int kN = k == 4 ? 1 : k + 1;
                if (Math.Abs(SurfaceArchWall.ZReal[i, k] - SurfaceArchWall.ZReal[i, kN]) > 1e-9) polyType = 20;
            }
            SurfaceArchWall.Type[i] = polyType;

            SurfaceArchWall.ColorR[i] = R;
            SurfaceArchWall.ColorG[i] = G;
            SurfaceArchWall.ColorB[i] = B;
            SurfaceArchWall.Transparency[i] = tr;
            SurfaceArchWall.Texture[i] = tex;
        }

        /// <summary>
        /// Draws every architectural opening in the model over its visible host wall:
        /// the thickness tube, the opening outline (window sketch or glass for windows)
        /// and, for doors, the swung leaf.
        /// </summary>
        public static void DrawOpenings3dOverlay(System.Drawing.Graphics g, bool useNavProjection)
        {
            // Nothing is drawn without a Graphics, while diagram views suppress architectural
            // graphics, or when there are no instances.
            if (g == null) return;
            if (SuppressArchGraphicsForDiagrams()) return;
            if (!HasAnyInstances()) return;

            // Walls are scanned 1..ShellArch.Number. Walls with no openings, a missing record,
            // fewer than 4 points, non-zero Visible or near-zero length are skipped.
            for (int isu = 1; isu <= ShellArch.Number; isu++)
            {
                List<OpeningRect> openings = CollectOpenings(isu);
                if (openings.Count == 0) continue;

                StructuralShellArchElement wall;
                if (!ShellArchStoreAccess.TryGetShellArch(isu, out wall) || wall == null) continue;
                if (wall.PointNumbers < 4) continue;
                if (wall.Visible != 0) continue;

                double len = WallLength(wall);
                if (len < 1e-9) continue;
                // The drawing band runs from the lower bottom corner to the higher top corner. The
                // swap keeps zBase <= zTop if the corners are inverted.
                double zBase = Math.Min(wall.PointZReal[1], wall.PointZReal[2]);
                double zTop = Math.Max(wall.PointZReal[3], wall.PointZReal[4]);
                if (zTop < zBase)
                {
                    double tmp = zBase;
                    zBase = zTop;
                    zTop = tmp;
                }

                // The unit wall direction and its left normal, with the section half thickness,
                // feed the thickness tube of every opening on this wall.
                double uxS = (wall.PointXReal[2] - wall.PointXReal[1]) / len;
                double uyS = (wall.PointYReal[2] - wall.PointYReal[1]) / len;
                double nx = -uyS;
                double ny = uxS;
                double halfT = ArchWallStoreAccess.GetHalfThickness(wall.SectionIndex);

                foreach (OpeningRect op in openings)
                {
                    bool selected = OpeningIsSelected(op);
                    // Selection wins over type: orange-red when selected, otherwise brown for
                    // doors, grey for voids and blue for any other opening.
                    Color outline = selected ? Color.OrangeRed
                        : op.IsDoor ? Color.FromArgb(90, 50, 20)
                        : op.IsVoid ? Color.FromArgb(70, 70, 80)
                        : Color.FromArgb(40, 90, 150);

                    // The reveal tube is drawn before the outline so that the outline stays on
                    // top.
                    DrawOpeningThicknessTube(
                        g, wall, len, zBase, zTop,
                        halfT, nx, ny, op,
                        useNavProjection,
                        selected);
                    // Corners are projected from the wall's own corner-point surface.
                    System.Drawing.Point[] quad = ProjectOpeningQuad(
                        wall, len, zBase, zTop,
                        op.S0, op.S1, op.Z0, op.Z1,
                        useNavProjection);
                    if (quad == null) continue;

                    if (op.IsWindow)
                    {
                        // Shaped slice first, then the window type sketch, else plain glass.
                        StructuralArchWindowType winType = null;
                        StructuralShellArchWindow winRec;
                        // The window type is looked up only when the window record exists, so
                        // winType stays null for a missing instance.
                        if (ArchOpeningStoreAccess.TryGetWindow(op.InstanceIndex, out winRec) && winRec != null)
                            ArchOpeningStoreAccess.TryGetWindowType(winRec.WindowTypeIndex, out winType);

                        // Windows use the first of three renderings that applies: the shaped slice
                        // when TryDrawShapedSlice3d draws it, then the type sketch, then plain
                        // glass.
                        if (TryDrawShapedSlice3d(g, wall, len, zBase, zTop, op, useNavProjection, selected, outline))
                        {
                            // shaped sketch drawn
                        }
                        else if (winType != null)
                        {
                            // The sketch takes the projected corners in float form, in the same
                            // bottom-left, bottom-right, top-right, top-left order.
                            PointF[] elevQuad = new PointF[]
                            {
                                new PointF(quad[0].X, quad[0].Y),
                                new PointF(quad[1].X, quad[1].Y),
                                new PointF(quad[2].X, quad[2].Y),
                                new PointF(quad[3].X, quad[3].Y)
                            };
                            ArchWindowTypeSketch.DrawInElevQuad(g, elevQuad, winType, selected);
                        }
                        else
                        {
                            // Plain glass alpha is 140 when selected and 95 otherwise, on a pale
                            // blue.
                            using (SolidBrush glass = new SolidBrush(Color.FromArgb(selected ? 140 : 95, 120, 190, 235)))
                            {
                                g.FillPolygon(glass, quad);
                            }
                            using (Pen pgl = new Pen(outline, selected ? 2.8f : 1.6f))
                            {
                                g.DrawPolygon(pgl, quad);
                            }
                        }
                    }
                    else
                    {
                        // Outline widths are 2.8 selected, 2.0 for doors and 1.6 for others.
                        using (Pen po = new Pen(outline, selected ? 2.8f : op.IsDoor ? 2.0f : 1.6f))
                        {
                            g.DrawPolygon(po, quad);
                        }
                    }

                    // Only doors get a leaf in the overlay.
                    if (!op.IsDoor) continue;

                    // Door leaf swung about the hinge jamb at 0.8 of the swing angle
                    double hingeS = op.SwingSide == 0 ? op.S0 : op.S1;
                    // The overlay always draws one leaf across the whole opening, with EndMargin
                    // as the minimum width, and ignores the leaf count used by EmitDoorLeaf.
                    double rectW = Math.Max(EndMargin, op.S1 - op.S0);
                    double swing = op.SwingDegrees <= 0 ? 90.0 : op.SwingDegrees;
                    double theta = swing * Math.PI / 180.0 * 0.8;
                    double wX = uxS; double wY = uyS;
                    if (op.SwingSide == 1) { wX = -uxS; wY = -uyS; }

                    double perpX = -uyS, perpY = uxS;
                    // Same direction rules as EmitOneDoorLeaf: swing side 1 reverses the
                    // along-wall direction, and SwingOut 0 flips the perpendicular. Here the hinge
                    // sits on the wall's corner-point surface rather than on a face.
                    if (op.SwingOut == 0) { perpX = -perpX; perpY = -perpY; }

                    double ct = Math.Cos(theta), st = Math.Sin(theta);
                    double doorX = wX * ct + perpX * st;
                    double doorY = wY * ct + perpY * st;

                    // The hinge edge runs from Z0 to Z1 at hingeS, and the free edge is that edge
                    // moved rectW along the leaf direction.
                    Point3 hingeBot = PointOnWallCenter(wall, len, zBase, zTop, hingeS, op.Z0);
                    Point3 freeBot = new Point3(hingeBot.X + doorX * rectW, hingeBot.Y + doorY * rectW, hingeBot.Z);
                    Point3 hingeTop = PointOnWallCenter(wall, len, zBase, zTop, hingeS, op.Z1);
                    Point3 freeTop = new Point3(hingeTop.X + doorX * rectW, hingeTop.Y + doorY * rectW, hingeTop.Z);

                    System.Drawing.Point[] leaf = new System.Drawing.Point[4];
                    leaf[0] = ProjectPoint(hingeBot, useNavProjection);
                    leaf[1] = ProjectPoint(freeBot, useNavProjection);
                    leaf[2] = ProjectPoint(freeTop, useNavProjection);
                    leaf[3] = ProjectPoint(hingeTop, useNavProjection);

                    // Leaf fill alpha is 160 selected and 110 otherwise, in the same wood brown
                    // EmitOneDoorLeaf uses.
                    using (SolidBrush pb = new SolidBrush(Color.FromArgb(selected ? 160 : 110, 120, 70, 30)))
                    {
                        g.FillPolygon(pb, leaf);
                    }
                    using (Pen pl = new Pen(outline, selected ? 2.2f : 1.5f))
                    {
                        g.DrawPolygon(pl, leaf);
                    }
                }
            }
        }

        /// <summary>
        /// Draws the opening's reveal as filled quads joining the two sides of the wall. Each
        /// corner of the opening is moved halfT along the wall normal in both directions. Nothing
        /// is drawn for a half thickness under 1e-6.
        /// </summary>
        private static void DrawOpeningThicknessTube(System.Drawing.Graphics g, StructuralShellArchElement wall,
            double len, double zBase, double zTop, double halfT, double nx, double ny,
            OpeningRect op, bool useNav, bool selected)
        {
            if (halfT < 1e-6 || g == null) return;

            double s0 = op.S0, s1 = op.S1, z0 = op.Z0, z1 = op.Z1;
            Point3 bl = PointOnWallCenter(wall, len, zBase, zTop, s0, z0);
            Point3 br = PointOnWallCenter(wall, len, zBase, zTop, s1, z0);
            Point3 tr = PointOnWallCenter(wall, len, zBase, zTop, s1, z1);
            Point3 tl = PointOnWallCenter(wall, len, zBase, zTop, s0, z1);

            // +1 gives the point on the normal's side and -1 the point on the opposite side.
            Func<Point3, double, Point3> off = delegate (Point3 p, double sgn)
            {
                return new Point3(p.X + sgn * halfT * nx, p.Y + sgn * halfT * ny, p.Z);
            };
            Point3 blP = off(bl, 1.0), brP = off(br, 1.0), trP = off(tr, 1.0), tlP = off(tl, 1.0);
            Point3 blN = off(bl, -1.0), brN = off(br, -1.0), trN = off(tr, -1.0), tlN = off(tl, -1.0);

            System.Drawing.Color fill = selected
                ? System.Drawing.Color.FromArgb(210, 255, 140, 60)
                : System.Drawing.Color.FromArgb(220, 210, 180, 140);

            // Both side jambs always; sill and head only where the opening is closed.
            DrawQ(blP, tlP, tlN, blN, fill);
            DrawQ(brP, trP, trN, brN, fill);
            // With both ends closed, four quads are filled: two sides, sill and head.
            if (!op.OpenBottom)
                DrawQ(blP, brP, brN, blN, fill);
            if (!op.OpenTop)
                DrawQ(tlP, trP, trN, tlN, fill);

            // The local function reads g and useNav from the enclosing method and fills its quad
            // without an outline.
            void DrawQ(Point3 a, Point3 b, Point3 c, Point3 d, System.Drawing.Color col)
            {
                System.Drawing.Point pa = ProjectPoint(a, useNav);
                System.Drawing.Point pb = ProjectPoint(b, useNav);
                System.Drawing.Point pc = ProjectPoint(c, useNav);
                System.Drawing.Point pd = ProjectPoint(d, useNav);
                System.Drawing.Point[] qpx = new System.Drawing.Point[] { pa, pb, pc, pd };
                using (System.Drawing.SolidBrush sb = new System.Drawing.SolidBrush(col))
                {
                    g.FillPolygon(sb, qpx);
                }
            }
        }

        /// <summary>
        /// Projects an opening rectangle's corners to screen points in the order bottom-left,
        /// bottom-right, top-right, top-left.
        /// </summary>
        private static System.Drawing.Point[] ProjectOpeningQuad(StructuralShellArchElement wall,
            double len, double zBase, double zTop,
            double s0, double s1, double z0, double z1, bool useNav)
        {
            Point3 bl = PointOnWallCenter(wall, len, zBase, zTop, s0, z0);
            Point3 br = PointOnWallCenter(wall, len, zBase, zTop, s1, z0);
            Point3 tr = PointOnWallCenter(wall, len, zBase, zTop, s1, z1);
            Point3 tl = PointOnWallCenter(wall, len, zBase, zTop, s0, z1);
            return new System.Drawing.Point[]
            {
                ProjectPoint(bl, useNav),
                ProjectPoint(br, useNav),
                ProjectPoint(tr, useNav),
                ProjectPoint(tl, useNav)
            };
        }

        /// <summary>
        /// Maps (s, zAbs) onto the surface spanned by the wall's four corner points. It
        /// interpolates the bottom edge 1 to 2 and top edge 4 to 3 at t = s / len, then moves up
        /// that line to height zAbs.
        /// </summary>
        private static Point3 PointOnWallCenter(StructuralShellArchElement wall, double len,
            double zBase, double zTop, double s, double zAbs)
        {
            // t is not clamped, and callers pass len only after checking it is at least 1e-9.
            double t = s / len;
            double bx = Lerp(wall.PointXReal[1], wall.PointXReal[2], t);
            double by = Lerp(wall.PointYReal[1], wall.PointYReal[2], t);
            double bz = Lerp(wall.PointZReal[1], wall.PointZReal[2], t);
            double tx = Lerp(wall.PointXReal[4], wall.PointXReal[3], t);
            double ty = Lerp(wall.PointYReal[4], wall.PointYReal[3], t);
            double tz = Lerp(wall.PointZReal[4], wall.PointZReal[3], t);
            double span = tz - bz;
            // A zero-height column gives fraction 0, so the bottom point is used. The returned Z
            // is always zAbs.
            double tt = Math.Abs(span) < 1e-9 ? 0.0 : (zAbs - bz) / span;
            return new Point3(Lerp(bx, tx, tt), Lerp(by, ty, tt), zAbs);
        }

        /// <summary>
        /// Projects one point through AmsDraw, which leaves the result in its static Xint/Yint
        /// fields. These are read right after the call, before any other projection can overwrite
        /// them.
        /// </summary>
        private static System.Drawing.Point ProjectPoint(Point3 p, bool useNav)
        {
            // useNav picks the navigation-view projection, and false uses the standard 3D
            // projection.
            if (useNav) AmsDraw.Get3DCoordinateNav(p.X, p.Y, p.Z);
            else AmsDraw.Get3DCoordinate(p.X, p.Y, p.Z);
            return new System.Drawing.Point(AmsDraw.Xint, AmsDraw.Yint);
        }
    }
}
