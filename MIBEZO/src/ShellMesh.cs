using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// Shell mesh elements. Number marks where the valid elements end (entries above it may hold
    /// stale data); the field views read and write the 1-based elements of the model store
    /// (ShellMeshStoreAccess), and a write past the stored count grows the store.
    /// </summary>
    class ShellMesh
    {
        public static int Number;

        /// <summary>Corner count of the element (its used JointNo slots).</summary>
        public static readonly ShellMeshInt1D PointNumbers = new ShellMeshInt1D(e => e.PointNumbers, (e, v) => e.PointNumbers = v);
        /// <summary>Mesh joint numbers of the element, by element and corner slot.</summary>
        public static readonly ShellMeshInt2D JointNo = new ShellMeshInt2D((e, j) => e.JointNo[j], (e, j, v) => e.JointNo[j] = v);
        /// <summary>Shell the element belongs to.</summary>
        public static readonly ShellMeshInt1D InShell = new ShellMeshInt1D(e => e.InShell, (e, v) => e.InShell = v);
    }
}
