namespace MIBEZO
{
    /// <summary>
    /// Units of the beam drawings sent to AutoCAD; model lengths are in metres and are scaled by
    /// BeamAutocadLayerNames.UnitScale (1, 100, 1000).
    /// </summary>
    public enum BeamAutocadDrawingUnits
    {
        Meters = 0,
        Centimeters = 1,
        Millimeters = 2
    }
}
