/*
 * Exposes four collections of the singleton StructuralModelStore model through static facades:
 * arch-wall faces, stair faces, roof sections and roof elements. Each facade has a Number property
 * whose setter turns negative counts into zero and then either asks the matching store-access
 * helper to ensure capacity for that count or clears it. The two surface classes also expose one
 * accessor object per face field, each built from getter and setter lambdas, so callers read and
 * write face data through these static fields. Apart from the two surface classes' stored counts,
 * the data lives in the shared model instance, so every caller sees the same lists.
 */
using System;
using System.Linq;
using ETABSv1;



namespace MIBEZO
{
    /// <summary>
    /// Gives static access to the arch-wall faces in the shared model; its count and its per-face
    /// and per-point fields are all reached through static members.
    /// </summary>
    class SurfaceArchWall
  {
        /// <summary>
        /// Holds the last count assigned through Number, after clamping; the getter returns this
        /// value, not the list's Count, so the two can differ.
        /// </summary>
        private static int _number;

        public static int Number
        {
            get => _number;
            // The steps run in a fixed order: clamp, record, fetch the list, then grow or clear.
            // For example, assigning -5 stores 0 and ends in Clear, while assigning 3 stores 3 and
            // ends in EnsureCapacity(3).
            set
            {
                // A negative count becomes 0, so any negative input is treated as an empty set and
                // takes the Clear branch below.
                int n = value < 0 ? 0 : value;
                // This is recorded before the list or store access is touched, so the getter
                // reports the clamped request.
                _number = n;
                // The list is fetched from the singleton on every set, so it always refers to the
                // model instance current at that moment.
                var list = MIBEZO.Core.Model.StructuralModelStore.Instance.Model.SurfaceArchWallFaces;
                while (list.Count > n) list.RemoveAt(list.Count);
                // Zero goes to Clear rather than to EnsureCapacity(0), and any positive count goes
                // to EnsureCapacity on the arch-wall store access.
                if (n > 0) MIBEZO.Core.Model.SurfaceArchWallStoreAccess.EnsureCapacity(n); else MIBEZO.Core.Model.SurfaceArchWallStoreAccess.Clear();
            }
        }

    /// <summary>
    /// Each Int1D accessor pairs a getter and a setter lambda over one integer property of a face.
    /// The same wrapper type serves Order, the colour channels, the flags and the rest; only the
    /// property named in the lambdas differs.
    /// </summary>
    public static readonly MIBEZO.Core.Model.SurfaceArchWallInt1D Order =
        new MIBEZO.Core.Model.SurfaceArchWallInt1D(f => f.Order, (f, v) => f.Order = v);

    public static readonly MIBEZO.Core.Model.SurfaceArchWallInt1D InShellArch =
        new MIBEZO.Core.Model.SurfaceArchWallInt1D(f => f.InShellArch, (f, v) => f.InShellArch = v);

    public static readonly MIBEZO.Core.Model.SurfaceArchWallInt1D PointNumbers =
        new MIBEZO.Core.Model.SurfaceArchWallInt1D(f => f.PointNumbers, (f, v) => f.PointNumbers = v);

    /// <summary>
    /// ColorR, ColorG and ColorB are separate accessors; nothing here ties the three channels
    /// together or passes them any range.
    /// </summary>
    public static readonly MIBEZO.Core.Model.SurfaceArchWallInt1D ColorR =
        new MIBEZO.Core.Model.SurfaceArchWallInt1D(f => f.ColorR, (f, v) => f.ColorR = v);

    public static readonly MIBEZO.Core.Model.SurfaceArchWallInt1D ColorG =
        new MIBEZO.Core.Model.SurfaceArchWallInt1D(f => f.ColorG, (f, v) => f.ColorG = v);

    public static readonly MIBEZO.Core.Model.SurfaceArchWallInt1D ColorB =
        new MIBEZO.Core.Model.SurfaceArchWallInt1D(f => f.ColorB, (f, v) => f.ColorB = v);

    public static readonly MIBEZO.Core.Model.SurfaceArchWallInt1D Transparency =
        new MIBEZO.Core.Model.SurfaceArchWallInt1D(f => f.Transparency, (f, v) => f.Transparency = v);

    public static readonly MIBEZO.Core.Model.SurfaceArchWallInt1D Type =
        new MIBEZO.Core.Model.SurfaceArchWallInt1D(f => f.Type, (f, v) => f.Type = v);

    public static readonly MIBEZO.Core.Model.SurfaceArchWallInt1D Texture =
        new MIBEZO.Core.Model.SurfaceArchWallInt1D(f => f.Texture, (f, v) => f.Texture = v);

    public static readonly MIBEZO.Core.Model.SurfaceArchWallInt1D Visible =
        new MIBEZO.Core.Model.SurfaceArchWallInt1D(f => f.Visible, (f, v) => f.Visible = v);

    public static readonly MIBEZO.Core.Model.SurfaceArchWallInt1D Selected =
        new MIBEZO.Core.Model.SurfaceArchWallInt1D(f => f.Selected, (f, v) => f.Selected = v);

    public static readonly MIBEZO.Core.Model.SurfaceArchWallInt1D InElev =
        new MIBEZO.Core.Model.SurfaceArchWallInt1D(f => f.InElev, (f, v) => f.InElev = v);


    /// <summary>
    /// Double2D accessors take a point index p as well as the face and index the face's XReal,
    /// YReal or ZReal array directly. Unlike the Int2D fields below, they receive no constant and
    /// no ClampPoint.
    /// </summary>
    public static readonly MIBEZO.Core.Model.SurfaceArchWallDouble2D XReal =
        new MIBEZO.Core.Model.SurfaceArchWallDouble2D((f, p) => f.XReal[p], (f, p, v) => f.XReal[p] = v);

    public static readonly MIBEZO.Core.Model.SurfaceArchWallDouble2D YReal =
        new MIBEZO.Core.Model.SurfaceArchWallDouble2D((f, p) => f.YReal[p], (f, p, v) => f.YReal[p] = v);

    public static readonly MIBEZO.Core.Model.SurfaceArchWallDouble2D ZReal =
        new MIBEZO.Core.Model.SurfaceArchWallDouble2D((f, p) => f.ZReal[p], (f, p, v) => f.ZReal[p] = v);


    /// <summary>
    /// Int2D accessors index per-point integer arrays in the same way as Double2D, but they also
    /// pass the constructor the value 100 and the store access's ClampPoint method. X2d through
    /// Yelev all pass this same pair.
    /// </summary>
    public static readonly MIBEZO.Core.Model.SurfaceArchWallInt2D X2d =
        new MIBEZO.Core.Model.SurfaceArchWallInt2D((f, p) => f.X2d[p], (f, p, v) => f.X2d[p] = v,
            100, MIBEZO.Core.Model.SurfaceArchWallStoreAccess.ClampPoint);

    public static readonly MIBEZO.Core.Model.SurfaceArchWallInt2D Y2d =
        new MIBEZO.Core.Model.SurfaceArchWallInt2D((f, p) => f.Y2d[p], (f, p, v) => f.Y2d[p] = v,
            100, MIBEZO.Core.Model.SurfaceArchWallStoreAccess.ClampPoint);

    public static readonly MIBEZO.Core.Model.SurfaceArchWallInt2D X3d =
        new MIBEZO.Core.Model.SurfaceArchWallInt2D((f, p) => f.X3d[p], (f, p, v) => f.X3d[p] = v,
            100, MIBEZO.Core.Model.SurfaceArchWallStoreAccess.ClampPoint);

    public static readonly MIBEZO.Core.Model.SurfaceArchWallInt2D Y3d =
        new MIBEZO.Core.Model.SurfaceArchWallInt2D((f, p) => f.Y3d[p], (f, p, v) => f.Y3d[p] = v,
            100, MIBEZO.Core.Model.SurfaceArchWallStoreAccess.ClampPoint);

    public static readonly MIBEZO.Core.Model.SurfaceArchWallInt2D Xelev =
        new MIBEZO.Core.Model.SurfaceArchWallInt2D((f, p) => f.Xelev[p], (f, p, v) => f.Xelev[p] = v,
            100, MIBEZO.Core.Model.SurfaceArchWallStoreAccess.ClampPoint);

    public static readonly MIBEZO.Core.Model.SurfaceArchWallInt2D Yelev =
        new MIBEZO.Core.Model.SurfaceArchWallInt2D((f, p) => f.Yelev[p], (f, p, v) => f.Yelev[p] = v,
            100, MIBEZO.Core.Model.SurfaceArchWallStoreAccess.ClampPoint);
    }

    /// <summary>
    /// Follows the same layout as SurfaceArchWall but is bound to SurfaceStairFaces and
    /// SurfaceStairStoreAccess, with InStair in place of InShellArch.
    /// </summary>
    class SurfaceStair
  {
        /// <summary>
        /// As with the arch walls, the getter returns this stored count regardless of the list's
        /// Count.
        /// </summary>
        private static int _number;

        public static int Number
        {
            get => _number;
            set
            {
                // Negative input becomes 0 here too, so for example -1 leads to
                // SurfaceStairStoreAccess.Clear.
                int n = value < 0 ? 0 : value;
                _number = n;
                var list = MIBEZO.Core.Model.StructuralModelStore.Instance.Model.SurfaceStairFaces;
                while (list.Count > n) list.RemoveAt(list.Count);
                // Only a positive count reaches EnsureCapacity; zero clears the stair store access
                // instead.
                if (n > 0) MIBEZO.Core.Model.SurfaceStairStoreAccess.EnsureCapacity(n); else MIBEZO.Core.Model.SurfaceStairStoreAccess.Clear();
            }
        }

    public static readonly MIBEZO.Core.Model.SurfaceStairInt1D Order =
        new MIBEZO.Core.Model.SurfaceStairInt1D(f => f.Order, (f, v) => f.Order = v);

    public static readonly MIBEZO.Core.Model.SurfaceStairInt1D InStair =
        new MIBEZO.Core.Model.SurfaceStairInt1D(f => f.InStair, (f, v) => f.InStair = v);

    public static readonly MIBEZO.Core.Model.SurfaceStairInt1D PointNumbers =
        new MIBEZO.Core.Model.SurfaceStairInt1D(f => f.PointNumbers, (f, v) => f.PointNumbers = v);

    public static readonly MIBEZO.Core.Model.SurfaceStairInt1D ColorR =
        new MIBEZO.Core.Model.SurfaceStairInt1D(f => f.ColorR, (f, v) => f.ColorR = v);

    public static readonly MIBEZO.Core.Model.SurfaceStairInt1D ColorG =
        new MIBEZO.Core.Model.SurfaceStairInt1D(f => f.ColorG, (f, v) => f.ColorG = v);

    public static readonly MIBEZO.Core.Model.SurfaceStairInt1D ColorB =
        new MIBEZO.Core.Model.SurfaceStairInt1D(f => f.ColorB, (f, v) => f.ColorB = v);

    public static readonly MIBEZO.Core.Model.SurfaceStairInt1D Transparency =
        new MIBEZO.Core.Model.SurfaceStairInt1D(f => f.Transparency, (f, v) => f.Transparency = v);

    public static readonly MIBEZO.Core.Model.SurfaceStairInt1D Type =
        new MIBEZO.Core.Model.SurfaceStairInt1D(f => f.Type, (f, v) => f.Type = v);

    public static readonly MIBEZO.Core.Model.SurfaceStairInt1D Texture =
        new MIBEZO.Core.Model.SurfaceStairInt1D(f => f.Texture, (f, v) => f.Texture = v);

    public static readonly MIBEZO.Core.Model.SurfaceStairInt1D Visible =
        new MIBEZO.Core.Model.SurfaceStairInt1D(f => f.Visible, (f, v) => f.Visible = v);

    public static readonly MIBEZO.Core.Model.SurfaceStairInt1D Selected =
        new MIBEZO.Core.Model.SurfaceStairInt1D(f => f.Selected, (f, v) => f.Selected = v);

    public static readonly MIBEZO.Core.Model.SurfaceStairInt1D InElev =
        new MIBEZO.Core.Model.SurfaceStairInt1D(f => f.InElev, (f, v) => f.InElev = v);

    public static readonly MIBEZO.Core.Model.SurfaceStairDouble2D XReal =
        new MIBEZO.Core.Model.SurfaceStairDouble2D((f, p) => f.XReal[p], (f, p, v) => f.XReal[p] = v);

    public static readonly MIBEZO.Core.Model.SurfaceStairDouble2D YReal =
        new MIBEZO.Core.Model.SurfaceStairDouble2D((f, p) => f.YReal[p], (f, p, v) => f.YReal[p] = v);

    public static readonly MIBEZO.Core.Model.SurfaceStairDouble2D ZReal =
        new MIBEZO.Core.Model.SurfaceStairDouble2D((f, p) => f.ZReal[p], (f, p, v) => f.ZReal[p] = v);

    /// <summary>
    /// The stair Int2D accessors pass 10 where the arch-wall ones pass 100, along with the stair
    /// store access's own ClampPoint.
    /// </summary>
    public static readonly MIBEZO.Core.Model.SurfaceStairInt2D X2d =
        new MIBEZO.Core.Model.SurfaceStairInt2D((f, p) => f.X2d[p], (f, p, v) => f.X2d[p] = v,
            10, MIBEZO.Core.Model.SurfaceStairStoreAccess.ClampPoint);

    public static readonly MIBEZO.Core.Model.SurfaceStairInt2D Y2d =
        new MIBEZO.Core.Model.SurfaceStairInt2D((f, p) => f.Y2d[p], (f, p, v) => f.Y2d[p] = v,
            10, MIBEZO.Core.Model.SurfaceStairStoreAccess.ClampPoint);

    public static readonly MIBEZO.Core.Model.SurfaceStairInt2D X3d =
        new MIBEZO.Core.Model.SurfaceStairInt2D((f, p) => f.X3d[p], (f, p, v) => f.X3d[p] = v,
            10, MIBEZO.Core.Model.SurfaceStairStoreAccess.ClampPoint);

    public static readonly MIBEZO.Core.Model.SurfaceStairInt2D Y3d =
        new MIBEZO.Core.Model.SurfaceStairInt2D((f, p) => f.Y3d[p], (f, p, v) => f.Y3d[p] = v,
            10, MIBEZO.Core.Model.SurfaceStairStoreAccess.ClampPoint);

    public static readonly MIBEZO.Core.Model.SurfaceStairInt2D Xelev =
        new MIBEZO.Core.Model.SurfaceStairInt2D((f, p) => f.Xelev[p], (f, p, v) => f.Xelev[p] = v,
            10, MIBEZO.Core.Model.SurfaceStairStoreAccess.ClampPoint);

    public static readonly MIBEZO.Core.Model.SurfaceStairInt2D Yelev =
        new MIBEZO.Core.Model.SurfaceStairInt2D((f, p) => f.Yelev[p], (f, p, v) => f.Yelev[p] = v,
            10, MIBEZO.Core.Model.SurfaceStairStoreAccess.ClampPoint);
    }

    /// <summary>
    /// Handles only the roof-section count. Unlike the surface classes, it is a static class with
    /// no stored count and no field accessors.
    /// </summary>
    public static class RoofS
    {
        public static int Number
        {
            // Reads the live list Count, so the next get returns whatever RoofSections holds after
            // the store access has acted on a set.
            get => MIBEZO.Core.Model.StructuralModelStore.Instance.Model.RoofSections.Count;
            set
            {
                // Clamping matches the surface classes: for example, -2 becomes 0 and takes the
                // Clear branch.
                int n = value < 0 ? 0 : value;
                var list = MIBEZO.Core.Model.StructuralModelStore.Instance.Model.RoofSections;
                while (list.Count > n) list.RemoveAt(list.Count);
                // A positive count such as 4 calls RoofSectionStoreAccess.EnsureCapacity(4), while
                // zero calls Clear.
                if (n > 0) MIBEZO.Core.Model.RoofSectionStoreAccess.EnsureCapacity(n); else MIBEZO.Core.Model.RoofSectionStoreAccess.Clear();
            }
        }
        /// <summary>
        /// Starts at 1 and is set separately from Number; assigning Number leaves it unchanged.
        /// </summary>
        public static int SelectedToDraw = 1;
    }

    /// <summary>
    /// Applies the RoofS pattern to RoofElements and RoofStoreAccess, with no extra fields.
    /// </summary>
    public static class Roof
    {
        public static int Number
        {
            // Like RoofS, this reports the list's current Count and keeps no count of its own.
            get => MIBEZO.Core.Model.StructuralModelStore.Instance.Model.RoofElements.Count;
            set
            {
                int n = value < 0 ? 0 : value;
                var list = MIBEZO.Core.Model.StructuralModelStore.Instance.Model.RoofElements;
                while (list.Count > n) list.RemoveAt(list.Count);
                // Zero clears the roof store access, and any positive count, for example 2, goes
                // to EnsureCapacity(2).
                if (n > 0) MIBEZO.Core.Model.RoofStoreAccess.EnsureCapacity(n); else MIBEZO.Core.Model.RoofStoreAccess.Clear();
            }
        }
    }

    }
