using System;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO.OpenGL.Enhanced
{
    /// <summary>
    /// Emits solid railing geometry into the shared enhanced mesh
    /// (<see cref="EnhancedArchMesh"/>).
    ///
    /// Each visible railing segment becomes:
    ///   • vertical posts (one per polyline vertex plus intermediate posts
    ///     at the post spacing, <c>PostSize</c> cross-section),
    ///   • horizontal rails (<c>RailSize</c> cross-section, elevations from
    ///     the resolved railing type),
    ///   • optional vertical infill bars over the type's infill band
    ///     (<c>InfillFromRail</c>…<c>InfillToRail</c>) at
    ///     <c>InfillSpacing</c> intervals.
    /// </summary>
    internal static class EnhancedRailingSolidBuilder
    {
        private const double PostHalf    = 0.02;   // 2.0 cm
        private const double RailHalf    = 0.015;  // 1.5 cm
        private const double BarHalf     = 0.006;  // 0.6 cm
        private const double BottomRailZ = 0.05;   // 5 cm
        private const double InfillSpacing = 0.12; // 12 cm

        /// <summary>
        /// Emits every visible railing segment in the current store.
        /// </summary>
        internal static void EmitAll(EnhancedArchMesh mesh)
        {
            if (mesh == null) return;

            for (int i = 1; i <= Railing.Number; i++)
                EmitOne(mesh, i);
        }

        /// <summary>
        /// Emits a single railing segment's solid geometry at the given store
        /// index.  No-op if the element is missing, hidden, has fewer than two
        /// points, or sits on a near-zero-length polyline.
        /// </summary>
        internal static void EmitOne(EnhancedArchMesh mesh, int index)
        {
            if (mesh == null) return;

            StructuralRailingElement r;
            if (!RailingStoreAccess.TryGet(index, out r) || r == null) return;
            // Visible uses 0 for shown; any non-zero value skips the railing.
            if (r.Visible != 0) return;
            int n = r.PointNumbers;
            if (n < 2) return;

            // Element values at or below these thresholds are treated as unset and replaced by 1 m
            // defaults; the type can override them again below.
            double height   = (r.Height      > 0.10) ? r.Height      : 1.0;
            double spacing  = (r.PostSpacing > 0.20) ? r.PostSpacing : 1.0;
            double postHalf = PostHalf;
            double railHalf = RailHalf;
            double barHalf  = BarHalf;
            double bottomRailZ = BottomRailZ;
            double infillSpacing = InfillSpacing;
            int    infillKind = 0;
            // Full height-band rail array.  An empty / shorter array falls
            // back to the two-rail layout (bottom + top).
            double[] railZ = null;
            int infillFrom = 1;
            int infillTo   = 3;

            StructuralRailingType t;
            if (RailingStoreAccess.TryResolveType(r, out t) && t != null)
            {
                height     = (t.Height      > 0.10) ? t.Height      : height;
                spacing    = (t.PostSpacing > 0.20) ? t.PostSpacing : spacing;
                // Type sizes are full widths, halved here because the boxes are built from a
                // centre plus or minus a half extent.
                postHalf   = (t.PostSize    > 0.01) ? t.PostSize * 0.5 : PostHalf;
                railHalf   = (t.RailSize    > 0.008) ? t.RailSize * 0.5 : RailHalf;
                barHalf    = (t.BarSize     > 0.004) ? t.BarSize  * 0.5 : BarHalf;
                bottomRailZ = (t.BottomRailZ > 0.0) ? t.BottomRailZ : BottomRailZ;
                infillSpacing = (t.InfillSpacing > 0.04) ? t.InfillSpacing : InfillSpacing;
                infillKind = t.InfillKind;

                // Build the rail-height array, padding / truncating to match
                // the requested horizontal-rail count.
                t.NormalizeRailLayout();
                int railCount = t.ResolvedHorizontalRailCount();
                railZ = new double[railCount];
                for (int ri = 0; ri < railCount; ri++)
                    railZ[ri] = t.RailHeightAt(ri + 1, height, bottomRailZ);

                t.GetInfillRailRange(out infillFrom, out infillTo);
            }

            // Fallback rail layout (used when no type matches).
            if (railZ == null)
                railZ = new double[] { bottomRailZ, height * 0.5, height };

            // Compute total polyline length; skip zero-length railings.
            double total = 0.0;
            // Points are 1-based, running from 1 to n, so the loop reads PointX[n] for the last
            // pair.
            for (int i = 1; i < n; i++)
                total += Dist(r.PointX[i], r.PointY[i], r.PointZ[i],
                              r.PointX[i + 1], r.PointY[i + 1], r.PointZ[i + 1]);
            // A polyline whose points all coincide yields no geometry at all, not even posts.
            if (total < 1e-6) return;

            // Every triangle carries the store index as its owner, which ties the faces back to
            // this railing.
            int owner = index;

            EmitPostsAndRails(mesh, owner, r, n, height, spacing,
                              postHalf, railHalf, barHalf,
                              railZ, infillSpacing,
                              infillKind, infillFrom, infillTo);
        }

        // -------------------------------------------------------------------
        //  Posts + horizontal rails + optional vertical-bar infill.
        //  The number of horizontal rails and their elevations come from the
        //  resolved Railing type (height bands).  Vertical-bar infill is
        //  emitted only over the user-selected [infillFrom..infillTo] band.
        // -------------------------------------------------------------------
        private static void EmitPostsAndRails(EnhancedArchMesh mesh, int owner,
            StructuralRailingElement r, int n,
            double height, double spacing,
            double postHalf, double railHalf, double barHalf,
            double[] railZ, double infillSpacing,
            int infillKind, int infillFrom, int infillTo)
        {
            // Matches the 0.20 lower bound applied in EmitOne, so callers can't pass a spacing
            // that floods the segment with posts.
            if (spacing < 0.20) spacing = 0.20;

            // Fewer than two rails can't bound an infill band, so only a bottom and a top rail are
            // kept; this uses the constant bottom height, not the type's.
            if (railZ == null || railZ.Length < 2)
                railZ = new[] { BottomRailZ, height };

            // Posts at every vertex (full height).
            for (int i = 1; i <= n; i++)
            {
                EmitVerticalPost(mesh, owner,
                    r.PointX[i], r.PointY[i], r.PointZ[i],
                    height, postHalf);
            }

            // Resolved infill band (inclusive 1-based rail indices).
            int infillLo = infillFrom < 1 ? 1 : infillFrom;
            // When the upper bound is missing, below the lower bound or equal to it, the band
            // widens to the top rail; for example from 2 and to 2 with four rails gives rails 2 to
            // 4.
            int infillHi = infillTo < infillLo + 1 ? railZ.Length : infillTo;
            if (infillHi > railZ.Length) infillHi = railZ.Length;
            // The lower bound is never clamped to the rail count, so an infill start above
            // railZ.Length indexes past the array.
            double infillBottomZ = railZ[infillLo - 1];
            double infillTopZ    = railZ[infillHi - 1];

            // Walk segments.
            for (int seg = 1; seg < n; seg++)
            {
                double ax = r.PointX[seg],     ay = r.PointY[seg],     az = r.PointZ[seg];
                double bx = r.PointX[seg + 1], by = r.PointY[seg + 1], bz = r.PointZ[seg + 1];
                double segLen = Dist(ax, ay, az, bx, by, bz);
                // Repeated points are skipped here so they don't produce zero-length rails or a
                // division by zero below.
                if (segLen < 1e-6) continue;

                // Spacing is a target, not a limit: a 2.5 m segment at 1.0 m spacing rounds to 2
                // steps of 1.25 m, and a 0.4 m segment still gets 1 step.
                int steps = Math.Max(1, (int)Math.Round(segLen / spacing));
                int pts = steps + 1;

                double[] xs = new double[pts];
                double[] ys = new double[pts];
                double[] zs = new double[pts];
                for (int k = 0; k < pts; k++)
                {
                    // Interpolated points are shared by posts, rails and infill, so every piece
                    // starts and ends exactly at a post.
                    double t = (pts == 1) ? 0.0 : (double)k / (pts - 1);
                    xs[k] = ax + (bx - ax) * t;
                    ys[k] = ay + (by - ay) * t;
                    zs[k] = az + (bz - az) * t;

                    // Segment ends are skipped because the vertex loop above already placed a post
                    // at every polyline point.
                    if (k > 0 && k < pts - 1)
                        EmitVerticalPost(mesh, owner, xs[k], ys[k], zs[k], height, postHalf);
                }

                for (int k = 0; k < pts - 1; k++)
                {
                    // One horizontal rail per entry of railZ[], offset from the
                    // segment elevation by r.PointZ.
                    for (int railIndex = 0; railIndex < railZ.Length; railIndex++)
                    {
                        // Rail heights are relative to the ground at each end, so rails follow a
                        // sloped segment.
                        double thisRailZ = railZ[railIndex];
                        EmitRail(mesh, owner, railHalf,
                            xs[k], ys[k], zs[k] + thisRailZ,
                            xs[k + 1], ys[k + 1], zs[k + 1] + thisRailZ);
                    }

                    // Vertical-bar infill between the user-selected infill band.
                    // Skipped when there is no upper band or when the kind is
                    // "static grid only".
                    if (infillKind == 1
                        || infillTopZ <= infillBottomZ + 1e-4)
                        continue;

                    double pieceLen = Dist(xs[k], ys[k], zs[k],
                                           xs[k + 1], ys[k + 1], zs[k + 1]);
                    // Floor minus one keeps bars off the posts at both ends; a 1.0 m piece at 0.12
                    // m spacing gives 8 - 1 = 7 bars about 0.125 m apart, and pieces under 0.24 m
                    // get none.
                    int infillSteps = Math.Max(0,
                        (int)Math.Floor(pieceLen / infillSpacing) - 1);

                    for (int b = 1; b <= infillSteps; b++)
                    {
                        double t = (double)b / (infillSteps + 1);
                        double px = xs[k] + (xs[k + 1] - xs[k]) * t;
                        double py = ys[k] + (ys[k + 1] - ys[k]) * t;
                        // Bar ends are interpolated along the slope so bars meet the rails on an
                        // inclined run.
                        double z0 = zs[k] + (zs[k + 1] - zs[k]) * t + infillBottomZ;
                        double z1 = zs[k] + (zs[k + 1] - zs[k]) * t + infillTopZ;
                        EmitInfillBar(mesh, owner, px, py, z0, z1, barHalf);
                    }
                }
            }
        }

        private static double Dist(double x1, double y1, double z1,
                                   double x2, double y2, double z2)
        {
            double dx = x2 - x1, dy = y2 - y1, dz = z2 - z1;
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        // -------------------------------------------------------------------
        //  Primitive helpers
        // -------------------------------------------------------------------

        /// <summary>Vertical post (axis-aligned square prism along +Z).</summary>
        private static void EmitVerticalPost(EnhancedArchMesh mesh, int owner,
            double x, double y, double z, double height, double postHalf)
        {
            EmitBox(mesh, owner,
                x - postHalf, y - postHalf, z,
                x + postHalf, y + postHalf, z + height);
        }

        /// <summary>Vertical infill bar, axis-aligned square prism.</summary>
        private static void EmitInfillBar(EnhancedArchMesh mesh, int owner,
            double x, double y, double z0, double z1, double barHalf)
        {
            EmitBox(mesh, owner,
                x - barHalf, y - barHalf, z0,
                x + barHalf, y + barHalf, z1);
        }

        /// <summary>
        /// Horizontal rail rendered as a small box oriented along the supplied
        /// 3D direction.  Corners are computed from a perpendicular frame
        /// (right × up) derived from the rail direction.
        /// </summary>
        private static void EmitRail(EnhancedArchMesh mesh, int owner, double railHalf,
            double x1, double y1, double z1, double x2, double y2, double z2)
        {
            double dx = x2 - x1, dy = y2 - y1, dz = z2 - z1;
            double len = Math.Sqrt(dx * dx + dy * dy + dz * dz);
            if (len < 1e-6) return;
            dx /= len; dy /= len; dz /= len;

            // up = (-dy, dx, 0) normalised — global up cross direction.
            double ux = -dy, uy = dx, uz = 0.0;
            // A purely vertical rail has no horizontal perpendicular, so the X axis is used as the
            // side vector.
            double ul = Math.Sqrt(ux * ux + uy * uy);
            if (ul < 1e-6) { ux = 1.0; uy = 0.0; uz = 0.0; }
            else { ux /= ul; uy /= ul; }

            // right = dir × up
            double rx = dy * uz - dz * uy;
            double ry = dz * ux - dx * uz;
            double rz = dx * uy - dy * ux;
            double rl = Math.Sqrt(rx * rx + ry * ry + rz * rz);
            // Cannot normally be hit once up is a unit vector perpendicular to the direction; it
            // guards against rounding.
            if (rl < 1e-6) { rx = 0; ry = 0; rz = 1;  }
            else { rx /= rl; ry /= rl; rz /= rl; }

            // Each offset is a half-width vector along one side axis, so the four corners lie at
            // plus or minus side plus or minus the other side around each endpoint.
            double rU = ux * railHalf, rv = uy * railHalf, rw = uz * railHalf;
            double rR = rx * railHalf, rt = ry * railHalf, rz_ = rz * railHalf;

            // Only the four long faces are emitted; the rail ends stay open where they meet the
            // posts.
            EmitQuad(mesh, owner,
                x1 - rU - rR, y1 - rv - rt, z1 - rw - rz_,
                x1 + rU - rR, y1 + rv - rt, z1 + rw - rz_,
                x2 + rU - rR, y2 + rv - rt, z2 + rw - rz_,
                x2 - rU - rR, y2 - rv - rt, z2 - rw - rz_);
            EmitQuad(mesh, owner,
                x1 - rU + rR, y1 - rv + rt, z1 - rw + rz_,
                x2 - rU + rR, y2 - rv + rt, z2 - rw + rz_,
                x2 + rU + rR, y2 + rv + rt, z2 + rw + rz_,
                x1 + rU + rR, y1 + rv + rt, z1 + rw + rz_);
            EmitQuad(mesh, owner,
                x1 - rU - rR, y1 - rv - rt, z1 - rw - rz_,
                x2 - rU - rR, y2 - rv - rt, z2 - rw - rz_,
                x2 - rU + rR, y2 - rv + rt, z2 - rw + rz_,
                x1 - rU + rR, y1 - rv + rt, z1 - rw + rz_);
            EmitQuad(mesh, owner,
                x1 + rU - rR, y1 + rv - rt, z1 + rw - rz_,
                x1 + rU + rR, y1 + rv + rt, z1 + rw + rz_,
                x2 + rU + rR, y2 + rv + rt, z2 + rw + rz_,
                x2 + rU - rR, y2 + rv - rt, z2 + rw - rz_);
        }

        /// <summary>Axis-aligned box (six faces, eight corners shared).</summary>
        private static void EmitBox(EnhancedArchMesh mesh, int owner,
            double x0, double y0, double z0, double x1, double y1, double z1)
        {
            EmitQuad(mesh, owner, x0, y0, z0, x1, y0, z0, x1, y1, z0, x0, y1, z0);
            EmitQuad(mesh, owner, x0, y0, z1, x0, y1, z1, x1, y1, z1, x1, y0, z1);
            EmitQuad(mesh, owner, x0, y0, z0, x0, y0, z1, x1, y0, z1, x1, y0, z0);
            EmitQuad(mesh, owner, x0, y1, z0, x1, y1, z0, x1, y1, z1, x0, y1, z1);
            EmitQuad(mesh, owner, x0, y0, z0, x0, y1, z0, x0, y1, z1, x0, y0, z1);
            EmitQuad(mesh, owner, x1, y0, z0, x1, y0, z1, x1, y1, z1, x1, y1, z0);
        }

        /// <summary>4-corner faces (CCW winding) emitted via the shared mesh
        /// builder.</summary>
        private static void EmitQuad(EnhancedArchMesh mesh, int owner,
            double x1, double y1, double z1,
            double x2, double y2, double z2,
            double x3, double y3, double z3,
            double x4, double y4, double z4)
        {
            // Corners are added through mesh.Vertex, so whether neighbouring boxes share corners
            // depends on the mesh.
            int a = mesh.Vertex(x1, y1, z1);
            int b = mesh.Vertex(x2, y2, z2);
            int c = mesh.Vertex(x3, y3, z3);
            int d = mesh.Vertex(x4, y4, z4);
            // Triangles a-b-c and a-c-d keep the quad's corner order, so both halves share its
            // winding.
            mesh.Triangle(EnhancedArchMaterial.Railing, a, b, c, owner);
            mesh.Triangle(EnhancedArchMaterial.Railing, a, c, d, owner);
            // Mark the four ring edges as feature edges.
            mesh.MarkFeatureEdge(a, b);
            mesh.MarkFeatureEdge(b, c);
            mesh.MarkFeatureEdge(c, d);
            mesh.MarkFeatureEdge(d, a);
        }
    }
}
