/*
 * Builds the quads for arched shell walls that carry openings, and keeps opening type indices and
 * the tessellation in step with the catalog and the wall list. EnsureOpeningsTessellated triggers
 * a full AmsDraw rebuild when a wall with openings has no visible faces. Both emit paths follow
 * one pattern: face strips on both wall faces with the opening rectangles left out, then the side
 * and end quads that join the faces, then reveals for each opening plus a door leaf or a glass
 * pane. EmitCutWall handles the four-corner profile. EmitCutWallFromProfile clips openings to the
 * variable top and hands off to EmitCutWallVariableTop. Face points come from a station s along
 * the axis from wall point 1 to point 2 and an absolute height, and every quad passes the shared
 * ref order counter on to AddQuad.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// Arched shell walls: emit the extruded surface with user openings blanked.
    /// For each cutting opening (door / window / client void)
    /// an axis-aligned rectangle in (s, z) — s along the wall axis 1 → 2 —
    /// records the parametric range in which the opening starts and ends.
    /// </summary>
    public static partial class ArchOpeningSupport
    {
        /// <summary>
        /// Door types can be deleted from the catalog while doors still reference
        /// the same Part_ list. Rebuild indices in place after a catalog deletion.
        /// </summary>
        public static void RemapTypesAfterCatalogDelete(ArchOpeningKind kind, int deletedIndex)
        {
            // Indices are 1-based, so an index below 1 cannot name a catalog entry; nothing is
            // remapped and the store is not marked dirty.
            if (deletedIndex < 1) return;

            // Instances on the deleted type fall back to type 1, and those above it shift down one
            // to follow the compacted catalog. Example with deletedIndex 3: 5 becomes 4, 3 becomes
            // 1, and 2 stays 2. Deleting type 1 leaves index 1 at 1 and moves 2 to 1.
            if (kind == ArchOpeningKind.Door)
            {
                for (int d = 1; d <= ShellArchDoor.Number; d++)
                {
                    // Slots with no stored instance are skipped; the loop visits every slot from 1
                    // to Number.
                    if (!ArchOpeningStoreAccess.TryGetDoor(d, out var v) || v == null) continue;
                    if (v.DoorTypeIndex == deletedIndex)      v.DoorTypeIndex = 1;
                    else if (v.DoorTypeIndex > deletedIndex) v.DoorTypeIndex--;
                    // Keeps the index at 1 or above even when the stored value was already 0 or
                    // negative.
                    if (v.DoorTypeIndex < 1) v.DoorTypeIndex = 1;
                }
            }
            else if (kind == ArchOpeningKind.Window)
            {
                // Same remap as for doors, applied to WindowTypeIndex.
                for (int d = 1; d <= ShellArchWindow.Number; d++)
                {
                    if (!ArchOpeningStoreAccess.TryGetWindow(d, out var v) || v == null) continue;
                    if (v.WindowTypeIndex == deletedIndex)      v.WindowTypeIndex = 1;
                    else if (v.WindowTypeIndex > deletedIndex) v.WindowTypeIndex--;
                    if (v.WindowTypeIndex < 1) v.WindowTypeIndex = 1;
                }
            }
            else
            {
                // Any kind other than Door or Window is treated as a plain opening.
                for (int d = 1; d <= ShellArchOpening.Number; d++)
                {
                    if (!ArchOpeningStoreAccess.TryGetOpening(d, out var v) || v == null) continue;
                    if (v.OpeningTypeIndex == deletedIndex)      v.OpeningTypeIndex = 1;
                    else if (v.OpeningTypeIndex > deletedIndex) v.OpeningTypeIndex--;
                    if (v.OpeningTypeIndex < 1) v.OpeningTypeIndex = 1;
                }
            }

            // Marked dirty once after the whole pass, even when no index changed.
            ArchOpeningStoreAccess.MarkDirty();
        }

        /// <summary>
        /// Checks whether walls with openings are missing their tessellated faces and, if so,
        /// rebuilds every arched wall surface. Each rebuild returns at once, so a call rebuilds at
        /// most once.
        /// </summary>
        public static void EnsureOpeningsTessellated()
        {
            // Nothing needs blanking when there are no opening instances or no arched walls.
            if (!HasAnyInstances()) return;
            if (ShellArch.Number <= 0) return;

            // If no shell walls exist at all, force the tessellation to run at least once.
            if (SurfaceArchWall.Number <= 0)
            {
                AmsDraw.MakeAllSurfaceArchWalls();
                return;
            }

            for (int isu = 1; isu <= ShellArch.Number; isu++)
            {
                // Walls with no collected openings need no cut faces and are not checked.
                var openings = CollectOpenings(isu);
                if (openings.Count == 0) continue;

                // If we have openings but no shell walls reference this ISU,
                // the tessellation is stale. Rebuild ALL.
                bool hasFaces = false;
                // Looks for any surface face owned by this wall whose Visible flag is 0.
                for (int jsu = 1; jsu <= SurfaceArchWall.Number; jsu++)
                {
                    if (SurfaceArchWall.InShellArch[jsu] != isu) continue;
                    if (SurfaceArchWall.Visible[jsu] != 0) continue;
                    int t = SurfaceArchWall.Texture[jsu];
                    // Both branches set hasFaces, so the texture value does not change the
                    // outcome; the first matching face ends the scan.
                    if (t == 1 || t == 2) { hasFaces = true; break; }
                    // Any other texture counts as well
                    hasFaces = true; break;
                }

                if (!hasFaces)
                {
                    // A single rebuild covers all walls, so the remaining walls are not checked.
                    AmsDraw.MakeAllSurfaceArchWalls();
                    return;
                }
            }
        }

        /// <summary>Top z of wall profile at station s.</summary>
        static double ProfileTopZAtS(StructuralShellArchElement wall,
             double[] X, double[] Y, double[] Z, int profN, double len, double s)
        {
            // The plan coordinates are discarded; clipping needs only the height.
            ProfileTopAtS(wall, X, Y, Z, profN, len, s,
                out double _, out double _, out double zTop);
            return zTop;
        }

        /// <summary>
        /// Top surface point at station s, exact on linear segments in s and on the
        /// flat end-cap «Z2-LINE» (no 0.1 m sample flicker — critical for window sills).
        /// Apex (profN == 4) is a point, not a segment.
        /// </summary>
        static void ProfileTopAtS(StructuralShellArchElement wall,
            double[] X, double[] Y, double[] Z, int profN, double len, double s,
            out double x, out double y, out double z)
        {
            // Outputs start at zero, so a profile with fewer than four points or no Z array yields
            // the origin.
            x = y = z = 0d;
            if (profN < 4 || Z == null) return;
            // Clamping s to 0..len makes stations past the wall ends read the end heights.
            // Example: with len 5, s -0.3 reads as s 0.
            if (s < 0.0) s = 0.0;
            if (s > len) s = len;

            // With exactly four points the top is a single edge, where s 0 maps to point 4 and s
            // len to point 3. Example: len 5 and s 2.5 give t 0.5, the midpoint of that edge.
            if (profN == 4)
            {
                double t = len < 1e-9 ? 0.0 : s / len;
                x = Lerp(X[4], X[3], t);
                y = Lerp(Y[4], Y[3], t);
                z = Lerp(Z[4], Z[3], t);
                return;
            }

            // The wall axis from point 1 to point 2, as a unit vector; each profile point is
            // projected on it to find its station.
            double ax = wall.PointXReal[1];
            double ay = wall.PointYReal[1];
            double ux = (wall.PointXReal[2] - ax) / len;
            double uy = (wall.PointYReal[2] - ay) / len;

            int o = 3;
            // Walks the top polyline points 3..profN in pairs and takes the first segment whose
            // projected station range holds s, with 1e-6 tolerance at each end. A station shared
            // by two segments is therefore read from the earlier one.
            while (o < profN)
            {
                double da = (X[o] - ax) * ux + (Y[o] - ay) * uy;
                double db = (X[o + 1] - ax) * ux + (Y[o + 1] - ay) * uy;
                double lo = Math.Min(da, db);
                double hi = Math.Max(da, db);
                if (s >= lo - 1e-6 && s <= hi + 1e-6)
                {
                    double span = db - da;
                    // A segment with no extent along the axis (vertical in s) gives its midpoint
                    // rather than dividing by a near-zero span.
                    if (Math.Abs(span) < 1e-9)
                    {
                        x = 0.5 * (X[o] + X[o + 1]);
                        y = 0.5 * (Y[o] + Y[o + 1]);
                        z = 0.5 * (Z[o] + Z[o + 1]);
                        return;
                    }
                    // Fraction along the segment in s, which is linear because the projection is
                    // linear. Example: da 1, db 3 and s 2 give f 0.5, the segment midpoint. da may
                    // exceed db, and f still runs from point o to point o+1.
                    double f = (s - da) / span;
                    x = X[o] + (X[o + 1] - X[o]) * f;
                    y = Y[o] + (Y[o + 1] - Y[o]) * f;
                    z = Z[o] + (Z[o + 1] - Z[o]) * f;
                    return;
                }
                o = o + 1;
            }

            // Flat end cap X3→X4 («Z2-LINE») — no o-stations to blend through.
            double te = len < 1e-9 ? 0.0 : s / len;
            x = Lerp(X[profN], X[3], te);
            y = Lerp(Y[profN], Y[3], te);
            z = Lerp(Z[profN], Z[3], te);
        }

        public static bool EmitCutWallFromProfile(int isu, double thick,
            int profN, double[] PrealX1, double[] PrealY1, double[] PrealZ1,
                                             double[] PrealX2, double[] PrealY2, double[] PrealZ2,
                                             int r1, int g1, int b1, int tr1, int tex1,
                                             int r2, int g2, int b2, int tr2, int tex2,
                                             List<OpeningRect> openings, ref int order)
        {
            // A false return means nothing was emitted: fewer than four profile points, no
            // openings, a zero-length wall, or every opening dropped by the clipping below.
            if (profN < 4 || openings == null || openings.Count == 0) return false;

            var wall = ShellArchStoreAccess.EnsureShellArch(isu);
            double len = WallLength(wall);
            if (len < 1e-9) return false;

            var clipped = new List<OpeningRect>(openings.Count);
            foreach (var srcOp in openings)
            {
                var op = srcOp;
                // zCap is the lowest face-1 top among the opening's start, middle and end
                // stations. Example: tops of 2.6 at S0, 2.5 at the middle and 2.8 at S1 give zCap
                // 2.5, so a head at 2.6 is lowered to 2.47, leaving 3 cm of wall above it.
                double zCap = Math.Min(ProfileTopZAtS(wall, PrealX1, PrealY1, PrealZ1, profN, len, 0.5 * (op.S0 + op.S1)),
                              Math.Min(ProfileTopZAtS(wall, PrealX1, PrealY1, PrealZ1, profN, len, op.S0),
                                       ProfileTopZAtS(wall, PrealX1, PrealY1, PrealZ1, profN, len, op.S1)));
                if (op.Z1 > zCap - 0.03) op.Z1 = zCap - 0.03;

                // Openings whose remaining height is under EndMargin are left out entirely, so
                // their area stays solid wall.
                if (op.Z1 - op.Z0 < EndMargin) continue;
                clipped.Add(op);
            }
            if (clipped.Count == 0) return false;

            EmitCutWallVariableTop(isu, thick, profN,
                PrealX1, PrealY1, PrealZ1, PrealX2, PrealY2, PrealZ2,
                r1, g1, b1, tr1, tex1,
                r2, g2, b2, tr2, tex2,
                clipped, ref order);
            return true;
        }

        /// <summary>
        /// Emits the full cut wall for a multi-point profile in a fixed order: both sets of face
        /// strips, the base side, two end caps, one top quad per profile segment, then each
        /// opening's reveals and leaf or glass. All quads share the wall's Selected and Visible
        /// flags.
        /// </summary>
        static void EmitCutWallVariableTop(int isu, double thick,
            int profN,
            double[] X1, double[] Y1, double[] Z1,
            double[] X2, double[] Y2, double[] Z2,
            int r1, int g1, int b1, int tr1, int tex1,
            int r2, int g2, int b2, int tr2, int tex2,
            List<OpeningRect> openings, ref int order)
        {
            var wall = ShellArchStoreAccess.EnsureShellArch(isu);
            int sel = wall.Selected;
            int vis = wall.Visible;

            double len = 0;
            len = WallLength(wall);
            if (len < 1e-9) return;

            // zBase is the lower of the two base corners and zTop the highest profile point on
            // either face.
            double zBase = Math.Min(Z1[1], Z1[2]);
            double zTop = zBase;
            for (int i = 3; i <= profN; i++)
                if (Z1[i] > zTop) zTop = Z1[i];
            for (int i = 3; i <= profN; i++)
                if (Z2[i] > zTop) zTop = Z2[i];

            // Transparency ends up in 240..255, because out-of-range values and anything below 240
            // become 255. Example: 0 or 200 gives 255, while 245 stays 245.
            if (tr1 <= 0 || tr1 > 255) tr1 = 255;
            if (tr2 <= 0 || tr2 > 255) tr2 = 255;
            if (tr1 < 240) tr1 = 255;
            if (tr2 < 240) tr2 = 255;

            // Both faces are cut with the same opening list, so the holes line up through the
            // thickness.
            EmitFaceStripsVariable(isu, wall, X1, Y1, Z1, profN, len, zBase, zTop,
                openings, r1, g1, b1, tr1, tex1, sel, vis, ref order);
            EmitFaceStripsVariable(isu, wall, X2, Y2, Z2, profN, len, zBase, zTop,
                openings, r2, g2, b2, tr2, tex2, sel, vis, ref order);

            // Default to Tan if no face colour is provided
            int jr = Color.Tan.R, jg = Color.Tan.G, jb = Color.Tan.B;
            // Reveals take face 1's colour unless all its components are 0 or less, in which case
            // Tan is used; the side and end quads below always use Tan.
            int sr_r = (r1 <= 0 && g1 <= 0 && b1 <= 0) ? jr : r1;
            int sr_g = (r1 <= 0 && g1 <= 0 && b1 <= 0) ? jg : g1;
            int sr_b = (r1 <= 0 && g1 <= 0 && b1 <= 0) ? jb : b1;

            // Only the base side is split around openings here. The top is built from profile
            // segments, and EmitCutWallFromProfile has lowered openings at least 3 cm below the
            // top at their ends and middle.
            EmitHorizontalSideSplit(isu, true,  X1, Y1, Z1, X2, Y2, Z2, len, openings, zBase, zTop, jr, jg, jb, sel, vis, ref order);

            // End cap at the start of the wall, joining corner 1 to the last profile point on both
            // faces.
            AddQuad(isu, sel, vis, ref order, jr, jg, jb, 255, 0,
                X1[1], Y1[1], Z1[1], X1[profN], Y1[profN], Z1[profN],
                X2[profN], Y2[profN], Z2[profN], X2[1], Y2[1], Z2[1]);
            // End cap at the far end, joining corner 2 to profile point 3 on both faces.
            AddQuad(isu, sel, vis, ref order, jr, jg, jb, 255, 0,
                X1[2], Y1[2], Z1[2], X1[3], Y1[3], Z1[3],
                X2[3], Y2[3], Z2[3], X2[2], Y2[2], Z2[2]);
            // One top quad per profile segment, each joining the segment on face 1 to the matching
            // segment on face 2.
            for (int o = 3; o < profN; o++)
            {
                AddQuad(isu, sel, vis, ref order, jr, jg, jb, 255, 0,
                    X1[o],   Y1[o],   Z1[o],
                    X1[o+1], Y1[o+1], Z1[o+1],
                    X2[o+1], Y2[o+1], Z2[o+1],
                    X2[o],   Y2[o],   Z2[o]);
            }

            // Every opening gets reveals. Voids stop there, doors get a leaf, and all other
            // openings get a glass pane.
            foreach (var op in openings)
            {
                EmitJambsProfile(isu, wall, X1, Y1, Z1, X2, Y2, Z2, profN, len,
                    op, sr_r, sr_g, sr_b, sel, vis, ref order);

                if (op.IsVoid) continue;
                if (op.IsDoor)
                    EmitDoorLeafProfile(isu, wall, X1, Y1, Z1, X2, Y2, Z2, profN, len, thick, op, sel, vis, ref order);
                else
                    EmitWindowGlassProfile(isu, wall, X1, Y1, Z1, X2, Y2, Z2, profN, len, op, sel, vis, ref order);
            }
        }

        /// <summary>
        /// Cuts one face into quads that leave each opening rectangle out. Columns in s break at
        /// opening edges and at every profile station, so each column's top is a single straight
        /// profile segment that its trapezoid follows exactly. Rows in z break at the sills and
        /// heads of openings within the column.
        /// </summary>
        static void EmitFaceStripsVariable(int isu, StructuralShellArchElement wall,
            double[] X, double[] Y, double[] Z, int profN, double len,
            double zBase, double zTopMax,
            List<OpeningRect> openings,
            int R, int G, int B, int tr, int tex, int sel, int vis, ref int order)
        {
            // The wall ends always bound the first and last column; interior breakpoints within
            // 1e-6 of an end are dropped so no sliver column forms.
            var breakpoints = new List<double> { 0.0, len };
            foreach (var op in openings)
            {
                if (op.S0 > 1e-6 && op.S0 < len - 1e-6) breakpoints.Add(op.S0);
                if (op.S1 > 1e-6 && op.S1 < len - 1e-6) breakpoints.Add(op.S1);
            }
            double ax1 = wall.PointXReal[1];
            double ay1 = wall.PointYReal[1];
            double ux  = (wall.PointXReal[2] - ax1) / len;
            double uy  = (wall.PointYReal[2] - ay1) / len;
            for (int o = 3; o <= profN; o++)
            {
                // Station of each profile point, projected on the wall axis as in ProfileTopAtS.
                double s = (X[o] - ax1) * ux + (Y[o] - ay1) * uy;
                if (s > 1e-6 && s < len - 1e-6) breakpoints.Add(s);
            }
            breakpoints.Sort();

            // Breakpoints within 1e-6 of the previous kept value are merged.
            var unique = new List<double>();
            foreach (var v in breakpoints)
            {
                if (unique.Count == 0 || Math.Abs(v - unique[unique.Count - 1]) > 1e-6)
                    unique.Add(v);
            }

            for (int i = 0; i < unique.Count - 1; i++)
            {
                double s0 = unique[i];
                double s1 = unique[i + 1];
                // Columns thinner than 0.1 mm are skipped.
                if (s1 - s0 < 0.0001) continue;

                ProfileTopAtS(wall, X, Y, Z, profN, len, s0,
                    out double _x0a, out double _y0a, out double zT0);
                ProfileTopAtS(wall, X, Y, Z, profN, len, s1,
                    out double _x1b, out double _y1b, out double zT1);
                // Bands are bounded by the higher of the two end tops; each band is clipped to the
                // actual top at each column end further down.
                double zTop = Math.Max(zT0, zT1);
                // A column whose top does not rise above zBase has no face to emit.
                if (zTop <= zBase + 0.0001) continue;

                var zBPs = new List<double> { zBase, zTop };
                foreach (var op in openings)
                {
                    // Only openings that overlap this column in s add z breakpoints; an opening
                    // that merely touches a column edge does not.
                    if (op.S1 <= s0 + 1e-9 || op.S0 >= s1 - 1e-9) continue;
                    if (op.Z0 > zBase + 1e-6 && op.Z0 < zTop - 1e-6) zBPs.Add(op.Z0);
                    if (op.Z1 > zBase + 1e-6 && op.Z1 < zTop - 1e-6) zBPs.Add(op.Z1);
                }
                zBPs.Sort();
                var zUnique = new List<double>();
                foreach (var v in zBPs)
                {
                    if (zUnique.Count == 0 || Math.Abs(v - zUnique[zUnique.Count - 1]) > 1e-6)
                        zUnique.Add(v);
                }

                for (int j = 0; j < zUnique.Count - 1; j++)
                {
                    double zA = zUnique[j];
                    double zB = zUnique[j + 1];
                    if (zB - zA < 0.0001) continue;

                    // Every opening edge is a breakpoint, so each band lies wholly inside or
                    // wholly outside each opening, and testing its centre decides whether it is a
                    // hole.
                    double midS = (s0 + s1) * 0.5;
                    double midZ = (zA + zB) * 0.5;
                    bool covered = false;
                    foreach (var op in openings)
                    {
                        if (midS > op.S0 + 1e-9 && midS < op.S1 - 1e-9
                            && midZ > op.Z0 + 1e-9 && midZ < op.Z1 - 1e-9)
                        { covered = true; break; }
                    }
                    if (covered) continue;

                    // The band top is capped by the profile top at each column end. Example: tops
                    // of 2.4 at s0 and 2.8 at s1 with a band of 2.5..2.8 collapse the s0 edge to a
                    // point at 2.4, while the s1 edge keeps 2.5..2.8, giving a triangle under the
                    // sloping top.
                    double zA0 = zA;
                    double zB0 = Math.Min(zB, zT0);
                    double zA1 = zA;
                    double zB1 = Math.Min(zB, zT1);
                    // When both edges collapse, the band lies entirely above the top line in this
                    // column.
                    if (zB0 <= zA0 + 0.0001 && zB1 <= zA1 + 0.0001) continue;
                    if (zB0 <= zA0 + 0.0001) { zA0 = zB0 = zT0; }
                    if (zB1 <= zA1 + 0.0001) { zA1 = zB1 = zT1; }

                    AddFaceTrapezoid(isu, wall, X, Y, Z, profN, len, s0, s1,
                        zA0, zB0, zA1, zB1, R, G, B, tr, tex, sel, vis, ref order);
                }
            }
        }

        /// <summary>
        /// Corners run bottom-left, bottom-right, top-right, top-left in (s, z): z0a and z1a are
        /// the bottom and top at s0, and z0b and z1b are those at s1.
        /// </summary>
        static void AddFaceTrapezoid(int isu, StructuralShellArchElement wall,
                                      double[] X, double[] Y, double[] Z, int profN,
                                      double len, double s0, double s1,
                                      double z0a, double z1a, double z0b, double z1b,
                                      int R, int G, int B, int tr, int tex, int sel, int vis,
                                      ref int order)
        {
            Point3 pA = PointOnFaceProf(isu, wall, X, Y, Z, profN, len, s0, z0a);
            Point3 pB = PointOnFaceProf(isu, wall, X, Y, Z, profN, len, s1, z0b);
            Point3 pC = PointOnFaceProf(isu, wall, X, Y, Z, profN, len, s1, z1b);
            Point3 pD = PointOnFaceProf(isu, wall, X, Y, Z, profN, len, s0, z1a);
            AddQuad(isu, sel, vis, ref order, R, G, B, tr, tex,
                pA.X, pA.Y, pA.Z, pB.X, pB.Y, pB.Z, pC.X, pC.Y, pC.Z, pD.X, pD.Y, pD.Z);
        }

        /// <summary>
        /// Maps a station s and absolute height zAbs to a 3D point on one face. The plan point
        /// slides from the base plan point to the top plan point in proportion to the height, so
        /// leaning or curved faces are followed. Example: base 0, top 3 and zAbs 1.5 give the point
        /// halfway between the two plan points, at z 1.5.
        /// </summary>
        static Point3 PointOnFaceProf(int isu, StructuralShellArchElement wall,
                                       double[] X, double[] Y, double[] Z, int profN,
                                       double len, double s, double zAbs)
        {
            FacePlanAtS(isu, X, Y, len, s, false, out double xb, out double yb);
            ProfileTopAtS(wall, X, Y, Z, profN, len, s,
                out double xt, out double yt, out double zTop);
            double st = len < 1e-9 ? 0.0 : Math.Max(0.0, Math.Min(1.0, s / len));
            // The base height varies linearly from corner 1 to corner 2 along s.
            double zBase = Lerp(Z[1], Z[2], st);
            double denom = zTop - zBase;
            // A column with zero height gives f 0. f is clamped, so heights outside base..top keep
            // the end plan points, while z stays zAbs.
            double f = Math.Abs(denom) < 1e-9 ? 0.0 : (zAbs - zBase) / denom;
            if (f < 0.0) f = 0.0;
            if (f > 1.0) f = 1.0;
            return new Point3(Lerp(xb, xt, f), Lerp(yb, yt, f), zAbs);
        }

        /// <summary>
        /// Emits two sets of reveal quads through the thickness: one inset by a small epsilon and
        /// one on the exact opening edges. Vertical jambs are always emitted; the sill and head are
        /// skipped where the opening is open at the bottom or top.
        /// </summary>
        static void EmitJambsProfile(int isu, StructuralShellArchElement wall,
             double[] X1, double[] Y1, double[] Z1,
             double[] X2, double[] Y2, double[] Z2,
             int profN, double len,
             OpeningRect op,
             int R, int G, int B, int sel, int vis, ref int order)
        {
            // The inset is 2% of the width or height, held between 2 mm and 12 mm. Example: width
            // 1.0 gives 0.02, capped to 0.012; width 0.05 gives 0.001, raised to 0.002.
            double epsS = Math.Min(0.012, Math.Max(0.002, (op.S1 - op.S0) * 0.02));
            double epsZ = Math.Min(0.012, Math.Max(0.002, (op.Z1 - op.Z0) * 0.02));
            double z0 = op.Z0 + epsZ, z1 = op.Z1 - epsZ;

            EmitJambProfAtS(isu, wall, X1, Y1, Z1, X2, Y2, Z2, profN, len,
                op.S0 + epsS, z0, z1, R, G, B, sel, vis, ref order);
            EmitJambProfAtS(isu, wall, X1, Y1, Z1, X2, Y2, Z2, profN, len,
                op.S1 - epsS, z0, z1, R, G, B, sel, vis, ref order);
            if (!op.OpenBottom)
                EmitJambProfAtZ(isu, wall, X1, Y1, Z1, X2, Y2, Z2, profN, len,
                    op.S0 + epsS, op.S1 - epsS,
                    op.Z0 + epsZ, R, G, B, sel, vis, ref order);
            if (!op.OpenTop)
                EmitJambProfAtZ(isu, wall, X1, Y1, Z1, X2, Y2, Z2, profN, len,
                    op.S0 + epsS, op.S1 - epsS,
                    op.Z1 - epsZ, R, G, B, sel, vis, ref order);

            EmitJambProfAtS(isu, wall, X1, Y1, Z1, X2, Y2, Z2, profN, len,
                op.S0, op.Z0, op.Z1, R, G, B, sel, vis, ref order);
            EmitJambProfAtS(isu, wall, X1, Y1, Z1, X2, Y2, Z2, profN, len,
                op.S1, op.Z0, op.Z1, R, G, B, sel, vis, ref order);
            if (!op.OpenBottom)
                EmitJambProfAtZ(isu, wall, X1, Y1, Z1, X2, Y2, Z2, profN, len,
                    op.S0, op.S1, op.Z0, R, G, B, sel, vis, ref order);
            if (!op.OpenTop)
                EmitJambProfAtZ(isu, wall, X1, Y1, Z1, X2, Y2, Z2, profN, len,
                    op.S0, op.S1, op.Z1, R, G, B, sel, vis, ref order);
        }

        /// <summary>
        /// Vertical reveal quad at station s from height z0 to z1, spanning face 1 to face 2.
        /// </summary>
        static void EmitJambProfAtS(int isu, StructuralShellArchElement wall,
             double[] X1, double[] Y1, double[] Z1,
             double[] X2, double[] Y2, double[] Z2,
             int profN, double len,
             double s, double z0, double z1,
             int R, int G, int B, int sel, int vis, ref int order, int texture = 0)
        {
            // No quad is emitted for heights under 0.1 mm.
            if (z1 - z0 < 0.0001) return;
            Point3 A = PointOnFaceProf(isu, wall, X1, Y1, Z1, profN, len, s, z0);
            Point3 A2 = PointOnFaceProf(isu, wall, X1, Y1, Z1, profN, len, s, z1);
            Point3 H = PointOnFaceProf(isu, wall, X2, Y2, Z2, profN, len, s, z0);
            Point3 H2 = PointOnFaceProf(isu, wall, X2, Y2, Z2, profN, len, s, z1);

            double dx = A.X - H.X, dy = A.Y - H.Y, dz = A.Z - H.Z;
            // Skips the quad when the two faces are under 1e-6 apart at the lower point, leaving
            // no thickness to cover.
            if (dx * dx + dy * dy + dz * dz < 1e-12) return;

            AddQuad(isu, sel, vis, ref order, R, G, B, 255, texture,
                    A.X, A.Y, A.Z, A2.X, A2.Y, A2.Z, H2.X, H2.Y, H2.Z, H.X, H.Y, H.Z);
        }

        /// <summary>
        /// Horizontal reveal quad at height z from station s0 to s1, spanning face 1 to face 2;
        /// used for sills and heads.
        /// </summary>
        static void EmitJambProfAtZ(int isu, StructuralShellArchElement wall,
             double[] X1, double[] Y1, double[] Z1,
             double[] X2, double[] Y2, double[] Z2,
             int profN, double len,
             double s0, double s1, double z,
             int R, int G, int B, int sel, int vis, ref int order, int texture = 0)
        {
            if (s1 - s0 < 0.0001) return;
            Point3 pA = PointOnFaceProf(isu, wall, X1, Y1, Z1, profN, len, s0, z);
            Point3 pB = PointOnFaceProf(isu, wall, X1, Y1, Z1, profN, len, s1, z);
            Point3 pH = PointOnFaceProf(isu, wall, X2, Y2, Z2, profN, len, s0, z);
            Point3 pG = PointOnFaceProf(isu, wall, X2, Y2, Z2, profN, len, s1, z);

            double dx = pA.X - pH.X, dy = pA.Y - pH.Y, dz = pA.Z - pH.Z;
            if (dx * dx + dy * dy + dz * dz < 1e-12) return;

            AddQuad(isu, sel, vis, ref order, R, G, B, 255, texture,
                    pA.X, pA.Y, pA.Z, pB.X, pB.Y, pB.Z, pG.X, pG.Y, pG.Z, pH.X, pH.Y, pH.Z);
        }

        static void EmitWindowGlassProfile(int isu, StructuralShellArchElement wall,
                                           double[] X1, double[] Y1, double[] Z1,
                                           double[] X2, double[] Y2, double[] Z2,
                                           int profN, double len,
                                           OpeningRect op, int sel, int vis, ref int order)
        {
            // The inset comes from the width only but is applied on all four sides: 10% of the
            // width, at most 4 cm. Example: width 1.2 gives 0.04 and width 0.3 gives 0.03.
            double eps = Math.Min(0.04, (op.S1 - op.S0) * 0.1);
            double s0 = op.S0 + eps, s1 = op.S1 - eps;
            double z0 = op.Z0 + eps, z1 = op.Z1 - eps;
            // Each glass corner is the midpoint between the matching points on the two faces, so
            // the pane sits at mid-thickness.
            Point3 pA = LerpPt(
                PointOnFaceProf(isu, wall, X1, Y1, Z1, profN, len, s0, z0),
                PointOnFaceProf(isu, wall, X2, Y2, Z2, profN, len, s0, z0), 0.5);
            Point3 pB = LerpPt(
                PointOnFaceProf(isu, wall, X1, Y1, Z1, profN, len, s1, z0),
                PointOnFaceProf(isu, wall, X2, Y2, Z2, profN, len, s1, z0), 0.5);
            Point3 pC = LerpPt(
                PointOnFaceProf(isu, wall, X1, Y1, Z1, profN, len, s1, z1),
                PointOnFaceProf(isu, wall, X2, Y2, Z2, profN, len, s1, z1), 0.5);
            Point3 pD = LerpPt(
                PointOnFaceProf(isu, wall, X1, Y1, Z1, profN, len, s0, z1),
                PointOnFaceProf(isu, wall, X2, Y2, Z2, profN, len, s0, z1), 0.5);

            // Pane colour with alpha 140 and texture 2.
            AddQuad(isu, sel, vis, ref order, 120, 190, 235, 140, 2,
                pA.X, pA.Y, pA.Z, pB.X, pB.Y, pB.Z, pC.X, pC.Y, pC.Z, pD.X, pD.Y, pD.Z);

            // Frame quads sit on the exact opening edges, in grey with texture 3, on top of the
            // reveals EmitJambsProfile already placed at those edges.
            int r = 80, g = 80, b = 80;
            EmitJambProfAtS(isu, wall, X1, Y1, Z1, X2, Y2, Z2, profN, len,
                op.S0, op.Z0, op.Z1, r, g, b, sel, vis, ref order, 3);
            EmitJambProfAtS(isu, wall, X1, Y1, Z1, X2, Y2, Z2, profN, len,
                op.S1, op.Z0, op.Z1, r, g, b, sel, vis, ref order, 3);
            if (!op.OpenBottom)
                EmitJambProfAtZ(isu, wall, X1, Y1, Z1, X2, Y2, Z2, profN, len,
                    op.S0, op.S1, op.Z0, r, g, b, sel, vis, ref order, 3);
            if (!op.OpenTop)
                EmitJambProfAtZ(isu, wall, X1, Y1, Z1, X2, Y2, Z2, profN, len,
                    op.S0, op.S1, op.Z1, r, g, b, sel, vis, ref order, 3);
        }

        /// <summary>
        /// Reduces the profile to the four-corner layout EmitDoorLeaf takes, per face: indices 1 to
        /// 3 are copied as they are and the last profile point goes to index 4. Index 0 of each
        /// array is unused.
        /// </summary>
        static void EmitDoorLeafProfile(int isu, StructuralShellArchElement wall,
                                        double[] X1, double[] Y1, double[] Z1,
                                        double[] X2, double[] Y2, double[] Z2,
                                        int profN, double len, double thick,
                                        OpeningRect op, int sel, int vis, ref int order)
        {
            var s1 = new double[5] { 0d, 0d, 0d, 0d, 0d };
            var s2 = new double[5] { 0d, 0d, 0d, 0d, 0d };
            var s3 = new double[5] { 0d, 0d, 0d, 0d, 0d };
            var s4 = new double[5] { 0d, 0d, 0d, 0d, 0d };
            var s5 = new double[5] { 0d, 0d, 0d, 0d, 0d };
            var s6 = new double[5] { 0d, 0d, 0d, 0d, 0d };
            s1[1] = X1[1]; s2[1] = Y1[1]; s3[1] = Z1[1];
            s1[2] = X1[2]; s2[2] = Y1[2]; s3[2] = Z1[2];
            s1[3] = X1[3]; s2[3] = Y1[3]; s3[3] = Z1[3];
            s1[4] = X1[profN]; s2[4] = Y1[profN]; s3[4] = Z1[profN];
            s4[1] = X2[1]; s5[1] = Y2[1]; s6[1] = Z2[1];
            s4[2] = X2[2]; s5[2] = Y2[2]; s6[2] = Z2[2];
            s4[3] = X2[3]; s5[3] = Y2[3]; s6[3] = Z2[3];
            s4[4] = X2[profN]; s5[4] = Y2[profN]; s6[4] = Z2[profN];
            EmitDoorLeaf(isu, s1, s2, s3, s4, s5, s6, len, thick, op, sel, vis, ref order);
        }

        /// <summary>
        /// Cut wall for the four-corner profile, with corners 1 and 2 at the base and 3 and 4 at
        /// the top. It follows the same emit order as the variable-top path, but splits both the
        /// base and top sides around openings and uses the non-profile helpers.
        /// </summary>
        public static void EmitCutWall(int isu, double thick,
            double[] PrealX1, double[] PrealY1, double[] PrealZ1,
                                       double[] PrealX2, double[] PrealY2, double[] PrealZ2,
                                       int r1, int g1, int b1, int tr1, int tex1,
                                       int r2, int g2, int b2, int tr2, int tex2,
                                       List<OpeningRect> openings, ref int order)
        {
            var wall = ShellArchStoreAccess.EnsureShellArch(isu);
            int sel = wall.Selected;
            int vis = wall.Visible;

            double len = 0;
            len = WallLength(wall);
            if (len < 1e-9) return;

            // zBase is the lower base corner and zTop2 the higher top corner; the two are swapped
            // if the top lies below the base.
            double zBase = Math.Min(PrealZ1[1], PrealZ1[2]);
            double zTop2 = Math.Max(PrealZ1[4], PrealZ1[3]);
            if (zTop2 < zBase) { double tmp = zBase; zBase = zTop2; zTop2 = tmp; }

            if (tr1 <= 0 || tr1 > 255) tr1 = 255;
            if (tr2 <= 0 || tr2 > 255) tr2 = 255;
            if (tr1 < 240) tr1 = 255;
            if (tr2 < 240) tr2 = 255;

            EmitFaceStrips(isu, 1, PrealX1, PrealY1, PrealZ1, len, zBase, zTop2,
                openings, r1, g1, b1, tr1, tex1, sel, vis, ref order);
            EmitFaceStrips(isu, 2, PrealX2, PrealY2, PrealZ2, len, zBase, zTop2,
                openings, r2, g2, b2, tr2, tex2, sel, vis, ref order);

            int jr = Color.Tan.R, jg = Color.Tan.G, jb = Color.Tan.B;

            int sr_r = (r1 <= 0 && g1 <= 0 && b1 <= 0) ? jr : r1;
            int sr_g = (r1 <= 0 && g1 <= 0 && b1 <= 0) ? jg : g1;
            int sr_b = (r1 <= 0 && g1 <= 0 && b1 <= 0) ? jb : b1;

            // Walks the four sides cyclically, with k2 wrapping from 4 back to 1. Sides 1 (base)
            // and 3 (top) are split around openings that touch them; sides 2 (corners 2-3) and 4
            // (corners 4-1) are end caps of one quad each.
            for (int k = 1; k <= 4; k++)
            {
                int k2 = (k == 4) ? 1 : k + 1;
                if (k == 1 || k == 3)
                {
                    EmitHorizontalSideSplit(isu, k==1, PrealX1, PrealY1, PrealZ1, PrealX2, PrealY2, PrealZ2, len, openings, zBase, zTop2, jr, jg, jb, sel, vis, ref order);
                }
                else
                {
                    AddQuad(isu, sel, vis, ref order, jr, jg, jb, 255, 0,
                        PrealX1[k], PrealY1[k], PrealZ1[k], PrealX1[k2], PrealY1[k2], PrealZ1[k2],
                        PrealX2[k2], PrealY2[k2], PrealZ2[k2], PrealX2[k], PrealY2[k], PrealZ2[k]);
                }
            }

            foreach (var op in openings)
            {
                EmitJambs(isu, PrealX1, PrealY1, PrealZ1, PrealX2, PrealY2, PrealZ2,
                    len, op, sr_r, sr_g, sr_b, sel, vis, ref order);

                if (op.IsVoid) continue;
                if (op.IsDoor)
                    EmitDoorLeaf(isu, PrealX1, PrealY1, PrealZ1, PrealX2, PrealY2, PrealZ2,
                        len, thick, op, sel, vis, ref order);
                else
                    EmitWindowGlass(isu, PrealX1, PrealY1, PrealZ1, PrealX2, PrealY2, PrealZ2,
                        len, op, sel, vis, ref order);
            }
        }
        
        /// <summary>
        /// Emits the base or top side as solid segments between openings that reach it. An opening
        /// touches the side when its sill lies within 2 cm of zBase, or its head within 2 cm of
        /// zTop.
        /// </summary>
        static void EmitHorizontalSideSplit(int isu, bool isBase,
             double[] X1, double[] Y1, double[] Z1, double[] X2, double[] Y2, double[] Z2,
             double len, List<OpeningRect> openings, double zBase, double zTop,
             int R, int G, int B, int sel, int vis, ref int order)
        {
             var gaps = new List<(double A, double B)>();
             foreach (var op in openings)
             {
                 if (isBase)
                 {
                     if (Math.Abs(op.Z0 - zBase) < 0.02) gaps.Add((op.S0, op.S1));
                 }
                 else
                 {
                     if (Math.Abs(op.Z1 - zTop) < 0.02) gaps.Add((op.S0, op.S1));
                 }
             }
             // Gaps are taken in order of their start, with cur marking the end of the run covered
             // so far.
             gaps.Sort((a, b) => a.A.CompareTo(b.A));
             
             // The base uses corners 1 and 2 and the top uses corners 4 and 3, each ordered from s
             // 0 to s len.
             int ia = isBase ? 1 : 4, ib = isBase ? 2 : 3;
             double cur = 0;
             foreach (var gap in gaps)
             {
                 EmitHorizSeg(isu, ia, ib, X1, Y1, Z1, X2, Y2, Z2, len, cur, gap.A, R, G, B, sel, vis, ref order);
                 // Overlapping gaps merge because cur keeps the larger end and EmitHorizSeg drops
                 // negative spans. Example: len 5 with gaps (1,2) and (1.5,3) gives segments 0..1
                 // and 3..5.
                 cur = Math.Max(cur, gap.B);
             }
             EmitHorizSeg(isu, ia, ib, X1, Y1, Z1, X2, Y2, Z2, len, cur, len, R, G, B, sel, vis, ref order);
        }

        /// <summary>
        /// One side quad across the thickness between stations s0 and s1, with plan points from
        /// FacePlanAtS and heights from the two corner indices.
        /// </summary>
        static void EmitHorizSeg(int isu, int ia, int ib,
             double[] X1, double[] Y1, double[] Z1, double[] X2, double[] Y2, double[] Z2,
             double len, double s0, double s1,
             int R, int G, int B, int sel, int vis, ref int order)
        {
             // Spans under 0.1 mm emit nothing, including the negative ones left by overlapping
             // gaps.
             if (s1 - s0 < 0.0001) return;
             // Corner index 4 marks the top side, and FacePlanAtS is asked for the top plan line
             // there.
             bool isTop = (ia == 4);
             FacePlanAtS(isu, X1, Y1, len, s0, isTop, out double X1s0, out double Y1s0);
             FacePlanAtS(isu, X1, Y1, len, s1, isTop, out double X1s1, out double Y1s1);
             FacePlanAtS(isu, X2, Y2, len, s0, isTop, out double X2s0, out double Y2s0);
             FacePlanAtS(isu, X2, Y2, len, s1, isTop, out double X2s1, out double Y2s1);
             
             // Heights are the corner values at ia and ib, not values interpolated at s0 and s1.
             double Z1a = Z1[ia], Z1b = Z1[ib];
             double Z2a = Z2[ia], Z2b = Z2[ib];
             
             AddQuad(isu, sel, vis, ref order, R, G, B, 255, 0,
                 X1s0, Y1s0, Z1a, X1s1, Y1s1, Z1b, X2s1, Y2s1, Z2b, X2s0, Y2s0, Z2a);
        }
    }
}
