/*
 * Addresses one coordinate of the points of a StructuralAamoodElement's stirrups by row (the
 * stirrup, via EnsureStirrup) and column (the point in that stirrup's Points list), supplying the
 * per-cell GetValue and SetValue of LegacyFlatDouble2DFacade.
 */
using MIBEZO.Classes;
using System;
using System.Collections.Generic;

namespace MIBEZO.Core.Model
{
    /// <summary>
    /// Name.Point.X / Name.Point.Y: erster Punkt-Feld-Index 1-basiert, zweiter (Spaltenstelle im Bügel) 1-basiert.
    /// </summary>
    public sealed class AamoodStirrupPointDouble2DFacade : LegacyFlatDouble2DFacade
    {
        private readonly StructuralAamoodElement _element;
        private readonly Func<StructuralJaezPoint3D, double> _get;
        private readonly Action<StructuralJaezPoint3D, double> _set;

        public AamoodStirrupPointDouble2DFacade(
            StructuralAamoodElement element,
            Func<StructuralJaezPoint3D, double> get,
            Action<StructuralJaezPoint3D, double> set)
        {
            _element = element;
            _get = get;
            _set = set;
        }

        protected override double GetValue(int rowLegacy, int colLegacy)
        {
            List<StructuralJaezPoint3D> pts = _element.EnsureStirrup(rowLegacy).Points;
            int zi = JaezAamoodLegacyIndex.ToZeroBased(colLegacy);
            // A point number beyond the stored points reads as 0.0 and does not call EnsureCount,
            // so the list stays unchanged.
            return zi < pts.Count ? _get(pts[zi]) : 0.0;
        }

        protected override void SetValue(int rowLegacy, int colLegacy, double value)
        {
            StructuralJaezStirrup b = _element.EnsureStirrup(rowLegacy);
            // The 1-based column is the count its zero-based slot needs, so it goes to EnsureCount
            // unchanged.
            LegacyListHelper.EnsureCount(b.Points, colLegacy, () => new StructuralJaezPoint3D());
            _set(b.Points[JaezAamoodLegacyIndex.ToZeroBased(colLegacy)], value);
        }
    }
}
