namespace MIBEZO
{
    public partial class RenderForm
    {
        /// <summary>
        /// Refreshes one GL host after a diagram change: the scene display list is rebuilt on
        /// the next paint and the host repaints. Null or disposed hosts are skipped.
        /// </summary>
        private static void RefreshHost(RenderForm host)
        {
            if (host == null || host.IsDisposed) return;
            try { host.InvalidateSceneDisplayList(); }
            catch { }
            try { host.RefreshSelectionDisplay(); }
            catch { }
        }
    }
}
