using System;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// Keeps a rectangular footing rectangular while one corner is dragged in plan: the opposite
    /// corner stays, the two neighbouring corners slide along the rectangle's axes.
    /// </summary>
    public static class FootingRectConstraint
    {
        /// <summary>Cosine below which two edges count as square.</summary>
        private const double SquareTolerance = 0.01;

        /// <summary>
        /// For a footing with four corners at right angles: the neighbouring, previous and
        /// opposite corners of vert (1-based, cyclic) with their joints, the unit axes from the
        /// opposite corner toward the previous (u) and next (v) corner, and the original plan
        /// positions. False for any other shell.
        /// </summary>
        public static bool TryCaptureCornerEdit(int shell, int vert,
            out int prevVert, out int nextVert, out int oppVert,
            out int prevJoint, out int nextJoint, out int oppJoint,
            out double ux, out double uy, out double vx, out double vy,
            out double oppX, out double oppY,
            out double origPrevX, out double origPrevY, out double origNextX, out double origNextY)
        {
            prevVert = nextVert = oppVert = prevJoint = nextJoint = oppJoint = 0;
            ux = uy = vx = vy = oppX = oppY = origPrevX = origPrevY = origNextX = origNextY = 0;
            if (shell <= 0 || StructuralModelAnalysisBridge.GetShellType(shell) != (int)eShellType.eFooting) return false;
            if (StructuralModelAnalysisBridge.GetShellPointNumbers(shell) != 4 || vert < 1 || vert > 4) return false;

            prevVert = vert == 1 ? 4 : vert - 1;
            nextVert = vert == 4 ? 1 : vert + 1;
            oppVert = (vert + 1) % 4 + 1;
            int cornerJoint = StructuralModelAnalysisBridge.GetShellJointNo(shell, vert);
            prevJoint = StructuralModelAnalysisBridge.GetShellJointNo(shell, prevVert);
            nextJoint = StructuralModelAnalysisBridge.GetShellJointNo(shell, nextVert);
            oppJoint = StructuralModelAnalysisBridge.GetShellJointNo(shell, oppVert);
            if (cornerJoint <= 0 || prevJoint <= 0 || nextJoint <= 0 || oppJoint <= 0) return false;

            double cx = StructuralModelAnalysisBridge.GetX(cornerJoint), cy = StructuralModelAnalysisBridge.GetY(cornerJoint);
            origPrevX = StructuralModelAnalysisBridge.GetX(prevJoint);
            origPrevY = StructuralModelAnalysisBridge.GetY(prevJoint);
            origNextX = StructuralModelAnalysisBridge.GetX(nextJoint);
            origNextY = StructuralModelAnalysisBridge.GetY(nextJoint);
            oppX = StructuralModelAnalysisBridge.GetX(oppJoint);
            oppY = StructuralModelAnalysisBridge.GetY(oppJoint);

            double lu = Math.Sqrt((origPrevX - oppX) * (origPrevX - oppX) + (origPrevY - oppY) * (origPrevY - oppY));
            double lv = Math.Sqrt((origNextX - oppX) * (origNextX - oppX) + (origNextY - oppY) * (origNextY - oppY));
            if (lu < 1e-9 || lv < 1e-9) return false;
            ux = (origPrevX - oppX) / lu; uy = (origPrevY - oppY) / lu;
            vx = (origNextX - oppX) / lv; vy = (origNextY - oppY) / lv;
            // All four angles must be right angles: the axes at the opposite corner, and the
            // dragged corner sitting where the rectangle puts it.
            if (Math.Abs(ux * vx + uy * vy) > SquareTolerance) return false;
            double ex = oppX + (origPrevX - oppX) + (origNextX - oppX), ey = oppY + (origPrevY - oppY) + (origNextY - oppY);
            double diag = Math.Max(lu, lv);
            if (Math.Sqrt((ex - cx) * (ex - cx) + (ey - cy) * (ey - cy)) > SquareTolerance * diag) return false;
            return true;
        }

        /// <summary>
        /// Neighbouring corners for the dragged corner (dx, dy) with the opposite corner fixed:
        /// the previous one on the u axis, the next one on the v axis; edgeU/edgeV are the signed
        /// edge lengths along u and v.
        /// </summary>
        public static void ComputeAdjacentFromDragged(double dragX, double dragY, double oppX, double oppY,
            double ux, double uy, double vx, double vy,
            out double prevX, out double prevY, out double nextX, out double nextY,
            out double edgeU, out double edgeV)
        {
            double dx = dragX - oppX, dy = dragY - oppY;
            edgeU = dx * ux + dy * uy;
            edgeV = dx * vx + dy * vy;
            prevX = oppX + edgeU * ux;
            prevY = oppY + edgeU * uy;
            nextX = oppX + edgeV * vx;
            nextY = oppY + edgeV * vy;
        }

        /// <summary>True when either edge is shorter than minLen (or turned inside out).</summary>
        public static bool EdgesTooShort(double edgeU, double edgeV, double minLen)
        {
            return edgeU < minLen || edgeV < minLen;
        }
    }
}
