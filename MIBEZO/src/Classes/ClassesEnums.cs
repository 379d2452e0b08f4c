/*
 * Small enums shared by the model classes for element roles, hinge interaction symmetry, export
 * targets, material kinds, cross-section shapes and shell kinds. None sets explicit values, so
 * each stored integer maps to a member by declaration order, starting at zero.
 */
namespace MIBEZO.Classes
{
    public enum ElementType
    {
        Beam,
        Column,
        Brace
    }

    public enum HingeInteractionSymmetry
    {
        Symmetric,
        Circular,
        DoublySymmetric,
        None
    }

    public enum IFCExportMode
    {
        Structural,
        Architectural,
        Revit,
        Sapfir,
        SketchUp
    }

    public enum MaterialKind
    {
        Steel,
        Concrete
    }

    public enum SectionType
    {
        I,
        II,
        L1,
        L2,
        L3,
        L4,
        T1,
        T2,
        C,
        U,
        R,
        General
    }

    public enum ShellType
    {
        Slab,
        Wall
    }
}
