using System.Windows.Forms;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// Wall opening dialog. RemeshAllWalls rebuilds the analysis mesh after an opening is added,
    /// moved or reshaped, so the mesh lines are refined around the openings and the quads inside
    /// them are dropped.
    /// </summary>
    public partial class WallOpeningAddForm : Form
    {
        /// <summary>
        /// The mesh joint and mesh element tables are shared by every shell, so both counters are
        /// reset and every shell is meshed again; the surfaces are rebuilt once all mesh joints
        /// exist. The caller redraws the views.
        /// </summary>
        public static void RemeshAllWalls()
        {
            DROWcls draw = new DROWcls();
            JointMesh.Number = 0;
            ShellMesh.Number = 0;
            int shellCount = StructuralModelAnalysisBridge.GetShellCount();
            for (int shell = 1; shell <= shellCount; shell++)
            {
                AmsDraw.CalculatePropertiesShell(shell);
                draw.CalculateShellMeshLines(shell, 1);
                draw.CalculateMeshJoints(shell);
            }
            AmsDraw.MakeAllSurfaceShells();
        }
    }
}
