/*
 * Builds a world-space basis for a beam from its two joints, their end offsets, the section depth
 * and the rotate angle, then maps local rebar points into world coordinates. Build reads all
 * inputs through the bridge and returns a FrameBasis. ToWorld takes that basis by ref for each
 * point, so Build must run before any ToWorld call.
 */
using System;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// Ánh xạ local → world cho geometry thép cấp dầm.
    /// </summary>
    public static class GlJaezRebarMap
    {
        public struct FrameBasis
        {
            /// <summary>
            /// Start and end points, each being a joint position plus its offset, taken after any
            /// swap.
            /// </summary>
            public double X1, Y1, Z1, X2, Y2, Z2;
            public double CosA, SinA;
            /// <summary>
            /// Cosine and sine of the rotate angle after the sign rule for level beams.
            /// </summary>
            public double CosR, SinR;
            /// <summary>
            /// Half the section depth. It is zero when no section is found or no depth field is
            /// positive.
            /// </summary>
            public double HalfD;
            public bool HasRotate;
            /// <summary>True khi z1==z2 và góc xoay dầm bằng 0.</summary>
            public bool JointAtTop;
        }

        /// <summary>anyStart==2 hoán khớp 1↔2 trước khi tính basis.</summary>
        public static FrameBasis Build(int firstBeam, int anyStart)
        {
            int j1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(firstBeam);
            int j2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(firstBeam);
            double dx1 = StructuralModelAnalysisBridge.GetFrameDeltaX1(firstBeam);
            double dy1 = StructuralModelAnalysisBridge.GetFrameDeltaY1(firstBeam);
            double dz1 = StructuralModelAnalysisBridge.GetFrameDeltaZ1(firstBeam);
            double dx2 = StructuralModelAnalysisBridge.GetFrameDeltaX2(firstBeam);
            double dy2 = StructuralModelAnalysisBridge.GetFrameDeltaY2(firstBeam);
            double dz2 = StructuralModelAnalysisBridge.GetFrameDeltaZ2(firstBeam);

            int startJ, endJ;
            double sDx, sDy, sDz, eDx, eDy, eDz;
            // Any value other than 2 keeps joint 1 as the start.
            if (anyStart == 2)
            {
                startJ = j2; endJ = j1;
                sDx = dx2; sDy = dy2; sDz = dz2;
                eDx = dx1; eDy = dy1; eDz = dz1;
            }
            else
            {
                startJ = j1; endJ = j2;
                sDx = dx1; sDy = dy1; sDz = dz1;
                eDx = dx2; eDy = dy2; eDz = dz2;
            }

            var b = new FrameBasis();
            b.X1 = StructuralModelAnalysisBridge.GetX(startJ) + sDx;
            b.Y1 = StructuralModelAnalysisBridge.GetY(startJ) + sDy;
            b.Z1 = StructuralModelAnalysisBridge.GetZ(startJ) + sDz;
            b.X2 = StructuralModelAnalysisBridge.GetX(endJ) + eDx;
            b.Y2 = StructuralModelAnalysisBridge.GetY(endJ) + eDy;
            b.Z2 = StructuralModelAnalysisBridge.GetZ(endJ) + eDz;

            // For a beam running from (0,0) to (0,5), alpha is π/2, so CosA is 0 and SinA is 1.
            double alpha = Math.Atan2(b.Y2 - b.Y1, b.X2 - b.X1);
            b.CosA = Math.Cos(alpha);
            b.SinA = Math.Sin(alpha);

            int secIdx = StructuralModelAnalysisBridge.GetFrameSection(firstBeam);
            StructuralSection sec;
            double depthMm = 0.0;
            // Uses the first field above 1e-9 in this order, so zero or negative depths count as
            // missing.
            if (SectionStoreAccess.TryGetSection(secIdx, out sec) && sec != null)
            {
                var draft = sec.Draft;
                if (sec.Depth > 1e-9) depthMm = sec.Depth;
                else if (sec.Height > 1e-9) depthMm = sec.Height;
                else if (draft != null && draft.Depth > 1e-9) depthMm = draft.Depth;
                else if (draft != null && draft.Height > 1e-9) depthMm = draft.Height;
                else if (sec.D > 1e-9) depthMm = sec.D;
                else if (sec.HT > 1e-9) depthMm = sec.HT;
            }
            b.HalfD = depthMm * 0.5;

            double rotateDeg = StructuralModelAnalysisBridge.GetFrameRotateAngle(firstBeam);
            double rotateRad = rotateDeg * Math.PI / 180.0;

            // Recomputed in the original j1/j2 order, so the level test and the sign flip do not
            // depend on anyStart.
            double j1x = StructuralModelAnalysisBridge.GetX(j1) + dx1;
            double j1y = StructuralModelAnalysisBridge.GetY(j1) + dy1;
            double j1z = StructuralModelAnalysisBridge.GetZ(j1) + dz1;
            double j2x = StructuralModelAnalysisBridge.GetX(j2) + dx2;
            double j2y = StructuralModelAnalysisBridge.GetY(j2) + dy2;
            double j2z = StructuralModelAnalysisBridge.GetZ(j2) + dz2;
            bool zSame = Math.Abs(j1z - j2z) < 1e-9;
            // JointAtTop CHỈ khi z1−z2=0 và góc xoay=0.
            b.JointAtTop = zSame && Math.Abs(rotateRad) < 1e-8;

            // On a level beam the angle is negated when j1x ≥ j2x, or when the x values match and
            // j1y > j2y. For example, with j1x=10 and j2x=0, 30° becomes −30°. Sloped beams keep
            // the angle unchanged.
            if (zSame)
            {
                if (Math.Abs(j1x - j2x) > 1e-9)
                {
                    if (j1x >= j2x) rotateRad = -rotateRad;
                }
                else if (j1y > j2y)
                {
                    rotateRad = -rotateRad;
                }
            }

            b.HasRotate = Math.Abs(rotateRad) > 1e-8;
            b.CosR = Math.Cos(rotateRad);
            b.SinR = Math.Sin(rotateRad);
            return b;
        }

        /// <summary>
        ///   q = yl; r = (D/2) − zl;
        ///   nếu hasRotate: q' = q·cos(γ1) − r·sin(γ1); r' = q·sin(γ1) + r·cos(γ1);
        ///   world: wx = X1 + x·cosA + q·sinA; wy = Y1 + x·sinA − q·cosA;
        ///   wz: jointTop ? (Z1 − D/2 + r') : (Z1 + r').
        /// </summary>
        public static void ToWorld(ref FrameBasis b, double xl, double yl, double zl,
                                   out double x, out double y, out double z)
        {
            double q = yl;
            // r equals HalfD at zl=0 and 0 at zl=HalfD, so the rotation below turns (q,r) about
            // the local point yl=0, zl=HalfD.
            double r = b.HalfD - zl;

            if (b.HasRotate)
            {
                double qRot = q * b.CosR - r * b.SinR;
                double rRot = q * b.SinR + r * b.CosR;
                q = qRot;
                r = rRot;
            }

            // q moves along the perpendicular (SinA, −CosA). With alpha=0 this gives x=X1+xl and
            // y=Y1−q.
            x = b.X1 + xl * b.CosA + q * b.SinA;
            y = b.Y1 + xl * b.SinA - q * b.CosA;

            // Without rotation, with HalfD=250 and zl=50, the joint-at-top case gives Z1−50,
            // otherwise Z1+200.
            z = b.JointAtTop ? (b.Z1 - b.HalfD + r) : (b.Z1 + r);
        }
    }
}
