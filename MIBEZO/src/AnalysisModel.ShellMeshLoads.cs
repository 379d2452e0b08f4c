/*
 * Turns loads on the quad shell mesh into equivalent forces at global joints, per load pattern:
 * wall self-weight, shell surface loads and shell thermal membrane loads. Each of the three
 * appliers follows the same path. It finds the largest global joint id reachable from the mesh,
 * grows the joint-load scratch arrays to fit, then walks every mesh element and skips
 * foundation-modelled and membrane-slab shells and degenerate or unmapped quads. It then maps each
 * corner to a global joint, trying InGlobal first and falling back to JointMesh_G. Results are
 * added into the shared JointPowerX/Y/Z (and sometimes JointPowerZs) arrays and mirrored into the
 * P-Delta scratch, so repeated calls accumulate rather than overwrite.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using MIBEZO;
using MIBEZO.Analysis;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    internal partial class AnalysisModel
    {
        /// <summary>
        /// Adds each eligible shell element's self-weight as a downward Z force, split equally over
        /// its four corner joints, for every load pattern with a nonzero self-weight factor. Forces
        /// go only into JointPowerZ and the P-Delta scratch, not into JointPowerZs.
        /// </summary>
        private void ApplyWallMeshSelfWeightToJointPower()
        {
            // With no shell elements or no mesh joints there is nothing to distribute, and the
            // scratch capacity is left untouched.
            if (ShellMesh.Number < 1 || JointMesh.Number < 1)
            {
                return;
            }
            // These totals feed only the closing diagnostic log line; they do not affect the
            // applied forces.
            int elemCount = 0;
            int appliedPatternAdds = 0;
            double totalFzWall = 0.0;
            double totalArea = 0.0;
            double forceSwOverride = 0.0;
            // A diagnostic environment variable can supply a substitute self-weight factor, read
            // only when IsShellForceDiagEnvAllowed permits it; any exception while reading is
            // swallowed and leaves the override at zero.
            try
            {
                if (IsShellForceDiagEnvAllowed())
                {
                    string wallF = Environment.GetEnvironmentVariable("AMS_FORCE_WALL_SELFWEIGHT");
                    if (!string.IsNullOrWhiteSpace(wallF))
                    {
                        // If parsing fails, TryParse sets the value to 0, which means "no
                        // override".
                        double.TryParse(wallF, NumberStyles.Float, CultureInfo.InvariantCulture, out forceSwOverride);
                    }
                }
            }
            catch
            {
            }
            // First pass over patterns only counts how many would carry self-weight, so the method
            // can quit before any allocation when none do.
            int wallSwPatternCount = 0;
            for (int wptCi = 1; wptCi <= Loads.Number; wptCi++)
            {
                double swC = LoadsStoreAccess.EnsureLoadPattern(wptCi).SelfWeight;
                // The override replaces a pattern's factor only when that pattern's own factor is
                // effectively zero; a real nonzero factor is never overridden.
                if (Math.Abs(swC) < 1e-15 && Math.Abs(forceSwOverride) >= 1e-15)
                {
                    swC = forceSwOverride;
                }
                if (Math.Abs(swC) >= 1e-15)
                {
                    wallSwPatternCount++;
                }
                // Only the first eight patterns are logged, to keep the diagnostic output bounded.
                if (wptCi <= 8)
                {
                    DiagLog(string.Format(CultureInfo.InvariantCulture, "WallSW LoadPat[{0}] SelfWeight={1:G6} Exists={2} forceSw={3:G6}", new object[]
                    {
                        wptCi,
                        LoadsStoreAccess.EnsureLoadPattern(wptCi).SelfWeight,
                        LoadsStoreAccess.EnsureLoadPattern(wptCi).Exists,
                        forceSwOverride
                    }));
                }
            }
            // Returning here also skips EnsureJointLoadScratchCapacity, so the scratch arrays are
            // not grown when no pattern has self-weight.
            if (wallSwPatternCount == 0)
            {
                DiagLog(string.Format(CultureInfo.InvariantCulture, "WallSW skipped: no SelfWeight!=0 (Loads.Number={0})", Loads.Number));
                return;
            }
            // Start from JointNumber and raise it to the largest global id any mesh joint maps to,
            // so mesh-only joints numbered above JointNumber still have a row.
            int jSizeW = JointNumber;
            for (int jm = 1; jm <= JointMesh.Number; jm++)
            {
                int gj = 0;
                // Mapping rule used throughout the file: InGlobal wins when it gives a positive
                // id, otherwise JointMesh_G is tried; a result of 0 or less means unmapped.
                if (JointMesh.InGlobal != null && jm < JointMesh.InGlobal.Length)
                {
                    gj = JointMesh.InGlobal[jm];
                }
                if (gj <= 0 && JointMesh_G != null && jm < JointMesh_G.Length)
                {
                    gj = JointMesh_G[jm];
                }
                if (gj > jSizeW)
                {
                    jSizeW = gj;
                }
            }
            // Capacity is the larger of the scanned maximum and JointNumber plus a 64-row margin,
            // with one column per load pattern.
            EnsureJointLoadScratchCapacity(Math.Max(jSizeW, JointNumber) + 64, Loads.Number);
            for (int si = 1; si <= ShellMesh.Number; si++)
            {
                // A non-positive InShell entry means the mesh element has no source shell to take
                // properties from.
                int ish = ShellMesh.InShell[si];
                if (ish <= 0)
                {
                    continue;
                }
                // Foundation-modelled shells and membrane slab shells are excluded here, as they
                // are in the other two appliers.
                if (DROWcls.ShellIsFoundationModeling(ish))
                {
                    continue;
                }
                if (SlabLoadTransferEngine.IsMembraneSlabShell(ish))
                {
                    continue;
                }
                double tShell;
                double wPerV;
                double secWMod;
                // Elements whose section or material gives no positive thickness or unit weight
                // contribute nothing and are skipped.
                if (!TryGetShellMeshSelfWeightProps(ish, out tShell, out wPerV, out secWMod))
                {
                    continue;
                }
                if (!(tShell > 0.0) || !(wPerV > 0.0))
                {
                    continue;
                }
                double shellModW = 0.0;
                // Element-level weight modifier from the shell object; it stays 0 when the shell
                // or its modifiers are missing.
                if (ShellStoreAccess.TryGetShell(ish, out StructuralShellElement swEl) && swEl?.Modifiers != null)
                {
                    shellModW = swEl.Modifiers.Weight;
                }
                // A zero modifier is read as "unset" and replaced by 1, so alpha is the product of
                // whichever modifiers are set; for example element modifier 0 and section modifier
                // 0.8 give alpha = 1 × 0.8 = 0.8.
                double wModSc = Math.Abs(shellModW) < 1e-15 ? 1.0 : shellModW;
                double wSecSc = Math.Abs(secWMod) < 1e-15 ? 1.0 : secWMod;
                double alpha = wModSc * wSecSc;
                // Corner indices are mesh-local joint numbers in columns 1 to 4; any that are
                // below 1 or above JointMesh.Number make the element unusable.
                int ja = ShellMesh.JointNo[si, 1];
                int jb = ShellMesh.JointNo[si, 2];
                int jc = ShellMesh.JointNo[si, 3];
                int jd = ShellMesh.JointNo[si, 4];
                if (ja < 1 || jb < 1 || jc < 1 || jd < 1)
                {
                    continue;
                }
                if (ja > JointMesh.Number || jb > JointMesh.Number || jc > JointMesh.Number || jd > JointMesh.Number)
                {
                    continue;
                }
                double x1 = JointMesh.XReal[ja];
                double y1 = JointMesh.YReal[ja];
                double z1 = JointMesh.ZReal[ja];
                double x2 = JointMesh.XReal[jb];
                double y2 = JointMesh.YReal[jb];
                double z2 = JointMesh.ZReal[jb];
                double x3 = JointMesh.XReal[jc];
                double y3 = JointMesh.YReal[jc];
                double z3 = JointMesh.ZReal[jc];
                double x4 = JointMesh.XReal[jd];
                double y4 = JointMesh.YReal[jd];
                double z4 = JointMesh.ZReal[jd];
                // Area of the 3D quad, taken as the sum of two triangles split along the 1–3
                // diagonal; slivers at or below 1e-15 are dropped.
                double area = WallMeshQuadArea3D(x1, y1, z1, x2, y2, z2, x3, y3, z3, x4, y4, z4);
                if (!(area > 1e-15))
                {
                    continue;
                }
                // All four corners must map to a positive global joint; if any one fails, the
                // whole element is skipped so its load is never partly applied.
                int[] gIds = new int[] { ja, jb, jc, jd };
                int[] ids = new int[4];
                bool mapOk = true;
                for (int k = 0; k < 4; k++)
                {
                    int jm = gIds[k];
                    int g = 0;
                    if (JointMesh.InGlobal != null && jm < JointMesh.InGlobal.Length)
                    {
                        g = JointMesh.InGlobal[jm];
                    }
                    if (g <= 0 && JointMesh_G != null && jm < JointMesh_G.Length)
                    {
                        g = JointMesh_G[jm];
                    }
                    if (g <= 0)
                    {
                        mapOk = false;
                        break;
                    }
                    ids[k] = g;
                }
                if (!mapOk)
                {
                    continue;
                }
                // Counted only after mapping succeeds, so the logged element count and area match
                // what was actually loaded.
                elemCount++;
                totalArea += area;
                for (int ci = 1; ci <= Loads.Number; ci++)
                {
                    // The same override rule as the counting pass, so the two passes agree on
                    // which patterns get load.
                    double sw = LoadsStoreAccess.EnsureLoadPattern(ci).SelfWeight;
                    if (Math.Abs(sw) < 1e-15 && Math.Abs(forceSwOverride) >= 1e-15)
                    {
                        sw = forceSwOverride;
                    }
                    if (Math.Abs(sw) < 1e-15)
                    {
                        continue;
                    }
                    // Pressure-like weight per unit area; e.g. sw = 1, alpha = 1, wPerV = 25, t =
                    // 0.2 and TcProbeRatio = 1 give fz = 5, so on an area of 4 fzTot = −20 and
                    // each corner gets −5.
                    double fz = sw * alpha * wPerV * tShell * TcProbeRatio;
                    double fzTot = -fz * area;
                    double perJoint = fzTot * 0.25;
                    for (int q = 0; q < 4; q++)
                    {
                        // Pattern ci runs from 1 upward but the force arrays are zero-based, hence
                        // column ci − 1.
                        ref double reference3 = ref JointPowerZ[ids[q], ci - 1];
                        reference3 += perJoint;
                        totalFzWall += perJoint;
                        // The same force is mirrored into the P-Delta scratch with zero X and Y
                        // components.
                        AccumulatePDeltaScratchJointForce(ids[q], ci - 1, 0.0, 0.0, perJoint);
                    }
                    appliedPatternAdds++;
                }
            }
            // Summary of what was applied; sumFz is the signed total over all corners, so it
            // should be about −sw·alpha·wPerV·t·ratio·area summed over elements.
            DiagLog(string.Format(CultureInfo.InvariantCulture, "WallSW applied elems={0} swPatterns={1} elemPatternAdds={2} sumArea={3:G6} sumFz={4:G6}", new object[]
            {
                elemCount,
                wallSwPatternCount,
                appliedPatternAdds,
                totalArea,
                totalFzWall
            }));
        }

        /// <summary>
        /// Looks up thickness, unit weight per volume and section weight modifier for a shell, by
        /// shell type: 2 reads a wall section, 1 a slab and 4 a footing. Outputs start at zero. A
        /// false return may still leave thickness or the modifier filled in, and true requires both
        /// thickness and wPerV to be positive.
        /// </summary>
        private static bool TryGetShellMeshSelfWeightProps(int shellIndex, out double thickness, out double wPerV, out double modSectionWeight)
        {
            thickness = 0.0;
            wPerV = 0.0;
            modSectionWeight = 0.0;
            int st = StructuralModelAnalysisBridge.GetShellType(shellIndex);
            int sec = StructuralModelAnalysisBridge.GetShellSection(shellIndex);
            // A non-positive section index means there is no section to read, so the lookup fails
            // immediately.
            if (!(sec > 0))
            {
                return false;
            }
            int matIdx = 0;
            if (st == 2 && WallStoreAccess.TryGetWall(sec, out StructuralWall wp) && wp != null)
            {
                thickness = wp.Thickness;
                matIdx = wp.MaterialIndex;
                if (wp.Modifiers != null)
                {
                    modSectionWeight = wp.Modifiers.Weight;
                }
            }
            else if (st == 1 && SlabStoreAccess.TryGetSlab(sec, out StructuralSlab sp) && sp != null)
            {
                // Slab sections with MType 3 are rejected, so such slabs get no mesh self-weight
                // from this path.
                if (sp.MType == 3)
                {
                    return false;
                }
                thickness = sp.Thickness;
                matIdx = sp.MaterialIndex;
                if (sp.Modifiers != null)
                {
                    modSectionWeight = sp.Modifiers.Weight;
                }
            }
            else if (st == 4 && FootingStoreAccess.TryGetFooting(sec, out StructuralFooting fp) && fp != null)
            {
                // Footing thickness comes from EffectiveFootingThickness for this shell rather
                // than from the footing record.
                thickness = StructuralModelAnalysisBridge.EffectiveFootingThickness(shellIndex);
                matIdx = fp.MaterialIndex;
                if (fp.Modifiers != null)
                {
                    modSectionWeight = fp.Modifiers.Weight;
                }
            }
            else
            {
                return false;
            }
            // A missing or non-positive material index leaves wPerV at zero, which makes the final
            // check fail.
            if (matIdx > 0 && MaterialStoreAccess.TryGetMaterial(matIdx, out StructuralMaterial wm) && wm != null)
            {
                wPerV = wm.WperV;
            }
            return thickness > 0.0 && wPerV > 0.0;
        }

        /// <summary>
        /// Splits the quad into triangles (1,2,3) and (1,3,4); for a non-planar quad the result
        /// depends on that diagonal choice. A unit square in the XY plane gives 0.5 + 0.5 = 1.
        /// </summary>
        private static double WallMeshQuadArea3D(double x1, double y1, double z1, double x2, double y2, double z2, double x3, double y3, double z3, double x4, double y4, double z4)
        {
            return WallMeshTriArea3D(x1, y1, z1, x2, y2, z2, x3, y3, z3) + WallMeshTriArea3D(x1, y1, z1, x3, y3, z3, x4, y4, z4);
        }

        /// <summary>
        /// Half the length of the cross product of edges 1→2 and 1→3; e.g. (0,0,0), (2,0,0),
        /// (0,3,0) gives cross (0,0,6) and area 3. Collinear points give 0.
        /// </summary>
        private static double WallMeshTriArea3D(double x1, double y1, double z1, double x2, double y2, double z2, double x3, double y3, double z3)
        {
            double ax = x2 - x1;
            double ay = y2 - y1;
            double az = z2 - z1;
            double bx = x3 - x1;
            double by = y3 - y1;
            double bz = z3 - z1;
            double cx = ay * bz - az * by;
            double cy = az * bx - ax * bz;
            double cz = ax * by - ay * bx;
            return 0.5 * Math.Sqrt(cx * cx + cy * cy + cz * cz);
        }

        /// <summary>
        /// Converts each shell's surface loads into corner forces. It takes the load value at the
        /// four corners and averages it, turns that into a uniform intensity, multiplies by the
        /// quad area and gives a quarter to each corner. The direction code then picks which force
        /// array receives it.
        /// </summary>
        private void ApplyShellSurfaceLoadsToJointPower()
        {
            if (ShellMesh.Number < 1 || JointMesh.Number < 1)
            {
                return;
            }
            // Same largest-global-id scan and capacity step as the self-weight applier, done even
            // if no shell ends up carrying a load.
            int jMaxApp = JointNumber;
            for (int jk = 1; jk <= JointMesh.Number; jk++)
            {
                int gj = 0;
                if (JointMesh.InGlobal != null && jk < JointMesh.InGlobal.Length)
                {
                    gj = JointMesh.InGlobal[jk];
                }
                if (gj <= 0 && JointMesh_G != null && jk < JointMesh_G.Length)
                {
                    gj = JointMesh_G[jk];
                }
                if (gj > jMaxApp)
                {
                    jMaxApp = gj;
                }
            }
            EnsureJointLoadScratchCapacity(Math.Max(jMaxApp, JointNumber) + 64, Loads.Number);
            for (int si = 1; si <= ShellMesh.Number; si++)
            {
                int ish = ShellMesh.InShell[si];
                if (ish <= 0)
                {
                    continue;
                }
                if (DROWcls.ShellIsFoundationModeling(ish))
                {
                    continue;
                }
                if (SlabLoadTransferEngine.IsMembraneSlabShell(ish))
                {
                    continue;
                }
                // Shells with no load list, or an empty one, add nothing and are skipped before
                // any geometry work.
                if (!ShellStoreAccess.TryGetShell(ish, out StructuralShellElement sEl) || sEl?.Loads == null || sEl.Loads.Count == 0)
                {
                    continue;
                }
                int ja = ShellMesh.JointNo[si, 1];
                int jb = ShellMesh.JointNo[si, 2];
                int jc = ShellMesh.JointNo[si, 3];
                int jd = ShellMesh.JointNo[si, 4];
                if (ja < 1 || jb < 1 || jc < 1 || jd < 1)
                {
                    continue;
                }
                if (ja > JointMesh.Number || jb > JointMesh.Number || jc > JointMesh.Number || jd > JointMesh.Number)
                {
                    continue;
                }
                double x1 = JointMesh.XReal[ja];
                double y1 = JointMesh.YReal[ja];
                double z1 = JointMesh.ZReal[ja];
                double x2 = JointMesh.XReal[jb];
                double y2 = JointMesh.YReal[jb];
                double z2 = JointMesh.ZReal[jb];
                double x3 = JointMesh.XReal[jc];
                double y3 = JointMesh.YReal[jc];
                double z3 = JointMesh.ZReal[jc];
                double x4 = JointMesh.XReal[jd];
                double y4 = JointMesh.YReal[jd];
                double z4 = JointMesh.ZReal[jd];
                double area = WallMeshQuadArea3D(x1, y1, z1, x2, y2, z2, x3, y3, z3, x4, y4, z4);
                if (!(area > 1e-15))
                {
                    continue;
                }
                int[] gIds = new int[] { ja, jb, jc, jd };
                // Corner coordinates are kept so each load can be evaluated at every corner,
                // allowing loads that vary over position.
                double[] qx = new double[] { x1, x2, x3, x4 };
                double[] qy = new double[] { y1, y2, y3, y4 };
                double[] qz = new double[] { z1, z2, z3, z4 };
                int[] ids = new int[4];
                bool mapOk = true;
                for (int k = 0; k < 4; k++)
                {
                    int jm = gIds[k];
                    int g = 0;
                    if (JointMesh.InGlobal != null && jm < JointMesh.InGlobal.Length)
                    {
                        g = JointMesh.InGlobal[jm];
                    }
                    if (g <= 0 && JointMesh_G != null && jm < JointMesh_G.Length)
                    {
                        g = JointMesh_G[jm];
                    }
                    if (g <= 0)
                    {
                        mapOk = false;
                        break;
                    }
                    ids[k] = g;
                }
                if (!mapOk)
                {
                    continue;
                }
                for (int li = 0; li < sEl.Loads.Count; li++)
                {
                    StructuralShellLoad sl = sEl.Loads[li];
                    // Null entries and loads with LoadType −1 are ignored.
                    if (sl == null || sl.LoadType == -1)
                    {
                        continue;
                    }
                    double sum = 0.0;
                    // The corner average stands in for the element's mean intensity; e.g. corner
                    // values 2, 2, 4, 4 give sum 12 and an average of 3.
                    for (int k = 0; k < 4; k++)
                    {
                        sum += SlabLoadTransferEngine.EvaluateShellLoadRaw(sl, qx[k], qy[k], qz[k]);
                    }
                    // ShellUniformIntensity converts the averaged raw value into the intensity
                    // used for the force; an effectively zero result skips the load.
                    double iSh = SlabLoadTransferEngine.ShellUniformIntensity(sum * 0.25);
                    if (Math.Abs(iSh) < 1e-15)
                    {
                        continue;
                    }
                    // Example: intensity 3 on area 2 gives a total of 6, so each of the four
                    // corners gets 1.5.
                    double qTot = iSh * area;
                    double perJoint = qTot * 0.25;
                    // PatternIndex is used directly as the zero-based column, unlike the
                    // self-weight path, which uses ci − 1; negative indices are skipped.
                    int p = sl.PatternIndex;
                    if (p < 0)
                    {
                        continue;
                    }
                    int dirShell = sl.Direction;
                    // Direction codes 1, 2 and 5 are applied as downward Z, with the sign flipped
                    // so a positive intensity pushes in −Z; they go into both JointPowerZ and
                    // JointPowerZs.
                    if (dirShell == 1 || dirShell == 2 || dirShell == 5)
                    {
                        double fzApp = -perJoint;
                        for (int k = 0; k < 4; k++)
                        {
                            ref double reference = ref JointPowerZ[ids[k], p];
                            reference += fzApp;
                            ref double reference2 = ref JointPowerZs[ids[k], p];
                            reference2 += fzApp;
                            AccumulatePDeltaScratchJointForce(ids[k], p, 0.0, 0.0, fzApp);
                        }
                    }
                    else if (dirShell == 3 || dirShell == 0)
                    {
                        // Codes 3 and 0 add the force to X with its sign kept; code 4 does the
                        // same for Y. Any other code is silently ignored.
                        for (int k = 0; k < 4; k++)
                        {
                            ref double reference3 = ref JointPowerX[ids[k], p];
                            reference3 += perJoint;
                            AccumulatePDeltaScratchJointForce(ids[k], p, perJoint, 0.0, 0.0);
                        }
                    }
                    else if (dirShell == 4)
                    {
                        for (int k = 0; k < 4; k++)
                        {
                            ref double reference4 = ref JointPowerY[ids[k], p];
                            reference4 += perJoint;
                            AccumulatePDeltaScratchJointForce(ids[k], p, 0.0, perJoint, 0.0);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds equivalent nodal membrane forces for shell temperature changes. Each quad is
        /// projected into its local plane, the thermal stress resultant is integrated against
        /// shape-function gradients with 2×2 Gauss quadrature, and the in-plane nodal forces are
        /// rotated back to global X/Y/Z. The results are added into all four force arrays and the
        /// P-Delta scratch.
        /// </summary>
        private void ApplyShellTemperatureLoadsToJointPower()
        {
            if (ShellMesh.Number < 1 || JointMesh.Number < 1)
            {
                return;
            }
            int jTmax = JointNumber;
            for (int jz = 1; jz <= JointMesh.Number; jz++)
            {
                int gj = 0;
                if (JointMesh.InGlobal != null && jz < JointMesh.InGlobal.Length)
                {
                    gj = JointMesh.InGlobal[jz];
                }
                if (gj <= 0 && JointMesh_G != null && jz < JointMesh_G.Length)
                {
                    gj = JointMesh_G[jz];
                }
                if (gj > jTmax)
                {
                    jTmax = gj;
                }
            }
            EnsureJointLoadScratchCapacity(Math.Max(jTmax, JointNumber) + 64, Loads.Number);
            // The four 2×2 Gauss–Legendre points at ±1/√3. Pairing gp[k] with eta[k] gives (+,+),
            // (+,−), (−,−), (−,+); all weights are 1, so no weight factor appears below.
            double[] gp = new double[] { 0.5773502691896257, 0.5773502691896257, -0.5773502691896257, -0.5773502691896257 };
            double[] eta = new double[] { 0.5773502691896257, -0.5773502691896257, -0.5773502691896257, 0.5773502691896257 };
            for (int si = 1; si <= ShellMesh.Number; si++)
            {
                int ish = ShellMesh.InShell[si];
                if (ish <= 0)
                {
                    continue;
                }
                if (DROWcls.ShellIsFoundationModeling(ish))
                {
                    continue;
                }
                if (SlabLoadTransferEngine.IsMembraneSlabShell(ish))
                {
                    continue;
                }
                // Only shells that carry at least one temperature load are processed.
                if (!ShellStoreAccess.TryGetShell(ish, out StructuralShellElement thEl) || thEl?.TemperatureLoads == null || thEl.TemperatureLoads.Count == 0)
                {
                    continue;
                }
                double eTh;
                double nuTh;
                double tTh;
                double aTh;
                // Needs E, ν, thickness and expansion coefficient from the section's material;
                // shells where these are unusable are skipped.
                if (!TryGetShellThermalMembraneProps(ish, out eTh, out nuTh, out tTh, out aTh))
                {
                    continue;
                }
                int ja = ShellMesh.JointNo[si, 1];
                int jb = ShellMesh.JointNo[si, 2];
                int jc = ShellMesh.JointNo[si, 3];
                int jd = ShellMesh.JointNo[si, 4];
                if (ja < 1 || jb < 1 || jc < 1 || jd < 1)
                {
                    continue;
                }
                if (ja > JointMesh.Number || jb > JointMesh.Number || jc > JointMesh.Number || jd > JointMesh.Number)
                {
                    continue;
                }
                double x1 = JointMesh.XReal[ja];
                double y1 = JointMesh.YReal[ja];
                double z1 = JointMesh.ZReal[ja];
                double x2 = JointMesh.XReal[jb];
                double y2 = JointMesh.YReal[jb];
                double z2 = JointMesh.ZReal[jb];
                double x3 = JointMesh.XReal[jc];
                double y3 = JointMesh.YReal[jc];
                double z3 = JointMesh.ZReal[jc];
                double x4 = JointMesh.XReal[jd];
                double y4 = JointMesh.YReal[jd];
                double z4 = JointMesh.ZReal[jd];
                double[] ex;
                double[] ey;
                double[] ezl;
                bool yHr;
                // Local axes are built from corners 1, 2 and 4; if the helper cannot form them,
                // for example for collinear points, the element is skipped.
                if (!ShellCsiLocalAxes.TryBuild(x1, y1, z1, x2, y2, z2, x4, y4, z4, out ex, out ey, out ezl, out yHr))
                {
                    continue;
                }
                double[] ax = new double[4];
                double[] ay = new double[4];
                double[] qx = new double[] { x1, x2, x3, x4 };
                double[] qy = new double[] { y1, y2, y3, y4 };
                double[] qz = new double[] { z1, z2, z3, z4 };
                // In-plane local coordinates of each corner measured from corner 1, so corner 1 is
                // always at (0,0).
                for (int k = 0; k < 4; k++)
                {
                    double dx = qx[k] - x1;
                    double dy = qy[k] - y1;
                    double dz = qz[k] - z1;
                    ax[k] = dx * ex[0] + dy * ex[1] + dz * ex[2];
                    ay[k] = dx * ey[0] + dy * ey[1] + dz * ey[2];
                }
                int[] gIds = new int[] { ja, jb, jc, jd };
                int[] ids = new int[4];
                bool mapOk = true;
                for (int k = 0; k < 4; k++)
                {
                    int jm = gIds[k];
                    int g = 0;
                    if (JointMesh.InGlobal != null && jm < JointMesh.InGlobal.Length)
                    {
                        g = JointMesh.InGlobal[jm];
                    }
                    if (g <= 0 && JointMesh_G != null && jm < JointMesh_G.Length)
                    {
                        g = JointMesh_G[jm];
                    }
                    if (g <= 0)
                    {
                        mapOk = false;
                        break;
                    }
                    ids[k] = g;
                }
                if (!mapOk)
                {
                    continue;
                }
                // Guards the 1 − ν divisor in the next line.
                if (nuTh >= 0.999999999999)
                {
                    continue;
                }
                // Isotropic membrane thermal resultant per unit temperature, E·t·α/(1 − ν);
                // multiplied by the effective temperature change it gives the in-plane force per
                // unit length.
                double dTh = eTh * tTh * aTh / (1.0 - nuTh);
                for (int li = 0; li < thEl.TemperatureLoads.Count; li++)
                {
                    StructuralShellTemperatureLoad tl = thEl.TemperatureLoads[li];
                    if (tl == null)
                    {
                        continue;
                    }
                    int pat = tl.PatternIndex;
                    if (pat < 0)
                    {
                        continue;
                    }
                    double eff = tl.UniformTemperatureChange;
                    // When joint temperatures are included, the average of the four corner
                    // temperatures for this pattern is added to the uniform change; e.g. uniform
                    // 10 with corners 4, 4, 8, 8 gives 10 + 0.25 × 24 = 16.
                    if (tl.IncludeJointTemperatures != 0)
                    {
                        double avgT = 0.0;
                        for (int k = 0; k < 4; k++)
                        {
                            avgT += StructuralModelAnalysisBridge.GetJointTemperature(ids[k], pat);
                        }
                        eff += 0.25 * avgT;
                    }
                    if (Math.Abs(eff) < 1e-30)
                    {
                        continue;
                    }
                    // Thermal force resultant for this load; a zero effective change was already
                    // skipped above.
                    double emom = dTh * eff;
                    double[] tna = new double[8];
                    // Each pass evaluates one Gauss point; the tna array collects an (x, y) force
                    // pair per node, in node order.
                    for (int k4 = 0; k4 < 4; k4++)
                    {
                        double g1 = gp[k4];
                        double h = eta[k4];
                        // Odd-numbered Ng values are ∂N/∂ξ and even ones ∂N/∂η for nodes at
                        // (+1,+1), (+1,−1), (−1,−1), (−1,+1) in (ξ, η), matching corner order a,
                        // b, c, d.
                        double Ng1 = (1.0 + h) * 0.25;
                        double Ng2 = (1.0 + g1) * 0.25;
                        double Ng3 = (1.0 - h) * 0.25;
                        double Ng4 = -(1.0 + g1) * 0.25;
                        double Ng5 = -(1.0 - h) * 0.25;
                        double Ng6 = -(1.0 - g1) * 0.25;
                        double Ng7 = -(1.0 + h) * 0.25;
                        double Ng8 = (1.0 - g1) * 0.25;
                        // Jacobian entries ∂x/∂ξ, ∂y/∂ξ, ∂x/∂η and ∂y/∂η, interpolated from the
                        // local corner coordinates.
                        double dx1 = Ng1 * ax[0] + Ng3 * ax[1] + Ng5 * ax[2] + Ng7 * ax[3];
                        double dy1 = Ng1 * ay[0] + Ng3 * ay[1] + Ng5 * ay[2] + Ng7 * ay[3];
                        double dx2 = Ng2 * ax[0] + Ng4 * ax[1] + Ng6 * ax[2] + Ng8 * ax[3];
                        double dy2 = Ng2 * ay[0] + Ng4 * ay[1] + Ng6 * ay[2] + Ng8 * ay[3];
                        double jac = dx1 * dy2 - dy1 * dx2;
                        // A near-singular Jacobian at this point drops its contribution instead of
                        // dividing by nearly zero; the other points still count.
                        if (Math.Abs(jac) < 1e-18)
                        {
                            continue;
                        }
                        // Inverse Jacobian, so that j11 and j12 are ∂ξ/∂x and ∂η/∂x, and j21 and
                        // j22 are ∂ξ/∂y and ∂η/∂y.
                        double invj = 1.0 / jac;
                        double j11 = dy2 * invj;
                        double j12 = -dy1 * invj;
                        double j21 = -dx2 * invj;
                        double j22 = dx1 * invj;
                        // Even-numbered dNdx values are ∂N/∂x and odd-numbered ones ∂N/∂y for each
                        // of the four nodes.
                        double dNdx1 = j11 * Ng1 + j12 * Ng2;
                        double dNdx2 = j21 * Ng1 + j22 * Ng2;
                        double dNdx3 = j11 * Ng3 + j12 * Ng4;
                        double dNdx4 = j21 * Ng3 + j22 * Ng4;
                        double dNdx5 = j11 * Ng5 + j12 * Ng6;
                        double dNdx6 = j21 * Ng5 + j22 * Ng6;
                        double dNdx7 = j11 * Ng7 + j12 * Ng8;
                        double dNdx8 = j21 * Ng7 + j22 * Ng8;
                        double absJ = Math.Abs(jac);
                        // Integrand of Bᵀ·σ₀·t dA: each gradient is scaled by the resultant and by
                        // |J|, which turns parent-element area into real area.
                        tna[0] += dNdx1 * emom * absJ;
                        tna[1] += dNdx2 * emom * absJ;
                        tna[2] += dNdx3 * emom * absJ;
                        tna[3] += dNdx4 * emom * absJ;
                        tna[4] += dNdx5 * emom * absJ;
                        tna[5] += dNdx6 * emom * absJ;
                        tna[6] += dNdx7 * emom * absJ;
                        tna[7] += dNdx8 * emom * absJ;
                    }
                    // Rotates each node's local in-plane pair back to global axes through ex and
                    // ey; there is no local out-of-plane component.
                    for (int jj = 0; jj < 4; jj++)
                    {
                        double fc = tna[2 * jj];
                        double fe = tna[2 * jj + 1];
                        double tX = fc * ex[0] + fe * ey[0];
                        double tY = fc * ex[1] + fe * ey[1];
                        double tZ = fc * ex[2] + fe * ey[2];
                        ref double reference = ref JointPowerX[ids[jj], pat];
                        reference += tX;
                        ref double reference2 = ref JointPowerY[ids[jj], pat];
                        reference2 += tY;
                        ref double reference3 = ref JointPowerZ[ids[jj], pat];
                        reference3 += tZ;
                        // Z goes into both JointPowerZ and JointPowerZs, as with downward surface
                        // loads; the same vector is mirrored into the P-Delta scratch.
                        ref double reference4 = ref JointPowerZs[ids[jj], pat];
                        reference4 += tZ;
                        AccumulatePDeltaScratchJointForce(ids[jj], pat, tX, tY, tZ);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the membrane properties needed for thermal loading, using the same shell-type
        /// dispatch and MType 3 slab exclusion as the self-weight lookup. Outputs start at zero;
        /// true requires positive E and thickness and a nonzero expansion coefficient.
        /// </summary>
        private static bool TryGetShellThermalMembraneProps(int shellIndex, out double E, out double nu, out double thickness, out double alpha)
        {
            E = 0.0;
            nu = 0.0;
            thickness = 0.0;
            alpha = 0.0;
            int st = StructuralModelAnalysisBridge.GetShellType(shellIndex);
            int sec = StructuralModelAnalysisBridge.GetShellSection(shellIndex);
            if (!(sec > 0))
            {
                return false;
            }
            int matIdx = 0;
            if (st == 2 && WallStoreAccess.TryGetWall(sec, out StructuralWall wp) && wp != null)
            {
                thickness = wp.Thickness;
                matIdx = wp.MaterialIndex;
            }
            else if (st == 1 && SlabStoreAccess.TryGetSlab(sec, out StructuralSlab sp) && sp != null)
            {
                if (sp.MType == 3)
                {
                    return false;
                }
                thickness = sp.Thickness;
                matIdx = sp.MaterialIndex;
            }
            else if (st == 4 && FootingStoreAccess.TryGetFooting(sec, out StructuralFooting fp) && fp != null)
            {
                thickness = StructuralModelAnalysisBridge.EffectiveFootingThickness(shellIndex);
                matIdx = fp.MaterialIndex;
            }
            else
            {
                return false;
            }
            StructuralMaterial wm = null;
            // A missing material makes the lookup fail, rather than leaving some values at zero as
            // the self-weight lookup does.
            if (!(matIdx > 0 && MaterialStoreAccess.TryGetMaterial(matIdx, out wm)) || wm == null)
            {
                return false;
            }
            // The stored modulus is scaled by 1e6 before use.
            E = wm.Elastisity * 1000000.0;
            nu = wm.PoissonRatio;
            // Poisson's ratio is clamped into [0, 0.49], which keeps 1 − ν at 0.51 or more.
            if (nu < 0.0)
            {
                nu = 0.0;
            }
            if (nu > 0.49)
            {
                nu = 0.49;
            }
            alpha = wm.ThermalExpansion;
            // A negative expansion coefficient is accepted; only one whose magnitude is
            // effectively zero fails.
            return E > 0.0 && thickness > 0.0 && Math.Abs(alpha) > 1e-30;
        }
    }
}
