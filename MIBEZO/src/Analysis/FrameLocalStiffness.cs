using System;
namespace MIBEZO.Analysis
{
    // Computes the 12x12 local stiffness matrix for a frame element.
    // Input / output DOF order: [U1 U2 U3 R1 R2 R3 | U1 U2 U3 R1 R2 R3] (first 6 = node I, next 6 = node J)
    // Convention: R1 = rotation about local axis 1 (torsion), R2 = about local axis 2, R3 = about local axis 3.
    public static class FrameLocalStiffness
    {
        // When true, the gap load shape functions drop the shear factors faiy / faiz
        // and use the Euler–Bernoulli (cubic Hermite) form instead of the Timoshenko one.
        public static bool GapEulerFef = false;
        /// <summary>
        /// Overwrites k, which must be at least 12×12, with the symmetric Timoshenko stiffness of a
        /// prismatic member of the given length. It also returns the shear factors it used. Bending
        /// about axis 3 (I33, shear area as22) couples U2 with R3 through positive terms. Bending
        /// about axis 2 (I22, as33) couples U3 with R2 through negative terms, because under the
        /// right-hand rule a positive R2 gives a negative slope of U3 along axis 1.
        /// </summary>
        public static void FillTimoshenko(double[,] k, double e, double a, double g, double jTors,
            double i22, double i33, double as22, double as33, double length,
            out double faiy, out double faiz)
        {
            // Larger arrays are accepted; only the leading 12×12 block is cleared and written.
            if (k == null || k.GetLength(0) < 12 || k.GetLength(1) < 12)
                throw new ArgumentException("Stiffness must be 12×12.", nameof(k));
            for (int i = 0; i < 12; i++)
                for (int j = 0; j < 12; j++)
                    k[i, j] = 0;
            double l = length;
            double l2 = l * l;
            double l3 = l2 * l;
            // Shear factor φ = 12EI/(G·As·L²). Example: E = 200, I33 = 1, G = 80, As22 = 10, L = 3
            // gives faiy = 2400/7200 ≈ 0.333. Then k[1,1] = 2400/(27·1.333) ≈ 66.7, against
            // 2400/27 ≈ 88.9 without shear.
            faiy = 12.0 * e * i33 / (g * as22 * l2);
            faiz = 12.0 * e * i22 / (g * as33 * l2);
            // A zero shear area or shear modulus makes the division above give infinity or NaN
            // rather than throw, since this is floating-point. The factor is therefore reset to 0,
            // which drops shear deformation in that plane and leaves the cubic-beam terms.
            if (as22 == 0 || g == 0) faiy = 0;
            if (as33 == 0 || g == 0) faiz = 0;
            // Axial (e·a/l) and torsional (g·jTors/l) terms are written only on their own DOFs and
            // their I–J pairs; they produce no coupling with bending.
            k[0, 0] = e * a / l;
            k[1, 1] = 12.0 * e * i33 / (l3 * (1.0 + faiy));
            k[1, 5] = 6.0 * e * i33 / (l2 * (1.0 + faiy));
            k[2, 2] = 12.0 * e * i22 / (l3 * (1.0 + faiz));
            k[2, 4] = -(6.0 * e * i22) / (l2 * (1.0 + faiz));
            k[3, 3] = g * jTors / l;
            // With φ = 0 the rotational diagonal and carry-over terms reduce to 4EI/L and 2EI/L.
            // As φ grows, the carry-over factor (2 − φ) shrinks and turns negative above φ = 2.
            k[4, 4] = (4.0 + faiz) * e * i22 / (l * (1.0 + faiz));
            k[4, 10] = (2.0 - faiz) * e * i22 / (l * (1.0 + faiz));
            k[5, 5] = (4.0 + faiy) * e * i33 / (l * (1.0 + faiy));
            k[5, 11] = (2.0 - faiy) * e * i33 / (l * (1.0 + faiy));
            // The mirror step at the end copies k[7,11] and k[8,10] into the lower triangle, so
            // both must be set before it.
            k[7, 11] = -k[1, 5];
            k[8, 10] = -k[2, 4];
            // Upper-triangle I–J couplings and the J-end diagonal copies. k[1,11] and k[2,10] keep
            // the sign of the I-end rotation coupling of their plane, while k[4,8] and k[5,7] take
            // the opposite sign.
            k[0, 6] = -k[0, 0];
            k[1, 7] = -k[1, 1];
            k[1, 11] = k[1, 5];
            k[2, 8] = -k[2, 2];
            k[2, 10] = k[2, 4];
            k[3, 9] = -k[3, 3];
            k[4, 8] = -k[2, 4];
            k[5, 7] = -k[1, 5];
            k[6, 6] = k[0, 0];
            k[7, 7] = k[1, 1];
            k[8, 8] = k[2, 2];
            k[9, 9] = k[3, 3];
            k[10, 10] = k[4, 4];
            k[11, 11] = k[5, 5];
            // Every upper off-diagonal entry written above gets its transpose here, so the matrix
            // is exactly symmetric.
            k[4, 2] = k[2, 4];
            k[5, 1] = k[1, 5];
            k[10, 8] = k[8, 10];
            k[11, 7] = k[7, 11];
            k[6, 0] = k[0, 6];
            k[7, 1] = k[1, 7];
            k[7, 5] = k[5, 7];
            k[8, 2] = k[2, 8];
            k[8, 4] = k[4, 8];
            k[9, 3] = k[3, 9];
            k[10, 2] = k[2, 10];
            k[10, 4] = k[4, 10];
            k[11, 1] = k[1, 11];
            k[11, 5] = k[5, 11];
        }
        // Same but for elements with rigid end offsets.  Uses the reduced (clear) span only.
        public static void FillTimoshenkoWithRigidEnds(double[,] k, double e, double a, double g, double jTors,
            double i22, double i33, double as22, double as33, double length,
            double offsetI, double offsetJ, out double faiy, out double faiz)
        {
            // Negative offsets are clamped to zero before use.
            if (offsetI < 0) offsetI = 0;
            if (offsetJ < 0) offsetJ = 0;
            // Clear span between the arms. Example: length 3 with offsets 0.3 and 0.2 gives 2.5;
            // the stiffness is built on that span and then carried to the joints by the arms.
            double clearL = length - offsetI - offsetJ;
            // With no offsets, or when the offsets leave a clear span of at most 1e-4 of the
            // length (overlapping offsets included), the full length is used and the offsets are
            // ignored. The returned shear factors then belong to the full length.
            if (offsetI == 0 && offsetJ == 0 || clearL <= length * 0.0001)
            {
                FillTimoshenko(k, e, a, g, jTors, i22, i33, as22, as33, length, out faiy, out faiz);
                return;
            }
            // The faiy and faiz returned here are computed with the clear span, not the full
            // member length.
            FillTimoshenko(k, e, a, g, jTors, i22, i33, as22, as33, clearL, out faiy, out faiz);
            ApplyRigidArms(k, offsetI, offsetJ);
        }
        /// <summary>
        /// Replaces kClear in place by Tᵀ·K·T. T expresses clear-end displacements through joint
        /// displacements for rigid arms of length zI and zJ along local axis 1. Offsets are used as
        /// given, without clamping, and zero offsets make T the identity.
        /// </summary>
        public static void ApplyRigidArms(double[,] kClear, double zI, double zJ)
        {
            double[,] t = new double[12, 12];
            for (int i = 0; i < 12; i++) t[i, i] = 1.0;
            t[1, 5] = zI;
            t[2, 4] = -zI;
            t[7, 11] = -zJ;
            t[8, 10] = zJ;
            double[,] tmp = new double[12, 12];
            double[,] full = new double[12, 12];
            // Two separate buffers are needed because Multiply writes its output while still
            // reading its inputs; the result is copied back into kClear only at the end.
            Multiply(12, Transpose(t), kClear, tmp);
            Multiply(12, tmp, t, full);
            for (int i = 0; i < 12; i++)
                for (int j = 0; j < 12; j++)
                    kClear[i, j] = full[i, j];
        }
        // Fills a P-Δ geometric stiffness for axial force pTension over length (local).
        public static void FillGeometricStiffness(double[,] kg, double pTension, double length,
            double faiy, double faiz, double area, double jTors)
        {
            if (kg == null || kg.GetLength(0) < 12 || kg.GetLength(1) < 12)
                throw new ArgumentException("Stiffness must be 12×12.", nameof(kg));
            for (int i = 0; i < 12; i++)
                for (int j = 0; j < 12; j++)
                    kg[i, j] = 0;
            // A zero or tiny length leaves kg all zero instead of dividing by it.
            if (length <= 1e-15) return;
            // Timoshenko correction factors fai.
            double l = length;
            double l2 = l * l;
            // Every term scales with P/L, so a positive pTension adds stiffness and a negative
            // value subtracts it. The axial DOFs 0 and 6 receive nothing.
            double ngrav = pTension / l;
            double faiy2 = faiy * faiy;
            double faiz2 = faiz * faiz;
            double denom_faiy = (1.0 + faiy) * (1.0 + faiy);
            double denom_faiz = (1.0 + faiz) * (1.0 + faiz);
            // (1+φ)² is near zero only when φ is close to −1; in that case it is replaced by 1 so
            // that no division by zero occurs.
            if (denom_faiy < 1e-30) denom_faiy = 1.0;
            if (denom_faiz < 1e-30) denom_faiz = 1.0;
            // Diagonal entries (translational DOFs)
            double k11 = ngrav * (6.0 / 5.0 + 2.0 * faiy + faiy2) / denom_faiy;
            double k22 = ngrav * (6.0 / 5.0 + 2.0 * faiz + faiz2) / denom_faiz;
            // Translational-rotational coupling
            double k15 = ngrav * (l / 10.0) / denom_faiy;
            double k17 = -k11;
            double k24 = -ngrav * (l / 10.0) / denom_faiz;
            double k28 = -k22;
            // Rotational DOFs
            double k55 = ngrav * (2.0 * l2 / 15.0 + l2 * faiy / 6.0 + l2 * faiy2 / 12.0) / denom_faiy;
            double k44 = ngrav * (2.0 * l2 / 15.0 + l2 * faiz / 6.0 + l2 * faiz2 / 12.0) / denom_faiz;
            double k511 = ngrav * (l2 / 30.0 + l2 * faiy / 6.0 + l2 * faiy2 / 12.0) / denom_faiy;
            double k410 = ngrav * (l2 / 30.0 + l2 * faiz / 6.0 + l2 * faiz2 / 12.0) / denom_faiz;
            // An area of zero or less drops the torsional term instead of dividing by it.
            double k33d = area > 0 ? ngrav * (jTors / area) : 0;      // torsional term scaled by J/A
            // Diagonal terms
            kg[1, 1] = k11;
            kg[2, 2] = k22;
            kg[3, 3] = k33d;
            kg[4, 4] = k44;
            kg[5, 5] = k55;
            kg[7, 7] = k11;
            kg[8, 8] = k22;
            kg[9, 9] = k33d;
            kg[10, 10] = k44;
            kg[11, 11] = k55;
            // Symmetric off-diagonal
            kg[1, 5] = k15;
            kg[1, 7] = k17;
            kg[1, 11] = k15;
            kg[2, 4] = k24;
            kg[2, 8] = k28;
            kg[2, 10] = k24;
            kg[3, 9] = -k33d;
            kg[4, 8] = -k24;
            kg[4, 10] = -k410;
            kg[5, 7] = -k15;
            kg[5, 11] = -k511;
            kg[7, 11] = -k15;
            kg[8, 10] = -k24;
            // Mirror
            kg[5, 1] = kg[1, 5];
            kg[7, 1] = kg[1, 7];
            kg[11, 1] = kg[1, 11];
            kg[4, 2] = kg[2, 4];
            kg[8, 2] = kg[2, 8];
            kg[10, 2] = kg[2, 10];
            kg[9, 3] = kg[3, 9];
            kg[8, 4] = kg[4, 8];
            kg[10, 4] = kg[4, 10];
            kg[7, 5] = kg[5, 7];
            kg[11, 5] = kg[5, 11];
            kg[11, 7] = kg[7, 11];
            kg[10, 8] = kg[8, 10];
        }
        /// <summary>
        /// Adds the geometric matrix into an existing k without clearing it, so calling this twice
        /// adds the term twice. The temporary kg keeps FillGeometricStiffness from zeroing k. Only
        /// kg is size-checked; k is indexed up to 11 directly.
        /// </summary>
        public static void AddGeometricStiffness(double[,] k, double pTension, double length, double faiy, double faiz, double area, double jTors)
        {
            double[,] kg = new double[12, 12];
            FillGeometricStiffness(kg, pTension, length, faiy, faiz, area, jTors);
            for (int i = 0; i < 12; i++)
                for (int j = 0; j < 12; j++)
                    k[i, j] += kg[i, j];
        }
        // Transforms a 12-DOF load vector across rigid I/J end offsets: f = T^T · fClear,
        // where T is the rigid-arm transformation.
        public static void TransformLoadThroughRigidArms(double[] fClear, double zI, double zJ)
        {
            if (fClear == null || fClear.Length < 12)
                throw new ArgumentException("Load must be 12 DOF.", nameof(fClear));
            // Zero offsets leave the vector untouched. Negative offsets are not clamped here.
            if (zI == 0 && zJ == 0) return;
            double[,] t = new double[12, 12];
            for (int i = 0; i < 12; i++) t[i, i] = 1.0;
            // T is built exactly as in ApplyRigidArms, so loads moved here correspond to stiffness
            // moved there for the same offsets.
            t[1, 5] = zI;
            t[2, 4] = -zI;
            t[7, 11] = -zJ;
            t[8, 10] = zJ;
            // Forward transform: rigidLoads = T^T * clearLoads.
            double[,] tTrans = Transpose(t);
            double[] rigidLoads = new double[12];
            // Entry i is Σ T[j,i]·f[j], so clear-span shear adds joint moment through the arm.
            // Example: f[1] = 10 with zI = 0.5 adds 5 to f[5]. At J, f[7] = 10 with zJ = 0.5 adds
            // −5 to f[11].
            for (int i = 0; i < 12; i++)
            {
                double s = 0;
                for (int j = 0; j < 12; j++) s += tTrans[i, j] * fClear[j];
                rigidLoads[i] = s;
            }
            for (int i = 0; i < 12; i++) fClear[i] = rigidLoads[i];
        }
        public static void FillTransform(double[,] t, double[,] r3)
        {
            for (int i = 0; i < 12; i++)
                for (int j = 0; j < 12; j++)
                    t[i, j] = 0;
            for (int blk = 0; blk < 4; blk++)
            {
                int o = blk * 3;
                for (int i = 0; i < 3; i++)
                    for (int j = 0; j < 3; j++)
                        t[o + i, o + j] = r3[i, j];
            }
        }
        // r3 rows are the global directions of local axes 1, 2, 3 (local axis 1 = beam axis from I to J).
        public static void LocalAxesFromElement(double x1, double y1, double z1, double x2, double y2, double z2,
            double refX, double refY, double refZ, double[,] r3)
        {
            double dx = x2 - x1, dy = y2 - y1, dz = z2 - z1;
            double len = Math.Sqrt(dx * dx + dy * dy + dz * dz);
            if (len < 1e-15) throw new InvalidOperationException("Zero-length frame.");
            double a1 = dx / len, a2 = dy / len, a3 = dz / len;
            double rx = refX, ry = refY, rz = refZ;
            double rl = Math.Sqrt(rx * rx + ry * ry + rz * rz);
            // A zero reference vector falls back to global Z.
            if (rl < 1e-15) { rx = 0; ry = 0; rz = 1.0; rl = 1.0; }
            rx /= rl; ry /= rl; rz /= rl;
            // A reference within about 8° of the member axis (|cos| > 0.99) would make the cross
            // product below ill-conditioned, so global Y is tried first, then global X. Example: a
            // column along Z with reference Z switches to Y, which gives local axis 2 = +Y and
            // local axis 3 = −X.
            if (Math.Abs(a1 * rx + a2 * ry + a3 * rz) > 0.99)
            {
                rx = 0; ry = 1.0; rz = 0;
                if (Math.Abs(a1 * rx + a2 * ry + a3 * rz) > 0.99)
                {
                    rx = 1.0; ry = 0; rz = 0;
                }
            }
            // t = axis1 × reference, normalised, becomes local axis 3. Example: a beam along
            // global X with reference (0, 0, 1) gives t = (0, −1, 0).
            double t1 = a2 * rz - a3 * ry;
            double t2 = a3 * rx - a1 * rz;
            double t3 = a1 * ry - a2 * rx;
            double nt = Math.Sqrt(t1 * t1 + t2 * t2 + t3 * t3);
            t1 /= nt; t2 /= nt; t3 /= nt;
            // w = t × axis1 equals the reference with its axial component removed, and it already
            // has unit length because t and axis 1 are orthogonal unit vectors. It becomes local
            // axis 2, so axis 1 × axis 2 = axis 3 forms a right-handed set. In the beam example, w
            // = (0, 0, 1).
            double w1 = t2 * a3 - t3 * a2;
            double w2 = t3 * a1 - t1 * a3;
            double w3 = t1 * a2 - t2 * a1;
            r3[0, 0] = a1; r3[0, 1] = a2; r3[0, 2] = a3;
            r3[1, 0] = w1; r3[1, 1] = w2; r3[1, 2] = w3;
            r3[2, 0] = t1; r3[2, 1] = t2; r3[2, 2] = t3;
        }
        /// <summary>
        /// Computes Tᵀ·K·T into kGlobal, which must be a separate array from kLocal and t because
        /// Multiply writes while it reads.
        /// </summary>
        public static void TransformToGlobal(double[,] kLocal, double[,] t, double[,] kGlobal)
        {
            double[,] tk = new double[12, 12];
            Multiply(12, Transpose(t), kLocal, tk);
            Multiply(12, tk, t, kGlobal);
        }
        // Fixed-end forces: full span L, localAxis = 2 or 3 (force along local Y or Z).
        public static void UniformLoadLocal(double q, double length, int localAxis, double[] f12)
        {
            for (int i = 0; i < 12; i++) f12[i] = 0;
            double l = length;
            if (localAxis == 2)
            {
                f12[1] = q * l / 2;
                f12[5] = q * l * l / 12;
                f12[7] = q * l / 2;
                f12[11] = -q * l * l / 12;
            }
            else if (localAxis == 3)
            {
                f12[2] = q * l / 2;
                f12[4] = -q * l * l / 12;
                f12[8] = q * l / 2;
                f12[10] = q * l * l / 12;
            }
            else throw new ArgumentOutOfRangeException(nameof(localAxis), "Use 2 or 3.");
        }
        /// <summary>
        /// Fixed-end forces for a point load p at distance a from I; f12 is overwritten. Unlike
        /// UniformLoadLocal, a localAxis other than 1, 2 or 3 leaves f12 all zero without an
        /// exception.
        /// </summary>
        public static void PointLoadLocal(double p, double a, double length, int localAxis, double[] f12)
        {
            for (int i = 0; i < 12; i++) f12[i] = 0;
            double l = length;
            double b = l - a;
            if (localAxis == 2)
            {
                // Example: p = 12, L = 4, a = 1 (b = 3) gives f[1] = 12·9·6/64 = 10.125 and f[7] =
                // 12·1·10/64 = 1.875, which sum to 12. The moments are f[5] = 12·9/16 = 6.75 and
                // f[11] = −12·3/16 = −2.25.
                f12[1] = p * b * b * (3 * a + b) / (l * l * l);
                f12[5] = p * a * b * b / (l * l);
                f12[7] = p * a * a * (a + 3 * b) / (l * l * l);
                f12[11] = -p * a * a * b / (l * l);
            }
            else if (localAxis == 3)
            {
                f12[2] = p * b * b * (3 * a + b) / (l * l * l);
                f12[4] = -p * a * b * b / (l * l);
                f12[8] = p * a * a * (a + 3 * b) / (l * l * l);
                f12[10] = p * a * a * b / (l * l);
            }
            else if (localAxis == 1)
            {
                f12[0] = p * b / l;
                f12[6] = p * a / l;
            }
        }
        /// <summary>
        /// Fully releases only the bending rotations (R3 and R2 at each end) by static
        /// condensation; k is overwritten, and the released rows and columns end up zero. Example:
        /// releasing R3 at J on a member with φ = 0 turns k[1,1] from 12EI/L³ into (12 − 36/4)EI/L³
        /// = 3EI/L³.
        /// </summary>
        public static void ApplyMomentReleases(double[,] k,
            bool relI33, bool relJ33, bool relI22, bool relJ22)
        {
            bool[] released = new bool[12];
            released[5] = relI33;      // R3_I  DOF index 5
            released[11] = relJ33;      // R3_J  DOF index 11
            released[4] = relI22;       // R2_I  DOF index 4
            released[10] = relJ22;       // R2_J  DOF index 10
            CondenseReleased(k, released);
        }
        /// <summary>
        /// Condenses a load vector with the same released set as ApplyMomentReleases: f_U −=
        /// K_UR·K_RR⁻¹·f_R. kUncondensed must be the matrix before condensation. The condensed
        /// matrix has zero released rows, which would make Invert throw.
        /// </summary>
        public static void CondenseReleasedForce(double[,] kUncondensed, double[] f12,
            bool relI33, bool relJ33, bool relI22, bool relJ22)
        {
            bool[] released = new bool[12];
            released[5] = relI33;
            released[11] = relJ33;
            released[4] = relI22;
            released[10] = relJ22;
            int nRel = 0;
            for (int i = 0; i < 12; i++) if (released[i]) nRel++;
            // With no released DOFs, f12 is returned unchanged.
            if (nRel == 0) return;
            int[] rel = new int[nRel];
            int[] unr = new int[12 - nRel];
            int ri = 0, ui = 0;
            for (int i = 0; i < 12; i++)
            {
                if (released[i]) rel[ri++] = i;
                else unr[ui++] = i;
            }
            int nUnr = 12 - nRel;
            double[,] k_RR = new double[nRel, nRel];
            double[,] k_RU = new double[nRel, nUnr];
            for (int i = 0; i < nRel; i++)
                for (int j = 0; j < nRel; j++)
                    k_RR[i, j] = kUncondensed[rel[i], rel[j]];
            for (int i = 0; i < nRel; i++)
                for (int j = 0; j < nUnr; j++)
                    k_RU[i, j] = kUncondensed[rel[i], unr[j]];
            double[] fR = new double[nRel];
            double[] fU = new double[nUnr];
            for (int i = 0; i < nRel; i++) fR[i] = f12[rel[i]];
            for (int i = 0; i < nUnr; i++) fU[i] = f12[unr[i]];
            double[,] k_RR_inv = Invert(k_RR, nRel);
            double[] k_RR_inv_fR = new double[nRel];
            for (int i = 0; i < nRel; i++)
            {
                double s = 0;
                for (int j = 0; j < nRel; j++) s += k_RR_inv[i, j] * fR[j];
                k_RR_inv_fR[i] = s;
            }
            // Released-DOF loads move to the retained DOFs through K_UR, which is read directly
            // from kUncondensed.
            for (int i = 0; i < nUnr; i++)
            {
                double s = 0;
                for (int j = 0; j < nRel; j++) s += kUncondensed[unr[i], rel[j]] * k_RR_inv_fR[j];
                fU[i] -= s;
            }
            // Released DOFs end with zero load, matching the zero rows of the condensed stiffness.
            for (int i = 0; i < 12; i++) f12[i] = 0;
            for (int i = 0; i < nUnr; i++) f12[unr[i]] = fU[i];
        }
        /// <summary>
        /// Overwrites k with K_UU − K_UR·K_RR⁻¹·K_RU on the retained DOFs and zero elsewhere. A
        /// singular K_RR lets the InvalidOperationException from Invert reach the caller. Index
        /// lists are built in ascending order, so the sub-blocks map straight back into k.
        /// </summary>
        private static void CondenseReleased(double[,] k, bool[] released)
        {
            int nRel = 0;
            for (int i = 0; i < 12; i++) if (released[i]) nRel++;
            if (nRel == 0) return;
            int[] rel = new int[nRel];
            int[] unr = new int[12 - nRel];
            int ri = 0, ui = 0;
            for (int i = 0; i < 12; i++)
            {
                if (released[i]) rel[ri++] = i;
                else unr[ui++] = i;
            }
            int nUnr = 12 - nRel;
            double[,] k_RR = new double[nRel, nRel];
            double[,] k_RU = new double[nRel, nUnr];
            double[,] k_UR = new double[nUnr, nRel];
            double[,] k_UU = new double[nUnr, nUnr];
            for (int i = 0; i < nRel; i++)
                for (int j = 0; j < nRel; j++)
                    k_RR[i, j] = k[rel[i], rel[j]];
            for (int i = 0; i < nRel; i++)
                for (int j = 0; j < nUnr; j++)
                    k_RU[i, j] = k[rel[i], unr[j]];
            for (int i = 0; i < nUnr; i++)
                for (int j = 0; j < nRel; j++)
                    k_UR[i, j] = k[unr[i], rel[j]];
            for (int i = 0; i < nUnr; i++)
                for (int j = 0; j < nUnr; j++)
                    k_UU[i, j] = k[unr[i], unr[j]];
            double[,] k_RR_inv = Invert(k_RR, nRel);
            double[,] m_tmp = new double[nUnr, nRel];
            Multiply(nUnr, nRel, nRel, k_UR, k_RR_inv, m_tmp);
            double[,] m_matrix = new double[nUnr, nUnr];
            Multiply(nUnr, nRel, nUnr, m_tmp, k_RU, m_matrix);
            for (int i = 0; i < nUnr; i++)
                for (int j = 0; j < nUnr; j++)
                    k_UU[i, j] -= m_matrix[i, j];
            // k is cleared only after every block has been copied out of it, since the blocks are
            // read from k itself.
            for (int i = 0; i < 12; i++)
                for (int j = 0; j < 12; j++)
                    k[i, j] = 0;
            for (int i = 0; i < nUnr; i++)
                for (int j = 0; j < nUnr; j++)
                    k[unr[i], unr[j]] = k_UU[i, j];
        }
        // ──────────────────────────────────────────────────
        // End-release condensation with a condensation map.
        //
        // release[i] < 0: DOF free; == 0: fully released; > 0: spring
        // release with value release[i].  On return k holds the condensed
        // stiffness and con the 12×12 map applied to it.
        //
        // Returns false if a released-DOF block of K is singular, or if some
        // released DOFs had to be marked locally unavailable.
        // ──────────────────────────────────────────────────
        public static bool ApplyEndReleases(double[,] k, double[] release, double[,] con)
        {
            // This handles any of the 12 DOFs, with spring as well as full releases. It records
            // the displacement map in con, so a full 12-vector can later be recovered as con·u
            // from the condensed solution.
            if (k == null || release == null || con == null)
                throw new ArgumentNullException();
            if (release.Length < 12)
                throw new ArgumentException("Release vector must be 12 DOF.", nameof(release));
            // con starts as the identity map.
            for (int i = 0; i < 12; i++)
                for (int j = 0; j < 12; j++)
                    con[i, j] = (i == j) ? 1.0 : 0.0;
            // Classify per DOF: spring release -> D_kk = 1/code, full release
            // -> fully[k] = true, negative -> free.
            bool[] fully = new bool[12];
            double[] d = new double[12];
            bool anySpring = false, anyFull = false;
            for (int k0 = 0; k0 < 12; k0++)
            {
                double code = release[k0];
                if (code < 0.0) { continue; }                 // free
                if (code == 0.0) { fully[k0] = true; anyFull = true; continue; }
                // A spring code is a stiffness; its reciprocal is the flexibility placed in series
                // with the member at that DOF.
                d[k0] = 1.0 / code;
                anySpring = true;
            }
            // If every code is negative, k is left untouched and con stays the identity.
            if (!anySpring && !anyFull) return true;          // nothing released
            try
            {
                if (anySpring)
                {
                    // K_r = K · (I + D·K)⁻¹,  con_r = (I + D·K)⁻¹.
                    double[,] a = new double[12, 12];
                    for (int r2 = 0; r2 < 12; r2++)
                        for (int c2 = 0; c2 < 12; c2++)
                            a[r2, c2] = (r2 == c2 ? 1.0 : 0.0) + d[r2] * k[r2, c2];
                    // This forms the series-spring stiffness K·(I + D·K)⁻¹. For one DOF with
                    // member stiffness 100 and spring 100, (1 + 1)⁻¹ = 0.5 gives 50 = 100·100/(100
                    // + 100). A singular I + D·K throws before k or con are written, and the catch
                    // returns false.
                    double[,] con_r = Invert(a, 12);
                    double[,] k_r = new double[12, 12];
                    Multiply(12, k, con_r, k_r);
                    for (int r2 = 0; r2 < 12; r2++)
                        for (int c2 = 0; c2 < 12; c2++)
                        {
                            k[r2, c2] = k_r[r2, c2];
                            con[r2, c2] = con_r[r2, c2];
                        }
                }
                // Full releases are condensed after the spring step, on the spring-modified k, and
                // their map is multiplied onto the spring map already held in con.
                if (anyFull)
                {
                    // A fully released DOF whose row and column are already
                    // zero carries no coupling and needs no condensation.
                    for (int r2 = 0; r2 < 12; r2++)
                    {
                        if (!fully[r2]) continue;
                        // A DOF with zero row and column leaves the release set, so its con column
                        // keeps its earlier value.
                        if (ReleaseRowIsZero(k, r2)) fully[r2] = false;
                    }
                    bool stillFull = false;
                    for (int r2 = 0; r2 < 12; r2++) if (fully[r2]) { stillFull = true; break; }
                    if (stillFull)
                    {
                        bool[] condensed = fully;
                        bool localClosureFail = false;
                        bool[] localUnavailable = new bool[12];
                        // With a singular released block, DOFs are tried in ascending index order,
                        // and any DOF that makes the block singular is left out and marked
                        // unavailable. The outcome therefore depends on that order.
                        if (!ReleasedBlockRegular(k, fully))
                        {
                            // The released-DOF block is singular: add released DOFs
                            // one at a time and mark those that make it singular
                            // as locally unavailable.
                            localClosureFail = true;
                            condensed = new bool[12];
                            for (int i = 0; i < 12; i++)
                            {
                                if (!fully[i]) continue;
                                condensed[i] = true;
                                if (!ReleasedBlockRegular(k, condensed))
                                {
                                    condensed[i] = false;
                                    localUnavailable[i] = true;
                                }
                            }
                        }
                        // M has the identity on retained DOFs, −K_RR⁻¹·K_RU in the released rows
                        // and zero in the released columns.
                        double[,] m_map = CondensationMap(k, condensed);
                        // Zero the map's columns of locally unavailable DOFs.
                        if (localClosureFail)
                        {
                            // Zeroing the column of an unavailable DOF keeps its displacement out
                            // of both K·M and con·M.
                            for (int r2 = 0; r2 < 12; r2++)
                                if (localUnavailable[r2])
                                    for (int c2 = 0; c2 < 12; c2++)
                                        m_map[c2, r2] = 0.0;
                        }
                        double[,] k_r = new double[12, 12];
                        // K·M alone gives the condensed matrix. Retained rows become K_UU −
                        // K_UR·K_RR⁻¹·K_RU, released rows become K_RU − K_RR·K_RR⁻¹·K_RU = 0, and
                        // released columns are zero because those columns of M are zero.
                        Multiply(12, k, m_map, k_r);          // K · M
                        double[,] con_r = new double[12, 12];
                        Multiply(12, con, m_map, con_r);      // con · M
                        for (int r2 = 0; r2 < 12; r2++)
                            for (int c2 = 0; c2 < 12; c2++)
                            {
                                // Zero both the row and column of every locally
                                // unavailable DOF.
                                k[r2, c2] = (localClosureFail &&
                                    (localUnavailable[r2] || localUnavailable[c2])) ? 0.0 : k_r[r2, c2];
                                con[r2, c2] = con_r[r2, c2];
                            }
                        // The condensed k and con are written before false is returned, so callers
                        // receive the partial result together with the failure flag.
                        if (localClosureFail) return false;
                    }
                }
                return true;
            }
            catch (InvalidOperationException)
            {
                return false;       // singular released block
            }
        }
        // A released DOF carries no elastic coupling with the others when its
        // row and column of the local K are zero.
        private static bool ReleaseRowIsZero(double[,] k, int dof)
        {
            // The tolerance is 1e-12 of the largest diagonal magnitude, so "zero" is relative to
            // the scale of the matrix. When every diagonal entry is zero, only exact zeros count.
            double kmax = 0.0;
            double diag;
            for (int i = 0; i < 12; i++)
            {
                double d = Math.Abs(k[i, i]);
                if (d > kmax) kmax = d;
            }
            diag = kmax > 0 ? kmax * 1e-12 : 0.0;
            for (int i = 0; i < 12; i++)
                if (Math.Abs(k[dof, i]) > diag || Math.Abs(k[i, dof]) > diag) return false;
            return true;
        }
        private static bool ReleasedBlockRegular(double[,] k, bool[] released)
        {
            int nRel = 0;
            for (int i = 0; i < 12; i++) if (released[i]) nRel++;
            if (nRel == 0) return true;
            int[] rel = new int[nRel];
            int w = 0;
            for (int i = 0; i < 12; i++) if (released[i]) rel[w++] = i;
            double[,] blk = new double[nRel, nRel];
            for (int i = 0; i < nRel; i++)
                for (int j = 0; j < nRel; j++)
                    blk[i, j] = k[rel[i], rel[j]];
            // Regularity is tested by attempting the inverse with the relative pivot tolerance of
            // Invert; an empty set counts as regular.
            try { Invert(blk, nRel); return true; }
            catch (InvalidOperationException) { return false; }
        }
        /// <summary>
        /// Returns the 12×12 map M for the released set, or the identity when nothing is released.
        /// K_RR must be invertible, otherwise Invert throws.
        /// </summary>
        private static double[,] CondensationMap(double[,] k, bool[] released)
        {
            int nRel = 0;
            for (int i = 0; i < 12; i++) if (released[i]) nRel++;
            double[,] m = new double[12, 12];
            if (nRel == 0)
            {
                for (int i = 0; i < 12; i++) m[i, i] = 1.0;
                return m;
            }
            int[] rel = new int[nRel];
            int[] unr = new int[12 - nRel];
            int ri = 0, ui = 0;
            for (int i = 0; i < 12; i++)
            {
                if (released[i]) rel[ri++] = i; else unr[ui++] = i;
            }
            int nUnr = 12 - nRel;
            double[,] k_RR = new double[nRel, nRel];
            double[,] k_RU = new double[nRel, nUnr];
            for (int i = 0; i < nRel; i++)
                for (int j = 0; j < nRel; j++)
                    k_RR[i, j] = k[rel[i], rel[j]];
            for (int i = 0; i < nRel; i++)
                for (int j = 0; j < nUnr; j++)
                    k_RU[i, j] = k[rel[i], unr[j]];
            double[,] k_RR_inv = Invert(k_RR, nRel);
            // unreleased DOFs keep identity rows & columns.
            for (int i = 0; i < nUnr; i++) m[unr[i], unr[i]] = 1.0;
            // released rows: [−K_RR⁻¹·K_RU].
            for (int i = 0; i < nRel; i++)
                for (int j = 0; j < nUnr; j++)
                {
                    double s = 0;
                    for (int q = 0; q < nRel; q++) s += k_RR_inv[i, q] * k_RU[q, j];
                    // The released displacements u_R = −K_RR⁻¹·K_RU·u_U make the released rows of
                    // K·u zero for the given retained displacements.
                    m[rel[i], unr[j]] = -s;
                }
            return m;
        }
        private static void ScaleAxialTorsion(double[,] k, double s)
        {
            // Scales the axial (0, 6) and torsion (3, 9) entries and their I–J couplings by s. The
            // i % 6 == j % 6 test excludes axial-torsion cross entries, so exactly 8 entries
            // change.
            int[] idx = { 0, 6, 3, 9 };
            foreach (int i in idx)
                foreach (int j in idx)
                    if (i % 6 == j % 6) k[i, j] *= s;
        }

        /// <summary>
        /// Builds the coupled 24-DOF gap element model:
        ///   GI = hI − aI  (I-end gap length)
        ///   GJ = hJ − aJ  (J-end gap length)
        /// Returns null if any release condensation or the internal block is singular.
        /// </summary>
        public static GapChain BuildGapChain(
            double e, double a, double g, double jT, double i22, double i33, double as22, double as33,
            double Lp, double aI, double aJ, double hI, double hJ,
            double[,] kMainL0, double[] rel)
        {
            var c = new GapChain();
            c.Lp = Lp; c.AI = aI; c.AJ = aJ; c.HI = hI; c.HJ = hJ;
            // A gap counts only when GI or GJ exceeds 1e-12, so a zero or negative difference
            // gives no gap portion at that end.
            c.GI = hI - aI; c.GJ = hJ - aJ;
            c.GapI = c.GI > 1e-12; c.GapJ = c.GJ > 1e-12;
            c.Lm = Lp - hI - hJ;
            // Example: Lp = 10, aI = 0.5, aJ = 0.5 gives scale 0.9, which is applied to the axial
            // and torsion terms of both gap portions.
            double scale = (Lp - aI - aJ) / Lp;

            double[] relM = (double[])rel.Clone();
            // On a gapped end, spring codes (positive) become free for the main span, while full
            // releases (0) and free codes are kept. The spring itself is applied only in the gap
            // portion.
            if (c.GapI) for (int i = 0; i < 6; i++) if (relM[i] > 0) relM[i] = -1.0;
            if (c.GapJ) for (int i = 0; i < 6; i++) if (relM[6 + i] > 0) relM[6 + i] = -1.0;
            // kMainL0 and rel are cloned, so the caller's arrays are not changed. Any failed
            // condensation below makes the whole build return null.
            c.Kmc = (double[,])kMainL0.Clone();
            c.Conm = new double[12, 12];
            if (!ApplyEndReleases(c.Kmc, relM, c.Conm)) return null;

            if (c.GapI)
            {
                // I-end gap portion: axial/torsion stiffness scaled by
                // s = (Lp - aI - aJ) / Lp; its outer end is free, its inner end
                // takes the member's I-end releases.
                double[,] K = new double[12, 12];
                // Each gap portion is a Timoshenko member of length GI with the member's section;
                // its shear factors are kept in the chain for gap load vectors.
                FillTimoshenko(K, e, a, g, jT, i22, i33, as22, as33, c.GI, out double fgy1, out double fgz1);
                ScaleAxialTorsion(K, scale);
                double[] relG = new double[12];
                for (int i = 0; i < 6; i++) { relG[i] = -1.0; relG[6 + i] = rel[i]; }
                c.Cong1 = new double[12, 12];
                if (!ApplyEndReleases(K, relG, c.Cong1)) return null;
                c.Kg1 = K; c.FaiYg1 = fgy1; c.FaiZg1 = fgz1;
            }

            if (c.GapJ)
            {
                // K_g2 release ordering is REVERSED from K_g1.
                double[,] K = new double[12, 12];
                FillTimoshenko(K, e, a, g, jT, i22, i33, as22, as33, c.GJ, out double fgy2, out double fgz2);
                ScaleAxialTorsion(K, scale);
                double[] relG = new double[12];
                for (int i = 0; i < 6; i++) { relG[i] = rel[6 + i]; relG[6 + i] = -1.0; }
                c.Cong2 = new double[12, 12];
                if (!ApplyEndReleases(K, relG, c.Cong2)) return null;
                c.Kg2 = K; c.FaiYg2 = fgy2; c.FaiZg2 = fgz2;
            }

            // Internal DOFs: the gap-side end DOFs that carry a release.
            var intSet = new System.Collections.Generic.List<int>();
            // A junction DOF becomes internal when its code is nonzero, which covers both free
            // (negative) and spring (positive) codes. Fully released junction DOFs (code 0) are
            // left out; both the main span and the gap portion receive code 0 there.
            if (c.GapI) for (int i = 0; i < 6; i++) if (rel[i] != 0) intSet.Add(6 + i);
            if (c.GapJ) for (int i = 0; i < 6; i++) if (rel[6 + i] != 0) intSet.Add(12 + i);

            double[,] KEE = new double[24, 24];
            if (c.GapI) for (int i = 0; i < 12; i++) for (int j = 0; j < 12; j++) KEE[i, j] += c.Kg1[i, j];
            // Without a gap at an end, the main span attaches directly to the outer joint (0 or
            // 18). The unused junction's rows and columns stay empty and belong to neither the
            // external nor the internal set.
            int iMainEE = c.GapI ? 6 : 0;
            int jMainEE = c.GapJ ? 12 : 18;
            for (int i = 0; i < 12; i++)
                for (int j = 0; j < 12; j++) KEE[(i < 6 ? iMainEE + i : jMainEE + i - 6), (j < 6 ? iMainEE + j : jMainEE + j - 6)] += c.Kmc[i, j];
            if (c.GapJ) for (int i = 0; i < 12; i++) for (int j = 0; j < 12; j++) KEE[12 + i, 12 + j] += c.Kg2[i, j];

            c.Int = intSet.ToArray();
            int mInt = c.Int.Length;
            int[] irel = new int[12];
            // External order maps 0–5 to extended 0–5 and 6–11 to 18–23, the same mapping as
            // GapChain.ExtIdx.
            for (int t = 0; t < 12; t++) irel[t] = (t < 6 ? t : t - 6 + 18);

            // K_EE in external order.
            double[,] Keii = new double[12, 12];
            for (int r = 0; r < 12; r++)
                for (int cidx = 0; cidx < 12; cidx++)
                    Keii[r, cidx] = KEE[irel[r], irel[cidx]];

            c.KeiKiiInv = new double[12, mInt];
            c.PhiI = new double[mInt, 12];
            c.KiiInv = new double[mInt, mInt];

            // This happens, for example, when every junction code is 0. KeiKiiInv, PhiI and KiiInv
            // are then zero-sized, and CombineLoads and Expand skip their internal loops.
            if (mInt == 0)
            {
                // No internal DOFs → K_E IS the local element stiffness
                // and ΦI is empty.
                c.Kab = Keii;
                return c;
            }

            // Form K_EI (12 × mInt), K_IE (mInt × 12) and K_II (mInt × mInt).
            double[,] Kei = new double[12, mInt];
            double[,] Kie = new double[mInt, 12];
            double[,] Kii = new double[mInt, mInt];
            for (int row = 0; row < 12; row++)
                for (int col = 0; col < mInt; col++)
                {
                    Kei[row, col] = KEE[irel[row], c.Int[col]];
                    Kie[col, row] = KEE[c.Int[col], irel[row]];
                }
            for (int row = 0; row < mInt; row++)
                for (int col = 0; col < mInt; col++)
                    Kii[row, col] = KEE[c.Int[row], c.Int[col]];

            // Invert K_II once.  A singular sub-system aborts the gap chain (null).
            double[,] KiiInv;
            // A singular K_II makes BuildGapChain return null.
            try { KiiInv = Invert(Kii, mInt); }
            catch (InvalidOperationException) { return null; }
            c.KiiInv = KiiInv;

            // K_EI · K_II^{-1} (12 × mInt).
            Multiply(12, mInt, mInt, Kei, KiiInv, c.KeiKiiInv);

            // K_ab = K_EE − K_EI · K_II^{-1} · K_IE.
            double[,] kCorr = new double[12, 12];
            // Schur complement: the external stiffness with the internal junction DOFs eliminated.
            // KeiKiiInv is kept for condensing loads in CombineLoads.
            Multiply(12, mInt, 12, c.KeiKiiInv, Kie, kCorr);
            for (int r = 0; r < 12; r++)
                for (int col = 0; col < 12; col++)
                    c.Kab[r, col] = Keii[r, col] - kCorr[r, col];

            // PhiI = −K_II^{-1} · K_IE (mInt × 12).
            double[,] kiiInvKie = new double[mInt, 12];
            // PhiI gives the internal displacements caused by unit external displacements with no
            // internal load; Expand uses it to recover the junctions.
            Multiply(mInt, mInt, 12, KiiInv, Kie, kiiInvKie);
            for (int r = 0; r < mInt; r++)
                for (int c2 = 0; c2 < 12; c2++)
                    c.PhiI[r, c2] = -kiiInvKie[r, c2];

            return c;
        }

        /// <summary>
        /// Adds a linearly varying distributed load over [xa, xb] with
        /// magnitudes qa, qb at xa, xb to f (additive), integrated with
        /// 4-point Gauss quadrature through the shape functions.
        /// </summary>
        public static void GapDistLoad(double[] f, double L, double fy, double fz, double[] comps,
            double xa, double xb, double qa, double qb)
        {
            // Nothing is added for an empty or reversed interval or a non-positive length. comps
            // gives the load direction along local axes 1, 2 and 3 and must hold at least three
            // entries.
            if (xb <= xa || L <= 0) return;
            // Gauss–Legendre nodes and weights on [−1, 1]; the weights sum to 2, so the mapped
            // weights sum to the interval length. A linear load times the cubic shape functions is
            // a quartic, which four points integrate exactly.
            double[] gn = { -0.8611363115940526, -0.3399810435848563, 0.3399810435848563, 0.8611363115940526 };
            double[] gw = { 0.3478548451374538, 0.6521451548625461, 0.6521451548625461, 0.3478548451374538 };
            double range = xb - xa;
            for (int g = 0; g < 4; g++)
            {
                // Maps node ξ to x = xa + (range/2)(1 + ξ) with weight (range/2)·w. Each point
                // then acts as a point load of size q(x)·weight.
                double x = xa + 0.5 * range * (1.0 + gn[g]);
                double w = 0.5 * range * gw[g];
                // linear interpolation between the endpoint magnitudes.
                double mag = qa + (qb - qa) * (x - xa) / range;
                AddPointShape(f, L, fy, fz, comps, x, mag * w);
            }
        }

        /// <summary>
        /// Adds a point load P at X to f (additive) through the 12 local
        /// DOF shape functions.
        /// </summary>
        public static void GapPointLoad(double[] f, double L, double fy, double fz, double[] comps, double X, double P)
        {
            // With GapEulerFef false and fy = fz = 0, this matches PointLoadLocal; for example, P
            // = 12, L = 4, X = 1 gives 10.125 at U2 of I. Unlike PointLoadLocal, it adds into f
            // instead of overwriting it.
            AddPointShape(f, L, fy, fz, comps, X, P);
        }

        private static void AddPointShape(double[] f, double L, double fy, double fz, double[] comps, double X, double P)
        {
            // Euler–Bernoulli shape functions: drop the shear factors.
            if (GapEulerFef)
            {
                // GapEulerFef is a static field, so changing it affects every later gap load, not
                // just one call.
                fy = 0;
                fz = 0;
            }
            double L2 = L * L, L3 = L2 * L;
            double x = X, x2 = x * x, x3 = x2 * x;
            if (comps[0] != 0)
            {
                f[0] += comps[0] * P * (1.0 - x / L);
                f[6] += comps[0] * P * (x / L);
            }
            if (comps[1] != 0)
            {
                // Load along local axis 2: DOFs 1, 5 (I) and 7, 11 (J).
                double D = 1.0 / (L3 * (1.0 + fy));
                // At x = 0 Ni2 = 1, and at x = L it is 0. With fy = 0, Mi2 = x(L − x)²/L² and Mj2
                // = −x²(L − x)/L², which are the fixed-end moments PointLoadLocal uses.
                double Ni2 = D * (2 * x3 - 3 * L * x2 - fy * L2 * x + L3 * (1.0 + fy));
                double Mi2 = D * (L * x3 - L2 * (2.0 + fy / 2.0) * x2 + L3 * (1.0 + fy / 2.0) * x);
                double Nj2 = D * (-2 * x3 + 3 * L * x2 + fy * L2 * x);
                double Mj2 = D * (L * x3 - L2 * (1.0 - fy / 2.0) * x2 - fy * L3 * x / 2.0);
                f[1] += comps[1] * P * Ni2;
                f[5] += comps[1] * P * Mi2;
                f[7] += comps[1] * P * Nj2;
                f[11] += comps[1] * P * Mj2;
            }
            if (comps[2] != 0)
            {
                // Load along local axis 3: DOFs 2, 4 (I) and 8, 10 (J),
                // moments with the sign pattern of FillTimoshenko.
                double D = 1.0 / (L3 * (1.0 + fz));
                double Ni = D * (2 * x3 - 3 * L * x2 - fz * L2 * x + L3 * (1.0 + fz));
                double Mi = D * (L * x3 - L2 * (2.0 + fz / 2.0) * x2 + L3 * (1.0 + fz / 2.0) * x);
                double Nj = D * (-2 * x3 + 3 * L * x2 + fz * L2 * x);
                double Mj = D * (L * x3 - L2 * (1.0 - fz / 2.0) * x2 - fz * L3 * x / 2.0);
                f[2] += comps[2] * P * Ni;
                // Moments in the U3/R2 plane are subtracted, matching the negative k[2,4] of
                // FillTimoshenko and the axis-3 signs of UniformLoadLocal and PointLoadLocal.
                f[4] -= comps[2] * P * Mi;
                f[8] += comps[2] * P * Nj;
                f[10] -= comps[2] * P * Mj;
            }
        }
        /// <summary>
        /// Handles square matrices only; the size is taken from the first dimension.
        /// </summary>
        private static double[,] Transpose(double[,] a)
        {
            int n = a.GetLength(0);
            double[,] r = new double[n, n];
            for (int i = 0; i < n; i++)
                for (int j = 0; j < n; j++)
                    r[j, i] = a[i, j];
            return r;
        }
        /// <summary>
        /// c = a·b for n×n arrays. c must not be the same array as a or b, since each entry is
        /// written while later entries still read the inputs.
        /// </summary>
        private static void Multiply(int n, double[,] a, double[,] b, double[,] c)
        {
            for (int i = 0; i < n; i++)
                for (int j = 0; j < n; j++)
                {
                    double s = 0;
                    for (int k = 0; k < n; k++) s += a[i, k] * b[k, j];
                    c[i, j] = s;
                }
        }
        /// <summary>
        /// c (r1×c2) = a (r1×c1)·b (c1×c2), with the same no-aliasing rule as the square version.
        /// </summary>
        private static void Multiply(int r1, int c1, int c2, double[,] a, double[,] b, double[,] c)
        {
            for (int i = 0; i < r1; i++)
                for (int j = 0; j < c2; j++)
                {
                    double s = 0;
                    for (int k = 0; k < c1; k++) s += a[i, k] * b[k, j];
                    c[i, j] = s;
                }
        }
        /// <summary>
        /// Returns a new array and leaves a unchanged; only the leading n×n block of a is read.
        /// </summary>
        private static double[,] Invert(double[,] a, int n)
        {
            double[,] m = new double[n, n];
            // Build an augmented identity [A | I] and Gauss-Jordan
            // eliminate the left block to I; the right block is then A^-1.
            double[,] id = new double[n, n];
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < n; j++) m[i, j] = a[i, j];
                id[i, i] = 1.0;
            }
            // Scale near-singular tolerance to the matrix magnitude.
            double amax = 0.0;
            for (int i = 0; i < n; i++) amax = Math.Max(amax, Math.Abs(a[i, i]));
            // The tolerance is 1e-12 times the largest diagonal magnitude of the input. Example: a
            // largest diagonal of 1e6 gives tol = 1e-6. An all-zero diagonal uses 1e-300.
            double tol = amax > 0 ? (1e-12 * amax) : 1e-300;
            for (int i = 0; i < n; i++)
            {
                // Partial pivoting: the largest remaining magnitude in column i is swapped up, and
                // the same row swap is applied to the right-hand block.
                int piv = i;
                double best = Math.Abs(m[i, i]);
                for (int r = i + 1; r < n; r++)
                {
                    if (Math.Abs(m[r, i]) > best) { best = Math.Abs(m[r, i]); piv = r; }
                }
                // The exception is thrown for every matrix inverted here, including I + D·K and
                // K_II; callers catch it by type.
                if (best < tol) throw new InvalidOperationException("Released-DOF block is singular.");
                if (piv != i)
                {
                    SwapRows(m, i, piv, n);
                    SwapRows(id, i, piv, n);
                }
                double d = m[i, i];
                // After the pivot row is normalised, column i is cleared in every other row, above
                // and below, which leaves the identity on the left.
                for (int j = 0; j < n; j++) { m[i, j] /= d; id[i, j] /= d; }
                for (int r = 0; r < n; r++)
                {
                    if (r == i) continue;
                    double f = m[r, i];
                    for (int q = 0; q < n; q++) { m[r, q] -= f * m[i, q]; id[r, q] -= f * id[i, q]; }
                }
            }
            return id;
        }
        private static void SwapRows(double[,] m, int r1, int r2, int n)
        {
            for (int j = 0; j < n; j++)
            {
                double t = m[r1, j]; m[r1, j] = m[r2, j]; m[r2, j] = t;
            }
        }
        /// <summary>Gap chain built once per gapped member: the condensed
        /// main and gap stiffnesses with their condensation maps, the internal
        /// DOF set, K_EI·K_II^{-1} and the internal recovery matrix.</summary>
        public sealed class GapChain
        {
            /// <summary>
            /// GI = HI − AI and GJ = HJ − AJ as set by BuildGapChain. GapI and GapJ decide which
            /// blocks of the extended frame are occupied.
            /// </summary>
            public bool GapI, GapJ;
            public double Lp, AI, AJ, HI, HJ, Lm, GI, GJ;
            public double[,] Kmc;            // reduced main-span     (12×12)
            public double[,] Conm;           // main-span condensation (12×12)
            public double[,] Kg1, Cong1;     // gap portion 1          (12×12)
            public double[,] Kg2, Cong2;     // gap portion 2          (12×12)
            public double FaiYg1, FaiZg1, FaiYg2, FaiZg2;  // gap-portion shear factors
            public int[] Int;                // internal DOFs, extended-frame index
            public double[,] KeiKiiInv;      // (12 × mInt) = K_EI · K_II^{-1}
            public double[,] PhiI;           // (mInt × 12) = −K_II^{-1} · K_IE
            public double[,] KiiInv;         // (mInt × mInt) = K_II^{-1}
            // element stiffness K_e = K_EE − K_EI·K_II^{-1}·K_IE
            public double[,] Kab = new double[12, 12];

            /// <summary>External DOF (0..5 = I-joint, 6..11 = J-joint)
            /// → extended-frame index (0..23).</summary>
            private static int ExtIdx(int e) { return e < 6 ? e : e + 12; }

            /// <summary>Condense a 12-vector through CON_g1 (CON^T f).</summary>
            public double[] CondGap1(double[] f)
            {
                return Cong1 == null || f == null ? null : MulT(Cong1, f);
            }
            public double[] CondGap2(double[] f)
            {
                return Cong2 == null || f == null ? null : MulT(Cong2, f);
            }
            /// <summary>
            /// Multiplies by the transpose of c without forming it; MulV below multiplies by c
            /// itself.
            /// </summary>
            private static double[] MulT(double[,] c, double[] f)
            {
                double[] r = new double[12];
                for (int t = 0; t < 12; t++)
                {
                    double s = 0;
                    for (int o = 0; o < 12; o++) s += c[o, t] * f[o];
                    r[t] = s;
                }
                return r;
            }

            /// <summary>Assembles the extended load vector and condenses it:
            /// f*_e = f_E − K_EI K_II^{-1} f_I. When uILoad is given it receives
            /// K_II^{-1} f_I, the internal displacements these loads cause with
            /// the external DOFs held, for Expand.</summary>
            public double[] CombineLoads(double[] fMain, double[] fg1, double[] fg2, double[] uILoad = null)
            {
                // fExt is assembled fresh on each call, and the input arrays are not modified.
                // fMain is indexed without a null check, while fg1 and fg2 are skipped when null
                // or when that gap is absent.
                double[] fExt = new double[24];
                int iMainEE = GapI ? 6 : 0;
                int jMainEE = GapJ ? 12 : 18;
                // fMain in external order; assign to extended.
                for (int t = 0; t < 12; t++)
                    fExt[t < 6 ? iMainEE + t : jMainEE + t - 6] += fMain[t];
                // fg1 and fg2 use each gap portion's own 12-DOF order, which lines up directly
                // with extended 0–11 and 12–23.
                if (GapI && fg1 != null) for (int t = 0; t < 12; t++) fExt[t] += fg1[t];
                if (GapJ && fg2 != null) for (int t = 0; t < 12; t++) fExt[12 + t] += fg2[t];
                double[] fStar = new double[12];
                for (int t = 0; t < 12; t++)
                {
                    // Example: with one internal DOF n and KeiKiiInv[t, n] = 0.5, an internal load
                    // of 4 lowers external entry t by 2.
                    double v = fExt[ExtIdx(t)];
                    for (int n = 0; n < Int.Length; n++) v -= KeiKiiInv[t, n] * fExt[Int[n]];
                    fStar[t] = v;
                }
                // uILoad must hold at least Int.Length entries. It receives the load-only part of
                // the internal displacements, which Expand adds back.
                if (uILoad != null)
                    for (int k = 0; k < Int.Length; k++)
                    {
                        double v = 0;
                        for (int n = 0; n < Int.Length; n++) v += KiiInv[k, n] * fExt[Int[n]];
                        uILoad[k] = v;
                    }
                return fStar;
            }

            /// <summary>Expands the external-DOF solution to the extended
            /// DOFs, recovers the internal DOFs (u_I = Φ_I u_E + K_II^{-1} f_I,
            /// the second term from CombineLoads' uILoad, none when null), then
            /// maps the main span and each gap portion through its condensation.</summary>
            public void Expand(double[] uE, double[] uILoad, out double[] uMain, out double[] uG1, out double[] uG2)
            {
                // uE is in external order, and uILoad is read as the vector CombineLoads filled;
                // null adds no load term.
                double[] uExt = new double[24];
                for (int t = 0; t < 12; t++) uExt[ExtIdx(t)] = uE[t];
                // Recover the internal DOFs: u_I = PhiI · u_E + K_II^{-1} · f_I.
                for (int k = 0; k < Int.Length; k++)
                {
                    // Fully released junction DOFs are neither external nor internal and stay 0 in
                    // uExt. For a DOF condensed by a map, that map's column is zero, so the 0 does
                    // not affect the result.
                    double v = uILoad != null ? uILoad[k] : 0;
                    for (int t = 0; t < 12; t++) v += PhiI[k, t] * uE[t];
                    uExt[Int[k]] = v;
                }
                int iMainEE = GapI ? 6 : 0;
                int jMainEE = GapJ ? 12 : 18;
                double[] uHat = new double[12];
                double[] uHg1 = new double[12];
                double[] uHg2 = new double[12];
                // Main-span end DOFs are read from the positions where CombineLoads placed fMain;
                // Conm then restores the displacements at its released DOFs.
                for (int t = 0; t < 12; t++) uHat[t] = uExt[t < 6 ? iMainEE + t : jMainEE + t - 6];
                uMain = MulV(Conm, uHat);
                if (GapI)
                {
                    // I-end gap portion: extended-frame 0..11.
                    for (int t = 0; t < 12; t++) uHg1[t] = uExt[t];
                    uG1 = MulV(Cong1, uHg1);
                }
                else uG1 = null;
                if (GapJ)
                {
                    // J-end gap portion: extended-frame 12..23.
                    for (int t = 0; t < 12; t++) uHg2[t] = uExt[12 + t];
                    uG2 = MulV(Cong2, uHg2);
                }
                else uG2 = null;
            }
            private static double[] MulV(double[,] c, double[] v)
            {
                double[] r = new double[12];
                for (int o = 0; o < 12; o++)
                {
                    double s = 0;
                    for (int t = 0; t < 12; t++) s += c[o, t] * v[t];
                    r[o] = s;
                }
                return r;
            }
        }
    }
}
