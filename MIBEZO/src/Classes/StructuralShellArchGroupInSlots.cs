/*
 * Gives 1-based indexed access to a shell arch element's GroupInIndices. A read with a null list
 * or an out-of-range slot returns 0. A write with a slot below 1 is ignored. Otherwise the write
 * creates the list if needed and pads it with zeros, so setting slot 3 on an empty list gives [0,
 * 0, value].
 */
using System.Collections.Generic;

namespace MIBEZO.Classes
{
    public sealed class StructuralShellArchGroupInSlots
    {
        private readonly StructuralShellArchElement _shell;

        public StructuralShellArchGroupInSlots(StructuralShellArchElement shell)
        {
            _shell = shell;
        }

        public int this[int slot]
        {
            get
            {
                if (slot < 1 || _shell.GroupInIndices == null || slot > _shell.GroupInIndices.Count) return 0;
                return _shell.GroupInIndices[slot - 1];
            }
            set
            {
                if (slot < 1) return;
                if (_shell.GroupInIndices == null) _shell.GroupInIndices = new List<int>();
                while (_shell.GroupInIndices.Count < slot) _shell.GroupInIndices.Add(0);
                _shell.GroupInIndices[slot - 1] = value;
            }
        }
    }
}
