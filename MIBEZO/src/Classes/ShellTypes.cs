namespace MIBEZO.Classes
{
    /// <summary>
    /// Shell type codes (GetShellType): floor/slab 1, wall 2, shear wall 3, footing 4. The Shell*
    /// names are the ones the pre-analysis checks use.
    /// </summary>
    public enum eShellType
    {
        eFloor = 1,
        eWall = 2,
        eShearWall = 3,
        eFooting = 4,
        ShellSlab = 1,
        ShellWall = 2,
        ShellFooting = 4
    }
}
