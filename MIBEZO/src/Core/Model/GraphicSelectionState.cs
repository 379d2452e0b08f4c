namespace MIBEZO.Core.Model
{
    /// <summary>
    /// Selected flag of drawn graphics (lines, circles, texts, dimensions): 0 not selected,
    /// 1 selected, 2 selected as part of a group pick. Both 1 and 2 draw highlighted.
    /// </summary>
    public enum GraphicSelectionState
    {
        None = 0,
        Selected = 1,
        Secondary = 2
    }
}
