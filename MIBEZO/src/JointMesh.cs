using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// Shell mesh joints. Number is the count of valid mesh joints; the field views read and
    /// write the 1-based nodes of the model store (JointMeshStoreAccess), and a write past the
    /// stored count grows the store.
    /// </summary>
    class JointMesh
    {
        public static int Number;

        public static readonly JointMeshDouble1D XReal = new JointMeshDouble1D(n => n.XReal, (n, v) => n.XReal = v);
        public static readonly JointMeshDouble1D YReal = new JointMeshDouble1D(n => n.YReal, (n, v) => n.YReal = v);
        public static readonly JointMeshDouble1D ZReal = new JointMeshDouble1D(n => n.ZReal, (n, v) => n.ZReal = v);
        /// <summary>Model joint this mesh joint coincides with (0 = none).</summary>
        public static readonly JointMeshInt1D InGlobal = new JointMeshInt1D(n => n.InGlobal, (n, v) => n.InGlobal = v);
        /// <summary>Shell whose mesh created this joint.</summary>
        public static readonly JointMeshInt1D InShell = new JointMeshInt1D(n => n.InShell, (n, v) => n.InShell = v);
    }
}
