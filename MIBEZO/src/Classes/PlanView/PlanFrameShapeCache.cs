/*
 * Decides whether a frame's already-built shape points can be reused by reprojecting them rather
 * than rebuilding them, using a per-frame fingerprint of the properties the shape depends on.
 * MarkH or MarkV records the fingerprint for one orientation, and TryReprojectH or TryReprojectV
 * later rereads the same properties and, on a match, maps the stored model-space points through
 * the current pan and zoom. State lives in parallel arrays indexed by frame number, and index 0 is
 * never used. Marking one orientation clears the other, so a frame is valid for at most one at a
 * time.
 */
using System;
using MIBEZO.Core.Model;

namespace MIBEZO.Classes.PlanView
{
    public static class PlanFrameShapeCache
    {
        /// <summary>
        /// Shared length of every array; it is zero until the first Ensure, so index reads are
        /// checked against it.
        /// </summary>
        static int _cap;
        /// <summary>
        /// Clearing these flags is how invalidation works; the stored fingerprint values are left
        /// in place.
        /// </summary>
        static bool[] _validH;
        static bool[] _validV;
        static int[] _fj, _sj, _sec, _nPts;
        static double[] _rot, _dx1, _dy1, _dx2, _dy2;

        /// <summary>
        /// Grows all arrays together so they stay the same length, at least doubling with a floor
        /// of 64: from empty, i = 5 gives 64, and then i = 64 gives 128. Array.Resize allocates
        /// when an array is still null.
        /// </summary>
        static void Ensure(int i)
        {
            if (i < _cap) return;
            int nc = Math.Max(i + 1, Math.Max(64, _cap * 2));
            Array.Resize(ref _validH, nc);
            Array.Resize(ref _validV, nc);
            Array.Resize(ref _fj, nc);
            Array.Resize(ref _sj, nc);
            Array.Resize(ref _sec, nc);
            Array.Resize(ref _nPts, nc);
            Array.Resize(ref _rot, nc);
            Array.Resize(ref _dx1, nc);
            Array.Resize(ref _dy1, nc);
            Array.Resize(ref _dx2, nc);
            Array.Resize(ref _dy2, nc);
            _cap = nc;
        }

        public static void InvalidateAll()
        {
            if (_validH != null) Array.Clear(_validH, 0, _validH.Length);
            if (_validV != null) Array.Clear(_validV, 0, _validV.Length);
        }

        public static void Invalidate(int i)
        {
            if (i <= 0 || i >= _cap) return;
            _validH[i] = false;
            _validV[i] = false;
        }

        /// <summary>
        /// Joint and section numbers must match exactly, while rotation and the end offsets allow
        /// tiny absolute differences (1e-12 and 1e-9).
        /// </summary>
        static bool FingerprintMatches(int i, int fj, int sj, int sec, double rot,
            double dx1, double dy1, double dx2, double dy2)
        {
            return _fj[i] == fj && _sj[i] == sj && _sec[i] == sec
                && Math.Abs(_rot[i] - rot) < 1e-12
                && Math.Abs(_dx1[i] - dx1) < 1e-9
                && Math.Abs(_dy1[i] - dy1) < 1e-9
                && Math.Abs(_dx2[i] - dx2) < 1e-9
                && Math.Abs(_dy2[i] - dy2) < 1e-9;
        }

        static void StoreFingerprint(int i, int fj, int sj, int sec, double rot,
            double dx1, double dy1, double dx2, double dy2, int nPts)
        {
            // Ensure runs first because marking may be the first touch of a frame beyond the
            // current capacity.
            Ensure(i);
            _fj[i] = fj;
            _sj[i] = sj;
            _sec[i] = sec;
            _rot[i] = rot;
            _dx1[i] = dx1;
            _dy1[i] = dy1;
            _dx2[i] = dx2;
            _dy2[i] = dy2;
            _nPts[i] = nPts;
        }

        /// <summary>
        /// Maps each stored point with x = startX2d + xr * Zoom2d and y = startY2d - yr * Zoom2d,
        /// where the minus flips the axis for screen y growing downward. For example, origin (100,
        /// 400), zoom 50 and point (2, 3) give (200, 250). Points are 1-based, and no fingerprint
        /// is checked here.
        /// </summary>
        public static void ReprojectToScreen(int i)
        {
            int n = StructuralModelAnalysisBridge.GetFrameShapePointNumber(i);
            if (n < 1) return;
            double z = Myglobals.Zoom2d;
            int ox = Myglobals.startX2d;
            int oy = Myglobals.startY2d;
            for (int k = 1; k <= n; k++)
            {
                float xr = (float)StructuralModelAnalysisBridge.GetFrameShapePointXR(i, k);
                float yr = (float)StructuralModelAnalysisBridge.GetFrameShapePointYR(i, k);
                StructuralModelAnalysisBridge.SetFrameShapePointX2D(i, k, (float)(ox + xr * z));
                StructuralModelAnalysisBridge.SetFrameShapePointY2D(i, k, (float)(oy - yr * z));
            }

            // Pushes the updated point arrays into the frame render cache so drawing sees the new
            // positions.
            StructuralModelAnalysisBridge.SyncFrameRenderCacheFromLegacy(i);
        }

        public static bool TryReprojectH(int i)
        {
            // False leaves the points untouched: the frame is unknown, was never marked for H, or
            // has been invalidated.
            if (i <= 0 || i >= _cap || !_validH[i]) return false;
            int n = StructuralModelAnalysisBridge.GetFrameShapePointNumber(i);
            // Fewer than three points is not treated as a reusable shape.
            if (n < 3) return false;

            int fj = StructuralModelAnalysisBridge.GetFrameFirstJoint(i);
            int sj = StructuralModelAnalysisBridge.GetFrameSecondJoint(i);
            int sec = StructuralModelAnalysisBridge.GetFrameSection(i);
            double rot = StructuralModelAnalysisBridge.GetFrameRotateAngle(i);
            double dx1 = StructuralModelAnalysisBridge.GetFrameDeltaX1(i);
            double dy1 = StructuralModelAnalysisBridge.GetFrameDeltaY1(i);
            double dx2 = StructuralModelAnalysisBridge.GetFrameDeltaX2(i);
            double dy2 = StructuralModelAnalysisBridge.GetFrameDeltaY2(i);

            // Any change to joints, section, rotation or offsets since MarkH means the stored
            // points are stale.
            if (!FingerprintMatches(i, fj, sj, sec, rot, dx1, dy1, dx2, dy2)) return false;

            ReprojectToScreen(i);
            return true;
        }

        /// <summary>
        /// Snapshots the current properties and point count as the H fingerprint.
        /// </summary>
        public static void MarkH(int i)
        {
            if (i <= 0) return;
            double rot = StructuralModelAnalysisBridge.GetFrameRotateAngle(i);
            int fj = StructuralModelAnalysisBridge.GetFrameFirstJoint(i);
            int sj = StructuralModelAnalysisBridge.GetFrameSecondJoint(i);
            int sec = StructuralModelAnalysisBridge.GetFrameSection(i);
            StoreFingerprint(i, fj, sj, sec, rot,
                StructuralModelAnalysisBridge.GetFrameDeltaX1(i),
                StructuralModelAnalysisBridge.GetFrameDeltaY1(i),
                StructuralModelAnalysisBridge.GetFrameDeltaX2(i),
                StructuralModelAnalysisBridge.GetFrameDeltaY2(i),
                StructuralModelAnalysisBridge.GetFrameShapePointNumber(i));
            _validH[i] = true;
            // The same point arrays serve both orientations, so any earlier V mark must stop
            // matching them.
            _validV[i] = false;
        }

        public static bool TryReprojectV(int i)
        {
            // Same guards as TryReprojectH, but checked against the flag that MarkV sets.
            if (i <= 0 || i >= _cap || !_validV[i]) return false;
            int n = StructuralModelAnalysisBridge.GetFrameShapePointNumber(i);
            if (n < 3) return false;

            int fj = StructuralModelAnalysisBridge.GetFrameFirstJoint(i);
            int sj = StructuralModelAnalysisBridge.GetFrameSecondJoint(i);
            int sec = StructuralModelAnalysisBridge.GetFrameSection(i);
            double rot = StructuralModelAnalysisBridge.GetFrameRotateAngle(i);
            double dx2 = StructuralModelAnalysisBridge.GetFrameDeltaX2(i);
            double dy2 = StructuralModelAnalysisBridge.GetFrameDeltaY2(i);

            if (!FingerprintMatches(i, fj, sj, sec, rot,
                    StructuralModelAnalysisBridge.GetFrameDeltaX1(i),
                    StructuralModelAnalysisBridge.GetFrameDeltaY1(i), dx2, dy2))
                return false;

            ReprojectToScreen(i);
            return true;
        }

        public static void MarkV(int i)
        {
            if (i <= 0) return;
            double rot = StructuralModelAnalysisBridge.GetFrameRotateAngle(i);
            int fj = StructuralModelAnalysisBridge.GetFrameFirstJoint(i);
            int sj = StructuralModelAnalysisBridge.GetFrameSecondJoint(i);
            int sec = StructuralModelAnalysisBridge.GetFrameSection(i);
            StoreFingerprint(i, fj, sj, sec, rot,
                StructuralModelAnalysisBridge.GetFrameDeltaX1(i),
                StructuralModelAnalysisBridge.GetFrameDeltaY1(i),
                StructuralModelAnalysisBridge.GetFrameDeltaX2(i),
                StructuralModelAnalysisBridge.GetFrameDeltaY2(i),
                StructuralModelAnalysisBridge.GetFrameShapePointNumber(i));
            // Mirrors MarkH with the roles of the two flags swapped.
            _validV[i] = true;
            _validH[i] = false;
        }
    }
}
