/*
 * Recovers per-corner in-plane forces, bending moments, transverse shears and strains for each
 * quad shell element from a shell displacement array, then answers display queries against the
 * results. ComputeAll fills the shared Globals arrays: one row per element corner, plus one row
 * per mesh joint holding the mean over all recovered corners that meet there. Each element goes
 * through TryRecoverElement, which gathers section data (TryGetWallProps), stiffness modifiers and
 * the thermal strain of the selected load pattern or combination, rotates displacements into local
 * axes and hands everything to ShellForceKernel.RecoverQuadNodal. The copy, interpolation, value
 * and range readers all depend on HasResults, which accepts stored results only while the mesh key
 * stamped by ComputeAll still matches the current element and joint counts.
 */
using System;
using System.Linq;
using MIBEZO.Core;
using MIBEZO.Core.Model;

namespace MIBEZO.Analysis
{
        /// <summary>
        /// Quad-shell stress / strain recovery + interpolation.
        /// Backed by Globals.ShellForceJoint / ShellForceElem.
        /// </summary>
        public static class ShellForceRecovery
        {
            /// <summary>Column indices into Globals.ShellForceJoint[j, *] and ShellForceElem[i, c, *].</summary>
            public const int F11 = 0;
            public const int F22 = 1;
            public const int F12 = 2;
            public const int M11 = 3;
            public const int M22 = 4;
            public const int M12 = 5;
            public const int V13 = 6;
            public const int V23 = 7;
            /// <summary>
            /// Width of the last dimension of every force and strain array; the copy methods use
            /// the literal 8, which must stay equal to this.
            /// </summary>
            public const int BaseCount = 8;

            /// <summary>Derived components per corner (stresses / displayed fields).</summary>
            public const int CompF11 = 0;
            public const int CompF22 = 1;
            public const int CompF12 = 2;
            public const int CompFMax = 3;
            public const int CompFMin = 4;
            public const int CompFVM = 5;
            public const int CompV13 = 6;
            public const int CompV23 = 7;
            public const int CompVMax = 8;
            public const int CompM11 = 9;
            public const int CompM22 = 10;
            public const int CompM12 = 11;
            public const int CompMMax = 12;
            public const int CompMMin = 13;
            /// <summary>
            /// One past the last derived index (CompMMin = 13); derived components are not stored
            /// but computed on demand through Component.
            /// </summary>
            public const int CompCount = 14;

            /// <summary>
            /// Names, component selection and labels are delegated to ShellForceKernel so that
            /// display code and recovery code share one table.
            /// </summary>
            public static string[] ComponentNames => ShellForceKernel.ComponentNames;

            /// <summary>True for bending moments (section moment per unit width), false for in-plane force.</summary>
            public static bool IsMomentComponent(int comp) => ShellForceKernel.IsMomentComponent(comp);

            /// <summary>Engineering unit label for legend / grid (force vs moment line).</summary>
            public static string UnitLabel(int comp) => IsMomentComponent(comp)
                ? "kN·m/m"
                : "kN/m";

            /// <summary>
            /// Maps an 8-value base row b (force or strain layout) to the requested derived
            /// component through the kernel.
            /// </summary>
            public static double Component(double[] b, int comp) => ShellForceKernel.Component(b, comp);

            /// <summary>
            /// The overloads taking kind pass both the kind and the component to the kernel,
            /// whereas the one-argument UnitLabel above decides only between the force-line and
            /// moment-line labels.
            /// </summary>
            public static string ComponentName(int kind, int comp) => ShellForceKernel.ComponentName(kind, comp);

            public static string UnitLabel(int kind, int comp) => ShellForceKernel.UnitLabel(kind, comp);

            /// <summary>Tries to get thickness and material moduli for a mesh element that maps to a model wall.</summary>
            public static bool TryElementSection(int elem, out double e, out double nu, out double t)
            {
                // Outputs are zeroed first, so callers see zeros on every early false return.
                t = e = nu = 0.0;
                // Mesh element numbers are 1-based; InShell maps an element to its owning model
                // shell, and a value of 0 or less means it has no owner.
                if (elem <= 0 || elem > ShellMesh.Number) return false;
                int shellIndex = ShellMesh.InShell[elem];
                if (shellIndex <= 0) return false;
                // The plate and thin-plate flags are discarded; only the moduli and thickness are
                // returned.
                return TryGetWallProps(shellIndex, out e, out nu, out t, out _, out _);
            }

            /// <summary>Copies the 8 base force components for corner c (1..4) or the averaged joint value.</summary>
            public static bool TryCopyCornerBase(int elem, int corner, bool averaged, double[] b)
            {
                // Stale results from a different mesh are rejected by HasResults, and the buffer
                // must hold all 8 base values.
                if (!HasResults || b == null || b.Length < 8) return false;
                if (elem <= 0 || elem > ShellMesh.Number) return false;
                if (averaged)
                {
                    // Averaged mode reads the joint row shared with neighbouring elements, so the
                    // value is the mean of every recovered corner meeting at that joint.
                    int j = ShellMesh.JointNo[elem, corner];
                    // Row 0 of the joint array is never filled, so joint 0 and joints beyond the
                    // array are refused.
                    if (j <= 0 || j >= Globals.ShellForceJoint.GetLength(0)) return false;
                    for (int q = 0; q < 8; q++) b[q] = Globals.ShellForceJoint[j, q];
                    return true;
                }
                // Per-element rows exist only for elements that ComputeAll recovered; skipped
                // elements keep all-zero rows, which this flag keeps callers from reading.
                if (Globals.ShellForceHasElem == null || elem >= Globals.ShellForceHasElem.Length || !Globals.ShellForceHasElem[elem]) return false;
                if (corner < 1 || corner > 4) return false;
                for (int q = 0; q < 8; q++) b[q] = Globals.ShellForceElem[elem, corner, q];
                return true;
            }

            /// <summary>
            /// Strain counterpart of TryCopyCornerBase, with the same layout; it reuses the force
            /// flag because ComputeAll writes forces and strains in the same pass.
            /// </summary>
            public static bool TryCopyCornerStrain(int elem, int corner, bool averaged, double[] b)
            {
                if (!HasResults || !HasStrainResults || b == null || b.Length < 8) return false;
                if (elem <= 0 || elem > ShellMesh.Number) return false;
                if (averaged)
                {
                    int j = ShellMesh.JointNo[elem, corner];
                    if (j <= 0 || j >= Globals.ShellStrainJoint.GetLength(0)) return false;
                    for (int q = 0; q < 8; q++) b[q] = Globals.ShellStrainJoint[j, q];
                    return true;
                }
                if (Globals.ShellForceHasElem == null || elem >= Globals.ShellForceHasElem.Length || !Globals.ShellForceHasElem[elem]) return false;
                if (corner < 1 || corner > 4) return false;
                for (int q = 0; q < 8; q++) b[q] = Globals.ShellStrainElem[elem, corner, q];
                return true;
            }

            /// <summary>
            /// Copies the averaged force row of a mesh joint given directly by its number instead
            /// of by element corner.
            /// </summary>
            public static bool TryCopyJointBase(int meshJoint, double[] b)
            {
                if (!HasResults || b == null || b.Length < 8) return false;
                if (meshJoint <= 0 || meshJoint >= Globals.ShellForceJoint.GetLength(0)) return false;
                for (int q = 0; q < 8; q++) b[q] = Globals.ShellForceJoint[meshJoint, q];
                return true;
            }

            /// <summary>
            /// Strain counterpart of TryCopyJointBase; it additionally requires HasStrainResults.
            /// </summary>
            public static bool TryCopyJointStrain(int meshJoint, double[] b)
            {
                if (!HasResults || !HasStrainResults || b == null || b.Length < 8) return false;
                if (meshJoint <= 0 || meshJoint >= Globals.ShellStrainJoint.GetLength(0)) return false;
                for (int q = 0; q < 8; q++) b[q] = Globals.ShellStrainJoint[meshJoint, q];
                return true;
            }

            /// <summary>
            /// Recovers corner forces and strains for every shell element from the shell displacements,
            /// then averages them at shared joints. Returns the number of recovered elements.
            /// </summary>
            public static int ComputeAll(double[,] uShell)
            {
                // Every array is reallocated with count + 1 rows for 1-based indexing, and the
                // corner dimension is 5 so corners 1..4 index it directly.
                int nElem = ShellMesh.Number;
                int nJ = JointMesh.Number;
                Globals.ShellForceElem = new double[nElem + 1, 5, BaseCount];
                Globals.ShellForceJoint = new double[nJ + 1, BaseCount];
                Globals.ShellStrainElem = new double[nElem + 1, 5, BaseCount];
                Globals.ShellStrainJoint = new double[nJ + 1, BaseCount];
                Globals.ShellForceHasElem = new bool[nElem + 1];
                // The key is stamped before the early return below, so an empty mesh or a missing
                // displacement array still leaves HasResults true over all-zero arrays.
                Globals.ShellForceMeshKey = MeshKey(nElem, nJ);
                // uShell needs at least six rows (two triples per joint, rotated below) with one
                // column per joint.
                if (nElem <= 0 || uShell == null || uShell.GetLength(0) < 6) return 0;

                // Counts the recovered corners touching each joint; it is the divisor of the
                // averaging pass.
                int[] cornerCount = new int[nJ + 1]; // for averaging at joints
                // Scratch buffers are allocated once and overwritten by TryRecoverElement for each
                // element.
                double[] ex = new double[3], ey = new double[3], ez = new double[3];
                double[] ug = new double[24];
                double[] ul = new double[24];
                double[,] nodal = new double[4, BaseCount];
                double[,] nodalStrain = new double[4, BaseCount];
                int done = 0;
                for (int el = 1; el <= nElem; el++)
                {
                    int[] jn = new int[4];
                    // Elements that fail recovery are skipped entirely, leaving their flag false
                    // and contributing nothing to joint sums or counts.
                    if (!TryRecoverElement(el, uShell, nJ, DisplayThermalStrain, jn, ex, ey, ez, ug, ul, nodal, nodalStrain)) continue;
                    Globals.ShellForceHasElem[el] = true;
                    done++;
                    for (int wi = 0; wi < 4; wi++)
                    {
                        int j = jn[wi];
                        int c = wi + 1;
                        for (int q = 0; q < BaseCount; q++)
                        {
                            Globals.ShellForceElem[el, c, q] = nodal[wi, q];
                            // Joint rows only accumulate here; they become means in the pass
                            // below, once all elements are done.
                            Globals.ShellForceJoint[j, q] += nodal[wi, q];
                            Globals.ShellStrainElem[el, c, q] = nodalStrain[wi, q];
                            Globals.ShellStrainJoint[j, q] += nodalStrain[wi, q];
                        }
                        cornerCount[j]++;
                    }
                }
                // Divides each joint sum by its corner count; e.g. four corners with F11 of 10,
                // 12, 8 and 10 give 40 / 4 = 10.
                for (int j = 1; j <= nJ; j++)
                {
                    // A single corner's sum already equals its value, and joints with no recovered
                    // corner stay zero, so both are left untouched.
                    if (cornerCount[j] <= 1) continue;
                    for (int q = 0; q < BaseCount; q++)
                    {
                        Globals.ShellForceJoint[j, q] /= cornerCount[j];
                        Globals.ShellStrainJoint[j, q] /= cornerCount[j];
                    }
                }

                return done;
            }

            /// <summary>α·ΔT of a shell for the current load selection, or 0 when there is none.</summary>
            private static double DisplayThermalStrain(int shellIndex)
            {
                // Both α and ΔT must be non-negligible; e.g. α = 1e-5 and ΔT = 20 give a thermal
                // strain of 2e-4.
                if (TryGetShellThermalStrainForDisplay(shellIndex, out double alpha, out double deltaT)
                    && Math.Abs(alpha) > 1e-30 && Math.Abs(deltaT) > 1e-30)
                    return alpha * deltaT;
                return 0.0;
            }

            /// <summary>
            /// Isolated recovery for one quad, with an injectable thermal strain provider.
            /// </summary>
            internal static bool TryRecoverElement(
                int el,
                double[,] uShell,
                int nJoint,
                Func<int, double> thermalStrain,
                int[] jn,
                double[] ex,
                double[] ey,
                double[] ez,
                double[] ug,
                double[] ul,
                double[,] nodal,
                double[,] nodalStrain)
            {
                // Returns false without touching the outputs for any element that cannot be
                // recovered; ComputeAll then skips it.
                if (el <= 0 || el > ShellMesh.Number) return false;
                if (uShell == null || uShell.GetLength(0) < 6) return false;
                // Only elements with at least four points are handled, and only corners 1..4 are
                // read.
                if (ShellMesh.PointNumbers[el] < 4) return false;
                int shellIndex = ShellMesh.InShell[el];
                if (shellIndex <= 0) return false;
                int shellType = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellType(shellIndex);
                // Accepts only the shell types 1, 2 and 4, which match the slab, wall and footing
                // lookups in TryGetWallProps.
                if (shellType != 1 && shellType != 2 && shellType != 4) return false;
                if (!TryGetWallProps(shellIndex, out double e, out double nu, out double t, out bool includePlate, out bool kirchhoffThin)) return false;

                bool jointsOk = true;
                for (int w = 0; w < 4; w++)
                {
                    jn[w] = ShellMesh.JointNo[el, w + 1];
                    // uShell is read with column jn - 1, so jn must not exceed its column count;
                    // jn also has to be a valid 1-based joint number.
                    if (jn[w] <= 0 || jn[w] > nJoint || jn[w] > uShell.GetLength(1)) { jointsOk = false; break; }
                }
                if (!jointsOk) return false;

                // Corners 0, 1 and 3 are the two edges leaving corner 0; they fix the local axes
                // and the element half-sizes.
                double x0 = JointMesh.XReal[jn[0]], y0 = JointMesh.YReal[jn[0]], z0 = JointMesh.ZReal[jn[0]];
                double x1 = JointMesh.XReal[jn[1]], y1 = JointMesh.YReal[jn[1]], z1 = JointMesh.ZReal[jn[1]];
                double x3 = JointMesh.XReal[jn[3]], y3 = JointMesh.YReal[jn[3]], z3 = JointMesh.ZReal[jn[3]];
                if (!ShellForceKernel.LocalAxes(x0, y0, z0, x1, y1, z1, x3, y3, z3, ex, ey, ez)) return false;
                // The element is treated as a 2lx by 2ly rectangle measured from corner 0; e.g.
                // corner 3 at 2 m and corner 1 at 1 m from corner 0 give lx = 1 and ly = 0.5.
                double lx = 0.5 * Math.Sqrt((x0 - x3) * (x0 - x3) + (y0 - y3) * (y0 - y3) + (z0 - z3) * (z0 - z3));
                double ly = 0.5 * Math.Sqrt((x0 - x1) * (x0 - x1) + (y0 - y1) * (y0 - y1) + (z0 - z1) * (z0 - z1));
                // Near-zero edges would give a degenerate element, so it is refused.
                if (lx < 1e-9 || ly < 1e-9) return false;

                for (int w = 0; w < 4; w++)
                {
                    int jw = jn[w] - 1;
                    // Non-finite displacement values are replaced by zero so a single bad joint
                    // cannot turn the whole element's results into NaN; ug holds six values per
                    // corner.
                    for (int q = 0; q < 6; q++) { double val = uShell[q, jw]; ug[6 * w + q] = (double.IsNaN(val) || double.IsInfinity(val)) ? 0.0 : val; }
                    // Each corner's two triples are rotated separately: every global vector is
                    // dotted with ex, ey and ez to give its local components.
                    for (int pp = 0; pp < 2; pp++)
                    {
                        int off = 6 * w + 3 * pp;
                        double gx = ug[off], gy = ug[off + 1], gz = ug[off + 2];
                        ul[off + 0] = ex[0] * gx + ex[1] * gy + ex[2] * gz;
                        ul[off + 1] = ey[0] * gx + ey[1] * gy + ey[2] * gz;
                        ul[off + 2] = ez[0] * gx + ez[1] * gy + ez[2] * gz;
                    }
                }

                bool forceLocalOk = false;
                // A second axis builder is used only for its third vector and success flag, which
                // decide the rotation sense used for plate bending.
                ShellCsiLocalAxes.TryBuild(x0, y0, z0, x1, y1, z1, x3, y3, z3, out double[] _, out double[] _, out double[] al, out forceLocalOk);
                int thetaSign = ShellLocalStiffness.PlateThetaSenseForFace(forceLocalOk, al);
                // Fixed sign passed to the kernel.
                double sign = -1.0;

                // Modifiers start at 1.0, which means no scaling.
                double f11 = 1.0, f22 = 1.0, f12 = 1.0;
                double m11 = 1.0, m22 = 1.0, m12 = 1.0;
                double v13 = 1.0, v23 = 1.0;
                try
                {
                    // ckb turns a zero, negative or NaN shell modifier into 1 so it cannot wipe
                    // out a component.
                    f11 = ckb(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellModifiersF11(shellIndex));
                    f22 = ckb(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellModifiersF22(shellIndex));
                    f12 = ckb(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellModifiersF12(shellIndex));
                    m11 = ckb(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellModifiersM11(shellIndex));
                    m22 = ckb(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellModifiersM22(shellIndex));
                    m12 = ckb(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellModifiersM12(shellIndex));
                    v13 = ckb(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellModifiersV13(shellIndex));
                    v23 = ckb(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellModifiersV23(shellIndex));
                    // The section's own modifiers multiply on top of the shell modifiers; e.g. a
                    // shell F11 of 0 (becomes 1) and a footing F11 of 0.35 give 0.35.
                    int secIdxAtt = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellSection(shellIndex);
                    if (secIdxAtt > 0 && shellType == 4
                        && MIBEZO.Core.Model.FootingStoreAccess.TryGetFooting(secIdxAtt, out MIBEZO.Classes.StructuralFooting attExList)
                        && attExList != null)
                    {
                        MIBEZO.Classes.StructuralFootingModifiers fo = attExList.Modifiers;
                        MIBEZO.Classes.StructuralFootingModifiers fd = attExList.Draft != null ? attExList.Draft.Modifiers : null;
                        // ckc takes the committed modifier, falls back to the draft one, and uses
                        // 1 when neither is positive.
                        f11 *= ckc(fo != null ? fo.F11 : 0.0, fd != null ? fd.F11 : 0.0);
                        f22 *= ckc(fo != null ? fo.F22 : 0.0, fd != null ? fd.F22 : 0.0);
                        f12 *= ckc(fo != null ? fo.F12 : 0.0, fd != null ? fd.F12 : 0.0);
                        m11 *= ckc(fo != null ? fo.M11 : 0.0, fd != null ? fd.M11 : 0.0);
                        m22 *= ckc(fo != null ? fo.M22 : 0.0, fd != null ? fd.M22 : 0.0);
                        m12 *= ckc(fo != null ? fo.M12 : 0.0, fd != null ? fd.M12 : 0.0);
                        v13 *= ckc(fo != null ? fo.V13 : 0.0, fd != null ? fd.V13 : 0.0);
                        v23 *= ckc(fo != null ? fo.V23 : 0.0, fd != null ? fd.V23 : 0.0);
                    }
                    else if (secIdxAtt > 0 && shellType == 1
                             && MIBEZO.Core.Model.SlabStoreAccess.TryGetSlab(secIdxAtt, out MIBEZO.Classes.StructuralSlab ss)
                             && ss != null)
                    {
                        MIBEZO.Classes.StructuralSlabModifiers fo = ss.Modifiers;
                        MIBEZO.Classes.StructuralSlabModifiers fd = ss.Draft != null ? ss.Draft.Modifiers : null;
                        f11 *= ckc(fo != null ? fo.F11 : 0.0, fd != null ? fd.F11 : 0.0);
                        f22 *= ckc(fo != null ? fo.F22 : 0.0, fd != null ? fd.F22 : 0.0);
                        f12 *= ckc(fo != null ? fo.F12 : 0.0, fd != null ? fd.F12 : 0.0);
                        m11 *= ckc(fo != null ? fo.M11 : 0.0, fd != null ? fd.M11 : 0.0);
                        m22 *= ckc(fo != null ? fo.M22 : 0.0, fd != null ? fd.M22 : 0.0);
                        m12 *= ckc(fo != null ? fo.M12 : 0.0, fd != null ? fd.M12 : 0.0);
                        v13 *= ckc(fo != null ? fo.V13 : 0.0, fd != null ? fd.V13 : 0.0);
                        v23 *= ckc(fo != null ? fo.V23 : 0.0, fd != null ? fd.V23 : 0.0);
                    }
                    else if (secIdxAtt > 0 && MIBEZO.Core.Model.WallStoreAccess.TryGetWall(secIdxAtt, out MIBEZO.Classes.StructuralWall ww2) && ww2 != null)
                    {
                        MIBEZO.Classes.StructuralWallModifiers fo = ww2.Modifiers;
                        MIBEZO.Classes.StructuralWallModifiers fd = ww2.Draft != null ? ww2.Draft.Modifiers : null;
                        f11 *= ckc(fo != null ? fo.F11 : 0.0, fd != null ? fd.F11 : 0.0);
                        f22 *= ckc(fo != null ? fo.F22 : 0.0, fd != null ? fd.F22 : 0.0);
                        f12 *= ckc(fo != null ? fo.F12 : 0.0, fd != null ? fd.F12 : 0.0);
                        m11 *= ckc(fo != null ? fo.M11 : 0.0, fd != null ? fd.M11 : 0.0);
                        m22 *= ckc(fo != null ? fo.M22 : 0.0, fd != null ? fd.M22 : 0.0);
                        m12 *= ckc(fo != null ? fo.M12 : 0.0, fd != null ? fd.M12 : 0.0);
                        v13 *= ckc(fo != null ? fo.V13 : 0.0, fd != null ? fd.V13 : 0.0);
                        v23 *= ckc(fo != null ? fo.V23 : 0.0, fd != null ? fd.V23 : 0.0);
                    }
                }
                catch { /* leave defaults */ }

                // A null provider means no thermal strain; ComputeAll passes DisplayThermalStrain
                // and tests may inject their own.
                double dT = thermalStrain != null ? thermalStrain(shellIndex) : 0.0;
                // The kernel fills one row per corner of both nodal and nodalStrain.
                ShellForceKernel.RecoverQuadNodal(
                    lx, ly, e, nu, t, includePlate, ul, nodal, thetaSign,
                    kirchhoffThin, sign,
                    f11, f22, f12, m11, m22, m12, v13, v23, dT, nodalStrain);
                return true;
            }

            /// <summary>
            /// Depends only on element and joint counts; e.g. 10 elements and 25 joints give 10 *
            /// 100003 + 25 = 1000055.
            /// </summary>
            private static int MeshKey(int nElem, int nJoint) => nElem * 100003 + nJoint;

            /// <summary>
            /// Effective α and ΔT for the current primary/combination selection.
            /// </summary>
            public static bool TryGetShellThermalStrainForDisplay(int shellIndex, out double alpha, out double deltaT)
            {
                // Outputs are zeroed so every false return reports no α and no ΔT.
                alpha = 0.0;
                deltaT = 0.0;
                if (shellIndex <= 0) return false;
                if (!MIBEZO.Core.Model.ShellStoreAccess.TryGetShell(shellIndex, out MIBEZO.Classes.StructuralShellElement sh)
                    || sh?.TemperatureLoads == null || sh.TemperatureLoads.Count == 0)
                    return false;
                // Without a non-zero expansion coefficient, temperature loads cannot produce
                // strain, so the search stops here.
                if (!TryGetMaterialThermalExpansion(shellIndex, out alpha) || Math.Abs(alpha) < 1e-30)
                    return false;

                // Pattern mode adds up ΔT of every temperature load whose PatternIndex equals the
                // selected pattern.
                if (Myglobals.PatternOrCompinationS == 1)
                {
                    int selected = Myglobals.SelectedLoadPatternS;
                    for (int i = 0; i < sh.TemperatureLoads.Count; i++)
                    {
                        MIBEZO.Classes.StructuralShellTemperatureLoad tl = sh.TemperatureLoads[i];
                        if (tl == null || tl.PatternIndex != selected) continue;
                        deltaT += tl.UniformTemperatureChange;
                    }
                }
                else
                {
                    // The combination selection is zero-based, but EnsureLoadCombination is called
                    // with a 1-based index, hence the + 1.
                    int selectedComboDisplayIndex = Myglobals.SelectedLoadCompinationS + 1;
                    MIBEZO.Classes.StructuralLoadCombination comb =
                        MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCombination(selectedComboDisplayIndex);
                    if (comb == null)
                        return false;
                    int row = comb.NumberRow;
                    // Combination rows are 1-based; rows with no name or a negligible scale factor
                    // add nothing.
                    for (int r = 1; r <= row; r++)
                    {
                        string lcName = comb.LoadName != null ? comb.LoadName[r] : null;
                        if (string.IsNullOrEmpty(lcName)) continue;
                        double scale = comb.ScaleFactor != null ? comb.ScaleFactor[r] : 0.0;
                        if (Math.Abs(scale) < 1e-30) continue;
                        int targetLc = -1;
                        int nLoads = Loads.Number;
                        // Resolves the row's load-case name to the first case with that name, then
                        // makes the index 0-based to compare with PatternIndex.
                        for (int i = 1; i <= nLoads; i++)
                        {
                            if (MIBEZO.Core.Model.LoadsStoreAccess.EnsureLoadCase(i).Name != lcName) continue;
                            targetLc = i - 1;
                            break;
                        }
                        if (targetLc < 0) continue;
                        for (int i = 0; i < sh.TemperatureLoads.Count; i++)
                        {
                            MIBEZO.Classes.StructuralShellTemperatureLoad tl = sh.TemperatureLoads[i];
                            if (tl == null || tl.PatternIndex != targetLc) continue;
                            // ΔT values are scaled per row; e.g. one row with scale 1.5 over a
                            // load of ΔT 20 adds 30.
                            deltaT += tl.UniformTemperatureChange * scale;
                        }
                    }
                }

                // Returns false when the net ΔT cancels out, even though α has already been set.
                return Math.Abs(deltaT) > 1e-30;
            }

            /// <summary>Σ load-case ΔT per pattern; α·ΔT if any load exists in that pattern.</summary>
            internal static double ThermalStrainForCase(int shellIndex, int caseIndex0)
            {
                // Single-case version with no combination logic: caseIndex0 is compared directly
                // with PatternIndex and the result is α·ΔT, or 0.
                if (shellIndex <= 0) return 0.0;
                if (!MIBEZO.Core.Model.ShellStoreAccess.TryGetShell(shellIndex, out MIBEZO.Classes.StructuralShellElement sh)
                    || sh?.TemperatureLoads == null || sh.TemperatureLoads.Count == 0)
                    return 0.0;
                if (!TryGetMaterialThermalExpansion(shellIndex, out double alpha) || Math.Abs(alpha) < 1e-30)
                    return 0.0;
                double deltaT = 0.0;
                for (int i = 0; i < sh.TemperatureLoads.Count; i++)
                {
                    MIBEZO.Classes.StructuralShellTemperatureLoad tl = sh.TemperatureLoads[i];
                    if (tl == null || tl.PatternIndex != caseIndex0) continue;
                    deltaT += tl.UniformTemperatureChange;
                }
                return Math.Abs(deltaT) > 1e-30 ? alpha * deltaT : 0.0;
            }

            /// <summary>
            /// Resolves the material index from a footing (draft fallback), slab (draft fallback)
            /// or wall section; any other shell type leaves it 0 and returns false.
            /// </summary>
            private static bool TryGetMaterialThermalExpansion(int shellIndex, out double alpha)
            {
                alpha = 0.0;
                int secIdx = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellSection(shellIndex);
                int shellType = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellType(shellIndex);
                int matIdx = 0;
                if (shellType == 4
                    && MIBEZO.Core.Model.FootingStoreAccess.TryGetFooting(secIdx, out MIBEZO.Classes.StructuralFooting exF) && exF != null)
                {
                    matIdx = exF.MaterialIndex;
                    if (matIdx <= 0 && exF.Draft != null) matIdx = exF.Draft.MaterialIndex;
                }
                else if (shellType == 1
                         && MIBEZO.Core.Model.SlabStoreAccess.TryGetSlab(secIdx, out MIBEZO.Classes.StructuralSlab exS) && exS != null)
                {
                    matIdx = exS.MaterialIndex;
                    if (matIdx <= 0 && exS.Draft != null) matIdx = exS.Draft.MaterialIndex;
                }
                else if (shellType == 2 && MIBEZO.Core.Model.WallStoreAccess.TryGetWall(secIdx, out MIBEZO.Classes.StructuralWall exW) && exW != null)
                {
                    matIdx = exW.MaterialIndex;
                }
                if (matIdx <= 0) return false;
                if (!MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(matIdx, out MIBEZO.Classes.StructuralMaterial mat) || mat == null) return false;
                alpha = mat.ThermalExpansion;
                return Math.Abs(alpha) > 1e-30;
            }

            /// <summary>
            /// Recovers E, ν and thickness for a footing / slab / wall from its material and section.
            /// </summary>
            public static bool TryGetWallProps(int shellIndex, out double e, out double nu, out double t, out bool includePlate)
                => TryGetWallProps(shellIndex, out e, out nu, out t, out includePlate, out _);

            /// <summary>
            /// Defaults give plate bending with thin plate behaviour; mType 1 is used when a
            /// footing or slab has no positive MType.
            /// </summary>
            public static bool TryGetWallProps(int shellIndex, out double e, out double nu, out double t, out bool includePlate, out bool kirchhoffThin)
            {
                e = 0; nu = 0; t = 0; includePlate = true; kirchhoffThin = true;
                int secIdx = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellSection(shellIndex);
                int shellType = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellType(shellIndex);
                int mType = 1;
                int matIdx = 0;

                if (shellType == 4 && MIBEZO.Core.Model.FootingStoreAccess.TryGetFooting(secIdx, out MIBEZO.Classes.StructuralFooting exF) && exF != null)
                {
                    t = exF.Thickness;
                    // Falls back to the draft thickness when the committed one is not positive;
                    // the negated comparison also catches NaN.
                    if (!(t > 1e-12) && exF.Draft != null && exF.Draft.Thickness > 1e-12) t = exF.Draft.Thickness;
                    mType = exF.MType > 0 ? exF.MType : 1;
                    matIdx = exF.MaterialIndex;
                    if (matIdx <= 0 && exF.Draft != null) matIdx = exF.Draft.MaterialIndex;
                    // When the footing's material has an MType other than 1, the first material
                    // with MType 1 is used instead; if none exists, the original index is kept.
                    if (matIdx > 0 && MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(matIdx, out MIBEZO.Classes.StructuralMaterial m0) && m0 != null
                        && m0.MType != 1)
                    {
                        for (int i = 1; i <= Material.Number; i++)
                        {
                            if (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(i, out MIBEZO.Classes.StructuralMaterial mc) && mc != null && mc.MType == 1)
                            {
                                matIdx = i;
                                break;
                            }
                        }
                    }
                }
                else if (shellType == 1 && MIBEZO.Core.Model.SlabStoreAccess.TryGetSlab(secIdx, out MIBEZO.Classes.StructuralSlab ss) && ss != null)
                {
                    t = ss.Thickness;
                    mType = ss.MType > 0 ? ss.MType : 1;
                    matIdx = ss.MaterialIndex;
                }
                else if (MIBEZO.Core.Model.WallStoreAccess.TryGetWall(secIdx, out MIBEZO.Classes.StructuralWall ww) && ww != null)
                {
                    t = ww.Thickness;
                    mType = ww.MType;
                    matIdx = ww.MaterialIndex;
                }

                // Flags depend only on mType; see WallPlateFlags.
                WallPlateFlags(mType, out includePlate, out kirchhoffThin);

                // Shell types other than walls and footings that still have no material take the
                // material of the general section.
                if (matIdx <= 0 && shellType != 2 && shellType != 4
                    && MIBEZO.Core.Model.SectionStoreAccess.TryGetSection(secIdx, out MIBEZO.Classes.StructuralSection sec) && sec != null)
                    matIdx = sec.Material;

                if (MIBEZO.Core.Model.MaterialStoreAccess.TryGetMaterial(matIdx, out MIBEZO.Classes.StructuralMaterial mat) && mat != null)
                {
                    // The stored elasticity is scaled by 1e6 before use; e.g. 25000 becomes
                    // 2.5e10.
                    e = mat.Elastisity * 1e6;
                    nu = mat.PoissonRatio;
                }
                // Success needs positive E and thickness; ν may be zero.
                return e > 0 && t > 0;
            }

            /// <summary>MType 3 suppresses plate bending; MType 2 and 4 are thick unless thin walls are forced.</summary>
            public static void WallPlateFlags(int mType, out bool includePlate, out bool kirchhoffThin)
            {
                // The && binds tighter than ||, so MType 2 or 4 gives thick plates unless the
                // global thin-wall switch is set; e.g. MType 2 with the switch off gives false.
                includePlate = mType != 3;
                kirchhoffThin = mType != 2 && mType != 4
                    || ShellLocalStiffness.ForceKirchhoffThinWalls;
            }

            /// <summary>True once shell forces have been computed for the current mesh.</summary>
            public static bool HasResults
                => Globals.ShellForceElem != null
                && Globals.ShellForceJoint != null
                && Globals.ShellForceHasElem != null
                && Globals.ShellForceMeshKey == MeshKey(ShellMesh.Number, JointMesh.Number)
                && Globals.ShellForceElem.GetLength(0) >= ShellMesh.Number + 1;

            /// <summary>
            /// Strain arrays are checked separately from the force arrays, and HasResults must hold
            /// too.
            /// </summary>
            public static bool HasStrainResults
                => HasResults
                && Globals.ShellStrainElem != null
                && Globals.ShellStrainJoint != null
                && Globals.ShellStrainElem.GetLength(0) >= ShellMesh.Number + 1;

            /// <summary>Raw (unscaled) value of one component at one corner / joint.</summary>
            public static double CornerValue(int elem, int corner, int comp, bool averaged)
            {
                // Returns 0 instead of failing, so callers cannot tell missing results from a zero
                // value.
                if (!HasResults) return 0.0;
                double[] b = new double[BaseCount];
                if (averaged)
                {
                    // Averaged mode reads the joint row; joints outside the array give 0.
                    int j = ShellMesh.JointNo[elem, corner];
                    if (j <= 0 || j >= Globals.ShellForceJoint.GetLength(0)) return 0.0;
                    for (int q = 0; q < BaseCount; q++) b[q] = Globals.ShellForceJoint[j, q];
                }
                else
                {
                    for (int q = 0; q < BaseCount; q++) b[q] = Globals.ShellForceElem[elem, corner, q];
                }
                return Component(b, comp);
            }

            /// <summary>Bilinear interpolation of the 8 base components across a quad at parametric (xi,eta).</summary>
            public static bool TryInterpolateBase(int elem, double xi, double eta, bool averaged, double[] b)
            {
                if (!HasResults || b == null || b.Length < BaseCount) return false;
                if (elem <= 0 || elem > ShellMesh.Number) return false;
                if (Globals.ShellForceHasElem == null || elem >= Globals.ShellForceHasElem.Length || !Globals.ShellForceHasElem[elem]) return false;
                // Bilinear shape functions put corner 1 at (-1,-1), 2 at (1,-1), 3 at (1,1) and 4
                // at (-1,1); at xi = eta = 0 each weight is 0.25, which gives the plain corner
                // mean.
                double[] N = { 0.25 * (1 - xi) * (1 - eta), 0.25 * (1 + xi) * (1 - eta), 0.25 * (1 + xi) * (1 + eta), 0.25 * (1 - xi) * (1 + eta) };
                // The output is cleared first because the loop adds weighted contributions into
                // it.
                for (int q = 0; q < BaseCount; q++) b[q] = 0.0;
                for (int c = 1; c <= 4; c++)
                {
                    double w = N[c - 1];
                    if (averaged)
                    {
                        int j = ShellMesh.JointNo[elem, c];
                        // A corner whose joint falls outside the array is skipped, and its weight
                        // is lost from the sum.
                        if (j <= 0 || j >= Globals.ShellForceJoint.GetLength(0)) continue;
                        for (int q = 0; q < BaseCount; q++) b[q] += w * Globals.ShellForceJoint[j, q];
                    }
                    else
                    {
                        for (int q = 0; q < BaseCount; q++) b[q] += w * Globals.ShellForceElem[elem, c, q];
                    }
                }
                return true;
            }

            /// <summary>
            /// Strain counterpart of TryInterpolateBase with the same shape functions and corner
            /// order; it reads the strain arrays.
            /// </summary>
            public static bool TryInterpolateStrain(int elem, double xi, double eta, bool averaged, double[] b)
            {
                if (!HasStrainResults || b == null || b.Length < BaseCount) return false;
                if (elem <= 0 || elem > ShellMesh.Number) return false;
                if (Globals.ShellForceHasElem == null || elem >= Globals.ShellForceHasElem.Length || !Globals.ShellForceHasElem[elem]) return false;
                double[] N = { 0.25 * (1 - xi) * (1 - eta), 0.25 * (1 + xi) * (1 - eta), 0.25 * (1 + xi) * (1 + eta), 0.25 * (1 - xi) * (1 + eta) };
                for (int q = 0; q < BaseCount; q++) b[q] = 0.0;
                for (int c = 1; c <= 4; c++)
                {
                    double w = N[c - 1];
                    if (averaged)
                    {
                        int j = ShellMesh.JointNo[elem, c];
                        if (j <= 0 || j >= Globals.ShellStrainJoint.GetLength(0)) continue;
                        for (int q = 0; q < BaseCount; q++) b[q] += w * Globals.ShellStrainJoint[j, q];
                    }
                    else
                    {
                        for (int q = 0; q < BaseCount; q++) b[q] += w * Globals.ShellStrainElem[elem, c, q];
                    }
                }
                return true;
            }

            /// <summary>Raw value at an averaged mesh joint.</summary>
            public static double JointValue(int meshJoint, int comp)
            {
                // Returns 0 when results are missing or the joint is out of range.
                if (!HasResults || meshJoint <= 0 || meshJoint >= Globals.ShellForceJoint.GetLength(0)) return 0.0;
                double[] b = new double[BaseCount];
                for (int q = 0; q < BaseCount; q++) b[q] = Globals.ShellForceJoint[meshJoint, q];
                return Component(b, comp);
            }

            /// <summary>Min and max of a given component over the current model (raw, unscaled).</summary>
            public static bool TryGetRange(int comp, bool averaged, out double min, out double max)
            {
                // Starting from opposite extremes lets the first corner read set both bounds.
                min = double.MaxValue; max = double.MinValue;
                if (!HasResults) { min = max = 0.0; return false; }
                for (int el = 1; el <= ShellMesh.Number; el++)
                {
                    // Unrecovered elements are skipped so their zero rows cannot pull the range
                    // toward zero.
                    if (el >= Globals.ShellForceHasElem.Length || !Globals.ShellForceHasElem[el]) continue;
                    for (int c = 1; c <= 4; c++)
                    {
                        double v = CornerValue(el, c, comp, averaged);
                        if (v < min) min = v;
                        if (v > max) max = v;
                    }
                }
                // No recovered corner leaves min above max; the range is then reported as 0..0
                // with false.
                if (min > max) { min = max = 0.0; return false; }
                return true;
            }

            /// <summary>
            /// Values at or below 1e-12, including NaN, fall back to 1.
            /// </summary>
            internal static double ckb(double v)
            {
                return v > 1e-12 ? v : 1.0;
            }

            /// <summary>
            /// Returns the first positive value from a and b in that order, otherwise 1.
            /// </summary>
            internal static double ckc(double a, double b)
            {
                if (a > 1e-12) return a;
                if (b > 1e-12) return b;
                return 1.0;
            }
        }
}
