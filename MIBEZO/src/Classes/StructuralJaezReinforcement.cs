/*
 * Plain data containers for a reinforcement layout. Spans hold covers, an integer list named
 * Beams, a shear layout and top, bottom and shear bar groups. Supports hold top and bottom groups
 * plus left and right shear groups. Stirrups and bars store their geometry as lists of 3D points.
 * StructuralJaezSpanShear is the only type with constructor logic, and it wraps three private
 * lists in StructuralLegacyDouble1DFacade objects.
 */
namespace MIBEZO.Classes;

using System.Collections.Generic;
using MIBEZO.Core.Model;

public class StructuralJaezPoint3D
{
    public double X;
    public double Y;
    public double Z;
}

public class StructuralJaezLongBarGroup
{
    public int Number;
    public int Diameter;
    public int Kind;
}

/// <summary>
/// Inherits Number, Diameter and Kind and adds Distance, so a shear group can be stored anywhere a
/// long bar group is expected.
/// </summary>
public class StructuralJaezShearBarGroup : StructuralJaezLongBarGroup
{
    public int Distance;
}

public class StructuralJaezSpanShear
{
    public double X1;
    public double X2;
    /// <summary>
    /// These lists are private. Callers reach them only through the facades built in the
    /// constructor, which receive these same list objects.
    /// </summary>
    private readonly List<double> _dis = new List<double>();
    private readonly List<double> _z1 = new List<double>();
    private readonly List<double> _z2 = new List<double>();
    public StructuralLegacyDouble1DFacade Dis { get; }
    public StructuralLegacyDouble1DFacade Z1 { get; }
    public StructuralLegacyDouble1DFacade Z2 { get; }

    public StructuralJaezSpanShear()
    {
        // Each facade is built once with the same second argument, 4. The properties are get-only,
        // so each facade stays tied to its list for the life of the object.
        Dis = new StructuralLegacyDouble1DFacade(_dis, 4);
        Z1 = new StructuralLegacyDouble1DFacade(_z1, 4);
        Z2 = new StructuralLegacyDouble1DFacade(_z2, 4);
    }
}

public class StructuralJaezSpan
{
    public double Length;
    public int Section;
    public double CoverTop;
    public double CoverBottom;
    public double CoverLeft;
    public double CoverRight;
    /// <summary>
    /// Every collection is created empty when the object is built and has no setter, so it is never
    /// null. Callers add to it instead of assigning a new one.
    /// </summary>
    public List<int> Beams { get; } = new List<int>();
    public StructuralJaezSpanShear Shear { get; } = new StructuralJaezSpanShear();
    public List<StructuralJaezLongBarGroup> BarsSpanUp { get; } = new List<StructuralJaezLongBarGroup>();
    public List<StructuralJaezLongBarGroup> BarsSpanDown { get; } = new List<StructuralJaezLongBarGroup>();
    public List<StructuralJaezShearBarGroup> ShearBarsSpan { get; } = new List<StructuralJaezShearBarGroup>();
}

public class StructuralJaezSupport
{
    public int SupportNo;
    public double Width;
    public List<StructuralJaezLongBarGroup> BarsUp { get; } = new List<StructuralJaezLongBarGroup>();
    public List<StructuralJaezLongBarGroup> BarsDown { get; } = new List<StructuralJaezLongBarGroup>();
    public List<StructuralJaezShearBarGroup> ShearBarsLeft { get; } = new List<StructuralJaezShearBarGroup>();
    public List<StructuralJaezShearBarGroup> ShearBarsRight { get; } = new List<StructuralJaezShearBarGroup>();
}

public class StructuralJaezStirrup
{
    public int InSpan;
    public int InGroup;
    public int InGroupSub;
    public int InNum;
    public int Diameter;
    public List<StructuralJaezPoint3D> Points { get; } = new List<StructuralJaezPoint3D>();
}

public class StructuralJaezReinforcementBar
{
    public int Kind;
    public int Diameter;
    public int Number;
    public int Level;
    public int InSpan;
    public List<StructuralJaezPoint3D> Points { get; } = new List<StructuralJaezPoint3D>();
    public List<double> Angels { get; } = new List<double>();
    public List<double> PartLengths { get; } = new List<double>();
}

/// <summary>
/// Differs from StructuralJaezReinforcementBar: it carries InGroup in place of Number, Level and
/// InSpan, and it has no Angels or PartLengths lists.
/// </summary>
public class StructuralJaezReinforcementBarDraft
{
    public int Kind;
    public int InGroup;
    public int Diameter;
    public List<StructuralJaezPoint3D> Points { get; } = new List<StructuralJaezPoint3D>();
}
