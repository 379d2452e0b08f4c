/*
 * Exposes the structural model's surface faces through static accessor fields: SurfaceShell works
 * on shell faces and SurfaceFrame on frame faces. Each field wraps a getter and a setter lambda
 * that read or write one property of a face. Single integers use the Int1D wrappers. Per-point
 * arrays use the Double2D or Int2D wrappers, whose lambdas also take a point index p. Each class
 * keeps its own static Number, and setting it is the step that resizes that class's row storage
 * through the matching StoreAccess helper.
 */
using System;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>Shell surfaces collection (value-type + int indexing over store rows).</summary>
    internal class SurfaceShell
    {
        /// <summary>
        /// Backing count for Number. It is static, so one count serves every field of SurfaceShell,
        /// and it never holds a negative value because the setter clamps it first.
        /// </summary>
        private static int _number;
        public static int Number
        {
            get { return _number; }
            set
            {
                // Negative input is clamped before anything else uses it. For example, setting -3
                // stores 0, which then takes the Clear branch below rather than EnsureCapacity.
                _number = value < 0 ? 0 : value;
                var col = StructuralModelStore.Instance.Model.SurfaceShellFaces;
                while (col.Count > _number) col.RemoveAt(col.Count);
                // A positive count is passed to the shell store helper, so setting Number to 5
                // calls EnsureCapacity(5). A count of zero calls Clear instead.
                if (_number > 0) SurfaceShellStoreAccess.EnsureCapacity(_number);
                else SurfaceShellStoreAccess.Clear();
            }
        }

        /// <summary>
        /// Each Int1D field pairs a getter and a setter over one integer property of a face, so the
        /// wrapper can read or write that single property on a chosen row.
        /// </summary>
        public static readonly SurfaceShellInt1D Order = new SurfaceShellInt1D(
            f => f.Order, (f, v) => { f.Order = v; });
        public static readonly SurfaceShellInt1D InShell = new SurfaceShellInt1D(
            f => f.InShell, (f, v) => { f.InShell = v; });
        public static readonly SurfaceShellInt1D Selected = new SurfaceShellInt1D(
            f => f.Selected, (f, v) => { f.Selected = v; });
        public static readonly SurfaceShellInt1D PointNumbers = new SurfaceShellInt1D(
            f => f.PointNumbers, (f, v) => { f.PointNumbers = v; });
        public static readonly SurfaceShellInt1D Visible = new SurfaceShellInt1D(
            f => f.Visible, (f, v) => { f.Visible = v; });
        public static readonly SurfaceShellInt1D ColorR = new SurfaceShellInt1D(
            f => f.ColorR, (f, v) => { f.ColorR = v; });
        public static readonly SurfaceShellInt1D ColorG = new SurfaceShellInt1D(
            f => f.ColorG, (f, v) => { f.ColorG = v; });
        public static readonly SurfaceShellInt1D ColorB = new SurfaceShellInt1D(
            f => f.ColorB, (f, v) => { f.ColorB = v; });
        public static readonly SurfaceShellInt1D Transparency = new SurfaceShellInt1D(
            f => f.Transparency, (f, v) => { f.Transparency = v; });
        public static readonly SurfaceShellInt1D Type = new SurfaceShellInt1D(
            f => f.Type, (f, v) => { f.Type = v; });

        /// <summary>
        /// The coordinate arrays use the Double2D wrapper, whose lambdas read or write element p of
        /// the face's array. Unlike the Int2D fields below, these get no bound and no clamp
        /// function.
        /// </summary>
        public static readonly SurfaceShellDouble2D XReal = new SurfaceShellDouble2D(
            (f, p) => f.XReal[p], (f, p, v) => { f.XReal[p] = v; });
        public static readonly SurfaceShellDouble2D YReal = new SurfaceShellDouble2D(
            (f, p) => f.YReal[p], (f, p, v) => { f.YReal[p] = v; });
        public static readonly SurfaceShellDouble2D ZReal = new SurfaceShellDouble2D(
            (f, p) => f.ZReal[p], (f, p, v) => { f.ZReal[p] = v; });

        /// <summary>
        /// Every shell Int2D field is built with the same 200 and
        /// SurfaceShellStoreAccess.ClampPoint, so keep those two arguments matching across the
        /// shell fields when editing one of them.
        /// </summary>
        public static readonly SurfaceShellInt2D X2d = new SurfaceShellInt2D(
            (f, p) => f.X2d[p], (f, p, v) => { f.X2d[p] = v; }, 200, SurfaceShellStoreAccess.ClampPoint);
        public static readonly SurfaceShellInt2D Y2d = new SurfaceShellInt2D(
            (f, p) => f.Y2d[p], (f, p, v) => { f.Y2d[p] = v; }, 200, SurfaceShellStoreAccess.ClampPoint);
        public static readonly SurfaceShellInt2D X3d = new SurfaceShellInt2D(
            (f, p) => f.X3d[p], (f, p, v) => { f.X3d[p] = v; }, 200, SurfaceShellStoreAccess.ClampPoint);
        public static readonly SurfaceShellInt2D Y3d = new SurfaceShellInt2D(
            (f, p) => f.Y3d[p], (f, p, v) => { f.Y3d[p] = v; }, 200, SurfaceShellStoreAccess.ClampPoint);
        public static readonly SurfaceShellInt2D Xelev = new SurfaceShellInt2D(
            (f, p) => f.Xelev[p], (f, p, v) => { f.Xelev[p] = v; }, 200, SurfaceShellStoreAccess.ClampPoint);
        public static readonly SurfaceShellInt2D Yelev = new SurfaceShellInt2D(
            (f, p) => f.Yelev[p], (f, p, v) => { f.Yelev[p] = v; }, 200, SurfaceShellStoreAccess.ClampPoint);
        /// <summary>
        /// SelectedLine exists only on shell faces, so code written for both classes cannot rely on
        /// it.
        /// </summary>
        public static readonly SurfaceShellInt2D SelectedLine = new SurfaceShellInt2D(
            (f, p) => f.SelectedLine[p], (f, p, v) => { f.SelectedLine[p] = v; }, 200, SurfaceShellStoreAccess.ClampPoint);
    }

    /// <summary>Frame surfaces collection (value-type + int indexing over store rows).</summary>
    internal class SurfaceFrame
    {
        /// <summary>
        /// This count is separate from SurfaceShell's, so changing one class's Number leaves the
        /// other class's rows and store untouched.
        /// </summary>
        private static int _number;
        public static int Number
        {
            get { return _number; }
            set
            {
                // Uses the same clamp as the shell setter, but works on SurfaceFrameFaces and,
                // below, on SurfaceFrameStoreAccess.
                _number = value < 0 ? 0 : value;
                var col = StructuralModelStore.Instance.Model.SurfaceFrameFaces;
                while (col.Count > _number) col.RemoveAt(col.Count);
                // Mirrors the shell logic: Number set to 3 calls EnsureCapacity(3), and 0 calls
                // Clear.
                if (_number > 0) SurfaceFrameStoreAccess.EnsureCapacity(_number);
                else SurfaceFrameStoreAccess.Clear();
            }
        }

        public static readonly SurfaceFrameInt1D Order = new SurfaceFrameInt1D(
            f => f.Order, (f, v) => { f.Order = v; });
        /// <summary>
        /// InFrame takes the place of SurfaceShell.InShell. The remaining Int1D properties match
        /// the shell list one for one.
        /// </summary>
        public static readonly SurfaceFrameInt1D InFrame = new SurfaceFrameInt1D(
            f => f.InFrame, (f, v) => { f.InFrame = v; });
        public static readonly SurfaceFrameInt1D Selected = new SurfaceFrameInt1D(
            f => f.Selected, (f, v) => { f.Selected = v; });
        public static readonly SurfaceFrameInt1D PointNumbers = new SurfaceFrameInt1D(
            f => f.PointNumbers, (f, v) => { f.PointNumbers = v; });
        public static readonly SurfaceFrameInt1D Visible = new SurfaceFrameInt1D(
            f => f.Visible, (f, v) => { f.Visible = v; });
        public static readonly SurfaceFrameInt1D ColorR = new SurfaceFrameInt1D(
            f => f.ColorR, (f, v) => { f.ColorR = v; });
        public static readonly SurfaceFrameInt1D ColorG = new SurfaceFrameInt1D(
            f => f.ColorG, (f, v) => { f.ColorG = v; });
        public static readonly SurfaceFrameInt1D ColorB = new SurfaceFrameInt1D(
            f => f.ColorB, (f, v) => { f.ColorB = v; });
        public static readonly SurfaceFrameInt1D Transparency = new SurfaceFrameInt1D(
            f => f.Transparency, (f, v) => { f.Transparency = v; });
        public static readonly SurfaceFrameInt1D Type = new SurfaceFrameInt1D(
            f => f.Type, (f, v) => { f.Type = v; });

        /// <summary>
        /// As with the shell class, the real-coordinate arrays are built without a bound or clamp
        /// argument.
        /// </summary>
        public static readonly SurfaceFrameDouble2D XReal = new SurfaceFrameDouble2D(
            (f, p) => f.XReal[p], (f, p, v) => { f.XReal[p] = v; });
        public static readonly SurfaceFrameDouble2D YReal = new SurfaceFrameDouble2D(
            (f, p) => f.YReal[p], (f, p, v) => { f.YReal[p] = v; });
        public static readonly SurfaceFrameDouble2D ZReal = new SurfaceFrameDouble2D(
            (f, p) => f.ZReal[p], (f, p, v) => { f.ZReal[p] = v; });

        /// <summary>
        /// The frame point fields pass 14, not the shell's 200, together with
        /// SurfaceFrameStoreAccess.ClampPoint. Every frame Int2D field uses that same pair.
        /// </summary>
        public static readonly SurfaceFrameInt2D X2d = new SurfaceFrameInt2D(
            (f, p) => f.X2d[p], (f, p, v) => { f.X2d[p] = v; }, 14, SurfaceFrameStoreAccess.ClampPoint);
        public static readonly SurfaceFrameInt2D Y2d = new SurfaceFrameInt2D(
            (f, p) => f.Y2d[p], (f, p, v) => { f.Y2d[p] = v; }, 14, SurfaceFrameStoreAccess.ClampPoint);
        public static readonly SurfaceFrameInt2D X3d = new SurfaceFrameInt2D(
            (f, p) => f.X3d[p], (f, p, v) => { f.X3d[p] = v; }, 14, SurfaceFrameStoreAccess.ClampPoint);
        public static readonly SurfaceFrameInt2D Y3d = new SurfaceFrameInt2D(
            (f, p) => f.Y3d[p], (f, p, v) => { f.Y3d[p] = v; }, 14, SurfaceFrameStoreAccess.ClampPoint);
        public static readonly SurfaceFrameInt2D Xelev = new SurfaceFrameInt2D(
            (f, p) => f.Xelev[p], (f, p, v) => { f.Xelev[p] = v; }, 14, SurfaceFrameStoreAccess.ClampPoint);
        public static readonly SurfaceFrameInt2D Yelev = new SurfaceFrameInt2D(
            (f, p) => f.Yelev[p], (f, p, v) => { f.Yelev[p] = v; }, 14, SurfaceFrameStoreAccess.ClampPoint);
    }
}
