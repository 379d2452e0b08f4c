namespace MIBEZO.Analysis
{
    public static partial class ShellFrameRotationPack
    {
        /// <summary>
        /// Codes the plate-axis search compares with. Area types (GetShellType): Shell is the slab
        /// (1), ShellPlane the wall (2) and Plate the footing (4). Section modelling types (MType):
        /// Shell is Shell-Thin (1), ShellPlane Shell-Thick (2), Membrane (3) and PlaneStress
        /// Layered (4); as in WallPlateFlags, 2 and 4 are not thin and 3 has no plate.
        /// </summary>
        private enum ShellType
        {
            Shell = 1,
            ShellPlane = 2,
            Membrane = 3,
            Plate = 4,
            PlaneStress = 4
        }
    }
}
