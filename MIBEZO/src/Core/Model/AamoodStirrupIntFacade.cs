/*
 * Gives 1-based legacy int access to one property of the stirrups of a StructuralAamoodElement,
 * chosen by the get/set delegates. Valid indices reach the stirrup through EnsureStirrup on both
 * read and write; invalid ones read as 0 and their writes are dropped.
 */
using MIBEZO.Classes;
using System;

namespace MIBEZO.Core.Model
{
    /// <summary>1-basierter Legacy-Index auf eine Bügel-Ganzzahleigenschaft.</summary>
    public sealed class AamoodStirrupIntFacade
    {
        private readonly StructuralAamoodElement _element;
        private readonly Func<StructuralJaezStirrup, int> _get;
        private readonly Action<StructuralJaezStirrup, int> _set;

        public AamoodStirrupIntFacade(
            StructuralAamoodElement element,
            Func<StructuralJaezStirrup, int> get,
            Action<StructuralJaezStirrup, int> set)
        {
            _element = element;
            _get = get;
            _set = set;
        }

        public int this[int index]
        {
            get
            {
                if (!JaezAamoodLegacyIndex.IsValid(index))
                    return 0;
                return _get(_element.EnsureStirrup(index));
            }
            set
            {
                if (!JaezAamoodLegacyIndex.IsValid(index))
                    return;
                _set(_element.EnsureStirrup(index), value);
            }
        }

        public void CopyFrom(int[] source)
        {
            if (source == null)
                return;
            // Starts at 1, so source[0] is never copied; an int[3] fills stirrups 1 and 2.
            for (int i = 1; i < source.Length; i++)
                this[i] = source[i];
        }
    }
}
