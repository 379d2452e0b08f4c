/*
 * Kinds of view the hosting layer distinguishes, from plan and elevation through the designer
 * panels; Plan is zero and so is the default value.
 */
namespace MIBEZO.Classes.ViewHosting
{
    public enum ViewKind
    {
        Plan,
        Elev,
        View3D,
        SectionDesigner,
        BeamDesigner,
        View3DRendered,
        Sheet,
        ColumnDesigner,
        ShearWallDesigner,
        ShearWallPier,
        StairDesigner,
        FoundationDesigner
    }
}
