namespace MIBEZO
{
    /// <summary>
    /// Quantities whose display units are set in the display units form. The order is that of
    /// the rows in DisplayUnits, which are indexed by the value.
    /// </summary>
    public enum DisplayQty
    {
        StructureLength = 0,
        TransDispl = 1,
        RotDispl = 2,
        Force = 3,
        ForcePerLength = 4,
        ForcePerArea = 5,
        Moment = 6,
        MomentPerLength = 7,
        Stress = 8,
        Strain = 9,
        TransStiffness = 10,
        RotStiffness = 11,
        Mass = 12,
        Period = 13,
        Acceleration = 14,
        WeightPerVolume = 15,
        MassPerVolume = 16,
        ThermalCoeff = 17
    }
}
