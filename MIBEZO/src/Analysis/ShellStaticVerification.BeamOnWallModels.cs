/*
 * Builds and solves small static models in which a concrete beam, framed from a column top, lands
 * on a shell wall mesh, and turns the results into verification cases. Each builder creates its
 * own CombinedStaticModel, adds a wall grid whose base row is fully fixed, and adds a column and a
 * beam carrying line self-weight. Some builders also spread wall self-weight as nodal forces. All
 * but BuildBeamOnWallModel then call Solve and read nodal displacements (translations scaled to
 * mm) and beam end forces into a BeamOnWallResult. CaseW9BeamOnMeshGrid compares a shared mid-grid
 * node, a shared corner node and a separate beam-end node. The remaining helpers load one wall
 * node alone or replace the wall by a fixed support.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace MIBEZO.Analysis
{
    public static partial class ShellStaticVerification
    {
        /// <summary>
        /// Assembles the same model as RunBeamOnWallAt but returns it unsolved, handing back the
        /// beam element index through eBeam. The caller must call Solve before reading results.
        /// Unlike RunBeamOnWallAt, this method records no corner or mesh node for later comparison.
        /// </summary>
        public static CombinedStaticModel BuildBeamOnWallModel(int nDiv, double hitFrac, bool wallSelfWeight, out int eBeam)
        {
            var wallSect = new ShellSectionProps { E = 3.0E10, Nu = 0.2, Thickness = 0.2, IncludePlate = true };
            var beamSect = RectFrame(3.0E10, 0.3, 0.5);
            var colSect = RectFrame(3.0E10, 0.4, 0.4);
            var m = new CombinedStaticModel();
            // The grid is indexed [i, j], with i running along the wall length and j up its
            // height. Row j = 0 is the base, so the loop below fixes all six DOFs of every base
            // node, turning the wall bottom into a clamped edge.
            int[,] grid = m.AddWallGridXz(0, 4, 0, 4, 3, nDiv, nDiv, wallSect);
            for (int k = 0; k <= nDiv; k++) m.Fix(grid[k, 0], true, true, true, true, true, true);
            // Maps the fraction to a top-row column index and clamps it to 0..nDiv. Math.Round
            // uses round-half-to-even, so hitFrac 0.5 gives ix 3 for nDiv 6 but ix 2 for nDiv 5
            // (2.5 rounds to 2).
            int ix = (int)Math.Round(hitFrac * nDiv);
            if (ix < 0) ix = 0;
            if (ix > nDiv) ix = nDiv;
            int colBase = m.GetOrAddNode(0, 8, 0, 1e-6);
            int colTop = m.GetOrAddNode(0, 8, 3, 1e-6);
            // The x coordinate 4·ix/nDiv and z = 3 match top-row node (ix, nDiv) of a grid
            // spanning x 0..4 at y = 4. With the 1e-6 tolerance, GetOrAddNode can therefore return
            // that wall node, letting the beam share the wall DOFs.
            int hit = m.GetOrAddNode(4.0 * ix / nDiv, 4, 3, 1e-6);
            // The column base is restrained in translation only, so its rotations stay free and it
            // acts as a pin.
            m.Fix(colBase, true, true, true, false, false, false);
            int eCol = m.AddFrame(colBase, colTop, colSect, 0, 0, 1);
            eBeam = m.AddFrame(colTop, hit, beamSect, 0, 0, 1);
            // The line load is 25000 times the section area. Taking A as the plain rectangle, the
            // 0.4 by 0.4 column gets 4000 per metre and the 0.3 by 0.5 beam 3750 per metre.
            m.AddFrameSelfWeight(eCol, 25000.0 * colSect.A);
            m.AddFrameSelfWeight(eBeam, 25000.0 * beamSect.A);
            if (wallSelfWeight)
            {
                // Tributary area of one grid cell. For nDiv 6 this is 4/6 × 3/6 = 0.333, so a
                // full-weight node receives −5000 × 0.333 = −1666.7 in the Z direction (dof 2).
                // The 5000 equals 25000 times the 0.2 wall thickness.
                double area = 4.0 / nDiv * (3.0 / nDiv);
                for (int i = 0; i <= nDiv; i++)
                {
                    // Row j starts at 1, so the fixed base row gets no load. Edge columns and the
                    // top row take half weight. The weights sum to nDiv·(nDiv − 0.5), giving 6 ×
                    // 5.5 × 0.333 × 5000 = 55000 for nDiv 6, rather than the full 4 × 3 × 5000 =
                    // 60000; the missing half base row goes straight into the supports.
                    for (int j = 1; j <= nDiv; j++)
                    {
                        double w = 1.0;
                        if (i == 0 || i == nDiv) w *= 0.5;
                        if (j == nDiv) w *= 0.5;
                        m.AddNodalForce(grid[i, j], 2, -5000.0 * area * w);
                    }
                }
            }
            return m;
        }

        /// <summary>
        /// Runs three nDiv 6 models with wall self-weight where it applies: beam end shared at
        /// mid-grid (hitFrac 0.5, ix 3), shared at the corner-side end (hitFrac 0.0, ix 0), and a
        /// beam ending on a separate node. Each Add call records a measured value, an expected
        /// value and a tolerance.
        /// </summary>
        private static void CaseW9BeamOnMeshGrid(List<FrameVerifyCase> list)
        {
            var mid = RunBeamOnWallAt(6, 0.5, true);
            var corner = RunBeamOnWallAt(6, 0.0, true);
            var dual = RunBeamOnWallDualHit(6);
            // Passes when the hit node's Uy magnitude exceeds PassLimit, which is encoded as 1
            // against an expected 1 with a 1e-12 tolerance. This checks that the shared node
            // actually moves.
            Add(list, "W9a", "Mid-mesh-grid hit shares wall DOF", "ok", Math.Abs(mid.UyHit) > PassLimit ? 1 : 0, 1.0,
                string.Format(CultureInfo.InvariantCulture, "Uy_mid={0:F4} mm Rx={1:E3} (shared GetOrAddNode)", mid.UyHit, mid.RxHit), 1e-12);
            Add(list, "W9b", "Corner mesh hit also finite Uy", "ok", Math.Abs(corner.UyHit) > PassLimit ? 1 : 0, 1.0,
                string.Format(CultureInfo.InvariantCulture, "Uy_corner={0:F4} mm", corner.UyHit), 1e-12);
            // The product of the two signs is 1 only when both Uy values are nonzero and point the
            // same way. A value of 0 or −1 fails.
            Add(list, "W9c", "Mid-grid & corner same-sign Uy", "sign", Math.Sign(mid.UyHit) * Math.Sign(corner.UyHit), 1.0,
                string.Format(CultureInfo.InvariantCulture, "mid={0:F4} corner={1:F4} mm", mid.UyHit, corner.UyHit), 1e-12);
            // Divides the mesh node's Uy in the dual-node model by the shared-node Uy, with 1e-18
            // added to avoid division by zero. The expected value is 0 with tolerance 0.35, so the
            // mesh moves little when the beam is not attached to it.
            Add(list, "W9d", "Dual |Uy_mesh|Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљР’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0РЋРІвЂћСћР\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРІвЂћСћР\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В°Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРЎв„ўР\u00A0В\u00A0Р\u00A0Р‹Р\u00A0Р†Р\u00A0вЂљРЎвЂќ|Uy_shared| (product remaps frameР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљР’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0РЋРІвЂћСћР\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРІвЂћСћР\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљР’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0РЋРІвЂћСћР\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0РЋРІР‚С”Р\u00A0В\u00A0Р\u00A0Р‹Р\u00A0РЋРІР‚С”mesh)", "ratio",
                Math.Abs(dual.UyMesh) / (Math.Abs(mid.UyHit) + 1e-18), 0.0,
                string.Format(CultureInfo.InvariantCulture, "Uy_dualBeam={0:E2} Uy_mesh={1:E2} Uy_shared={2:F4}; product: frameР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљР’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0РЋРІвЂћСћР\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРІвЂћСћР\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљР’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0РЋРІвЂћСћР\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0РЋРІР‚С”Р\u00A0В\u00A0Р\u00A0Р‹Р\u00A0РЋРІР‚С”mesh master", dual.UyHit, dual.UyMesh, mid.UyHit), 0.35);
            // When hit and meshNode are the same node, both differences are exactly zero, so
            // `same` is 1. If GetOrAddNode had created a separate node, the values would generally
            // differ.
            int same = Math.Abs(mid.UyHit - mid.UyMesh) < 1e-12 && Math.Abs(mid.RxHit - mid.RxMesh) < 1e-12 ? 1 : 0;
            Add(list, "W9e", "Shared mid-grid: hit U == mesh U", "ok", same, 1.0,
                string.Format(CultureInfo.InvariantCulture, "Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ№Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0РЋРІР‚СњР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљР’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0РЋРІвЂћСћР\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ№Р\u00A0В\u00A0Р\u00A0Р‹Р\u00A0РЋРІвЂћСћUy={0:E2} Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ№Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0РЋРІР‚СњР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљР’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0РЋРІвЂћСћР\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ№Р\u00A0В\u00A0Р\u00A0Р‹Р\u00A0РЋРІвЂћСћRx={1:E2}", mid.UyHit - mid.UyMesh, mid.RxHit - mid.RxMesh), 1e-12);
        }

        /// <summary>
        /// Places the wall in a YZ plane and brings the beam to the top corner node from a column
        /// standing off that plane. The beam therefore loads the wall out of its plane. The column
        /// base is fully fixed here, not pinned.
        /// </summary>
        public static BeamOnWallResult RunYzOopBeamOnWall(int nDiv, bool wallSelfWeight = false)
        {
            var wallSect = new ShellSectionProps { E = 3.0E10, Nu = 0.2, Thickness = 0.2, IncludePlate = true };
            var beamSect = RectFrame(3.0E10, 0.3, 0.5);
            var colSect = RectFrame(3.0E10, 0.4, 0.4);
            var m = new CombinedStaticModel();
            // Wall self-weight in this method includes the base row, with half weight on each
            // boundary row and column. The weights sum to nDiv², so for nDiv 6 the total is 36 ×
            // 0.333 × 5000 = 60000, the base-row part going straight to the fixed nodes.
            int[,] grid = m.AddWallGridYz(0, 0, 0, 4, 3, nDiv, nDiv, wallSect);
            for (int k = 0; k <= nDiv; k++) m.Fix(grid[k, 0], true, true, true, true, true, true);
            // The hit node is taken straight from the grid (top corner), so no coordinate lookup
            // is needed.
            int hit = grid[nDiv, nDiv];
            int colBase = m.GetOrAddNode(4, 4, 0, 1e-6);
            int colTop = m.GetOrAddNode(4, 4, 3, 1e-6);
            m.Fix(colBase, true, true, true, true, true, true);
            int eCol = m.AddFrame(colBase, colTop, colSect, 0, 0, 1);
            int eBeam = m.AddFrame(colTop, hit, beamSect, 0, 0, 1);
            m.AddFrameSelfWeight(eCol, 25000.0 * colSect.A);
            m.AddFrameSelfWeight(eBeam, 25000.0 * beamSect.A);
            if (wallSelfWeight)
            {
                double area = 4.0 / nDiv * (3.0 / nDiv);
                for (int j = 0; j <= nDiv; j++)
                {
                    for (int i = 0; i <= nDiv; i++)
                    {
                        double w = 1.0;
                        if (i == 0 || i == nDiv) w *= 0.5;
                        if (j == 0 || j == nDiv) w *= 0.5;
                        m.AddNodalForce(grid[i, j], 2, -5000.0 * area * w);
                    }
                }
            }
            m.Solve();
            // End forces come back as six components and are copied in order into FendFx..FendMz.
            double[] fend = m.FrameEndForcePhysical(eBeam, true);
            double[] e1, e2, normal;
            bool flipped;
            // Builds local axes from three points lying in the x = 0 wall plane. The resulting
            // normal, flip flag and the [1,1] entry of the rotation pack go only into the Note
            // text for inspection.
            ShellCsiLocalAxes.TryBuild(0, 4, 3, 0, 4, 0, 0, 0, 3, out e1, out e2, out normal, out flipped);
            double[,] pack = ShellFrameRotationPack.BuildSolverPackCongruence(e1, e2, normal);
            // Ry is read in solver units (radians) and left unscaled, unlike the translations.
            double ry = m.U(hit, 4);
            return new BeamOnWallResult
            {
                UxHit = m.U(hit, 0) * 1000.0, UyHit = m.U(hit, 1) * 1000.0, UzHit = m.U(hit, 2) * 1000.0,
                RyHit = ry,
                FendFx = fend[0], FendFy = fend[1], FendFz = fend[2],
                FendMx = fend[3], FendMy = fend[4], FendMz = fend[5],
                Note = string.Format(CultureInfo.InvariantCulture, "YZ OOP n=({0:F2},{1:F2},{2:F2}) flip={3} Ry_sol={4:E4} G11={5:F0}",
                    new object[] { normal[0], normal[1], normal[2], flipped, ry, pack[1, 1] })
            };
        }

        /// <summary>
        /// Applies one nodal load in the given DOF at point (0, 2, 3) of a YZ wall with a clamped
        /// base. It returns all six solver displacements unscaled. The point falls on a grid node
        /// when nDiv is even.
        /// </summary>
        public static double[] YzWallHitDisp(int nDiv, int dof, double load)
        {
            var wallSect = new ShellSectionProps { E = 3.0E10, Nu = 0.2, Thickness = 0.2, IncludePlate = true };
            var m = new CombinedStaticModel();
            int[,] grid = m.AddWallGridYz(0, 0, 0, 4, 3, nDiv, nDiv, wallSect);
            for (int k = 0; k <= nDiv; k++) m.Fix(grid[k, 0], true, true, true, true, true, true);
            int hit = m.GetOrAddNode(0, 2, 3, 1e-6);
            m.AddNodalForce(hit, dof, load);
            m.Solve();
            return new double[] { m.U(hit, 0), m.U(hit, 1), m.U(hit, 2), m.U(hit, 3), m.U(hit, 4), m.U(hit, 5) };
        }

        /// <summary>
        /// Places the wall in the XZ plane at y = 0, with the column at x = 6 on the same line. The
        /// beam reaches the top corner within the wall plane. Wall self-weight uses the same
        /// full-boundary weighting as the YZ case, totalling 60000 for nDiv 6.
        /// </summary>
        public static BeamOnWallResult RunCoplanarBeamOnWall(int nDiv, bool wallSelfWeight = false)
        {
            var wallSect = new ShellSectionProps { E = 3.0E10, Nu = 0.2, Thickness = 0.2, IncludePlate = true };
            var beamSect = RectFrame(3.0E10, 0.3, 0.5);
            var colSect = RectFrame(3.0E10, 0.4, 0.4);
            var m = new CombinedStaticModel();
            int[,] grid = m.AddWallGridXz(0, 0, 0, 4, 3, nDiv, nDiv, wallSect);
            for (int k = 0; k <= nDiv; k++) m.Fix(grid[k, 0], true, true, true, true, true, true);
            int hit = grid[nDiv, nDiv];
            int colBase = m.GetOrAddNode(6, 0, 0, 1e-6);
            int colTop = m.GetOrAddNode(6, 0, 3, 1e-6);
            m.Fix(colBase, true, true, true, true, true, true);
            int eCol = m.AddFrame(colBase, colTop, colSect, 0, 0, 1);
            int eBeam = m.AddFrame(colTop, hit, beamSect, 0, 0, 1);
            m.AddFrameSelfWeight(eCol, 25000.0 * colSect.A);
            m.AddFrameSelfWeight(eBeam, 25000.0 * beamSect.A);
            if (wallSelfWeight)
            {
                double area = 4.0 / nDiv * (3.0 / nDiv);
                for (int j = 0; j <= nDiv; j++)
                {
                    for (int i = 0; i <= nDiv; i++)
                    {
                        double w = 1.0;
                        if (i == 0 || i == nDiv) w *= 0.5;
                        if (j == 0 || j == nDiv) w *= 0.5;
                        m.AddNodalForce(grid[i, j], 2, -5000.0 * area * w);
                    }
                }
            }
            m.Solve();
            // Only Fz and My of the global end forces are copied into the result; the other
            // components stay at their defaults.
            double[] fend = m.FrameEndForceGlobal(eBeam, true);
            return new BeamOnWallResult
            {
                UxHit = m.U(hit, 0) * 1000.0, UyHit = m.U(hit, 1) * 1000.0, UzHit = m.U(hit, 2) * 1000.0,
                RyHit = m.U(hit, 4),
                FendFz = fend[2], FendMy = fend[4],
                Note = string.Format(CultureInfo.InvariantCulture, "coplanar shared mesh corner; DrillingPack={0}", 1)
            };
        }

        /// <summary>
        /// Replaces the wall with a single fully fixed node at (2, 4, 3), the same point the
        /// mid-grid hit uses for even nDiv. The beam's global end forces can thus be compared with
        /// and without wall flexibility.
        /// </summary>
        public static double[] BeamWallEndMoments()
        {
            var beamSect = RectFrame(3.0E10, 0.3, 0.5);
            var colSect = RectFrame(3.0E10, 0.4, 0.4);
            var m = new CombinedStaticModel();
            int colBase = m.AddNode(0, 8, 0);
            int colTop = m.AddNode(0, 8, 3);
            // AddNode is used instead of GetOrAddNode because this model has no mesh to merge
            // with.
            int wallEnd = m.AddNode(2, 4, 3);
            m.Fix(colBase, true, true, true, false, false, false);
            m.Fix(wallEnd, true, true, true, true, true, true);
            int eCol = m.AddFrame(colBase, colTop, colSect, 0, 0, 1);
            int eBeam = m.AddFrame(colTop, wallEnd, beamSect, 0, 0, 1);
            m.AddFrameSelfWeight(eCol, 25000.0 * colSect.A);
            m.AddFrameSelfWeight(eBeam, 25000.0 * beamSect.A);
            m.Solve();
            return m.FrameEndForceGlobal(eBeam, true);
        }

        /// <summary>
        /// Returns only Uy (index 1) of the wall-point displacement under a single load, converted
        /// from metres to mm.
        /// </summary>
        public static double WallHitMomentUyMm(int nDiv, int dof, double moment)
        {
            return WallHitDisp(nDiv, dof, moment)[1] * 1000.0;
        }

        /// <summary>
        /// Loads the top-edge point (2, 4, 3) of the XZ wall with one value in the chosen DOF index
        /// and returns all six displacements at that node in solver units. This lets a moment or
        /// force found from BeamWallEndMoments be applied to the bare wall.
        /// </summary>
        public static double[] WallHitDisp(int nDiv, int dof, double load)
        {
            var wallSect = new ShellSectionProps { E = 3.0E10, Nu = 0.2, Thickness = 0.2, IncludePlate = true };
            var m = new CombinedStaticModel();
            int[,] grid = m.AddWallGridXz(0, 4, 0, 4, 3, nDiv, nDiv, wallSect);
            for (int k = 0; k <= nDiv; k++) m.Fix(grid[k, 0], true, true, true, true, true, true);
            int hit = m.GetOrAddNode(2, 4, 3, 1e-6);
            m.AddNodalForce(hit, dof, load);
            m.Solve();
            return new double[] { m.U(hit, 0), m.U(hit, 1), m.U(hit, 2), m.U(hit, 3), m.U(hit, 4), m.U(hit, 5) };
        }

        /// <summary>
        /// Shorthand for the mid-grid shared-node run, with hitFrac 0.5.
        /// </summary>
        public static BeamOnWallResult RunBeamOnWall(int nDiv, bool wallSelfWeight = true)
        {
            return RunBeamOnWallAt(nDiv, 0.5, wallSelfWeight);
        }

        /// <summary>
        /// Reference shared-node model. The beam end lands on top-row grid node ix via
        /// GetOrAddNode, and results are read at the column top, the hit node, the top corner node
        /// and the mesh node. Translations are in mm, rotations in radians.
        /// </summary>
        public static BeamOnWallResult RunBeamOnWallAt(int nDiv, double hitFrac, bool wallSelfWeight = true)
        {
            var wallSect = new ShellSectionProps { E = 3.0E10, Nu = 0.2, Thickness = 0.2, IncludePlate = true };
            var beamSect = RectFrame(3.0E10, 0.3, 0.5);
            var colSect = RectFrame(3.0E10, 0.4, 0.4);
            var m = new CombinedStaticModel();
            int[,] grid = m.AddWallGridXz(0, 4, 0, 4, 3, nDiv, nDiv, wallSect);
            for (int k = 0; k <= nDiv; k++) m.Fix(grid[k, 0], true, true, true, true, true, true);
            int ix = (int)Math.Round(hitFrac * nDiv);
            if (ix < 0) ix = 0;
            if (ix > nDiv) ix = nDiv;
            // Records the grid node expected at the hit location. After solving, its Uy and Rx are
            // compared with the hit node's to confirm the two are one node.
            int meshNode = grid[ix, nDiv];
            int colBase = m.GetOrAddNode(0, 8, 0, 1e-6);
            int colTop = m.GetOrAddNode(0, 8, 3, 1e-6);
            int hit = m.GetOrAddNode(4.0 * ix / nDiv, 4, 3, 1e-6);
            // Always reads node grid[nDiv, nDiv] as the corner, independent of hitFrac, so a
            // corner-hit run reports the same corner whichever end the beam lands on.
            int corner = grid[nDiv, nDiv];
            m.Fix(colBase, true, true, true, false, false, false);
            int eCol = m.AddFrame(colBase, colTop, colSect, 0, 0, 1);
            int eBeam = m.AddFrame(colTop, hit, beamSect, 0, 0, 1);
            m.AddFrameSelfWeight(eCol, 25000.0 * colSect.A);
            m.AddFrameSelfWeight(eBeam, 25000.0 * beamSect.A);
            if (wallSelfWeight)
            {
                double area = 4.0 / nDiv * (3.0 / nDiv);
                for (int i = 0; i <= nDiv; i++)
                {
                    for (int j = 1; j <= nDiv; j++)
                    {
                        double w = 1.0;
                        if (i == 0 || i == nDiv) w *= 0.5;
                        if (j == nDiv) w *= 0.5;
                        m.AddNodalForce(grid[i, j], 2, -5000.0 * area * w);
                    }
                }
            }
            m.Solve();
            double[] fend = m.FrameEndForcePhysical(eBeam, true);
            return new BeamOnWallResult
            {
                UxCol = m.U(colTop, 0) * 1000.0, UyCol = m.U(colTop, 1) * 1000.0, UzCol = m.U(colTop, 2) * 1000.0,
                UxHit = m.U(hit, 0) * 1000.0, UyHit = m.U(hit, 1) * 1000.0, UzHit = m.U(hit, 2) * 1000.0,
                UxCorner = m.U(corner, 0) * 1000.0, UyCorner = m.U(corner, 1) * 1000.0, UzCorner = m.U(corner, 2) * 1000.0,
                UyMesh = m.U(meshNode, 1) * 1000.0,
                RxHit = m.U(hit, 3), RxMesh = m.U(meshNode, 3), RyHit = m.U(hit, 4),
                FendFx = fend[0], FendFy = fend[1], FendFz = fend[2],
                FendMx = fend[3], FendMy = fend[4], FendMz = fend[5],
                Note = string.Format(CultureInfo.InvariantCulture, "shared hitFrac={0:F2} ix={1}; hit==mesh={2}; Uy={3:E3} Rx={4:E3}",
                    new object[] { hitFrac, ix, hit == meshNode, m.U(hit, 1), m.U(hit, 3) })
            };
        }

        /// <summary>
        /// Has the same geometry as the mid-grid run but creates the beam end with AddNode, so it
        /// is a distinct node at the same point and is not linked to the wall mesh. The column base
        /// is fully fixed, and no wall self-weight is applied.
        /// </summary>
        public static BeamOnWallResult RunBeamOnWallDualHit(int nDiv)
        {
            var wallSect = new ShellSectionProps { E = 3.0E10, Nu = 0.2, Thickness = 0.2, IncludePlate = true };
            var beamSect = RectFrame(3.0E10, 0.3, 0.5);
            var colSect = RectFrame(3.0E10, 0.4, 0.4);
            var m = new CombinedStaticModel();
            int[,] grid = m.AddWallGridXz(0, 4, 0, 4, 3, nDiv, nDiv, wallSect);
            for (int k = 0; k <= nDiv; k++) m.Fix(grid[k, 0], true, true, true, true, true, true);
            // Integer division picks the middle column. For nDiv 6 this is column 3 at x = 2.0,
            // and for nDiv 5 it is column 2 at x = 1.6, which the hit x below reproduces.
            int meshNode = grid[nDiv / 2, nDiv];
            int colBase = m.GetOrAddNode(0, 8, 0, 1e-6);
            int colTop = m.GetOrAddNode(0, 8, 3, 1e-6);
            int hit = m.AddNode(4.0 * (nDiv / 2) / nDiv, 4, 3);
            m.Fix(colBase, true, true, true, true, true, true);
            int eCol = m.AddFrame(colBase, colTop, colSect, 0, 0, 1);
            int eBeam = m.AddFrame(colTop, hit, beamSect, 0, 0, 1);
            m.AddFrameSelfWeight(eCol, 25000.0 * colSect.A);
            m.AddFrameSelfWeight(eBeam, 25000.0 * beamSect.A);
            m.Solve();
            double[] fend = m.FrameEndForceGlobal(eBeam, true);
            // Only the Uy and Rx pairs and the beam's global Fy and Mx are kept. The Note lists
            // both node indices so a maintainer can see that they differ.
            return new BeamOnWallResult
            {
                UyHit = m.U(hit, 1) * 1000.0, UyMesh = m.U(meshNode, 1) * 1000.0,
                RxHit = m.U(hit, 3), RxMesh = m.U(meshNode, 3),
                FendFy = fend[1], FendMx = fend[3],
                Note = string.Format(CultureInfo.InvariantCulture, "DUAL hitР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљР’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0РЋРІвЂћСћР\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРІвЂћСћР\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В°Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0Р†РІР‚С›РЎС›Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРІвЂћСћР\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0mesh ({0}Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљР’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0РЋРІвЂћСћР\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРІвЂћСћР\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В°Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0Р†РІР‚С›РЎС›Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРІвЂћСћР\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0{1}); Uy_beam={2:E3} Uy_mesh={3:E3}",
                    new object[] { hit, meshNode, m.U(hit, 1), m.U(meshNode, 1) })
            };
        }
    }
}
