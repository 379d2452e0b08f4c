/*
 * Builds the W8 verification cases for a beam framed into a shell wall and appends them to the
 * caller's list in the order they are computed. Several checks split the coupled beam-wall
 * response into six single-component wall solves, one per component of the beam end force with its
 * sign reversed, and compare the coupled result with their sum. Other checks test the sign
 * conventions of the rotation packing, using unit loads and one direct packer call. The rest
 * sweeps ShellLocalStiffness.IncompatibleModeScale and DrillingPenaltyGammaOverG, which are static
 * settings read by every later solve, so the method saves them and puts them back afterwards.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace MIBEZO.Analysis
{
    public static partial class ShellStaticVerification
    {
        /// <summary>
        /// Each Add call passes an id, a title, a label, the measured value, the expected value, a
        /// note string and a tolerance. Sign checks are encoded as 1 when the expected relation
        /// holds and 0 otherwise, then compared with 1 at 1e-12.
        /// </summary>
        private static void CaseW8BeamOnWall(List<FrameVerifyCase> list)
        {
            // This run, called with the flag set to true, is reused later by W8b and W8c. W8a only
            // reports 0 when the hit displacement is NaN; any finite or infinite value passes.
            var beamOnly = RunBeamOnWall(6, true);
            Add(list, "W8a", "Beam-on-wall solves", "ok", double.IsNaN(beamOnly.UyHit) ? 0 : 1, 1, beamOnly.Note, 1e-12);

            // Applies a 1000 unit load on component 1 (FY) and then component 3 (MX) at the wall
            // hit point. The product of their signs is 1 only when both are nonzero and have the
            // same sign; a zero result from either gives 0.
            double mxFy = WallHitMomentUyMm(6, 1, 1000.0);
            double mxMx = WallHitMomentUyMm(6, 3, 1000.0);
            Add(list, "W8d", "Unit +FY and +MX same-sign Uy", "sign(Fy)Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРЎв„ўР\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0Р†Р\u00A0вЂљРЎвЂєР\u00A0РЋРЎвЂєР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0Р†РІР‚С›РЎС›Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРІвЂћСћР\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В·sign(Mx)",
                Math.Sign(mxFy) * Math.Sign(mxMx), 1,
                string.Format(CultureInfo.InvariantCulture, "Uy(FY)={0:F4} Uy(MX)={1:F4} mm", mxFy, mxMx), 1e-12);

            // Takes components 1 and 3 of the end-force array as FY and MX and applies each to the
            // wall alone with its sign reversed.
            var fe = BeamWallEndMoments();
            double fendFy = fe[1], fendMx = fe[3];
            double decFy = WallHitMomentUyMm(6, 1, -fendFy);
            double decMx = WallHitMomentUyMm(6, 3, -fendMx);
            double decSum = decFy + decMx;
            // Gives 1 when the two contributions have the same sign and drops toward 0 as they
            // cancel. For example, decFy=2 and decMx=1 give 3/3=1, while decFy=2 and decMx=-1 give
            // 1/3≈0.33. The 1e-18 term keeps the result at 0 instead of NaN when both are zero.
            // W8c reuses this value below.
            double cancelRatio = Math.Abs(decSum) / (Math.Abs(decFy) + Math.Abs(decMx) + 1e-18);
            Add(list, "W8e", "Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљР’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРЎв„ўР\u00A0В\u00A0Р\u00A0Р‹Р\u00A0Р†РІР‚С›РЎС›Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРІвЂћСћР\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В¬Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљР’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0РЋРІвЂћСћР\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0РЋРІР‚С”Р\u00A0В\u00A0Р\u00A0Р‹Р\u00A0РЋРІР‚С”Fend FY+MX reinforce (no cancel)",
                " |sum|/(|Fy|+|Mx|) ", cancelRatio, 1.0,
                string.Format(CultureInfo.InvariantCulture, "Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљР’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРЎв„ўР\u00A0В\u00A0Р\u00A0Р‹Р\u00A0Р†РІР‚С›РЎС›Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРІвЂћСћР\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В¬Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљР’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0РЋРІвЂћСћР\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0РЋРІР‚С”Р\u00A0В\u00A0Р\u00A0Р‹Р\u00A0РЋРІР‚С”FYР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљР’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0РЋРІвЂћСћР\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРІвЂћСћР\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљР’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0РЋРІвЂћСћР\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0РЋРІР‚С”Р\u00A0В\u00A0Р\u00A0Р‹Р\u00A0РЋРІР‚С”{0:F4} Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљР’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРЎв„ўР\u00A0В\u00A0Р\u00A0Р‹Р\u00A0Р†РІР‚С›РЎС›Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРІвЂћСћР\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В¬Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљР’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0РЋРІвЂћСћР\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0РЋРІР‚С”Р\u00A0В\u00A0Р\u00A0Р‹Р\u00A0РЋРІР‚С”MXР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљР’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0РЋРІвЂћСћР\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРІвЂћСћР\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљР’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0РЋРІвЂћСћР\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0РЋРІР‚С”Р\u00A0В\u00A0Р\u00A0Р‹Р\u00A0РЋРІР‚С”{1:F4} sum={2:F4}; Fend FY={3:F0} MX={4:F0}",
                    decFy, decMx, decSum, fendFy, fendMx), 0.25);

            // Superposes the coupled run's own reversed FY and MX end forces on the wall. W8f
            // accepts the result if it agrees with the coupled hit displacement within 0.25.
            var coupled = RunBeamOnWall(6, false);
            double decLoad = WallHitMomentUyMm(6, 1, -coupled.FendFy) + WallHitMomentUyMm(6, 3, -coupled.FendMx);
            Add(list, "W8f", "Coupled Uy Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљР’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0РЋРІвЂћСћР\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРІвЂћСћР\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В°Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљР’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРЎв„ўР\u00A0В\u00A0Р\u00A0Р‹Р\u00A0Р†РІР‚С›РЎС›Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРІвЂћСћР\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В¬ wall under Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљР’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРЎв„ўР\u00A0В\u00A0Р\u00A0Р‹Р\u00A0Р†РІР‚С›РЎС›Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРІвЂћСћР\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В¬Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљР’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0РЋРІвЂћСћР\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0РЋРІР‚С”Р\u00A0В\u00A0Р\u00A0Р‹Р\u00A0РЋРІР‚С”Fend(coupled)",
                "Uy mm", coupled.UyHit, decLoad,
                string.Format(CultureInfo.InvariantCulture, "coupled={0:F4} decomposed={1:F4} mm; Fend FY={2:F0} MX={3:F0}",
                    coupled.UyHit, decLoad, coupled.FendFy, coupled.FendMx), 0.25);

            // When the hit displacement is below 1e-12, the ratio is forced to 0 rather than
            // dividing, so W8b then misses its 0.7 target by more than its 0.35 tolerance.
            double ratio = Math.Abs(beamOnly.UyHit) < 1e-12 ? 0 : Math.Abs(beamOnly.UyCorner / beamOnly.UyHit);
            Add(list, "W8b", "Wall OOP spreads to far corner", "|Uy_corner|/|Uy_hit|", ratio, 0.7,
                string.Format(CultureInfo.InvariantCulture, "corner={0:F4} hit={1:F4} col={2:F4} mm; ETABS ~0.70", beamOnly.UyCorner, beamOnly.UyHit, beamOnly.UyCol),
                0.35);
            // Passes only if the beam-only hit displacement exceeds PassLimit and the W8e cancel
            // ratio computed above is over 0.75.
            Add(list, "W8c", "Beam-wall |Uy| finite, no cancel", "ok",
                (Math.Abs(beamOnly.UyHit) > PassLimit && cancelRatio > 0.75) ? 1 : 0, 1,
                string.Format(CultureInfo.InvariantCulture, "Uy_hit={0:F4} mm (self-weight kernel; ETABS UDL model ~Р\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0В\u00A0РІР‚В\u00A0Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРЎв„ўР\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0Р†Р\u00A0вЂљРЎвЂєР\u00A0РЋРЎвЂєР\u00A0В\u00A0Р’В\u00A0Р\u00A0вЂ™Р’В\u00A0Р\u00A0В\u00A0Р\u00A0вЂ\u00A0Р\u00A0В\u00A0РІР‚С™Р\u00A0Р†РІР‚С›РЎС›Р\u00A0В\u00A0Р’В\u00A0Р\u00A0Р†Р\u00A0вЂљРІвЂћСћР\u00A0В\u00A0РІР‚в„ўР\u00A0вЂ™Р’В±0.99)", beamOnly.UyHit), 1e-12);

            // === isolated global→physical rotation packers ===
            double[] axX = { 1.0, 0.0, 0.0 };
            // With local axes X, Z and -Y and the flag set to true, the packed rotations must come
            // back equal to the inputs component by component: 2e-3, 1e-3 and -2e-4.
            double[] axZ = { 0.0, 0.0, 1.0 };
            double[] axY = { 0.0, -1.0, 0.0 };
            ShellLocalStiffness.PackedGlobalRotToPhysical(
                axX,
                axZ,
                axY,
                true,
                2.0e-3, 1.0e-3, -2.0e-4,
                out double gpx, out double gpy, out double gpz);
            Add(list, "W8g", "G = I for plate when s=+1", "Rx", gpx, 2.0e-3, "physical pack", 1e-12);
            Add(list, "W8h", "G keeps RY (drilling)", "Ry", gpy, 1.0e-3, "drilling pack +1", 1e-12);
            Add(list, "W8i", "G keeps RZ", "Rz", gpz, -2.0e-4, "physical pack", 1e-12);

            // The returned array is read as Ux, Uy, Uz, Rx, Ry, Rz at indices 0 to 5, as the
            // labels below use it. W8j needs Rx and Uy to have strictly opposite signs, so a zero
            // in either one fails.
            double[] rhUnit = WallHitDisp(6, 1, 1000.0);
            Add(list, "W8j", "Solver RX opposite +Uy (RH pack)", "sign",
                Math.Sign(rhUnit[3]) * Math.Sign(rhUnit[1]) < 0 ? 1 : 0, 1,
                string.Format(CultureInfo.InvariantCulture, "Uy={0:E3} Rx_sol={1:E3}", rhUnit[1], rhUnit[3]),
                1e-12);
            // Under the unit FY load, Rz must stay within 1e-9 of zero.
            Add(list, "W8k", "Solver RZ unchanged under +FY", "Rz", rhUnit[5], 0,
                string.Format(CultureInfo.InvariantCulture, "Rz_sol={0:E3}", rhUnit[5]), 1e-9);
            // On the YZ wall, component 0 (FX) and component 4 (MY) must move Ux the same way. W8n
            // also needs Ry under FX to have the sign opposite to Ux.
            double[] rhYz = YzWallHitDisp(6, 0, 1000.0);
            double[] rhMy = YzWallHitDisp(6, 4, 1000.0);
            Add(list, "W8m", "YZ wall +FX and +MY same-sign Ux", "sign", Math.Sign(rhYz[0]) * Math.Sign(rhMy[0]), 1,
                string.Format(CultureInfo.InvariantCulture, "Ux(FX)={0:E3} Ux(MY)={1:E3} (G on shell+loads)", rhYz[0], rhMy[0]),
                1e-12);
            Add(list, "W8n", "Solver RY opposite +Ux (YZ RH pack)", "sign",
                Math.Sign(rhYz[4]) * Math.Sign(rhYz[0]) < 0 ? 1 : 0, 1,
                string.Format(CultureInfo.InvariantCulture, "Ux={0:E3} Ry_sol={1:E3}", rhYz[0], rhYz[4]),
                1e-12);

            // A second coupled run. UyHit is divided by 1000 only in the note, so that it is
            // printed in the same units as the WallHitDisp values elsewhere; the sign tests do not
            // depend on this scaling.
            var rho = RunBeamOnWall(6, false);
            Add(list, "W8o", "Coupled beam-wall RX opposite Uy (RH)",
                "sign", Math.Sign(rho.RxHit) * Math.Sign(rho.UyHit) < 0 ? 1 : 0, 1,
                string.Format(CultureInfo.InvariantCulture, "Uy={0:E3} Rx={1:E3} Ry={2:E3}", rho.UyHit / 1000.0, rho.RxHit, rho.RyHit),
                1e-12);
            Add(list, "W8p", "Coupled beam-wall RY opposite Uy (XZ drill)",
                "sign", Math.Sign(rho.RyHit) * Math.Sign(rho.UyHit) < 0 ? 1 : 0, 1,
                string.Format(CultureInfo.InvariantCulture, "Uy={0:E3} Ry={1:E3}", rho.UyHit / 1000.0, rho.RyHit),
                1e-12);

            // This is the same FX against MY sign test as W8m, repeated on the wall that
            // WallHitDisp models.
            double[] xzFx = WallHitDisp(6, 0, 1000.0);
            double[] xzMy = WallHitDisp(6, 4, 1000.0);
            Add(list, "W8q", "XZ wall +FX and +MY same-sign Ux",
                "sign", Math.Sign(xzFx[0]) * Math.Sign(xzMy[0]), 1,
                string.Format(CultureInfo.InvariantCulture, "Ux(FX)={0:E3} Ux(MY)={1:E3}", xzFx[0], xzMy[0]), 1e-12);

            // The scale is a shared static. The finally block restores it even when a solve
            // throws, so later cases elsewhere do not run with a sweep value.
            double savedScale = ShellLocalStiffness.IncompatibleModeScale;
            try
            {
                ShellLocalStiffness.IncompatibleModeScale = 0.88;
                // A position argument of 1.0 is the run the code names the corner hit; 0.5 is the
                // mid hit.
                var corner088 = RunBeamOnWallAt(6, 1.0, false);
                // The order FX, FY, FZ, MX, MY, MZ matches the component indices 0 to 5 and
                // dofNames, which the loop below relies on.
                double[] cornerFend = { corner088.FendFx, corner088.FendFy, corner088.FendFz, corner088.FendMx, corner088.FendMy, corner088.FendMz };
                string[] dofNames = { "FX", "FY", "FZ", "MX", "MY", "MZ" };
                double cornerSum = 0;
                double cornerSumAbs = 0;
                var cornerParts = new StringBuilder();
                for (int dof = 0; dof < 6; dof++)
                {
                    // Each reversed end component is applied alone, and its Ux (index 0) is
                    // multiplied by 1000 so that the parts can be compared with UxHit in the note.
                    double ux = WallHitDisp(6, dof, -cornerFend[dof])[0] * 1000.0;
                    cornerSum += ux;
                    cornerSumAbs += Math.Abs(ux);
                    if (dof > 0) cornerParts.Append(' ');
                    cornerParts.AppendFormat(CultureInfo.InvariantCulture, "{0}=>{1:F4}", dofNames[dof], ux);
                }
                // Equals 1 only when all six parts share a sign. For example, parts 0.3, -0.1 and
                // 0.2 give |0.4|/0.6≈0.67, which is outside the 0.25 tolerance. If every part is
                // zero, the ratio is set to 0.
                double cornerRatio = cornerSumAbs > 1e-18 ? Math.Abs(cornerSum) / cornerSumAbs : 0;
                Add(list, "W8r", "Corner Ux ITW0.88: 6DOF -Fend reinforce", "|sum|/sumAbs", cornerRatio, 1.0,
                    string.Format(CultureInfo.InvariantCulture, "UxHit={0:F4} sum={1:F4} {2}; Fend FX={3:F0} MY={4:F0} MZ={5:F0}",
                        corner088.UxHit, cornerSum, cornerParts, corner088.FendFx, corner088.FendMy, corner088.FendMz), 0.25);

                // Re-solves the corner at scale 1.0. The product of signs is 1 only when both runs
                // give a nonzero Ux of the same sign.
                ShellLocalStiffness.IncompatibleModeScale = 1.0;
                var corner100 = RunBeamOnWallAt(6, 1.0, false);
                Add(list, "W8s", "Corner Ux ITW0.88 vs 1.0 same sign", "sign",
                    Math.Sign(corner088.UxHit) * Math.Sign(corner100.UxHit), 1,
                    string.Format(CultureInfo.InvariantCulture, "Ux@0.88={0:F4} Ux@1.0={1:F4} mm", corner088.UxHit, corner100.UxHit), 1e-12);

                // The same six scale values drive both the mid sweep and the corner sweep.
                double[] itwScales = { 0.7, 0.8, 0.85, 0.88, 0.92, 1.0 };

                var midSweep = new StringBuilder();
                // The first nonzero sign becomes the reference. Zero results neither set the
                // reference nor count as a flip. For example, signs 0, +1, +1, -1 set the
                // reference to +1 and flip at the last value.
                int midFirstSign = 0;
                bool midFlipped = false;
                foreach (double midScale in itwScales)
                {
                    ShellLocalStiffness.IncompatibleModeScale = midScale;
                    var mid = RunBeamOnWallAt(6, 0.5, false);
                    int sign = Math.Sign(mid.UxHit);
                    if (midFirstSign == 0 && sign != 0) midFirstSign = sign;
                    if (midFirstSign != 0 && sign != 0 && sign != midFirstSign) midFlipped = true;
                    if (midSweep.Length > 0) midSweep.Append("; ");
                    midSweep.AppendFormat(CultureInfo.InvariantCulture, "{0:F2}=>{1:F4}", midScale, mid.UxHit);
                }
                // The sweep text goes into the note whether the case passes or fails.
                Add(list, "W8t", "Mid-hit ITW sweep Ux same sign", "ok", midFlipped ? 0 : 1, 1,
                    "TEST4_UX_W8DIAG_V1 mid " + midSweep.ToString(), 1e-12);

                // Repeats the flip detection at the corner position, starting with a fresh
                // reference sign.
                var cornerSweep = new StringBuilder();
                int cornerFirstSign = 0;
                bool cornerFlipped = false;
                foreach (double cornerScale in itwScales)
                {
                    ShellLocalStiffness.IncompatibleModeScale = cornerScale;
                    var corner = RunBeamOnWallAt(6, 1.0, false);
                    int sign = Math.Sign(corner.UxHit);
                    if (cornerFirstSign == 0 && sign != 0) cornerFirstSign = sign;
                    if (cornerFirstSign != 0 && sign != 0 && sign != cornerFirstSign) cornerFlipped = true;
                    if (cornerSweep.Length > 0) cornerSweep.Append("; ");
                    cornerSweep.AppendFormat(CultureInfo.InvariantCulture, "{0:F2}=>{1:F4}", cornerScale, corner.UxHit);
                }
                Add(list, "W8u", "Corner ITW sweep Ux same sign", "ok", cornerFlipped ? 0 : 1, 1,
                    "TEST4_UX_W8DIAG_V1 corner " + cornerSweep.ToString(), 1e-12);

                // The lambda sets the global scale as a side effect and does not restore it. After
                // the two calls below, the scale is left at 1.0.
                Func<double, string> midUxDecomposition = itwScale =>
                {
                    ShellLocalStiffness.IncompatibleModeScale = itwScale;
                    var midHit = RunBeamOnWallAt(6, 0.5, false);
                    double[] midFend = { midHit.FendFx, midHit.FendFy, midHit.FendFz, midHit.FendMx, midHit.FendMy, midHit.FendMz };
                    double midSum = 0;
                    double midSumAbs = 0;
                    var text = new StringBuilder();
                    text.AppendFormat(CultureInfo.InvariantCulture, "Ux={0:F5}", midHit.UxHit);
                    for (int k = 0; k < 6; k++)
                    {
                        // Same six-part split as at the corner, but evaluated for the mid-hit end
                        // forces. Each part is printed with the force component that produced it.
                        double part = WallHitDisp(6, k, -midFend[k])[0] * 1000.0;
                        midSum += part;
                        midSumAbs += Math.Abs(part);
                        text.AppendFormat(CultureInfo.InvariantCulture, " {0}=>{1:F5}(F={2:F1})", dofNames[k], part, midFend[k]);
                    }
                    text.AppendFormat(CultureInfo.InvariantCulture, " sum={0:F5} ratio={1:F3}", midSum,
                        midSumAbs > 1e-18 ? Math.Abs(midSum) / midSumAbs : 0.0);
                    return text.ToString();
                };
                string midAt088 = midUxDecomposition(0.88);
                string midAt100 = midUxDecomposition(1.0);
                // The measured and expected values are both fixed at 1, so W8v always passes and
                // only carries the decomposition text.
                Add(list, "W8v", "Mid Ux decomp 0.88 vs 1.0", "ok", 1, 1,
                    "TEST4_UX_MIDDECOMP_V1 @0.88 " + midAt088 + " ||@1.0 " + midAt100, 1e-12);

                // Ux influence of a unit MY and a unit FX at scales 0.88 and 1.0. The scale is
                // left at 1.0 afterwards.
                ShellLocalStiffness.IncompatibleModeScale = 0.88;
                double myUx088 = WallHitDisp(6, 4, 1000.0)[0];
                double fxUx088 = WallHitDisp(6, 0, 1000.0)[0];
                ShellLocalStiffness.IncompatibleModeScale = 1.0;
                double myUx100 = WallHitDisp(6, 4, 1000.0)[0];
                double fxUx100 = WallHitDisp(6, 0, 1000.0)[0];
                // Counts as a flip only when both values are nonzero and their signs differ. A
                // zero on either side still passes.
                int myInfluenceSameSign =
                    (Math.Sign(myUx088) != 0 && Math.Sign(myUx100) != 0 && Math.Sign(myUx088) != Math.Sign(myUx100)) ? 0 : 1;
                Add(list, "W8w", "Mid Ux(MY) influence same sign 0.88/1.0", "sign", myInfluenceSameSign, 1,
                    string.Format(CultureInfo.InvariantCulture, "Ux(MY)@0.88={0:E3} @1.0={1:E3}; Ux(FX)@0.88={2:E3} @1.0={3:E3}",
                        myUx088, myUx100, fxUx088, fxUx100), 1e-12);

                // Saves gamma and the current scale (1.0 at this point) so they can be restored
                // after the Uz decomposition, which runs at 0.88.
                double savedGamma = ShellLocalStiffness.DrillingPenaltyGammaOverG;
                double savedInnerScale = ShellLocalStiffness.IncompatibleModeScale;
                ShellLocalStiffness.IncompatibleModeScale = 0.88;
                // Like the Ux lambda, but it varies the drilling gamma and reads Uz (index 2) from
                // each single-component solve.
                Func<double, string> midUzDecomposition = gamma =>
                {
                    ShellLocalStiffness.DrillingPenaltyGammaOverG = gamma;
                    var midHit = RunBeamOnWallAt(6, 0.5, false);
                    double[] midFend = { midHit.FendFx, midHit.FendFy, midHit.FendFz, midHit.FendMx, midHit.FendMy, midHit.FendMz };
                    double midSum = 0;
                    double midSumAbs = 0;
                    var text = new StringBuilder();
                    text.AppendFormat(CultureInfo.InvariantCulture, "Uz={0:F5}", midHit.UzHit);
                    for (int k = 0; k < 6; k++)
                    {
                        double part = WallHitDisp(6, k, -midFend[k])[2] * 1000.0;
                        midSum += part;
                        midSumAbs += Math.Abs(part);
                        text.AppendFormat(CultureInfo.InvariantCulture, " {0}=>{1:F5}(F={2:F1})", dofNames[k], part, midFend[k]);
                    }
                    text.AppendFormat(CultureInfo.InvariantCulture, " sum={0:F5} ratio={1:F3}", midSum,
                        midSumAbs > 1e-18 ? Math.Abs(midSum) / midSumAbs : 0.0);
                    return text.ToString();
                };
                string uzAt028 = midUzDecomposition(0.28);
                string uzAt100 = midUzDecomposition(1.0);
                // Restored before the Add, so the gamma sweep below starts from the saved value
                // and the saved inner scale.
                ShellLocalStiffness.DrillingPenaltyGammaOverG = savedGamma;
                ShellLocalStiffness.IncompatibleModeScale = savedInnerScale;
                Add(list, "W8y", "Mid Uz decomp drill 0.28 vs 1.0", "ok", 1, 1,
                    "TEST4_UZ_MIDDECOMP @0.28 " + uzAt028 + " ||@1.0 " + uzAt100, 1e-12);

                // Holds gamma at a scale of 0.88 and sweeps it over six values, including 0. Gamma
                // is restored once the loop ends.
                double gammaBefore = ShellLocalStiffness.DrillingPenaltyGammaOverG;
                ShellLocalStiffness.IncompatibleModeScale = 0.88;
                double[] gammas = { 0.0, 0.1, 0.25, 0.5, 1.0, 2.0 };
                var gammaSweep = new StringBuilder();
                int gammaFirstSign = 0;
                bool gammaFlipped = false;
                foreach (double gamma in gammas)
                {
                    ShellLocalStiffness.DrillingPenaltyGammaOverG = gamma;
                    var mid = RunBeamOnWallAt(6, 0.5, false);
                    int sign = Math.Sign(mid.UxHit);
                    if (gammaFirstSign == 0 && sign != 0) gammaFirstSign = sign;
                    if (gammaFirstSign != 0 && sign != 0 && sign != gammaFirstSign) gammaFlipped = true;
                    if (gammaSweep.Length > 0) gammaSweep.Append("; ");
                    gammaSweep.AppendFormat(CultureInfo.InvariantCulture, "g{0:F1}=>{1:F5}", gamma, mid.UxHit);
                }
                ShellLocalStiffness.DrillingPenaltyGammaOverG = gammaBefore;
                // Always passes. A flip shows only as the FLIP or noFlip word at the end of the
                // note.
                Add(list, "W8x", "Mid Ux @ITW0.88 drilling-gamma sweep", "logged", 1, 1,
                    "TEST4_UX_DRILL_SWEEP " + gammaSweep.ToString() + (gammaFlipped ? " FLIP" : " noFlip"), 1e-12);
            }
            finally
            {
                // Restores the scale that was in effect when the method began, whatever the sweeps
                // left behind.
                ShellLocalStiffness.IncompatibleModeScale = savedScale;
            }
        }
    }
}
