// Stand-in for Autodesk.AutoCAD.Interop.Common (AutoCAD COM type library): the enumerations
// MIBEZO uses, with the type library's values.
namespace Autodesk.AutoCAD.Interop.Common
{
    /// <summary>
    /// Only some members are declared; the type library's AcColor also has acBlue = 5, acByBlock
    /// and acByLayer.
    /// </summary>
    public enum AcColor
    {
        acRed = 1,
        acYellow = 2,
        acGreen = 3,
        acCyan = 4,
        acMagenta = 6,
        acWhite = 7,
    }

    public enum ACAD_COLOR
    {
        acRed = 1,
        acGreen = 3,
        acWhite = 7,
    }

    public enum AcAlignment
    {
        acAlignmentLeft = 0,
        acAlignmentCenter = 1,
        acAlignmentRight = 2,
        acAlignmentBottomCenter = 13,
    }

    public enum AcDimArrowheadType
    {
        acArrowArchTick = 4,
        acArrowOblique = 5,
    }

    public enum AcDimLUnits
    {
        acDimLDecimal = 2,
    }

    public enum AcDimPrecision
    {
        acDimPrecisionOne = 1,
    }

    public enum AcDimVerticalJustification
    {
        acAbove = 1,
    }

    public enum AcSaveAsType
    {
        ac2018_dxf = 65,
    }
}
