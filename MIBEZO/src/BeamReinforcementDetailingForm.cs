namespace MIBEZO
{
    /// <summary>
    /// Beam designer in detailing-only mode: the bar and stirrup layout of a beam without the
    /// design commands.
    /// </summary>
    public sealed class BeamReinforcementDetailingForm : BeamDesignerForm
    {
        public BeamReinforcementDetailingForm() : base(true)
        {
            Name = "BeamDesignerForm";
        }
    }
}
