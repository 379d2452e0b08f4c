/*
 * Builds regression cases for wall meshing and wall openings, and appends each result to the
 * caller's FrameVerifyCase list through Add. CaseW1MeshCounts checks quad counts from the division
 * rules. It then builds product meshes for an XZ wall and a YZ wall and checks joint counts,
 * bilinear placement error and that no quad is crossed. CaseW11WallOpening remeshes a 4 by 4 wall
 * around a centred opening and around a corner opening, splits the wall into solid rectangles
 * around the centred opening, and solves a fixed-base wall with the opening cells left out. It
 * then round-trips the static WallOpeningStore through a stream; the store is shared state, so it
 * is cleared before and after use.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using MIBEZO;
using MIBEZO.Analysis;
using MIBEZO.Core.Model;

namespace MIBEZO.Analysis
{
    /// <summary>
    /// Regression checks for wall meshing and wall openings.
    /// </summary>
    public static partial class ShellStaticVerification
    {
        // ---- W1 wall mesh -------------------------------------------------------

        private static void CaseW1MeshCounts(List<FrameVerifyCase> list)
        {
            // MeshType 0 with one division each way is expected to give a single quad. Each Add
            // passes the computed value, then the expected value, a note and, last, a tolerance.
            Add(list, "W1a", "MeshType 0 default no divide", "quads",
                ShellWallMesh.QuadCount(0, 1, 1), 1, "DROWcls: lines=1 then +1 Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљР’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0РЋРІвЂћСћР\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРІвЂћСћР\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљР’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0РЋРІвЂћСћР\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0РЋРІР‚С”Р\u00A0В\u00A0Р\u00A0Р‹Р\u00A0РЋРІР‚С” 1 quad", 1e-12);

            // With MeshType 1 the user divisions are taken as given, so 4 by 4 gives 4 * 4 = 16
            // quads.
            Add(list, "W1b", "MeshType 1 user 4Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРЎв„ўР\u00A0В\u00A0Р\u00A0Р‹Р\u00A0РЋРІвЂћСћР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљР’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0РЋРІвЂћСћР\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРЎв„ўР\u00A0В\u00A0Р\u00A0Р‹Р\u00A0РЋРЎв„ў4", "quads",
                ShellWallMesh.QuadCount(1, 4, 4), 16, "user divisions, stored lines = n+1", 1e-12);

            // Automatic divisions follow ceiling(L/d) per side: ceiling(4/1) = 4 each way, giving
            // 16 quads.
            Add(list, "W1c", "MeshType 2 auto L=4 d=1", "quads",
                ShellWallMesh.AutoQuadCount(4, 4, 1), 16, "ceiling(L/d)Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРЎв„ўР\u00A0В\u00A0Р\u00A0Р‹Р\u00A0РЋРІвЂћСћР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљР’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0РЋРІвЂћСћР\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРЎв„ўР\u00A0В\u00A0Р\u00A0Р‹Р\u00A0РЋРЎв„ўceiling(L/d)", 1e-12);

            // W1d repeats the 4 by 4 case through ShellStaticModel.AddWallGrid, so the model's own
            // quad count must agree with the 16 counted above.
            var props = Conc(false);
            var shell = new ShellStaticModel();
            shell.AddWallGrid(0, 0, 4, 4, 4, 4, props);
            Add(list, "W1d", "AddWallGrid 4Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРЎв„ўР\u00A0В\u00A0Р\u00A0Р‹Р\u00A0РЋРІвЂћСћР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљР’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0РЋРІвЂћСћР\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРЎв„ўР\u00A0В\u00A0Р\u00A0Р‹Р\u00A0РЋРЎв„ў4 fills ShellMesh", "quads",
                shell.QuadCount, 16, "same node order as CalculateMeshJoints", 1e-12);

            // Corner points are passed in the order o, bl, br, tr. Here o is the top-left corner
            // at z = 4, and the wall spans 5 along X and 4 along Z at y = 0.
            var o = new ShellWallMesh.MeshPoint(0, 0, 4);
            var bl = new ShellWallMesh.MeshPoint(0, 0, 0);
            var br = new ShellWallMesh.MeshPoint(5, 0, 0);
            var tr = new ShellWallMesh.MeshPoint(5, 0, 4);
            // Asks for 4 divisions along the wall and 3 up it. On failure, err carries the reason
            // and becomes the note of W1e.
            bool okJoints = ShellWallMesh.TryBuildProductMesh(o, bl, br, tr, 4, 3,
                out var joints, out var quads, out string err);
            Add(list, "W1e", "XZ wall 4Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРЎв„ўР\u00A0В\u00A0Р\u00A0Р‹Р\u00A0РЋРІвЂћСћР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљР’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0РЋРІвЂћСћР\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРЎв„ўР\u00A0В\u00A0Р\u00A0Р‹Р\u00A0РЋРЎв„ў3 all intersections", "ok",
                okJoints ? 1 : 0, 1, err ?? "25 joints, 12 quads", 1e-12);

            // These are declared before the branch so the YZ case below can assign them whether or
            // not the XZ build succeeded.
            ShellWallMesh.MeshPoint o2;
            ShellWallMesh.MeshPoint bl2;
            ShellWallMesh.MeshPoint br2;
            ShellWallMesh.MeshPoint tr2;
            bool ok2;
            List<ShellWallMesh.MeshPoint> joints2;
            List<int[]> quads2;
            string err2;
            // The follow-up checks read joints and quads, so they run only when the XZ build
            // succeeded.
            if (okJoints)
            {
                // A full product grid has one joint per pair of stations: (4 + 1) * (3 + 1) = 20.
                Add(list, "W1f", "XZ wall joint count", "joints",
                    joints.Count, (4 + 1) * (3 + 1), " (divX+1)Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРЎв„ўР\u00A0В\u00A0Р\u00A0Р‹Р\u00A0РЋРІвЂћСћР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљР’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0РЋРІвЂћСћР\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРЎв„ўР\u00A0В\u00A0Р\u00A0Р‹Р\u00A0РЋРЎв„ў(divY+1)", 1e-12);

                // Values under 1e-6 are reported as 0, so roundoff passes the 1e-12 tolerance. Any
                // larger deviation from the bilinear map is reported in full and fails.
                double ge = ShellWallMesh.MaxGridError(o, bl, br, tr, 4, 3, joints);
                Add(list, "W1g", "XZ wall bilinear grid error", "max|Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ№Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0РЋРІР‚СњР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљР’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0РЋРІвЂћСћР\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ№Р\u00A0В\u00A0Р\u00A0Р‹Р\u00A0РЋРІвЂћСћ|/L",
                    ge < 1e-6 ? 0 : ge, 0, "points on regular map", 1e-12);

                // Checks that each quad's connectivity forms a non-crossed quadrilateral over the
                // joint list.
                Add(list, "W1h", "XZ wall quads non-crossed", "ok",
                    ShellWallMesh.QuadsAreNonCrossed(joints, quads) ? 1 : 0, 1,
                    "connectivity JointArr[n..]", 1e-12);
            }

            // YZ wall regression (vertical wall in y-z plane).
            o2 = new ShellWallMesh.MeshPoint(0, 0, 3);
            // Same corner order as the XZ case, but the wall runs along Y at x = 0: 6 wide, 3
            // high, meshed 3 by 2.
            bl2 = new ShellWallMesh.MeshPoint(0, 0, 0);
            br2 = new ShellWallMesh.MeshPoint(0, 6, 0);
            tr2 = new ShellWallMesh.MeshPoint(0, 6, 3);
            ok2 = ShellWallMesh.TryBuildProductMesh(o2, bl2, br2, tr2, 3, 2,
                out joints2, out quads2, out err2);
            Add(list, "W1i", "YZ wall 3Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРЎв„ўР\u00A0В\u00A0Р\u00A0Р‹Р\u00A0РЋРІвЂћСћР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљР’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0РЋРІвЂћСћР\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРЎв„ўР\u00A0В\u00A0Р\u00A0Р‹Р\u00A0РЋРЎв„ў2 all intersections", "ok",
                ok2 ? 1 : 0, 1, err2 ?? "needs snapped X for anyhala=3", 1e-12);
            // The grid error and crossing checks again depend on a successful build.
            if (ok2)
            {
                double ge2 = ShellWallMesh.MaxGridError(o2, bl2, br2, tr2, 3, 2, joints2);
                Add(list, "W1j", "YZ wall bilinear grid error", "max|Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ№Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0РЋРІР‚СњР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљР’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0РЋРІвЂћСћР\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ№Р\u00A0В\u00A0Р\u00A0Р‹Р\u00A0РЋРІвЂћСћ|/L",
                    ge2 < 1e-6 ? 0 : ge2, 0, "vertical wall in YZ", 1e-12);
                Add(list, "W1k", "YZ wall quads non-crossed", "ok",
                    ShellWallMesh.QuadsAreNonCrossed(joints2, quads2) ? 1 : 0, 1, "", 1e-12);
            }
        }

        // ---- Wall openings ------------------------------------------------------

        private static void CaseW11WallOpening(List<FrameVerifyCase> list)
        {
            // 4x4 wall (XZ plane) with a centred 50% x 50% opening.
            var o = new ShellWallMesh.MeshPoint(0, 0, 4);
            // Same corner layout as before, now 4 by 4. The opening is given in normalised U, V
            // from 0 to 1, so 0.25..0.75 maps to model 1..3 on both axes.
            var bl = new ShellWallMesh.MeshPoint(0, 0, 0);
            var br = new ShellWallMesh.MeshPoint(4, 0, 0);
            var tr = new ShellWallMesh.MeshPoint(4, 0, 4);
            var ops = new List<WallOpeningStore.WallOpening>
            {
                new WallOpeningStore.WallOpening { U0 = 0.25, V0 = 0.25, U1 = 0.75, V1 = 0.75 }
            };
            // Remeshes on a 4 by 4 division. The opening edges coincide with the grid lines at
            // 0.25 and 0.75, so no extra stations are needed.
            bool ok = WallOpeningRemesh.TryBuildWithOpenings(o, bl, br, tr, 4, 4, ops,
                out var joints, out var quads, out string err);
            Add(list, "W11a", "Wall opening remesh builds", "ok", ok ? 1 : 0, 1, err ?? "", 1e-12);
            // A failed build ends the whole method here, so the split, solve and round-trip checks
            // are also skipped.
            if (!ok) return;

            // QuadCount(1, 4, 4) gives the undivided reference of 16 quads.
            int fullQuads = ShellWallMesh.QuadCount(1, 4, 4);

            // Cell centres sit at 0.125, 0.375, 0.625 and 0.875. The two middle ones on each axis
            // lie inside the opening, so 2 * 2 = 4 cells go and 12 remain.
            Add(list, "W11b", "Opening removes interior quads", "quads",
                quads.Count, fullQuads - 4,
                "4x4 grid with center 50% opening -> 12 quads remain", 1e-12);

            Add(list, "W11c", "Opening remesh quads non-crossed", "ok",
                ShellWallMesh.QuadsAreNonCrossed(joints, quads) ? 1 : 0, 1, "", 1e-12);

            // Split the wall into solid parts around the opening.
            var solids = WallOpeningSplit.CollectSolidRectangles(ops);
            // area sums the UV area of each solid rectangle. leaks counts rectangles whose centre
            // lies strictly inside the opening.
            double area = 0;
            int leaks = 0;
            for (int s = 0; s < solids.Count; s++)
            {
                var r = solids[s];
                area += (r.U1 - r.U0) * (r.V1 - r.V0);
                double mu = 0.5 * (r.U0 + r.U1), mv = 0.5 * (r.V0 + r.V1);
                if (mu > 0.25 && mu < 0.75 && mv > 0.25 && mv < 0.75)
                    leaks++;
            }
            // A 4x4 wall with a centred 50% x 50% opening should be four walls:
            //   two full-height piers left and right of the opening
            //   two opening-width bands below and above it.
            // Classify each band by where it sits.
            int fullHeight = 0, belowAbove = 0;
            // Piers and bands are told apart by their edges, with 1e-6 slack for floating-point
            // values.
            for (int s = 0; s < solids.Count; s++)
            {
                var r = solids[s];
                // True only when the rectangle spans exactly the opening width, U 0.25 to 0.75.
                bool uSpansSide = Math.Abs(r.U0 - 0.25) < 1e-6 && Math.Abs(r.U1 - 0.75) < 1e-6;
                bool vFull = r.V0 < 1e-6 && r.V1 > 1.0 - 1e-6;
                // The 0.3 and 0.7 thresholds sit between the opening edges and the wall edges, so
                // a band whose edge touches the opening at 0.25 or 0.75 is still classified.
                if (uSpansSide && r.V1 < 0.3) fullHeight++;   // below the opening
                if (uSpansSide && r.V0 > 0.7) fullHeight++;   // above the opening
                // vFull marks rectangles covering V from 0 to 1, whatever their U range.
                if (vFull) belowAbove++;                      // left / right piers (full height)
            }
            Add(list, "W11m", "Centered opening becomes four walls", "parts",
                solids.Count, 4, "full-height piers plus opening-width bands", 1e-12);
            Add(list, "W11p", "Walls above and below match the opening width", "green",
                fullHeight, 2, "sill and lintel", 1e-12);
            Add(list, "W11q", "Side walls run the full height", "piers",
                belowAbove, 2, "", 1e-12);
            // The expected area is the unit square minus the opening: 1 - 0.5 * 0.5 = 0.75. The
            // leak count goes into the note.
            Add(list, "W11n", "Split walls cover the wall minus the opening", "area",
                area, 1.0 - (0.75 - 0.25) * (0.75 - 0.25),
                "leaks=" + leaks.ToString(), 1e-9);
            Add(list, "W11o", "No split wall sits inside the opening", "leaks",
                leaks, 0, "", 1e-12);

            // Corner test: the opening must sit on the drawn side of each grid
            // edge, not be mirrored to the other side.
            var opsC = new List<WallOpeningStore.WallOpening>
            {
                new WallOpeningStore.WallOpening { U0 = 0.10, V0 = 0.10, U1 = 0.40, V1 = 0.40 }
            };
            // The opening from 0.10 to 0.40 maps to model 0.4 to 1.6. These edges are not on the
            // 0.25 grid lines, so the remesh has to add stations.
            bool okC = WallOpeningRemesh.TryBuildWithOpenings(o, bl, br, tr, 4, 4, opsC,
                out var jointsC, out var quadsC, out string errC);
            Add(list, "W11h", "Corner opening remesh builds", "ok", okC ? 1 : 0, 1, errC ?? "", 1e-12);

            if (okC)
            {
                // Both distances start at double.MaxValue and keep the distance of the nearest
                // joint to each target point.
                double insideErr = double.MaxValue, mirrorErr = double.MaxValue;
                for (int i = 0; i < jointsC.Count; i++)
                {
                    var jt = jointsC[i];
                    // Opening corner on the drawn side: (0.4, 0, 0.4) in model units.
                    insideErr = Math.Min(insideErr,
                        Math.Sqrt((jt.X - 0.4) * (jt.X - 0.4) + jt.Y * jt.Y + (jt.Z - 0.4) * (jt.Z - 0.4)));
                    // What an axis mirror would produce.
                    mirrorErr = Math.Min(mirrorErr,
                        Math.Sqrt((jt.X - 3.6) * (jt.X - 3.6) + jt.Y * jt.Y + (jt.Z - 3.6) * (jt.Z - 3.6)));
                }
                // A joint within 1e-4 of (0.4, 0, 0.4) shows that the opening corner at U = V =
                // 0.10 was placed from the bl origin on the drawn side.
                Add(list, "W11i", "Corner opening sits on the drawn side", "dist",
                    insideErr < 1e-4 ? 0 : insideErr, 0, "joint at U=V=0.10 -> (0.4, 0, 0.4)", 1e-6);
                // The mirrored corner is (4 - 0.4, 0, 4 - 0.4) = (3.6, 0, 3.6). With stations at
                // 0, 0.4, 1, 1.6, 2, 3 and 4, the nearest joint, (4, 0, 4), is about 0.57 away,
                // well over 0.2.
                Add(list, "W11j", "Corner opening is not mirrored", "dist",
                    mirrorErr > 0.2 ? 1 : 0, 1, "no joint at the opposite corner", 1e-12);

                int leaksC = 0;
                // A quad's centroid is the mean of its four joints' X and Z. The 1e-4 margins
                // shrink the opening slightly so that roundoff on quads at its border does not
                // count as a leak.
                for (int q = 0; q < quadsC.Count; q++)
                {
                    var nq = quadsC[q];
                    double qu = 0, qv = 0;
                    for (int k = 0; k < 4; k++) { qu += jointsC[nq[k]].X; qv += jointsC[nq[k]].Z; }
                    qu /= 4; qv /= 4;
                    if (qu > 0.4001 && qu < 1.5999 && qv > 0.4001 && qv < 1.5999) leaksC++;
                }
                Add(list, "W11k", "No quad left inside the corner opening", "leaks",
                    leaksC, 0, "kept=" + quadsC.Count.ToString(), 1e-12);

                // Stations per axis are 0, 0.1, 0.25, 0.4, 0.5, 0.75 and 1, giving 6 by 6 = 36
                // cells. The intervals 0.1..0.25 and 0.25..0.4 on both axes give the 4 removed
                // cells, so 32 remain.
                Add(list, "W11l", "Corner opening removes only its cells", "quads",
                    quadsC.Count, 36 - 4, "6x6 stations, 4 cells inside", 1e-12);
            }

            // Static solve of the wall with the opening cells left out:
            // base fixed, top loaded in x, base reactions must balance the load.
            var props = Conc(false);
            var shell = new ShellStaticModel();
            // The wall for the solve is built by hand in the XY plane at z = 0, 4 by 4 in model
            // units, with stations on the same 0.25 grid.
            var csU = new List<double> { 0, 0.25, 0.5, 0.75, 1.0 };
            var csV = new List<double> { 0, 0.25, 0.5, 0.75, 1.0 };
            int nU = csU.Count - 1, nV = csV.Count - 1;
            bool[,] keep = new bool[nU, nV];
            int kept = 0;
            // A cell is dropped when its centre lies inside the opening. That is the same 4 of 16
            // cells as above, leaving kept = 12.
            for (int v = 0; v < nV; v++)
                for (int u = 0; u < nU; u++)
                {
                    double cu = 0.5 * (csU[u] + csU[u + 1]);
                    double cv = 0.5 * (csV[v] + csV[v + 1]);
                    bool inside = cu > 0.25 && cu < 0.75 && cv > 0.25 && cv < 0.75;
                    if (inside) continue;
                    keep[u, v] = true;
                    kept++;
                }
            // used marks grid points touched by any kept cell, so a point shared only by removed
            // cells gets no node. Here that is only the centre point at (2, 2).
            var used = new bool[nU + 1, nV + 1];
            for (int v = 0; v < nV; v++)
                for (int u = 0; u < nU; u++)
                    if (keep[u, v])
                    {
                        used[u, v] = used[u + 1, v] = used[u, v + 1] = used[u + 1, v + 1] = true;
                    }
            // nodeId holds -1 for unused grid points, and every later loop tests for that before
            // touching the model.
            var nodeId = new int[nU + 1, nV + 1];
            for (int v = 0; v <= nV; v++)
                for (int u = 0; u <= nU; u++)
                    nodeId[u, v] = used[u, v] ? shell.AddNode(4.0 * csU[u], 4.0 * csV[v], 0) : -1;
            // Corners are passed as top-right, bottom-right, bottom-left, top-left in grid terms.
            for (int v = 0; v < nV; v++)
                for (int u = 0; u < nU; u++)
                    if (keep[u, v])
                        shell.AddRectangleXy(nodeId[u + 1, v + 1], nodeId[u + 1, v], nodeId[u, v], nodeId[u, v + 1], props);
            // The whole base row is fixed in all six dofs.
            for (int u = 0; u <= nU; u++)
                if (nodeId[u, 0] >= 0)
                    shell.Fix(nodeId[u, 0], true, true, true, true, true, true);
            // Above the base, dofs 2 to 5 are pinned, leaving only dofs 0 and 1 free at those
            // nodes.
            for (int v = 1; v <= nV; v++)
                for (int u = 0; u <= nU; u++)
                    if (nodeId[u, v] >= 0)
                    {
                        shell.PinDof(nodeId[u, v], 2);
                        shell.PinDof(nodeId[u, v], 3);
                        shell.PinDof(nodeId[u, v], 4);
                        shell.PinDof(nodeId[u, v], 5);
                    }
            // The 100000 load is split evenly over the top nodes that exist. All five top nodes
            // are used here, so each gets 20000, passed with 0 as the second argument.
            int top = 0;
            for (int u = 0; u <= nU; u++)
                if (nodeId[u, nV] >= 0) top++;
            for (int u = 0; u <= nU; u++)
                if (nodeId[u, nV] >= 0)
                    shell.AddNodalForce(nodeId[u, nV], 0, 100000.0 / top);
            shell.Solve();
            // tipUx averages the dof 0 displacement over the top row. Math.Max guards the division
            // when no top node exists.
            double tipUx = 0;
            int tipCount = 0;
            for (int u = 0; u <= nU; u++)
                if (nodeId[u, nV] >= 0)
                {
                    tipUx += shell.U(nodeId[u, nV], 0);
                    tipCount++;
                }
            tipUx /= Math.Max(1, tipCount);
            // Base reactions in dof 0 come from SumInternalForce at each fixed node. In
            // equilibrium they sum to -100000, so the imbalance is |sum + 100000|.
            double sumRxBase = 0;
            for (int u = 0; u <= nU; u++)
                if (nodeId[u, 0] >= 0)
                    sumRxBase += shell.SumInternalForce(nodeId[u, 0], 0);
            double imbalance = Math.Abs(sumRxBase + 100000.0); // reactions cancel the applied load

            // Only checks that at least one cell survived into the solve.
            Add(list, "W11d", "Wall+opening static solve", "quads",
                kept > 0 ? 1 : 0, 1, "kept=" + kept.ToString(), 1e-12);
            // Fails on NaN, infinity or an exactly zero mean displacement, so it passes only for a
            // finite, non-zero response at the top.
            Add(list, "W11e", "Wall+opening tip ux finite", "ok",
                double.IsNaN(tipUx) || double.IsInfinity(tipUx) || tipUx == 0 ? 0 : 1, 1,
                "ux=" + tipUx.ToString("G6", CultureInfo.InvariantCulture), 1e-12);
            // The tolerance works out to Math.Max(1.0, 100000 * 1e-6) = 1.0.
            Add(list, "W11f", "Wall+opening Rx vs load equilibrium", "imbalance",
                imbalance, 0.0, "sumRx=" + sumRxBase.ToString("G6", CultureInfo.InvariantCulture)
                + " F=" + 100000.0.ToString("G6", CultureInfo.InvariantCulture),
                Math.Max(1.0, Math.Abs(100000.0) * 1e-6));

            // WALLOPENINGS .Amsf round-trip.
            WallOpeningStore.Clear();
            // TryAdd registers one opening for shell index 1. The check below expects U0 = 0.2 and
            // V1 = 0.7 from these arguments.
            bool okAdd = WallOpeningStore.TryAdd(1, 0.2, 0.3, 0.5, 0.7, out string addErr, null);
            var sb = new MemoryStream();
            // leaveOpen keeps the MemoryStream usable after the writer is disposed, and disposing
            // flushes the writer's buffer into it before reading.
            using (var sw = new StreamWriter(sb, System.Text.Encoding.ASCII, 1024, leaveOpen: true))
                WallOpeningStore.Write(sw);
            // The stream is rewound and the store cleared, so the opening can come back only from
            // what was written.
            sb.Position = 0;
            WallOpeningStore.Clear();
            using (var sr = new StreamReader(sb, System.Text.Encoding.ASCII, false, 1024, leaveOpen: true))
            {
                // TryRead receives the first line separately, together with the reader for the
                // remaining lines.
                string first = sr.ReadLine();
                WallOpeningStore.TryRead(first, sr);
            }
            bool rt = okAdd && WallOpeningStore.Items.Count == 1
                && Math.Abs(WallOpeningStore.Items[0].U0 - 0.2) < 1e-12
                && Math.Abs(WallOpeningStore.Items[0].V1 - 0.7) < 1e-12
                && WallOpeningStore.Items[0].ShellIndex == 1;
            // Clears the shared store again so later cases do not see the test opening.
            WallOpeningStore.Clear();
            Add(list, "W11g", "WALLOPENINGS .Amsf round-trip", "ok", rt ? 1 : 0, 1, addErr ?? "", 1e-12);
        }
    }
}
