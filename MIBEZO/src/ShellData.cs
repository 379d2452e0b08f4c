/*
 * Data record for one shell element, linking its kind and section id to the joint ids at its
 * corners, plus its name, group ids and selection flag.
 */
using System.Collections.Generic;

namespace MIBEZO
{
    public sealed class ShellData
    {
        public int Index { get; set; }              // stable DRADEREX index
        public ShellKind Kind { get; set; }
        public int SectionId { get; set; }
        public IReadOnlyList<int> Joints { get; set; }   // DRADEREX joint ids, 4 or 3 entries
        public string Name { get; set; }
        public IReadOnlyList<int> GroupIds { get; set; }
        public bool IsSelected { get; set; }
    }
}
