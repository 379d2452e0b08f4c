/*
 * Compiles and links a GLSL program from vertex and fragment source, and wraps its handle with
 * helpers that select it and set uniforms by name. ResolveEntryPoints loads the shader functions
 * once per process into static delegates shared by every instance; TryCreate, Use and the setters
 * rely on it, and GlGpuCapabilities calls it first in its own probe. TryCreate compiles each stage
 * through Compile, links, and on failure turns the GL info log into the error text. Each instance
 * owns one program handle, released by Dispose.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace MIBEZO.OpenGL.Modern
{
    internal sealed class GlShaderProgram : IDisposable
    {
        /// <summary>
        /// Standard GL enumerants: the two shader stage types for glCreateShader and the parameter
        /// names queried with glGetShaderiv and glGetProgramiv.
        /// </summary>
        public const uint VertexShader = 0x8B31;
        public const uint FragmentShader = 0x8B30;
        public const uint CompileStatus = 0x8B81;
        public const uint LinkStatus = 0x8B82;
        public const uint InfoLogLength = 0x8B84;

        /// <summary>
        /// Static and shared by all instances; null until ResolveEntryPoints runs, and the optional
        /// ones may stay null after it succeeds.
        /// </summary>
        private static GlCreateShader _createShader;
        private static GlShaderSource _shaderSource;
        private static GlCompileShader _compileShader;
        private static GlGetShaderiv _getShaderiv;
        private static GlGetShaderInfoLog _getShaderInfoLog;
        private static GlCreateProgram _createProgram;
        private static GlAttachShader _attachShader;
        private static GlBindAttribLocation _bindAttribLocation;
        private static GlLinkProgram _linkProgram;
        private static GlGetProgramiv _getProgramiv;
        private static GlGetProgramInfoLog _getProgramInfoLog;
        private static GlDeleteShader _deleteShader;
        private static GlDeleteProgram _deleteProgram;
        private static GlUseProgram _useProgram;
        private static GlGetUniformLocation _getUniformLocation;
        private static GlGetAttribLocation _getAttribLocation;
        private static GlUniform1f _uniform1f;
        private static GlUniform3f _uniform3f;
        private static GlUniform4f _uniform4f;
        private static GlUniformMatrix4fv _uniformMatrix4fv;
        private static GlUniformMatrix3fv _uniformMatrix3fv;

        /// <summary>
        /// GL program handle owned by this instance; zero means none, which is also its state after
        /// Dispose.
        /// </summary>
        private uint _program;
        /// <summary>
        /// Once _resolved is set, ResolveEntryPoints returns the first outcome for the rest of the
        /// process, success or failure, and GlGpuCapabilities.Reset does not clear it.
        /// </summary>
        private static bool _resolved;
        private static bool _available;

        internal uint Id { get { return _program; } }

        internal static bool ResolveEntryPoints()
        {
            if (_resolved) return _available;
            _resolved = true;
            try
            {
                _createShader = GlProc.Get<GlCreateShader>("glCreateShader");
                _shaderSource = GlProc.Get<GlShaderSource>("glShaderSource");
                _compileShader = GlProc.Get<GlCompileShader>("glCompileShader");
                _getShaderiv = GlProc.Get<GlGetShaderiv>("glGetShaderiv");
                _getShaderInfoLog = GlProc.Get<GlGetShaderInfoLog>("glGetShaderInfoLog");
                _createProgram = GlProc.Get<GlCreateProgram>("glCreateProgram");
                _attachShader = GlProc.Get<GlAttachShader>("glAttachShader");
                _bindAttribLocation = GlProc.Get<GlBindAttribLocation>("glBindAttribLocation");
                _linkProgram = GlProc.Get<GlLinkProgram>("glLinkProgram");
                _getProgramiv = GlProc.Get<GlGetProgramiv>("glGetProgramiv");
                _getProgramInfoLog = GlProc.Get<GlGetProgramInfoLog>("glGetProgramInfoLog");
                _deleteShader = GlProc.Get<GlDeleteShader>("glDeleteShader");
                _deleteProgram = GlProc.Get<GlDeleteProgram>("glDeleteProgram");
                _useProgram = GlProc.Get<GlUseProgram>("glUseProgram");
                _getUniformLocation = GlProc.Get<GlGetUniformLocation>("glGetUniformLocation");
                _getAttribLocation = GlProc.Get<GlGetAttribLocation>("glGetAttribLocation");
                _uniform1f = GlProc.Get<GlUniform1f>("glUniform1f");
                _uniform3f = GlProc.Get<GlUniform3f>("glUniform3f");
                _uniform4f = GlProc.Get<GlUniform4f>("glUniform4f");
                _uniformMatrix4fv = GlProc.Get<GlUniformMatrix4fv>("glUniformMatrix4fv");
                _uniformMatrix3fv = GlProc.Get<GlUniformMatrix3fv>("glUniformMatrix3fv");

                // Twelve functions are required; the setters for one float, three floats and 3x3
                // matrices and the attribute binding are optional and check for null where they
                // are used.
                _available = _createShader != null && _shaderSource != null && _compileShader != null
                          && _createProgram != null && _attachShader != null && _linkProgram != null
                          && _useProgram != null && _getUniformLocation != null && _getAttribLocation != null
                          && _uniformMatrix4fv != null && _uniform4f != null && _deleteProgram != null;
            }
            catch
            {
                // _resolved is already set, so a load that throws leaves the shader path
                // unavailable for good.
                _available = false;
            }
            return _available;
        }

        /// <summary>
        /// Build a program from a vertex and a fragment shader source string.
        /// Returns false (and sets <paramref name="error"/>) on any failure.
        /// </summary>
        internal static bool TryCreate(string vertexSource, string fragmentSource,
                                       out GlShaderProgram program, out string error)
        {
            // Both outs are set first so every early return leaves program null.
            program = null;
            error = null;
            if (!ResolveEntryPoints())
            {
                error = "GLSL entry points unavailable";
                return false;
            }

            // vs, fs and prog are the handles the finally block releases; each is zeroed once it
            // is freed or handed on, so nothing is deleted twice.
            uint vs = 0, fs = 0, prog = 0;
            try
            {
                vs = Compile(VertexShader, vertexSource, out error);
                // Compile deletes a failed shader itself and returns 0 with error already filled,
                // so vs stays 0 and the finally block skips it.
                if (vs == 0) return false;
                fs = Compile(FragmentShader, fragmentSource, out error);
                // If the fragment stage fails, the finally block still deletes the compiled vertex
                // shader in vs.
                if (fs == 0) return false;

                prog = _createProgram();
                _attachShader(prog, vs);
                _attachShader(prog, fs);

                // Pin attribute 0 = position, 1 = normal so callers can rely on indices.
                if (_bindAttribLocation != null)
                {
                    // Bindings take effect only at link, so they must come before _linkProgram; if
                    // glBindAttribLocation is missing the linker picks the indices and Attrib
                    // should be used to look them up.
                    _bindAttribLocation(prog, 0, "aPosition");
                    _bindAttribLocation(prog, 1, "aNormal");
                }

                _linkProgram(prog);
                int linked;
                _getProgramiv(prog, LinkStatus, out linked);
                // A zero link status means failure; the log is read before the program is deleted,
                // and prog is zeroed so the finally block does not delete it again.
                if (linked == 0)
                {
                    error = GetProgramLog(prog);
                    _deleteProgram(prog);
                    prog = 0;
                    return false;
                }
                // Ownership of the handle moves to the new instance; clearing prog stops the
                // finally block from deleting it.
                program = new GlShaderProgram { _program = prog };
                prog = 0;
                return true;
            }
            catch (Exception ex)
            {
                // An exception from any GL call becomes the error text; the finally block still
                // frees whatever handles exist.
                error = ex.Message;
                return false;
            }
            finally
            {
                // Shaders are deleted on every path, success included: a linked program no longer
                // needs them, and GL defers deleting a shader until it is detached.
                if (vs != 0) _deleteShader(vs);
                if (fs != 0) _deleteShader(fs);
                if (prog != 0) _deleteProgram(prog);
            }
        }

        private static uint Compile(uint type, string source, out string error)
        {
            error = null;
            uint shader = _createShader(type);
            // The source is copied to unmanaged ANSI memory and a pinned one-element pointer array
            // serves as the strings argument; a zero lengths pointer makes GL read it as
            // null-terminated.
            IntPtr srcPtr = Marshal.StringToHGlobalAnsi(source);
            try
            {
                IntPtr[] ptrs = new IntPtr[] { srcPtr };
                GCHandle gh = GCHandle.Alloc(ptrs, GCHandleType.Pinned);
                try
                {
                    _shaderSource(shader, 1, gh.AddrOfPinnedObject(), IntPtr.Zero);
                }
                finally
                {
                    gh.Free();
                }
            }
            finally
            {
                // Freeing here is fine because glShaderSource copies the text during the call.
                Marshal.FreeHGlobal(srcPtr);
            }
            _compileShader(shader);
            int ok;
            _getShaderiv(shader, CompileStatus, out ok);
            // A nonzero status hands the handle to the caller; on failure the log must be read
            // before the shader is deleted.
            if (ok != 0) return shader;
            error = GetShaderLog(shader);
            _deleteShader(shader);
            return 0;
        }

        private static string GetShaderLog(uint shader)
        {
            int len;
            // The reported length counts the closing null, so 1 or less means an empty log.
            // Example: len 20 gives a 20-byte buffer, GL writes 19 characters, and those 19 are
            // decoded without the null.
            _getShaderiv(shader, InfoLogLength, out len);
            if (len <= 1) return "shader compile failed";
            byte[] buf = new byte[len];
            int written;
            _getShaderInfoLog(shader, len, out written, buf);
            if (written <= 0) return "shader compile failed";
            return Encoding.ASCII.GetString(buf, 0, written);
        }

        /// <summary>
        /// Same steps as GetShaderLog, applied to the program's link log.
        /// </summary>
        private static string GetProgramLog(uint program)
        {
            int len;
            _getProgramiv(program, InfoLogLength, out len);
            if (len <= 1) return "program link failed";
            byte[] buf = new byte[len];
            int written;
            _getProgramInfoLog(program, len, out written, buf);
            if (written <= 0) return "program link failed";
            return Encoding.ASCII.GetString(buf, 0, written);
        }

        /// <summary>
        /// Needs resolved entry points, which any instance from TryCreate has.
        /// </summary>
        internal void Use()
        {
            _useProgram(_program);
        }

        /// <summary>
        /// The null check lets this run before or without a successful ResolveEntryPoints; passing
        /// 0 unbinds any program.
        /// </summary>
        internal static void UseNone()
        {
            if (_useProgram != null) _useProgram(0);
        }

        /// <summary>
        /// GL returns -1 when the name is not an active attribute of this program.
        /// </summary>
        internal int Attrib(string name)
        {
            return _getAttribLocation(_program, name);
        }

        internal int Uniform(string name)
        {
            return _getUniformLocation(_program, name);
        }

        /// <summary>
        /// A location of -1 means the uniform does not exist or was removed by the compiler, and
        /// the setter then does nothing. m16 is read as 16 floats, and transpose false means
        /// column-major order.
        /// </summary>
        internal void SetMatrix4(string name, float[] m16)
        {
            int loc = Uniform(name);
            if (loc >= 0) _uniformMatrix4fv(loc, 1, false, m16);
        }

        /// <summary>
        /// Returns silently when glUniformMatrix3fv was not resolved; otherwise reads 9 floats.
        /// </summary>
        internal void SetMatrix3(string name, float[] m9)
        {
            if (_uniformMatrix3fv == null) return;
            int loc = Uniform(name);
            if (loc >= 0) _uniformMatrix3fv(loc, 1, false, m9);
        }

        /// <summary>
        /// glUniform calls write to the program currently in use, so this program must be selected
        /// with Use before any setter runs.
        /// </summary>
        internal void Set4(string name, float x, float y, float z, float w)
        {
            int loc = Uniform(name);
            if (loc >= 0) _uniform4f(loc, x, y, z, w);
        }

        internal void Set3(string name, float x, float y, float z)
        {
            if (_uniform3f == null) return;
            int loc = Uniform(name);
            if (loc >= 0) _uniform3f(loc, x, y, z);
        }

        internal void Set1(string name, float v)
        {
            if (_uniform1f == null) return;
            int loc = Uniform(name);
            if (loc >= 0) _uniform1f(loc, v);
        }

        /// <summary>
        /// Zeroing _program makes a second call do nothing; if _deleteProgram is null the handle is
        /// left as is.
        /// </summary>
        public void Dispose()
        {
            if (_program != 0 && _deleteProgram != null)
            {
                _deleteProgram(_program);
                _program = 0;
            }
        }

        // Delegates ----------------------------------------------------------
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] private delegate uint GlCreateShader(uint type);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] private delegate void GlShaderSource(uint shader, int count, IntPtr strings, IntPtr lengths);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] private delegate void GlCompileShader(uint shader);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] private delegate void GlGetShaderiv(uint shader, uint pname, out int param);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] private delegate void GlGetShaderInfoLog(uint shader, int maxLength, out int length, byte[] infoLog);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] private delegate uint GlCreateProgram();
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] private delegate void GlAttachShader(uint program, uint shader);
        /// <summary>
        /// Ansi marshalling passes the name as a null-terminated single-byte C string, the form GL
        /// expects.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)] private delegate void GlBindAttribLocation(uint program, uint index, string name);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] private delegate void GlLinkProgram(uint program);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] private delegate void GlGetProgramiv(uint program, uint pname, out int param);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] private delegate void GlGetProgramInfoLog(uint program, int maxLength, out int length, byte[] infoLog);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] private delegate void GlDeleteShader(uint shader);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] private delegate void GlDeleteProgram(uint program);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] private delegate void GlUseProgram(uint program);
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)] private delegate int GlGetUniformLocation(uint program, string name);
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)] private delegate int GlGetAttribLocation(uint program, string name);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] private delegate void GlUniform1f(int location, float v0);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] private delegate void GlUniform3f(int location, float v0, float v1, float v2);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] private delegate void GlUniform4f(int location, float v0, float v1, float v2, float v3);
        /// <summary>
        /// The float array is passed as a pointer to its first element, and count 1 means one
        /// matrix is read from it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] private delegate void GlUniformMatrix4fv(int location, int count, bool transpose, float[] value);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] private delegate void GlUniformMatrix3fv(int location, int count, bool transpose, float[] value);
    }
}
