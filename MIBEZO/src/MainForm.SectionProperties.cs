using MIBEZO.Classes;

namespace MIBEZO
{
    /// <summary>
    /// Frame sections of Define > Frame Sections: a section given a shape (its Designation) and
    /// dimensions gets its properties as the add-in API makes them, and the material named in
    /// MaterialName is the one it uses.
    /// </summary>
    public partial class MainForm
    {
        /// <summary>
        /// Called for a frame section stored by Add or edited by Modify. The material of
        /// MaterialName becomes MaterialIndex; a known shape with dimensions that give a valid
        /// section gets the properties of Modify_Show_PropertyForm.CalculateForApi, stored as
        /// AMSAPI.CreateParametricSection stores them. Anything else is kept as typed.
        /// </summary>
        static void SetFrameSectionProperties(StructuralSection s)
        {
            int material = AMSAPI.FindMaterialByName((s.MaterialName ?? "").Trim());
            if (material > 0) s.MaterialIndex = material;
            SectionCalcResult p = Modify_Show_PropertyForm.CalculateForApi(s.Designation, s.D, s.B, s.BF, s.TF, s.BFB, s.TFB, s.TW, s.TWB);
            if (p == null || !p.IsValid) return;
            s.A = p.A; s.AS3 = p.AS3; s.AS2 = p.AS2; s.I33 = p.I33; s.I22 = p.I22; s.J = p.J; s.X = p.X; s.Y = p.Y;
            s.S33POS = p.S33Pos; s.S33NEG = p.S33Neg; s.S22POS = p.S22Pos; s.S22NEG = p.S22Neg; s.R33 = p.R33; s.R22 = p.R22; s.Z33 = p.Z33; s.Z22 = p.Z22;
        }
    }
}
