using System;
using MIBEZO.OpenGL.Enhanced;

namespace MIBEZO.OpenGL.Modern
{
    /// <summary>
    /// Shader path of the enhanced architectural renderer. It gets the first chance to upload and
    /// draw a mesh; whenever it answers false the renderer uses its fixed-function path, which
    /// also applies the per-element visibility and edit filters. The pipeline builds its lit and
    /// unlit programs once per GL context and only when GlGpuCapabilities finds the modern entry
    /// points.
    /// </summary>
    internal sealed class EnhancedModernPipeline : IDisposable
    {
        /// <summary>
        /// Raised on every change of element visibility; a pipeline that drew with an older stamp
        /// must not reuse what it prepared.
        /// </summary>
        private static int _visibilityStamp;

        private GlShaderProgram _lit;
        private GlShaderProgram _unlit;
        private bool _programsTried;
        private bool _programsOk;
        private int _preparedStamp = -1;
        private int _preparedSerial = -1;
        private EnhancedArchMesh _preparedMesh;
        private bool _disposed;

        internal static void NoteVisibilityStampChanged()
        {
            _visibilityStamp++;
        }

        /// <summary>
        /// Compiles the programs once; false when the context has no modern path.
        /// </summary>
        private bool EnsurePrograms()
        {
            if (_disposed) return false;
            if (_programsTried) return _programsOk;
            _programsTried = true;
            try
            {
                if (!GlGpuCapabilities.ModernOk) return _programsOk = false;
                string error;
                if (!GlShaderProgram.TryCreate(EnhancedModernShaders.LitVertex, EnhancedModernShaders.LitFragment, out _lit, out error))
                    return _programsOk = false;
                if (!GlShaderProgram.TryCreate(EnhancedModernShaders.UnlitVertex, EnhancedModernShaders.UnlitFragment, out _unlit, out error))
                    return _programsOk = false;
                _programsOk = true;
            }
            catch
            {
                _programsOk = false;
            }
            return _programsOk;
        }

        /// <summary>
        /// Notes the mesh as prepared for the current visibility. The pipeline keeps no element
        /// filters of its own, so it leaves the buffers to the renderer and answers false.
        /// </summary>
        internal bool TryWarmUpload(EnhancedArchMesh mesh)
        {
            if (mesh == null || !EnsurePrograms()) return false;
            _preparedMesh = mesh;
            _preparedSerial = mesh.MutationSerial;
            _preparedStamp = _visibilityStamp;
            return false;
        }

        /// <summary>
        /// Declines (false): hidden or edited elements must be left out of the draw, which only the
        /// renderer's filtered path does.
        /// </summary>
        internal bool TryDraw(EnhancedArchMesh mesh, bool lit, bool outlines)
        {
            // The shader path has no per-element filters yet, so every draw goes to the renderer's
            // filtered fixed-function path.
            return false;
        }

        /// <summary>
        /// Shadow pass; same rules as TryDraw.
        /// </summary>
        internal bool TryDrawShadow(EnhancedArchMesh mesh)
        {
            return TryDraw(mesh, false, false);
        }

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            try { if (_lit != null) _lit.Dispose(); } catch { }
            try { if (_unlit != null) _unlit.Dispose(); } catch { }
            _lit = null;
            _unlit = null;
            _preparedMesh = null;
        }
    }
}
