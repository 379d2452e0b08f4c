/*
 * Keeps per-entity screen-coordinate caches for two views, one set of tables for the plan view and
 * one for the elevation view, each table addressed by a 1-based entity index. Each table holds a
 * growable array whose slot 0 is never filled, so the entity index is the array index. Entries are
 * created on first access by Ensure (or by the line getters and setters) and then changed in
 * place. Calling Clear on either static class drops every cached entry of that view but keeps the
 * grown arrays, so later refills do not reallocate.
 */
using System;

namespace MIBEZO.Core.Model
{
    /// <summary>
    /// Entity-onkénti képernyő cache, 1-alapú entity indexszel.
    /// </summary>
    public static class PlanViewportCache
    {
        /// <summary>
        /// Each table is a single shared static instance, so every caller of the plan view sees and
        /// changes the same entries.
        /// </summary>
        public static readonly ScreenCacheTable<LineScreenCache> Lines = new ScreenCacheTable<LineScreenCache>();
        public static readonly ScreenCacheTable<CircleScreenCache> Circles = new ScreenCacheTable<CircleScreenCache>();
        public static readonly ScreenCacheTable<ArchScreenCache> Arches = new ScreenCacheTable<ArchScreenCache>();
        public static readonly ScreenCacheTable<EllipseScreenCache> Ellipses = new ScreenCacheTable<EllipseScreenCache>();
        public static readonly ScreenCacheTable<ArchEllipseScreenCache> ArchEllipses = new ScreenCacheTable<ArchEllipseScreenCache>();
        public static readonly ScreenCacheTable<TextScreenCache> Texts = new ScreenCacheTable<TextScreenCache>();
        public static readonly ScreenCacheTable<DimensionScreenCache> Dimensions = new ScreenCacheTable<DimensionScreenCache>();
        public static readonly ScreenCacheTable<RegionScreenCache> Regions = new ScreenCacheTable<RegionScreenCache>();

        /// <summary>
        /// Nulls the entries of all eight plan tables; the next Ensure for any index builds a
        /// fresh, zeroed object.
        /// </summary>
        public static void Clear()
        {
            Lines.Clear();
            Circles.Clear();
            Arches.Clear();
            Ellipses.Clear();
            ArchEllipses.Clear();
            Texts.Clear();
            Dimensions.Clear();
            Regions.Clear();
        }
    }

    /// <summary>
    /// Arches, Ellipses, ArchEllipses, Dimensions and Regions use the Elev* entry types, while
    /// Lines, Circles and Texts share the same entry types as the plan view.
    /// </summary>
    public static class ElevViewportCache
    {
        public static readonly ScreenCacheTable<LineScreenCache> Lines = new ScreenCacheTable<LineScreenCache>();
        public static readonly ScreenCacheTable<CircleScreenCache> Circles = new ScreenCacheTable<CircleScreenCache>();
        public static readonly ScreenCacheTable<ElevArchScreenCache> Arches = new ScreenCacheTable<ElevArchScreenCache>();
        public static readonly ScreenCacheTable<ElevEllipseScreenCache> Ellipses = new ScreenCacheTable<ElevEllipseScreenCache>();
        public static readonly ScreenCacheTable<ElevArchEllipseScreenCache> ArchEllipses = new ScreenCacheTable<ElevArchEllipseScreenCache>();
        public static readonly ScreenCacheTable<TextScreenCache> Texts = new ScreenCacheTable<TextScreenCache>();
        public static readonly ScreenCacheTable<ElevDimensionScreenCache> Dimensions = new ScreenCacheTable<ElevDimensionScreenCache>();
        public static readonly ScreenCacheTable<ElevRegionScreenCache> Regions = new ScreenCacheTable<ElevRegionScreenCache>();

        /// <summary>
        /// Clears only the elevation tables; the plan tables are untouched.
        /// </summary>
        public static void Clear()
        {
            Lines.Clear();
            Circles.Clear();
            Arches.Clear();
            Ellipses.Clear();
            ArchEllipses.Clear();
            Texts.Clear();
            Dimensions.Clear();
            Regions.Clear();
        }
    }

    /// <summary>
    /// T must be a class with a parameterless constructor because Ensure creates missing entries
    /// with new T().
    /// </summary>
    public sealed class ScreenCacheTable<T> where T : class, new()
    {
        /// <summary>
        /// Starts with 64 slots, so indices 1..63 fit before the first growth.
        /// </summary>
        private T[] _items = new T[64];

        /// <summary>
        /// Grows the array so that maxOneBasedIndex is a valid slot; it never shrinks it.
        /// </summary>
        public void EnsureCapacity(int maxOneBasedIndex)
        {
            if (maxOneBasedIndex < 0) return;
            // One more than the index because slot 0 is part of the array but never used.
            int need = maxOneBasedIndex + 1;
            if (need <= _items.Length) return;

            int n = _items.Length;
            // Doubles while below 1024, then adds 1024 per step; for index 3000 the length goes
            // 64, 128, 256, 512, 1024, 2048, 3072.
            while (n < need)
                n = n < 1024 ? n * 2 : n + 1024;

            Array.Resize(ref _items, n);
        }

        /// <summary>
        /// Array.Clear sets every slot to null but leaves the length as grown.
        /// </summary>
        public void Clear()
        {
            Array.Clear(_items, 0, _items.Length);
        }

        /// <summary>Entity indexhez cache objektum.</summary>
        public T Ensure(int oneBasedIndex)
        {
            // Index 0 or negative gives null, which every caller below treats as "no entry".
            if (oneBasedIndex <= 0) return default(T);
            EnsureCapacity(oneBasedIndex);
            // Reading an index also allocates its entry, so a plain lookup grows the table and
            // fills the slot.
            T obj = _items[oneBasedIndex];
            if (obj == null)
            {
                obj = new T();
                _items[oneBasedIndex] = obj;
            }
            return obj;
        }

        /// <summary>
        /// These getters and setters only act when T is LineScreenCache; for any other T the as
        /// cast yields null, getters return 0 and setters do nothing, though Ensure has still
        /// created an entry.
        /// </summary>
        public float GetX12d(int i) { var o = Ensure(i) as LineScreenCache; return o != null ? o.X12d : 0f; }
        public float GetY12d(int i) { var o = Ensure(i) as LineScreenCache; return o != null ? o.Y12d : 0f; }
        public float GetX22d(int i) { var o = Ensure(i) as LineScreenCache; return o != null ? o.X22d : 0f; }
        public float GetY22d(int i) { var o = Ensure(i) as LineScreenCache; return o != null ? o.Y22d : 0f; }

        public void SetX12d(int i, float v) { var o = Ensure(i) as LineScreenCache; if (o != null) o.X12d = v; }
        public void SetY12d(int i, float v) { var o = Ensure(i) as LineScreenCache; if (o != null) o.Y12d = v; }
        public void SetX22d(int i, float v) { var o = Ensure(i) as LineScreenCache; if (o != null) o.X22d = v; }
        public void SetY22d(int i, float v) { var o = Ensure(i) as LineScreenCache; if (o != null) o.Y22d = v; }
    }

    public sealed class LineScreenCache
    {
        public float X12d;
        public float Y12d;
        public float X22d;
        public float Y22d;
    }

    public sealed class CircleScreenCache
    {
        public float X2d;
        public float Y2d;
        /// <summary>
        /// The arrays are readonly references, so they cannot be swapped out, but their elements
        /// are written in place; an index past 4 throws IndexOutOfRangeException.
        /// </summary>
        public readonly float[] X2dsub = new float[5];
        public readonly float[] Y2dsub = new float[5];
    }

    public sealed class ArchScreenCache
    {
        public float X2d;
        public float Y2d;
        /// <summary>
        /// Three slots here against five in the circle cache; writers must keep to indices 0..2.
        /// </summary>
        public readonly float[] X2dsub = new float[3];
        public readonly float[] Y2dsub = new float[3];
    }

    public sealed class ElevArchScreenCache
    {
        public float X2d;
        public float Y2d;
        public readonly float[] X2dsub = new float[3];
        public readonly float[] Y2dsub = new float[3];
    }

    public sealed class EllipseScreenCache
    {
        public float X2d;
        public float Y2d;
        public readonly float[] X2dsub = new float[5];
        public readonly float[] Y2dsub = new float[5];
    }

    public sealed class ElevEllipseScreenCache
    {
        public float X2d;
        public float Y2d;
        public readonly float[] X2dsub = new float[5];
        public readonly float[] Y2dsub = new float[5];
    }

    public sealed class ArchEllipseScreenCache
    {
        public float X2d;
        public float Y2d;
        public float Point1X2d;
        public float Point1Y2d;
        public float Point2X2d;
        public float Point2Y2d;
    }

    public sealed class ElevArchEllipseScreenCache
    {
        public float X2d;
        public float Y2d;
        public float Point1X2d;
        public float Point1Y2d;
        public float Point2X2d;
        public float Point2Y2d;
    }

    public sealed class TextScreenCache
    {
        public float X2d;
        public float Y2d;
        public readonly float[] X2dSub = new float[5];
        public readonly float[] Y2dSub = new float[5];
    }

    public sealed class DimensionScreenCache
    {
        /// <summary>
        /// The four bounds are stored next to the segment arrays, and nothing in this class keeps
        /// them in step with the array contents.
        /// </summary>
        public float MinX, MinY, MaxX, MaxY;
        public float TextX2d, TextY2d;
        /// <summary>
        /// Ten fixed slots per coordinate array, indices 0..9.
        /// </summary>
        public readonly float[] X12d = new float[10];
        public readonly float[] Y12d = new float[10];
        public readonly float[] X22d = new float[10];
        public readonly float[] Y22d = new float[10];
    }

    public sealed class ElevDimensionScreenCache
    {
        public float MinX, MinY, MaxX, MaxY;
        public float TextX2d, TextY2d;
        public readonly float[] X12d = new float[10];
        public readonly float[] Y12d = new float[10];
        public readonly float[] X22d = new float[10];
        public readonly float[] Y22d = new float[10];
    }

    public sealed class RegionScreenCache
    {
        public float MinX, MinY, MaxX, MaxY;
        /// <summary>
        /// Each region entry allocates two 1000-element arrays on first access, so Ensure on many
        /// region indices costs memory even if few points are written.
        /// </summary>
        public readonly float[] X2d = new float[1000];
        public readonly float[] Y2d = new float[1000];
    }

    public sealed class ElevRegionScreenCache
    {
        public float MinX, MinY, MaxX, MaxY;
        public readonly float[] X2d = new float[1000];
        public readonly float[] Y2d = new float[1000];
    }
}
