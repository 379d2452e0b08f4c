/*
 * Presents the scheme list of the shared model in StructuralModelStore.Instance as static,
 * column-style accessors. Number reports and resizes the count, and each column reads or writes
 * one scheme property through its getter and setter lambdas. The scheme data itself lives in the
 * shared model, not here.
 */
using MIBEZO.Classes;
using MIBEZO.Core.Model;
using System;


namespace MIBEZO
{
    internal class Schemes
    {
        private static int _number;
        public static int Numberd = 0;
        /// <summary>
        /// The getter re-reads Schemes.Count and overwrites _number on every call, so a value from
        /// the setter lasts only until the next read. The setter clamps negatives to zero (Number =
        /// -3 gives 0) before passing the count to SchemeStoreAccess.EnsureCapacity.
        /// </summary>
        public static int Number { get => _number = MIBEZO.Core.Model.StructuralModelStore.Instance.Model.Schemes.Count;
            set
            {
                _number = value < 0 ? 0 : value;
                var schemes = MIBEZO.Core.Model.StructuralModelStore.Instance.Model.Schemes;
                while (schemes.Count > _number) schemes.RemoveAt(schemes.Count); // drop surplus
                MIBEZO.Core.Model.SchemeStoreAccess.EnsureCapacity(_number);
            }
        }

        // Per-Schemes-member columns, live-bound to the model schemes.
        public static readonly SchemeString1D Name = new SchemeString1D(s => s.Name, (s, v) => s.Name = v);
        /// <summary>
        /// The column wrappers differ only in value type: SchemeInt1D, SchemeDouble1D or
        /// SchemeString1D, chosen to match the type of the scheme property they bind.
        /// </summary>
        public static readonly SchemeInt1D Type = new SchemeInt1D(s => s.Type, (s, v) => s.Type = v);
        public static readonly SchemeDouble1D ZorLevelValue = new SchemeDouble1D(s => s.ZorLevelValue, (s, v) => s.ZorLevelValue = v);
        public static readonly SchemeInt1D Style = new SchemeInt1D(s => s.Style, (s, v) => s.Style = v);
        public static readonly SchemeString1D Direction = new SchemeString1D(s => s.Direction, (s, v) => s.Direction = v);
        public static readonly SchemeString1D DirectionReal = new SchemeString1D(s => s.DirectionReal, (s, v) => s.DirectionReal = v);

    }
}
