/*
 * Maps 1-based legacy indices onto the reinforcement bar drafts of a StructuralAamoodElement.
 * AamoodReinforcementDraftIntFacade reads or writes one int property per draft through get/set
 * delegates, the point-numbers subclass makes that property the size of the draft's point list,
 * and the 2D facade addresses one coordinate of a given point of a given draft. Every valid access
 * resolves the draft with EnsureReinforcementBarDraft; invalid indices read as 0 and writes to
 * them are dropped.
 */
using MIBEZO.Classes;
using System;
using System.Collections.Generic;

namespace MIBEZO.Core.Model
{
    /// <summary>1-basierter Legacy-Index auf eine Int-Eigenschaft eines Entwurfs-Bewehrungsstabs.</summary>
    public class AamoodReinforcementDraftIntFacade
    {
        private readonly StructuralAamoodElement _element;
        private readonly Func<StructuralJaezReinforcementBarDraft, int> _get;
        private readonly Action<StructuralJaezReinforcementBarDraft, int> _set;

        public AamoodReinforcementDraftIntFacade(
            StructuralAamoodElement element,
            Func<StructuralJaezReinforcementBarDraft, int> get,
            Action<StructuralJaezReinforcementBarDraft, int> set)
        {
            _element = element;
            _get = get;
            _set = set;
        }

        public int this[int index]
        {
            get
            {
                // Both accessors check JaezAamoodLegacyIndex.IsValid first, so an invalid index
                // never reaches EnsureReinforcementBarDraft.
                if (!JaezAamoodLegacyIndex.IsValid(index))
                    return 0;
                return _get(_element.EnsureReinforcementBarDraft(index));
            }
            set
            {
                if (!JaezAamoodLegacyIndex.IsValid(index))
                    return;
                _set(_element.EnsureReinforcementBarDraft(index), value);
            }
        }

        public void CopyFrom(int[] source)
        {
            if (source == null)
                return;
            // Slot 0 of source is never copied; an int[4] writes drafts 1, 2 and 3.
            for (int i = 1; i < source.Length; i++)
                this[i] = source[i];
        }
    }

    /// <summary>Name.Point.N: Anzahl Punkte je Entwurfsstab (1-basiert); Setzen passt die Punktliste an.</summary>
    public sealed class AamoodReinforcementDraftPointNumbersFacade : AamoodReinforcementDraftIntFacade
    {
        public AamoodReinforcementDraftPointNumbersFacade(StructuralAamoodElement element)
            : base(
                element,
                get: b => b.Points.Count,
                set: (b, n) =>
                {
                    // Reading returns Points.Count rather than a stored number, so the value read
                    // back is whatever list size EnsureCount (new StructuralJaezPoint3D for added
                    // entries) followed by TrimCount with the same n leaves.
                    LegacyListHelper.EnsureCount(b.Points, n, () => new StructuralJaezPoint3D());
                    LegacyListHelper.TrimCount(b.Points, n);
                })
        {
        }
    }

    /// <summary> Name.Point.X/Y je Stab und Punkt (beide 1-basiert).</summary>
    public sealed class AamoodReinforcementDraftPointDouble2DFacade : LegacyFlatDouble2DFacade
    {
        private readonly StructuralAamoodElement _element;
        private readonly Func<StructuralJaezPoint3D, double> _get;
        private readonly Action<StructuralJaezPoint3D, double> _set;

        public AamoodReinforcementDraftPointDouble2DFacade(
            StructuralAamoodElement element,
            Func<StructuralJaezPoint3D, double> get,
            Action<StructuralJaezPoint3D, double> set)
        {
            _element = element;
            _get = get;
            _set = set;
        }

        protected override double GetValue(int barLegacy, int pointLegacy)
        {
            List<StructuralJaezPoint3D> pts = _element.EnsureReinforcementBarDraft(barLegacy).Points;
            int zi = JaezAamoodLegacyIndex.ToZeroBased(pointLegacy);
            // A point number beyond the stored list reads as 0.0; the read never calls EnsureCount
            // on the point list, so it leaves the list unchanged.
            return zi < pts.Count ? _get(pts[zi]) : 0.0;
        }

        protected override void SetValue(int barLegacy, int pointLegacy, double value)
        {
            StructuralJaezReinforcementBarDraft b = _element.EnsureReinforcementBarDraft(barLegacy);
            // The 1-based point number is also the entry count its zero-based slot needs, so it
            // goes to EnsureCount unchanged.
            LegacyListHelper.EnsureCount(b.Points, pointLegacy, () => new StructuralJaezPoint3D());
            _set(b.Points[JaezAamoodLegacyIndex.ToZeroBased(pointLegacy)], value);
        }
    }
}
