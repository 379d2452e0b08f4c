namespace MIBEZO.Classes.ViewHosting
{
    /// <summary>Adds IsEmbeddedTool so drawing-context rules live on the kind, not a parallel list.</summary>
    public static class ViewKindUtil
    {
        /// <summary>
        /// The listed kinds are embedded tools. Any other kind, including kinds added later, counts
        /// as not embedded until it is added here.
        /// </summary>
        public static bool IsEmbeddedTool(this ViewKind kind)
        {
            switch (kind)
            {
                case ViewKind.SectionDesigner:
                case ViewKind.BeamDesigner:
                case ViewKind.View3DRendered:
                case ViewKind.Sheet:
                case ViewKind.ColumnDesigner:
                case ViewKind.ShearWallDesigner:
                case ViewKind.ShearWallPier:
                case ViewKind.StairDesigner:
                case ViewKind.FoundationDesigner:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// True for view kinds that own their own camera/zoom state (Plan, Elev, 3D and 3D-rendered),
        /// so a docked mirror must not copy another view's zoom and origin into them.
        /// </summary>
        public static bool OwnsIndependentDisplayState(this ViewKind kind)
        {
            // View3DRendered is both an embedded tool and a view with its own camera. Anything not
            // listed here will take on zoom and origin from a mirrored view.
            switch (kind)
            {
                case ViewKind.Plan:
                case ViewKind.Elev:
                case ViewKind.View3D:
                case ViewKind.View3DRendered:
                    return true;
                default:
                    return false;
            }
        }
    }
}
