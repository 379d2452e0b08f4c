namespace MIBEZO
{
    /// <summary>
    /// Integer state flags stored on model elements. Visible holds the delete state (0 = the
    /// element is live and can be deleted); Selected holds the selection state (1 = selected).
    /// </summary>
    public static class Enums
    {
        public enum DeleteMode
        {
            CanDelete = 0
        }

        public enum IfSelected
        {
            NoSelected = 0,
            Selected = 1
        }
    }
}
