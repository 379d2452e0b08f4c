/*
 * Decides lazily whether the modern drawing path with shaders, buffers and vertex arrays can run,
 * and exposes the resolved GL functions as static delegates. Reading ModernOk calls EnsureProbed,
 * which first has GlShaderProgram resolve its shader entry points and stops with false if that
 * fails. Otherwise it loads the buffer, vertex-array, attribute and draw functions through
 * GlProc.Get. The answer stays cached in two flags until Reset, so the first probe should run
 * while a GL context is current.
 */
using System;
using System.Runtime.InteropServices;

namespace MIBEZO.OpenGL.Modern
{
    /// <summary>
    /// Verifies whether the current GL context exposes the entry points the
    /// modern path needs (shaders, buffers, vertex arrays). If any entry is
    /// missing the caller should fall back to the legacy fixed-function path.
    /// </summary>
    internal static class GlGpuCapabilities
    {
        /// <summary>
        /// Raw OpenGL enumerant values under their GL names, passed as the target, usage, type and
        /// mode arguments of the delegates below.
        /// </summary>
        internal const uint ArrayBuffer = 0x8892;
        internal const uint ElementArrayBuffer = 0x8893;
        internal const uint StaticDraw = 0x88E4;
        internal const int Float = 0x1406;
        internal const int Triangles = 0x0004;
        internal const int Lines = 0x0001;

        /// <summary>
        /// _probed marks that a probe was attempted, even a failed one; _ok holds its outcome.
        /// </summary>
        private static bool _probed;
        private static bool _ok;

        /// <summary>
        /// Null until EnsureProbed assigns them, and any one can stay null if the driver lacks it,
        /// so callers should check ModernOk first.
        /// </summary>
        internal static GlGenBuffers GenBuffers;
        internal static GlBindBuffer BindBuffer;
        internal static GlBufferData BufferData;
        internal static GlDeleteBuffers DeleteBuffers;
        internal static GlGenVertexArrays GenVertexArrays;
        internal static GlBindVertexArray BindVertexArray;
        internal static GlDeleteVertexArrays DeleteVertexArrays;
        internal static GlEnableVertexAttribArray EnableVertexAttribArray;
        internal static GlDisableVertexAttribArray DisableVertexAttribArray;
        internal static GlVertexAttribPointer VertexAttribPointer;
        internal static GlDrawArrays DrawArrays;

        internal static bool ModernOk
        {
            get
            {
                EnsureProbed();
                return _ok;
            }
        }

        /// <summary>
        /// The flag is set before any work, so a probe that throws or finds a missing function is
        /// not retried until Reset and leaves _ok false.
        /// </summary>
        internal static void EnsureProbed()
        {
            if (_probed) return;
            _probed = true;
            try
            {
                // Shader support is checked first; without it none of the buffer or vertex-array
                // functions are loaded here.
                if (!GlShaderProgram.ResolveEntryPoints())
                {
                    _ok = false;
                    return;
                }

                GenBuffers = GlProc.Get<GlGenBuffers>("glGenBuffers");
                BindBuffer = GlProc.Get<GlBindBuffer>("glBindBuffer");
                BufferData = GlProc.Get<GlBufferData>("glBufferData");
                DeleteBuffers = GlProc.Get<GlDeleteBuffers>("glDeleteBuffers");
                GenVertexArrays = GlProc.Get<GlGenVertexArrays>("glGenVertexArrays");
                BindVertexArray = GlProc.Get<GlBindVertexArray>("glBindVertexArray");
                DeleteVertexArrays = GlProc.Get<GlDeleteVertexArrays>("glDeleteVertexArrays");
                EnableVertexAttribArray = GlProc.Get<GlEnableVertexAttribArray>("glEnableVertexAttribArray");
                DisableVertexAttribArray = GlProc.Get<GlDisableVertexAttribArray>("glDisableVertexAttribArray");
                VertexAttribPointer = GlProc.Get<GlVertexAttribPointer>("glVertexAttribPointer");
                DrawArrays = GlProc.Get<GlDrawArrays>("glDrawArrays");

                // Nine of the eleven delegates are required; DeleteVertexArrays and
                // DisableVertexAttribArray may still be null when _ok is true, so callers must
                // check them before use.
                _ok = GenBuffers != null && BindBuffer != null && BufferData != null
                      && DeleteBuffers != null && GenVertexArrays != null && BindVertexArray != null
                      && EnableVertexAttribArray != null && VertexAttribPointer != null && DrawArrays != null;
            }
            catch
            {
                // Any exception from loading or marshalling a pointer counts as no modern support.
                _ok = false;
            }
        }

        /// <summary>
        /// Clears only this class's flags, not the delegate fields or GlShaderProgram's cached
        /// answer, so the next probe reloads these functions but reuses the earlier shader result.
        /// </summary>
        internal static void Reset()
        {
            _probed = false;
            _ok = false;
        }

        /// <summary>
        /// uint[] arguments marshal as a pointer to the array data, so n must not exceed the
        /// array's length.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] internal delegate void GlBindBuffer(uint target, uint buffer);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] internal delegate void GlBindVertexArray(uint array);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] internal delegate void GlBufferData(uint target, IntPtr size, IntPtr data, uint usage);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] internal delegate void GlDeleteBuffers(int n, uint[] buffers);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] internal delegate void GlDeleteVertexArrays(int n, uint[] arrays);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] internal delegate void GlDisableVertexAttribArray(uint index);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] internal delegate void GlDrawArrays(int mode, int first, int count);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] internal delegate void GlEnableVertexAttribArray(uint index);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] internal delegate void GlGenBuffers(int n, uint[] buffers);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] internal delegate void GlGenVertexArrays(int n, uint[] arrays);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] internal delegate void GlVertexAttribPointer(uint index, int size, int type, bool normalized, int stride, IntPtr pointer);
    }
}
