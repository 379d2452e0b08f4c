/*
 * Swaps the global diagram, load-display and deformation-scale settings to those of a hosted 3D
 * rendered session for the span of a drawing block, then puts the earlier values back. A static
 * depth counter means nested scopes capture and restore only at the outermost level, with the
 * saved values held in one static scratch session.
 */
using MIBEZO.Classes.ViewHosting;

namespace MIBEZO
{
    /// <summary>
    /// Single bracket for MIBEZO OpenGL drawing on <see cref="RenderForm"/>. Hosted sessions apply
    /// snapshots only inside the using-block; legacy hosts (no HostedSession) are a no-op.
    /// </summary>
    internal struct GlHostDisplayScope : System.IDisposable
    {
        private readonly bool _restore;
        /// <summary>
        /// Counts open restoring scopes: two nested pushes give 2, so the first Dispose only drops
        /// it to 1.
        /// </summary>
        private static int _depth;
        private static double _savedDeformScale;

        public static GlHostDisplayScope Push(RenderForm host)
        {
            if (host == null)
                return default(GlHostDisplayScope);

            ViewSession s = host.HostedSession;
            if (s == null || s.Kind != ViewKind.View3DRendered)
                return default(GlHostDisplayScope);

            // Capture runs before apply; otherwise the saved values would already be the
            // session's.
            if (_depth++ == 0)
            {
                RestoreScratch.CaptureDiagramStateFromMyglobals();
                RestoreScratch.CaptureLoadDisplayStateFromMyglobals();
                _savedDeformScale = Myglobals.DeformationScale;

                s.ApplyDiagramStateToMyglobals();
                s.ApplyLoadDisplayStateToMyglobals();
                try
                {
                    // Errors are swallowed, so a restoring scope is still returned and the depth
                    // stays balanced.
                    DocumentViewService.EnsureDiagramWorkingBuffersForSession(s);
                }
                catch { }
            }
            return new GlHostDisplayScope(true);
        }

        private GlHostDisplayScope(bool restore)
        {
            _restore = restore;
        }

        public void Dispose()
        {
            if (!_restore) return;

            _depth--;
            if (_depth > 0) return;
            // An extra Dispose clamps the depth at zero and still restores.
            if (_depth < 0) _depth = 0;

            RestoreScratch.ApplyDiagramStateToMyglobals();
            RestoreScratch.ApplyLoadDisplayStateToMyglobals();
            Myglobals.DeformationScale = _savedDeformScale;
        }

        /// <summary>
        /// Shared by all scopes as a holder for the captured globals.
        /// </summary>
        private static readonly ViewSession RestoreScratch = new ViewSession { Kind = ViewKind.Plan };
    }
}
