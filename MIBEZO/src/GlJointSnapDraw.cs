using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// Shared snap hit-test for castle/cable/link draw — delegates to <see cref="GlFrameOsnap"/>
    /// and maps the result to a structural joint where one coincides.
    /// </summary>
    internal static class GlJointSnapDraw
    {
        /// <summary>
        /// Structural tolerance for "joint coincides" checks.
        /// </summary>
        private const double JointCoincideTol = 0.001;

        /// <summary>
        /// Resolve snap for draw rubber-band and click commit. When <paramref name="geomSnap"/>
        /// is false, caller should do camera view-plane pick.
        /// </summary>
        public static bool TryResolve(
            int mouseX,
            int mouseY,
            int viewW,
            int viewH,
            double startX,
            double startY,
            double startZ,
            out int jointIndex,
            out GlFrameOsnap.Result snap,
            out bool geomSnap)
        {
            // Outputs are reset first so callers see no joint and no geometry on every early
            // return.
            jointIndex = 0;
            snap = default(GlFrameOsnap.Result);
            geomSnap = false;
            // A view under 2 px in either dimension cannot be projected usefully, so no snap is
            // tried.
            if (viewW < 2 || viewH < 2)
                return false;
            // The filter is cleared before applying the active work plane and cleared again in
            // finally, so no plane filter leaks into other osnap users even on an exception.
            GlFrameOsnap.ClearPlaneFilter();
            GlFrameOsnap.TryApplyActiveDrawWorkPlane();
            try
            {
                if (!GlFrameOsnap.TryResolve(
                        mouseX, mouseY, viewW, viewH,
                        startX, startY, startZ,
                        false,
                        out snap) || !snap.Hit)
                    return false;
                string lt = snap.LegacyType ?? string.Empty;
                // A hit only on the work plane is not a geometric snap, so callers fall back to
                // their own plane picks.
                geomSnap = !string.IsNullOrEmpty(lt) && lt != "WorkPlane";
                jointIndex = ResolveJointIndex(snap);
                return true;
            }
            finally
            {
                GlFrameOsnap.ClearPlaneFilter();
            }
        }

        /// <summary>Map snap result to a structural joint index (0 if none).</summary>
        public static int ResolveJointIndex(GlFrameOsnap.Result snap)
        {
            if (!snap.Hit) return 0;
            string lt = snap.LegacyType ?? string.Empty;
            if (lt == "Joints" && snap.EntityIndex > 0)
                return snap.EntityIndex;
            // Non-joint snaps (midpoints, intersections, ...) still map to a joint within 0.001 in
            // each distance, so a commit reuses it rather than creating a duplicate.
            return FindJointAt(snap.X, snap.Y, snap.Z, JointCoincideTol);
        }

        public static int FindJointAt(double x, double y, double z, double tol)
        {
            // Compares squared distances to avoid a square root; with tol 0.001 the bound is 1e-6.
            double tol2 = tol * tol;
            int best = 0;
            double bestD2 = tol2;
            int n = StructuralModelAnalysisBridge.GetJointCount();
            for (int j = 1; j <= n; j++)
            {
                if (StructuralModelAnalysisBridge.GetVisible(j) != 0)
                    continue;
                double dx = StructuralModelAnalysisBridge.GetX(j) - x;
                double dy = StructuralModelAnalysisBridge.GetY(j) - y;
                double dz = StructuralModelAnalysisBridge.GetZ(j) - z;
                double d2 = dx * dx + dy * dy + dz * dz;
                // Uses <= so on equal distance the highest-numbered joint wins; 0 means none
                // within tolerance.
                if (d2 <= bestD2)
                {
                    bestD2 = d2;
                    best = j;
                }
            }
            return best;
        }
    }
}
