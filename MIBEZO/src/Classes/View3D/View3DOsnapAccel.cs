/*
 * Keeps screen-space lookup structures for 3D object snapping, cached until the view or the model
 * changes. Joints, visible grid points, frame ends and midpoints, and shell edge vertices and
 * midpoints go into a point grid. Frame and shell edges go into a segment index. EnsureBuilt
 * compares a stored fingerprint (camera angles, zoom, pan, rotate pivot, entity counts and the
 * not-in-view flags) with the current globals, and calls Rebuild when they differ. Rebuild
 * projects each candidate through AmsDraw.Get3DCoordinate and tags it with a packed kind/entity
 * value. Each segment's world endpoints are kept in parallel arrays under the same index as in the
 * segment index. The query methods read whatever the last build stored and never rebuild.
 */
using System;
using MIBEZO.Core.Model;

namespace MIBEZO.Classes.View3D
{
    public static class View3DOsnapAccel
    {
        /// <summary>
        /// These point kinds are packed into the top byte of a tag by PackTag.
        /// </summary>
        const int KindJoint = 1, KindEnd = 2, KindMid = 3, KindGrid = 4;
        /// <summary>
        /// Segment kinds are stored per segment in _segKind and as the segment's Tag2, not inside
        /// the tag.
        /// </summary>
        const int SegFrame = 1, SegShell = 2;

        /// <summary>
        /// These fields hold the fingerprint copied by CaptureFingerprint and compared by
        /// CameraMatches.
        /// </summary>
        static double _yaw, _pitch, _zoom;
        static int _startX, _startY, _tadweer;
        static double _pivotX, _pivotY, _pivotZ;
        static int _jointCount, _frameCount, _shellCount, _gridCount;
        static int _extruded, _notAw, _beam, _col, _brace, _floor, _wall, _foot;
        static bool _valid;

        static SnapPointGrid _points;
        static SnapSegmentIndex _segs;
        /// <summary>
        /// These arrays are indexed by segment index, and their length is capacity, not count.
        /// SegCount gives the number of valid entries.
        /// </summary>
        static double[] _wx1 = Array.Empty<double>(), _wy1 = Array.Empty<double>(), _wz1 = Array.Empty<double>();
        static double[] _wx2 = Array.Empty<double>(), _wy2 = Array.Empty<double>(), _wz2 = Array.Empty<double>();
        static int[] _segKind = Array.Empty<int>();

        /// <summary>
        /// The fingerprint holds counts but no coordinates. A joint that moves while the counts
        /// stay the same is only picked up after this call.
        /// </summary>
        public static void Invalidate() => _valid = false;

        public static bool EnsureBuilt()
        {
            // _valid is checked together with the fingerprint, because a view change alone must
            // also force a rebuild.
            if (_valid && CameraMatches())
                return true;
            Rebuild();
            return _valid;
        }

        /// <summary>
        /// Angles use a 1e-9 tolerance and zoom and pivot 1e-12. The integer pan, the rotation
        /// flag, the counts and the visibility flags must match exactly.
        /// </summary>
        static bool CameraMatches()
        {
            return _valid
                && Math.Abs(_yaw - Myglobals.valDX) < 1e-9
                && Math.Abs(_pitch - Myglobals.valDY) < 1e-9
                && Math.Abs(_zoom - AmsDraw.Zoom3d) < 1e-12
                && _startX == AmsDraw.startX3d && _startY == AmsDraw.startY3d
                && _tadweer == AmsDraw.Tadweer
                && Math.Abs(_pivotX - AmsDraw.RotatePointX3d) < 1e-12
                && Math.Abs(_pivotY - AmsDraw.RotatePointY3d) < 1e-12
                && Math.Abs(_pivotZ - AmsDraw.RotatePointZ3d) < 1e-12
                && _jointCount == StructuralModelAnalysisBridge.GetJointCount()
                && _frameCount == StructuralModelAnalysisBridge.GetFrameCount()
                && _shellCount == StructuralModelAnalysisBridge.GetShellCount()
                && _gridCount == GridPoint.Number3d
                && _extruded == Snap.ExtrudedElements
                && _notAw == Myglobals.NotInVeiwAW
                && _beam == Myglobals.NotInVeiwBeam
                && _col == Myglobals.NotInVeiwColumn
                && _brace == Myglobals.NotInVeiwBrace
                && _floor == Myglobals.NotInVeiwFloor
                && _wall == Myglobals.NotInVeiwWall
                && _foot == Myglobals.NotInVeiwFooting;
        }

        static void CaptureFingerprint()
        {
            _yaw = Myglobals.valDX;
            _pitch = Myglobals.valDY;
            _zoom = AmsDraw.Zoom3d;
            _startX = AmsDraw.startX3d;
            _startY = AmsDraw.startY3d;
            _tadweer = AmsDraw.Tadweer;
            _pivotX = AmsDraw.RotatePointX3d;
            _pivotY = AmsDraw.RotatePointY3d;
            _pivotZ = AmsDraw.RotatePointZ3d;
            _jointCount = StructuralModelAnalysisBridge.GetJointCount();
            _frameCount = StructuralModelAnalysisBridge.GetFrameCount();
            _shellCount = StructuralModelAnalysisBridge.GetShellCount();
            _gridCount = GridPoint.Number3d;
            _extruded = Snap.ExtrudedElements;
            _notAw = Myglobals.NotInVeiwAW;
            _beam = Myglobals.NotInVeiwBeam;
            _col = Myglobals.NotInVeiwColumn;
            _brace = Myglobals.NotInVeiwBrace;
            _floor = Myglobals.NotInVeiwFloor;
            _wall = Myglobals.NotInVeiwWall;
            _foot = Myglobals.NotInVeiwFooting;
        }

        /// <summary>
        /// Only frame types 1, 2 and 3 (beam, column, brace) can pass, each when its not-in-view
        /// flag is 0. Any other type is excluded.
        /// </summary>
        static bool FrameVisibleForSnap(int frameIndex)
        {
            int t = StructuralModelAnalysisBridge.GetFrameType(frameIndex);
            if (Myglobals.NotInVeiwBeam == 0 & t == 1) return true;
            if (Myglobals.NotInVeiwColumn == 0 & t == 2) return true;
            if (Myglobals.NotInVeiwBrace == 0 & t == 3) return true;
            return false;
        }

        static void Rebuild()
        {
            CaptureFingerprint();
            // The cell size is the snap capture radius in pixels, but at least 8.
            double cell = Math.Max(8, SnapMath.CapturePixels);
            _points = new SnapPointGrid(cell);
            _segs = new SnapSegmentIndex(cell);
            // The starting capacity is one segment per frame and four per shell, with a minimum of
            // 64. Shells with more edges grow the arrays through AddSeg.
            int segCap = Math.Max(64, _frameCount + _shellCount * 4);
            EnsureSegCapacity(segCap);

            for (int i = 1; i <= _jointCount; i++)
            {
                // A nonzero visibility value hides the joint from snapping.
                if (StructuralModelAnalysisBridge.GetVisible(i) != 0) continue;
                double xw = StructuralModelAnalysisBridge.GetX(i), yw = StructuralModelAnalysisBridge.GetY(i), zw = StructuralModelAnalysisBridge.GetZ(i);
                AmsDraw.Get3DCoordinate(xw, yw, zw);
                _points.Add(AmsDraw.Xint, AmsDraw.Yint, PackTag(KindJoint, i), xw, yw, zw);
            }

            // Grid points are added only while grid snap is enabled, and only those within 0.02 of
            // a visible grid line in plan.
            if (GlAxesAndGrid.IsGdiGridSnapEnabled)
            {
                for (int h = 1; h <= _gridCount; h++)
                {
                    var gp = GridStoreAccess.EnsureGridPoint(h);
                    if (!GlAxesAndGrid.IsWorldXyOnVisibleGridLine(gp.XReal, gp.YReal, 0.02)) continue;
                    AmsDraw.Get3DCoordinate(gp.XReal, gp.YReal, gp.ZReal);
                    _points.Add(AmsDraw.Xint, AmsDraw.Yint, PackTag(KindGrid, h), gp.XReal, gp.YReal, gp.ZReal);
                }
            }

            for (int i = 1; i <= _frameCount; i++)
            {
                if (!FrameVisibleForSnap(i)) continue;
                // A frame must pass both the type filter and its own visibility flag, which must
                // be 0.
                if (StructuralModelAnalysisBridge.GetFrameVisible(i) != 0) continue;
                int J1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(i), J2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(i);
                double x1 = StructuralModelAnalysisBridge.GetX(J1), y1 = StructuralModelAnalysisBridge.GetY(J1), z1 = StructuralModelAnalysisBridge.GetZ(J1);
                double x2 = StructuralModelAnalysisBridge.GetX(J2), y2 = StructuralModelAnalysisBridge.GetY(J2), z2 = StructuralModelAnalysisBridge.GetZ(J2);
                AmsDraw.Get3DCoordinate(x1, y1, z1);
                double sx1 = AmsDraw.Xint, sy1 = AmsDraw.Yint;
                AmsDraw.Get3DCoordinate(x2, y2, z2);
                double sx2 = AmsDraw.Xint, sy2 = AmsDraw.Yint;

                // Both ends are tagged KindEnd with the frame index. The midpoint pairs the
                // average of the screen positions with the average of the world positions.
                _points.Add(sx1, sy1, PackTag(KindEnd, i), x1, y1, z1);
                _points.Add(sx2, sy2, PackTag(KindEnd, i), x2, y2, z2);
                _points.Add((sx1 + sx2) * 0.5, (sy1 + sy2) * 0.5, PackTag(KindMid, i),
                    (x1 + x2) * 0.5, (y1 + y2) * 0.5, (z1 + z2) * 0.5);

                AddSeg(sx1, sy1, sx2, sy2, i, SegFrame, x1, y1, z1, x2, y2, z2);
            }

            for (int i = 1; i <= _shellCount; i++)
            {
                if (!StructuralModelAnalysisBridge.IsShellActiveIn3dView(i)) continue;
                int pn = StructuralModelAnalysisBridge.GetShellPointNumbers(i);
                // Edges run from vertex p to p + 1, and the last wraps to vertex 1. With pn = 4
                // that gives 1–2, 2–3, 3–4 and 4–1. Only each edge's start vertex is added, so
                // every vertex is added once per shell.
                for (int p = 1; p <= pn; p++)
                {
                    int ja = StructuralModelAnalysisBridge.GetShellJointNo(i, p);
                    int jb = StructuralModelAnalysisBridge.GetShellJointNo(i, p == pn ? 1 : p + 1);
                    double xa = StructuralModelAnalysisBridge.GetX(ja), ya = StructuralModelAnalysisBridge.GetY(ja), za = StructuralModelAnalysisBridge.GetZ(ja);
                    double xb = StructuralModelAnalysisBridge.GetX(jb), yb = StructuralModelAnalysisBridge.GetY(jb), zb = StructuralModelAnalysisBridge.GetZ(jb);
                    AmsDraw.Get3DCoordinate(xa, ya, za);
                    double sx1 = AmsDraw.Xint, sy1 = AmsDraw.Yint;
                    AmsDraw.Get3DCoordinate(xb, yb, zb);
                    double sx2 = AmsDraw.Xint, sy2 = AmsDraw.Yint;

                    // Shell points use the shell index with the same End/Mid kinds that frames
                    // use.
                    _points.Add(sx1, sy1, PackTag(KindEnd, i), xa, ya, za);
                    _points.Add((sx1 + sx2) * 0.5, (sy1 + sy2) * 0.5, PackTag(KindMid, i),
                        (xa + xb) * 0.5, (ya + yb) * 0.5, (za + zb) * 0.5);
                    AddSeg(sx1, sy1, sx2, sy2, i, SegShell, xa, ya, za, xb, yb, zb);
                }
            }

            // The cache is marked valid only after every entity has been processed.
            _valid = true;
        }

        /// <summary>
        /// Arrays grow by doubling from 256 and keep their existing contents, so this is safe
        /// both at the start of Rebuild and while segments are being stored.
        /// </summary>
        static void EnsureSegCapacity(int n)
        {
            if (_wx1.Length >= n) return;
            // From empty arrays with n = 64 the size becomes 256. At length 256 with n = 320 it
            // becomes 512.
            int nb = Math.Max(n, _wx1.Length == 0 ? 256 : _wx1.Length * 2);
            while (nb < n) nb *= 2;
            Array.Resize(ref _wx1, nb);
            Array.Resize(ref _wy1, nb);
            Array.Resize(ref _wz1, nb);
            Array.Resize(ref _wx2, nb);
            Array.Resize(ref _wy2, nb);
            Array.Resize(ref _wz2, nb);
            Array.Resize(ref _segKind, nb);
        }

        static void AddSeg(double sx1, double sy1, double sx2, double sy2, int tag, int segKind,
            double wx1, double wy1, double wz1, double wx2, double wy2, double wz2)
        {
            // The slot is the segment index's count before Add, which keeps the parallel arrays
            // aligned with _segs. Growth requests at least 64 slots beyond it.
            int si = _segs.Count;
            if (si >= _wx1.Length) EnsureSegCapacity(si + 64);
            _wx1[si] = wx1;
            _wy1[si] = wy1;
            _wz1[si] = wz1;
            _wx2[si] = wx2;
            _wy2[si] = wy2;
            _wz2[si] = wz2;
            _segKind[si] = segKind;
            _segs.Add(sx1, sy1, sx2, sy2, tag, segKind);
        }

        /// <summary>
        /// The kind takes the top 8 bits and the entity the low 24, so entities above 16,777,215
        /// are cut to their low bits. For example, PackTag(3, 5) = 0x03000005.
        /// </summary>
        static int PackTag(int kind, int entity) => (kind << 24) | (entity & 0xFFFFFF);
        public static int UnpackKind(int tag) => (tag >> 24) & 0xFF;
        public static int UnpackEntity(int tag) => tag & 0xFFFFFF;
        public static bool IsJointTag(int tag) => UnpackKind(tag) == KindJoint;
        public static bool IsEndTag(int tag) => UnpackKind(tag) == KindEnd;
        public static bool IsMidTag(int tag) => UnpackKind(tag) == KindMid;
        public static bool IsGridTag(int tag) => UnpackKind(tag) == KindGrid;
        /// <summary>
        /// Out-of-range indices give false instead of throwing.
        /// </summary>
        public static bool IsFrameSeg(int segIdx) => segIdx >= 0 && segIdx < _segs.Count && _segKind[segIdx] == SegFrame;
        public static bool IsShellSeg(int segIdx) => segIdx >= 0 && segIdx < _segs.Count && _segKind[segIdx] == SegShell;

        public static void QueryNearbyPoints(double cx, double cy, double radius, Action<SnapGridEntry> visit)
        {
            if (_points == null || visit == null) return;
            _points.QueryNearby(cx, cy, radius, visit);
        }

        /// <summary>
        /// Every call returns this same list, so its contents are replaced on the next query.
        /// </summary>
        static readonly System.Collections.Generic.List<int> NearbySegBuf = new System.Collections.Generic.List<int>(64);

        public static System.Collections.Generic.List<int> QueryNearbySegments(double cx, double cy, double radius)
        {
            // When nothing has been built, the caller gets the shared list emptied.
            if (_segs == null) { NearbySegBuf.Clear(); return NearbySegBuf; }
            _segs.QueryNearby(cx, cy, radius, NearbySegBuf);
            return NearbySegBuf;
        }

        public static int SegCount => _segs != null ? _segs.Count : 0;

        public static void GetSegWorld(int idx, out double x1, out double y1, out double z1,
            out double x2, out double y2, out double z2, out int entity, out int segKind)
        {
            // Entity is the raw frame or shell index passed to AddSeg, not a packed tag. The index
            // must be below SegCount.
            var se = _segs[idx];
            entity = se.Tag;
            segKind = se.Tag2;
            x1 = _wx1[idx]; y1 = _wy1[idx]; z1 = _wz1[idx];
            x2 = _wx2[idx]; y2 = _wy2[idx]; z2 = _wz2[idx];
        }

        /// <summary>
        /// These are the screen coordinates from the last build, which may be stale if the view has
        /// changed since then.
        /// </summary>
        public static void GetSegScreen(int idx, out double sx1, out double sy1, out double sx2, out double sy2)
        {
            var se = _segs[idx];
            sx1 = se.X1; sy1 = se.Y1; sx2 = se.X2; sy2 = se.Y2;
        }
    }
}
