/*
 * Builds one list of verification results by handing it in turn to a fixed series of case methods
 * defined elsewhere in this partial class. Each method appends its own rows, and the filled list
 * is returned.
 */
using System.Collections.Generic;
using LibTessDotNet;

namespace MIBEZO.Analysis
{
    public static partial class ShellStaticVerification
    {
        public const double PassLimit = 0.05;

        public static System.Collections.Generic.List<FrameVerifyCase> RunAll()
        {
            // A new list is made on every call, so repeated runs never share or accumulate
            // results.
            var rows = new System.Collections.Generic.List<FrameVerifyCase>();
            // The rows come out in the same order as these calls, so reordering them reorders the
            // report.
            Case1UniaxialMembrane(rows);
            Case2DrillingPresent(rows);
            Case3ProductOmitsPlate(rows);
            Case4PlateWouldStiffenW(rows);
            Case5RigidUx(rows);
            CaseW1MeshCounts(rows);
            CaseW2CantileverInPlane(rows);
            CaseW11WallOpening(rows);
            CaseW3ShellThinOutOfPlane(rows);
            CaseW4SparseBaseSupports(rows);
            CaseW5YzWallPlateMetric(rows);
            CaseW6XzTransformSpd(rows);
            CaseW7XzCantileverOop(rows);
            CaseW8BeamOnWall(rows);
            CaseW9BeamOnMeshGrid(rows);
            CaseW10FrameShellPackCongruence(rows);
            CaseR1MembraneRecovery(rows);
            CaseR2PlateRecovery(rows);
            CaseL1LayeredRecovery(rows);
            CaseR3RecoveryEnergyConsistency(rows);
            CaseM1MembraneFormulation(rows);
            return rows;
        }
    }
}
