/*
 * Offers read-only shell queries that run inside Invoke and reuse the shell helpers: a single
 * lookup, lists by kind, and the indices of selected slab and wall shells.
 */
using System;
using System.Collections.Generic;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    public partial class AMSAPI
    {
        #region Shell queries (read-only)

        /// <summary>
        /// An out parameter cannot be used inside an anonymous method, so the result is captured in
        /// local and copied to data after Invoke returns.
        /// </summary>
        public bool TryGetShellData(int index, out ShellData data)
        {
            ShellData local = null;
            bool ok = Invoke(delegate
            {
                local = BuildShellDataOrNull(index, null);
                return local != null;
            });
            data = local;
            return ok;
        }

        public IReadOnlyList<ShellData> GetShellList()
        {
            return Invoke(delegate { return (IReadOnlyList<ShellData>)BuildShellList(null); });
        }

        public IReadOnlyList<ShellData> GetShellList(ShellKind kind)
        {
            // Enum values other than Slab and Wall are rejected before Invoke with
            // ArgumentOutOfRangeException.
            if (kind != ShellKind.Slab && kind != ShellKind.Wall)
                throw new ArgumentOutOfRangeException("kind", "ShellKind must be Slab or Wall.");

            return Invoke(delegate { return (IReadOnlyList<ShellData>)BuildShellList(kind); });
        }

        /// <summary>
        /// Returns 1-based shell indices, counting only slab and wall shells whose selection value
        /// is 1.
        /// </summary>
        public IReadOnlyList<int> GetSelectedShells()
        {
            return Invoke(delegate
            {
                var result = new List<int>();
                int shellCount = StructuralModelAnalysisBridge.GetShellCount();
                for (int index = 1; index <= shellCount; index++)
                {
                    ShellKind kind;
                    if (!TryMapShellKind(index, out kind))
                        continue;
                    if (StructuralModelAnalysisBridge.GetShellSelected(index) == 1)
                        result.Add(index);
                }
                return (IReadOnlyList<int>)result;
            });
        }

        #endregion
    }
}
