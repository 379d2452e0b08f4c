/*
 * Describes a pile foundation that can act as a catalog definition or as a placed instance.
 * IsDefinition is true whenever ShellIndex is zero or negative. CopyFrom copies every property
 * except Index. CloneAsInstance builds a copy through CopyFrom and then clears the three link
 * indices. CopyCatalogPropsFrom also uses CopyFrom, but afterwards it restores this object's
 * Index, link indices and origin, so only the design values change.
 */
namespace MIBEZO.Classes;

using MIBEZO.Core.Model;

public class StructuralPileFoundation : IStructuralEntity
{
    public int Index { get; set; }
    public string Name { get; set; } = string.Empty;
    public int Layout { get; set; }
    public int PileShape { get; set; }
    public double PileSize { get; set; } = 0.6;
    public double PileLength { get; set; } = 12.0;
    public double CapLength { get; set; } = 1.0;
    public double CapWidth { get; set; } = 1.0;
    public double CapThickness { get; set; } = 0.7;
    public int CapMaterialIndex { get; set; } = 1;
    public double EdgeDistance { get; set; } = 0.2;
    public int Nx { get; set; } = 2;
    public int Ny { get; set; } = 2;
    public double Sx { get; set; } = 1.5;
    public double Sy { get; set; } = 1.5;
    public double AngleDeg { get; set; }

    public double FrictionLength { get; set; } = 12.0;
    public double SteelRatio { get; set; } = 0.005;
    public double Fy { get; set; } = 420.0;
    public double Fc { get; set; } = 25.0;
    public double Cover { get; set; } = 0.075;
    public double BarDiameterMm { get; set; } = 16.0;

    public int JointIndex { get; set; }
    public int ShellIndex { get; set; }
    public int FootingSectionIndex { get; set; }
    public double OriginX { get; set; }
    public double OriginY { get; set; }
    public double OriginZ { get; set; }
    public double Qp { get; set; }
    public double Fs { get; set; }

    /// <summary>
    /// For example, ShellIndex 0 gives true and ShellIndex 5 gives false.
    /// </summary>
    public bool IsDefinition { get => ShellIndex <= 0; }

    public StructuralPileFoundation CloneAsInstance()
    {
        // CopyFrom skips Index, so the clone keeps the default Index of 0.
        StructuralPileFoundation clone = new StructuralPileFoundation();
        clone.CopyFrom(this);
        // Origin, Qp and Fs stay copied, but with ShellIndex at 0 the clone reports IsDefinition
        // as true until a caller assigns a positive ShellIndex.
        clone.ShellIndex = 0;
        clone.JointIndex = 0;
        clone.FootingSectionIndex = 0;
        return clone;
    }

    public void CopyCatalogPropsFrom(StructuralPileFoundation source)
    {
        if (source == null) return;
        // Seven values are saved here because CopyFrom overwrites all of them except Index. For
        // example, if this ShellIndex is 7 and the source's is 0, the result still has 7, so the
        // object stays an instance. Qp and Fs are not restored and come from the source.
        var wasShell = ShellIndex;
        var wasJoint = JointIndex;
        var wasFoot = FootingSectionIndex;
        var wasOriginX = OriginX;
        var wasOriginY = OriginY;
        var wasOriginZ = OriginZ;
        var wasIndex = Index;
        CopyFrom(source);
        Index = wasIndex;
        ShellIndex = wasShell;
        JointIndex = wasJoint;
        FootingSectionIndex = wasFoot;
        OriginX = wasOriginX;
        OriginY = wasOriginY;
        OriginZ = wasOriginZ;
    }

    public void CopyFrom(StructuralPileFoundation source)
    {
        // A null source leaves every property unchanged.
        if (source == null) return;
        Name = source.Name;
        Layout = source.Layout;
        PileShape = source.PileShape;
        PileSize = source.PileSize;
        PileLength = source.PileLength;
        CapLength = source.CapLength;
        CapWidth = source.CapWidth;
        CapThickness = source.CapThickness;
        CapMaterialIndex = source.CapMaterialIndex;
        EdgeDistance = source.EdgeDistance;
        Nx = source.Nx;
        Ny = source.Ny;
        Sx = source.Sx;
        Sy = source.Sy;
        AngleDeg = source.AngleDeg;
        // The link indices and origin are copied too, so a caller that wants only the design
        // values uses CopyCatalogPropsFrom instead.
        JointIndex = source.JointIndex;
        ShellIndex = source.ShellIndex;
        FootingSectionIndex = source.FootingSectionIndex;
        OriginX = source.OriginX;
        OriginY = source.OriginY;
        OriginZ = source.OriginZ;
        Qp = source.Qp;
        Fs = source.Fs;
        FrictionLength = source.FrictionLength;
        SteelRatio = source.SteelRatio;
        Fy = source.Fy;
        Fc = source.Fc;
        Cover = source.Cover;
        BarDiameterMm = source.BarDiameterMm;
    }
}
