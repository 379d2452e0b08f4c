/*
 * Holds a footing's editable properties together with a Draft buffer, so that edits can be staged
 * and then either applied or thrown away. CopyLiveToDraft takes a snapshot of the live values into
 * Draft, and CopyDraftToLive writes the draft values back. CopyDraftFrom fills this footing's
 * draft from another footing's draft. All three methods pass the modifier values through
 * CopyModifiers, which fills the existing target object field by field instead of swapping
 * references. Index is not part of any of these copies, so it keeps its value.
 */
namespace MIBEZO.Classes;

using MIBEZO.Core.Model;

public class StructuralFooting : IStructuralEntity
{
    public string Name { get; set; } = string.Empty;
    public int Index { get; set; }
    public int MaterialIndex { get; set; }
    public int Material2Index { get; set; }
    public int MType { get; set; }
    public int ProType { get; set; }
    public double Thickness { get; set; }
    public double Length { get; set; }
    public double Width { get; set; }
    public int SoilIndex { get; set; }
    public double BaseLevel { get; set; }
    public int BaseLevelType { get; set; }

    /// <summary>
    /// The copy methods read and write this object through CopyModifiers, so it must not be null
    /// when they run. CopyDraftToLive changes it in place, so any code that holds a reference to it
    /// sees the applied values.
    /// </summary>
    public StructuralFootingModifiers Modifiers { get; set; } = new StructuralFootingModifiers();

    /// <summary>Draft editing buffer (snapshot of the live properties for cancel/apply).</summary>
    public StructuralFootingDraft Draft { get; } = new StructuralFootingDraft();

    /// <summary>Copies every live property (including <see cref="Modifiers"/>) into <see cref="Draft"/>.</summary>
    public void CopyLiveToDraft()
    {
        Draft.Name = Name;
        Draft.MaterialIndex = MaterialIndex;
        Draft.Material2Index = Material2Index;
        Draft.MType = MType;
        Draft.ProType = ProType;
        Draft.Thickness = Thickness;
        Draft.Length = Length;
        Draft.Width = Width;
        Draft.SoilIndex = SoilIndex;
        Draft.BaseLevel = BaseLevel;
        Draft.BaseLevelType = BaseLevelType;
        // Copying values instead of the reference keeps Draft.Modifiers a separate object, so
        // edits made in the draft stay out of the live Modifiers until CopyDraftToLive runs.
        CopyModifiers(Modifiers, Draft.Modifiers);
    }

    /// <summary>Copies every live property (including <see cref="Modifiers"/>) out of <see cref="Draft"/>.</summary>
    public void CopyDraftToLive()
    {
        Name = Draft.Name;
        MaterialIndex = Draft.MaterialIndex;
        Material2Index = Draft.Material2Index;
        MType = Draft.MType;
        ProType = Draft.ProType;
        Thickness = Draft.Thickness;
        Length = Draft.Length;
        Width = Draft.Width;
        SoilIndex = Draft.SoilIndex;
        BaseLevel = Draft.BaseLevel;
        BaseLevelType = Draft.BaseLevelType;
        CopyModifiers(Draft.Modifiers, Modifiers);
    }

    /// <summary>Copies another footing's <see cref="Draft"/> into this footing's <see cref="Draft"/>.</summary>
    public void CopyDraftFrom(StructuralFooting other)
    {
        // A null footing leaves this draft unchanged.
        if (other == null) return;
        // The values come from the other footing's Draft, not from its live properties, so its
        // staged edits are what arrive here. It must call CopyLiveToDraft first if its live state
        // is wanted.
        Draft.Name = other.Draft.Name;
        Draft.MaterialIndex = other.Draft.MaterialIndex;
        Draft.Material2Index = other.Draft.Material2Index;
        Draft.MType = other.Draft.MType;
        Draft.ProType = other.Draft.ProType;
        Draft.Thickness = other.Draft.Thickness;
        Draft.Length = other.Draft.Length;
        Draft.Width = other.Draft.Width;
        Draft.SoilIndex = other.Draft.SoilIndex;
        Draft.BaseLevel = other.Draft.BaseLevel;
        Draft.BaseLevelType = other.Draft.BaseLevelType;
        CopyModifiers(other.Draft.Modifiers, Draft.Modifiers);
    }

    /// <summary>
    /// Copies the ten modifier values from source onto target. Target is changed, not replaced, and
    /// both must be non-null.
    /// </summary>
    private static void CopyModifiers(StructuralFootingModifiers source, StructuralFootingModifiers target)
    {
        target.F11 = source.F11;
        target.F22 = source.F22;
        target.F12 = source.F12;
        target.M11 = source.M11;
        target.M22 = source.M22;
        target.M12 = source.M12;
        target.V13 = source.V13;
        target.V23 = source.V23;
        target.Mass = source.Mass;
        target.Weight = source.Weight;
    }
}
