/*
 * Exposes the surface-roof faces in the shared model as static, field-by-field accessors, so
 * callers read and write one property of one face at a time. Number sizes the face store. Each
 * accessor wraps a getter and setter lambda over the matching property of a face, either a single
 * value per face or an element per point. RoofProjectFileIo sets Number to zero when a roof block
 * has an unrecognized marker.
 */
using MIBEZO.Classes;
using MIBEZO.Core.Model;
using System;

namespace MIBEZO
{
    internal class SurfaceRoof
    {
        private static int _number;

        /// <summary>
        /// Unlike Railing.Number, the getter returns the last value set rather than the model's
        /// current face count.
        /// </summary>
        public static int Number
        {
            get { return _number; }
            set
            {
                // Negative counts become zero, and zero clears the store instead of sizing it.
                _number = value < 0 ? 0 : value;
                var items = StructuralModelStore.Instance.Model.SurfaceRoofFaces;
                while (items.Count > _number)
                    items.RemoveAt(items.Count);
                if (_number > 0)
                    SurfaceRoofStoreAccess.EnsureCapacity(_number);
                else
                    SurfaceRoofStoreAccess.Clear();
            }
        }

        /// <summary>
        /// Each Int1D accessor binds one integer property of a face. The lambdas are the only link
        /// to the face type, so a new property needs a new getter and setter pair here.
        /// </summary>
        public static readonly SurfaceRoofInt1D Order =
            new SurfaceRoofInt1D(f => f.Order, (f, v) => f.Order = v);
        public static readonly SurfaceRoofInt1D InRoof =
            new SurfaceRoofInt1D(f => f.InRoof, (f, v) => f.InRoof = v);
        public static readonly SurfaceRoofInt1D PointNumbers =
            new SurfaceRoofInt1D(f => f.PointNumbers, (f, v) => f.PointNumbers = v);
        public static readonly SurfaceRoofInt1D ColorR =
            new SurfaceRoofInt1D(f => f.ColorR, (f, v) => f.ColorR = v);
        public static readonly SurfaceRoofInt1D ColorG =
            new SurfaceRoofInt1D(f => f.ColorG, (f, v) => f.ColorG = v);
        public static readonly SurfaceRoofInt1D ColorB =
            new SurfaceRoofInt1D(f => f.ColorB, (f, v) => f.ColorB = v);
        public static readonly SurfaceRoofInt1D Transparency =
            new SurfaceRoofInt1D(f => f.Transparency, (f, v) => f.Transparency = v);
        public static readonly SurfaceRoofInt1D Type =
            new SurfaceRoofInt1D(f => f.Type, (f, v) => f.Type = v);
        public static readonly SurfaceRoofInt1D Texture =
            new SurfaceRoofInt1D(f => f.Texture, (f, v) => f.Texture = v);
        public static readonly SurfaceRoofInt1D Visible =
            new SurfaceRoofInt1D(f => f.Visible, (f, v) => f.Visible = v);
        public static readonly SurfaceRoofInt1D Selected =
            new SurfaceRoofInt1D(f => f.Selected, (f, v) => f.Selected = v);
        public static readonly SurfaceRoofInt1D InElev =
            new SurfaceRoofInt1D(f => f.InElev, (f, v) => f.InElev = v);

        /// <summary>
        /// Real coordinates are stored per point: the lambdas take a point index and read or write
        /// that element of the face's array.
        /// </summary>
        public static readonly SurfaceRoofDouble2D XReal =
            new SurfaceRoofDouble2D((f, p) => f.XReal[p], (f, p, v) => { f.XReal[p] = v; });
        public static readonly SurfaceRoofDouble2D YReal =
            new SurfaceRoofDouble2D((f, p) => f.YReal[p], (f, p, v) => { f.YReal[p] = v; });
        public static readonly SurfaceRoofDouble2D ZReal =
            new SurfaceRoofDouble2D((f, p) => f.ZReal[p], (f, p, v) => { f.ZReal[p] = v; });

        /// <summary>
        /// The integer per-point accessors are also built with 48 and
        /// SurfaceRoofStoreAccess.ClampPoint, which the real-coordinate accessors are not.
        /// </summary>
        public static readonly SurfaceRoofInt2D X2d =
            new SurfaceRoofInt2D((f, p) => f.X2d[p], (f, p, v) => { f.X2d[p] = v; }, 48, SurfaceRoofStoreAccess.ClampPoint);
        public static readonly SurfaceRoofInt2D Y2d =
            new SurfaceRoofInt2D((f, p) => f.Y2d[p], (f, p, v) => { f.Y2d[p] = v; }, 48, SurfaceRoofStoreAccess.ClampPoint);
        public static readonly SurfaceRoofInt2D X3d =
            new SurfaceRoofInt2D((f, p) => f.X3d[p], (f, p, v) => { f.X3d[p] = v; }, 48, SurfaceRoofStoreAccess.ClampPoint);
        public static readonly SurfaceRoofInt2D Y3d =
            new SurfaceRoofInt2D((f, p) => f.Y3d[p], (f, p, v) => { f.Y3d[p] = v; }, 48, SurfaceRoofStoreAccess.ClampPoint);
        public static readonly SurfaceRoofInt2D Xelev =
            new SurfaceRoofInt2D((f, p) => f.Xelev[p], (f, p, v) => { f.Xelev[p] = v; }, 48, SurfaceRoofStoreAccess.ClampPoint);
        public static readonly SurfaceRoofInt2D Yelev =
            new SurfaceRoofInt2D((f, p) => f.Yelev[p], (f, p, v) => { f.Yelev[p] = v; }, 48, SurfaceRoofStoreAccess.ClampPoint);
    }
}
