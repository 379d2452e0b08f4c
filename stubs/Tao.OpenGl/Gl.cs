// Stand-in for Tao.OpenGl (Tao Framework 2.x OpenGL binding): the Gl functions MIBEZO calls,
// with the Tao 2.x signatures. There is no renderer behind it: drawing calls draw nothing.
// What the code reads back is what its own earlier calls set: the matrix stacks, the viewport,
// the display-list and texture names, the error flag, and the values a glClear leaves in the
// (otherwise empty) colour and depth buffers.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Tao.OpenGl
{
    public static partial class Gl
    {
        // Error codes and enums used only inside the stand-in.
        private const int GL_INVALID_ENUM = 0x0500;
        private const int GL_INVALID_VALUE = 0x0501;
        private const int GL_INVALID_OPERATION = 0x0502;
        private const int GL_STACK_OVERFLOW = 0x0503;
        private const int GL_STACK_UNDERFLOW = 0x0504;
        private const int GL_COMPILE_AND_EXECUTE = 0x1301;
        private const int GL_TEXTURE = 0x1702;
        private const int GL_RED = 0x1903;
        private const int GL_ALPHA = 0x1906;

        // Stack depths and nesting limits of a common implementation.
        private const int MaxMatrixStackDepth = 32;
        private const int MaxAttribStackDepth = 16;
        private const int MaxListNesting = 64;

        private sealed class AttribState
        {
            public int Mask;
            public int[] Viewport;
            public int MatrixMode;
            public float[] ClearColor;
            public bool[] ColorMask;
            public bool DepthMask;
        }

        private static readonly Dictionary<int, List<double[]>> _matrixStacks = new Dictionary<int, List<double[]>>
        {
            { GL_MODELVIEW, new List<double[]> { Identity() } },
            { GL_PROJECTION, new List<double[]> { Identity() } },
            { GL_TEXTURE, new List<double[]> { Identity() } },
        };
        private static int _matrixMode = GL_MODELVIEW;
        private static readonly int[] _viewport = new int[4];
        private static readonly Stack<AttribState> _attribStack = new Stack<AttribState>();
        private static int _error = GL_NO_ERROR;
        private static bool _insideBeginEnd;

        // Display lists: every name handed out, with the recorded state-changing commands.
        private static readonly Dictionary<int, List<Action>> _lists = new Dictionary<int, List<Action>>();
        private static List<Action> _compiling;
        private static int _compilingName;
        private static bool _compileAndExecute;
        private static int _nextListName = 1;
        private static int _listNesting;

        private static readonly HashSet<int> _textures = new HashSet<int>();
        private static int _nextTextureName = 1;

        // Framebuffer: nothing is ever rasterised, so after a glClear each buffer holds its clear
        // value everywhere. Null means nothing has been written yet.
        private static readonly float[] _clearColor = new float[4];
        private static readonly bool[] _colorMask = { true, true, true, true };
        private static bool _depthMask = true;
        private static float[] _colorContents;
        private static float? _depthContents;
        private static int _packAlignment = 4;
        private static int _unpackAlignment = 4;

        #region state helpers

        private static double[] Identity()
        {
            return new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };
        }

        private static void SetError(int code)
        {
            // The flag keeps the first error until glGetError reads it.
            if (_error == GL_NO_ERROR) _error = code;
        }

        // While a list is being compiled, the command is recorded; with GL_COMPILE it is not run.
        private static bool Deferred(Action command)
        {
            if (_compiling == null) return false;
            _compiling.Add(command);
            return !_compileAndExecute;
        }

        private static List<double[]> CurrentStack
        {
            get { return _matrixStacks[_matrixMode]; }
        }

        internal static double[] CurrentMatrixCopy(int mode)
        {
            List<double[]> stack = _matrixStacks[mode];
            return (double[])stack[stack.Count - 1].Clone();
        }

        // Column-major product a·b, as OpenGL stores matrices.
        internal static double[] Multiply(double[] a, double[] b)
        {
            double[] r = new double[16];
            for (int c = 0; c < 4; c++)
            {
                for (int row = 0; row < 4; row++)
                {
                    double s = 0;
                    for (int k = 0; k < 4; k++) s += a[k * 4 + row] * b[c * 4 + k];
                    r[c * 4 + row] = s;
                }
            }
            return r;
        }

        // Current matrix = current matrix · m (what glMultMatrix does).
        internal static void MultCurrentMatrix(double[] m)
        {
            double[] copy = (double[])m.Clone();
            if (Deferred(() => MultCurrentMatrix(copy))) return;
            List<double[]> stack = CurrentStack;
            stack[stack.Count - 1] = Multiply(stack[stack.Count - 1], copy);
        }

        private static bool TryGetState(int pname, out double[] values)
        {
            switch (pname)
            {
                case GL_MODELVIEW_MATRIX:
                    values = CurrentMatrixCopy(GL_MODELVIEW);
                    return true;
                case GL_PROJECTION_MATRIX:
                    values = CurrentMatrixCopy(GL_PROJECTION);
                    return true;
                case GL_VIEWPORT:
                    values = new double[] { _viewport[0], _viewport[1], _viewport[2], _viewport[3] };
                    return true;
                case GL_MODELVIEW_STACK_DEPTH:
                    values = new double[] { _matrixStacks[GL_MODELVIEW].Count };
                    return true;
                case GL_PROJECTION_STACK_DEPTH:
                    values = new double[] { _matrixStacks[GL_PROJECTION].Count };
                    return true;
                case GL_STENCIL_BITS:
                    // The stand-in framebuffer has no stencil buffer.
                    values = new double[] { 0 };
                    return true;
                case GL_PACK_ALIGNMENT:
                    values = new double[] { _packAlignment };
                    return true;
                case GL_UNPACK_ALIGNMENT:
                    values = new double[] { _unpackAlignment };
                    return true;
                default:
                    // Implementation limits and other values a renderer would report: there is
                    // no renderer, so the caller's array is left as it is.
                    values = null;
                    return false;
            }
        }

        #endregion

        #region errors, lists, names

        public static int glGetError()
        {
            int e = _error;
            _error = GL_NO_ERROR;
            return e;
        }

        public static int glGenLists(int range)
        {
            if (range < 0) { SetError(GL_INVALID_VALUE); return 0; }
            if (range == 0) return 0;
            int first = _nextListName;
            for (int i = 0; i < range; i++) _lists[first + i] = new List<Action>();
            _nextListName += range;
            return first;
        }

        public static void glNewList(int list, int mode)
        {
            if (list == 0) { SetError(GL_INVALID_VALUE); return; }
            if (mode != GL_COMPILE && mode != GL_COMPILE_AND_EXECUTE) { SetError(GL_INVALID_ENUM); return; }
            if (_compiling != null || _insideBeginEnd) { SetError(GL_INVALID_OPERATION); return; }
            _compiling = new List<Action>();
            _compilingName = list;
            _compileAndExecute = mode == GL_COMPILE_AND_EXECUTE;
        }

        public static void glEndList()
        {
            if (_compiling == null) { SetError(GL_INVALID_OPERATION); return; }
            _lists[_compilingName] = _compiling;
            _compiling = null;
            _compilingName = 0;
            _compileAndExecute = false;
        }

        public static void glCallList(int list)
        {
            if (Deferred(() => glCallList(list))) return;
            List<Action> commands;
            if (!_lists.TryGetValue(list, out commands) || _listNesting >= MaxListNesting) return;
            // The replayed commands run; they are not recorded again into a list being compiled.
            List<Action> compiling = _compiling;
            _compiling = null;
            _listNesting++;
            try
            {
                foreach (Action command in commands.ToArray()) command();
            }
            finally
            {
                _listNesting--;
                _compiling = compiling;
            }
        }

        public static void glDeleteLists(int list, int range)
        {
            if (range < 0) { SetError(GL_INVALID_VALUE); return; }
            for (int i = 0; i < range; i++) _lists.Remove(list + i);
        }

        public static void glGenTextures(int n, int[] textures)
        {
            if (n < 0) { SetError(GL_INVALID_VALUE); return; }
            if (textures == null) return;
            for (int i = 0; i < n && i < textures.Length; i++) textures[i] = NewTextureName();
        }

        public static void glGenTextures(int n, out int textures)
        {
            textures = 0;
            if (n < 0) { SetError(GL_INVALID_VALUE); return; }
            if (n > 0) textures = NewTextureName();
        }

        private static int NewTextureName()
        {
            while (_textures.Contains(_nextTextureName)) _nextTextureName++;
            int name = _nextTextureName++;
            _textures.Add(name);
            return name;
        }

        public static void glDeleteTextures(int n, int[] textures)
        {
            if (n < 0) { SetError(GL_INVALID_VALUE); return; }
            if (textures == null) return;
            for (int i = 0; i < n && i < textures.Length; i++) _textures.Remove(textures[i]);
        }

        public static void glDeleteTextures(int n, ref int textures)
        {
            if (n < 0) { SetError(GL_INVALID_VALUE); return; }
            if (n > 0) _textures.Remove(textures);
        }

        /// <summary>
        /// The target is ignored here, and the bind is neither recorded into a list being compiled
        /// nor checked against the name's earlier target. OpenGL compiles glBindTexture into
        /// display lists, and it gives GL_INVALID_OPERATION when a name is bound to a target other
        /// than the one it was first bound to.
        /// </summary>
        public static void glBindTexture(int target, int texture)
        {
            // Binding an unused name creates the texture object.
            if (texture != 0) _textures.Add(texture);
        }

        #endregion

        #region matrices and viewport

        /// <summary>
        /// In this stub, the matrix commands below do not check for a pending glBegin. OpenGL gives
        /// GL_INVALID_OPERATION for them between glBegin and glEnd.
        /// </summary>
        public static void glMatrixMode(int mode)
        {
            if (Deferred(() => glMatrixMode(mode))) return;
            if (!_matrixStacks.ContainsKey(mode)) { SetError(GL_INVALID_ENUM); return; }
            _matrixMode = mode;
        }

        public static void glLoadIdentity()
        {
            if (Deferred(() => glLoadIdentity())) return;
            List<double[]> stack = CurrentStack;
            stack[stack.Count - 1] = Identity();
        }

        public static void glLoadMatrixd(double[] m)
        {
            if (m == null || m.Length < 16) return;
            double[] copy = new double[16];
            Array.Copy(m, copy, 16);
            if (Deferred(() => glLoadMatrixd(copy))) return;
            List<double[]> stack = CurrentStack;
            stack[stack.Count - 1] = copy;
        }

        public static void glMultMatrixf(float[] m)
        {
            if (m == null || m.Length < 16) return;
            double[] d = new double[16];
            for (int i = 0; i < 16; i++) d[i] = m[i];
            MultCurrentMatrix(d);
        }

        public static void glTranslatef(float x, float y, float z)
        {
            double[] t = Identity();
            t[12] = x; t[13] = y; t[14] = z;
            MultCurrentMatrix(t);
        }

        public static void glRotatef(float angle, float x, float y, float z)
        {
            double len = Math.Sqrt((double)x * x + (double)y * y + (double)z * z);
            if (len == 0) return;
            double ax = x / len, ay = y / len, az = z / len;
            double a = angle * Math.PI / 180.0;
            double c = Math.Cos(a), s = Math.Sin(a), t = 1 - c;
            double[] r = Identity();
            r[0] = ax * ax * t + c; r[4] = ax * ay * t - az * s; r[8] = ax * az * t + ay * s;
            r[1] = ay * ax * t + az * s; r[5] = ay * ay * t + c; r[9] = ay * az * t - ax * s;
            r[2] = az * ax * t - ay * s; r[6] = az * ay * t + ax * s; r[10] = az * az * t + c;
            MultCurrentMatrix(r);
        }

        public static void glOrtho(double left, double right, double bottom, double top, double zNear, double zFar)
        {
            if (left == right || bottom == top || zNear == zFar) { SetError(GL_INVALID_VALUE); return; }
            double[] o = Identity();
            o[0] = 2.0 / (right - left);
            o[5] = 2.0 / (top - bottom);
            o[10] = -2.0 / (zFar - zNear);
            o[12] = -(right + left) / (right - left);
            o[13] = -(top + bottom) / (top - bottom);
            o[14] = -(zFar + zNear) / (zFar - zNear);
            MultCurrentMatrix(o);
        }

        public static void glPushMatrix()
        {
            if (Deferred(() => glPushMatrix())) return;
            List<double[]> stack = CurrentStack;
            if (stack.Count >= MaxMatrixStackDepth) { SetError(GL_STACK_OVERFLOW); return; }
            stack.Add((double[])stack[stack.Count - 1].Clone());
        }

        public static void glPopMatrix()
        {
            if (Deferred(() => glPopMatrix())) return;
            List<double[]> stack = CurrentStack;
            if (stack.Count <= 1) { SetError(GL_STACK_UNDERFLOW); return; }
            stack.RemoveAt(stack.Count - 1);
        }

        /// <summary>
        /// Width and height are stored as given in this stub. OpenGL silently clamps them to the
        /// implementation's maximum viewport size.
        /// </summary>
        public static void glViewport(int x, int y, int width, int height)
        {
            if (Deferred(() => glViewport(x, y, width, height))) return;
            if (width < 0 || height < 0) { SetError(GL_INVALID_VALUE); return; }
            _viewport[0] = x; _viewport[1] = y; _viewport[2] = width; _viewport[3] = height;
        }

        /// <summary>
        /// Only the viewport, matrix mode, clear colour, colour mask and depth mask are saved, and
        /// later restored, in this stub. OpenGL saves every state group named in the mask, such as
        /// enable flags, lighting and the depth function.
        /// </summary>
        public static void glPushAttrib(int mask)
        {
            if (Deferred(() => glPushAttrib(mask))) return;
            if (_attribStack.Count >= MaxAttribStackDepth) { SetError(GL_STACK_OVERFLOW); return; }
            _attribStack.Push(new AttribState
            {
                Mask = mask,
                Viewport = (int[])_viewport.Clone(),
                MatrixMode = _matrixMode,
                ClearColor = (float[])_clearColor.Clone(),
                ColorMask = (bool[])_colorMask.Clone(),
                DepthMask = _depthMask,
            });
        }

        public static void glPopAttrib()
        {
            if (Deferred(() => glPopAttrib())) return;
            if (_attribStack.Count == 0) { SetError(GL_STACK_UNDERFLOW); return; }
            AttribState s = _attribStack.Pop();
            if ((s.Mask & GL_VIEWPORT_BIT) != 0) Array.Copy(s.Viewport, _viewport, 4);
            if ((s.Mask & GL_TRANSFORM_BIT) != 0) _matrixMode = s.MatrixMode;
            if ((s.Mask & GL_COLOR_BUFFER_BIT) != 0)
            {
                Array.Copy(s.ClearColor, _clearColor, 4);
                Array.Copy(s.ColorMask, _colorMask, 4);
            }
            if ((s.Mask & GL_DEPTH_BUFFER_BIT) != 0) _depthMask = s.DepthMask;
        }

        public static void glGetDoublev(int pname, double[] @params)
        {
            double[] values;
            if (@params == null || !TryGetState(pname, out values)) return;
            Array.Copy(values, @params, Math.Min(values.Length, @params.Length));
        }

        public static void glGetFloatv(int pname, float[] @params)
        {
            double[] values;
            if (@params == null || !TryGetState(pname, out values)) return;
            for (int i = 0; i < values.Length && i < @params.Length; i++) @params[i] = (float)values[i];
        }

        public static void glGetIntegerv(int pname, int[] @params)
        {
            double[] values;
            if (@params == null || !TryGetState(pname, out values)) return;
            for (int i = 0; i < values.Length && i < @params.Length; i++) @params[i] = (int)Math.Round(values[i]);
        }

        #endregion

        #region framebuffer

        public static void glClearColor(float red, float green, float blue, float alpha)
        {
            if (Deferred(() => glClearColor(red, green, blue, alpha))) return;
            _clearColor[0] = Clamp01(red);
            _clearColor[1] = Clamp01(green);
            _clearColor[2] = Clamp01(blue);
            _clearColor[3] = Clamp01(alpha);
        }

        public static void glColorMask(int red, int green, int blue, int alpha)
        {
            if (Deferred(() => glColorMask(red, green, blue, alpha))) return;
            _colorMask[0] = red != 0;
            _colorMask[1] = green != 0;
            _colorMask[2] = blue != 0;
            _colorMask[3] = alpha != 0;
        }

        public static void glDepthMask(int flag)
        {
            if (Deferred(() => glDepthMask(flag))) return;
            _depthMask = flag != 0;
        }

        public static void glClear(int mask)
        {
            if (Deferred(() => glClear(mask))) return;
            if (_insideBeginEnd) { SetError(GL_INVALID_OPERATION); return; }
            if ((mask & GL_COLOR_BUFFER_BIT) != 0)
            {
                if (_colorMask[0] && _colorMask[1] && _colorMask[2] && _colorMask[3])
                {
                    _colorContents = (float[])_clearColor.Clone();
                }
                else if (_colorContents != null)
                {
                    for (int i = 0; i < 4; i++)
                        if (_colorMask[i]) _colorContents[i] = _clearColor[i];
                }
            }
            // The clear depth is the default 1.0 (far plane).
            if ((mask & GL_DEPTH_BUFFER_BIT) != 0 && _depthMask) _depthContents = 1f;
        }

        /// <summary>
        /// The value is ignored in this stub. OpenGL keeps it as the value glClear writes to the
        /// stencil buffer.
        /// </summary>
        public static void glClearStencil(int s)
        {
        }

        /// <summary>
        /// In this stub, a pname other than the two alignments is ignored without an error. OpenGL
        /// stores the other pixel-store parameters, such as row length, and gives GL_INVALID_ENUM
        /// for an unknown pname.
        /// </summary>
        public static void glPixelStorei(int pname, int param)
        {
            if (param != 1 && param != 2 && param != 4 && param != 8)
            {
                if (pname == GL_PACK_ALIGNMENT || pname == GL_UNPACK_ALIGNMENT) { SetError(GL_INVALID_VALUE); return; }
            }
            if (pname == GL_PACK_ALIGNMENT) _packAlignment = param;
            else if (pname == GL_UNPACK_ALIGNMENT) _unpackAlignment = param;
        }

        /// <summary>
        /// The mode is ignored in this stub, so reads see the cleared colour whatever buffer is
        /// named. OpenGL selects the colour buffer that glReadPixels reads from and gives
        /// GL_INVALID_ENUM for an invalid mode.
        /// </summary>
        public static void glReadBuffer(int mode)
        {
        }

        /// <summary>
        /// In this stub, x and y are ignored and every pixel of the rectangle gets the value left
        /// by the last glClear; before any clear, the destination is left as it is. OpenGL returns
        /// the framebuffer content found at that position.
        /// </summary>
        public static void glReadPixels(int x, int y, int width, int height, int format, int type, IntPtr pixels)
        {
            byte[] pixel;
            int rowBytes, stride;
            if (!PrepareRead(width, height, format, type, out pixel, out rowBytes, out stride)) return;
            if (pixel == null || pixels == IntPtr.Zero) return;
            byte[] row = BuildRow(pixel, width);
            for (int r = 0; r < height; r++)
                Marshal.Copy(row, 0, IntPtr.Add(pixels, r * stride), rowBytes);
        }

        public static void glReadPixels(int x, int y, int width, int height, int format, int type, object pixels)
        {
            if (pixels == null) return;
            if (pixels is IntPtr)
            {
                glReadPixels(x, y, width, height, format, type, (IntPtr)pixels);
                return;
            }
            Array array = pixels as Array;
            if (array == null) { SetError(GL_INVALID_OPERATION); return; }
            byte[] pixel;
            int rowBytes, stride;
            if (!PrepareRead(width, height, format, type, out pixel, out rowBytes, out stride)) return;
            if (pixel == null || height == 0 || width == 0) return;
            long needed = (long)stride * (height - 1) + rowBytes;
            if (Buffer.ByteLength(array) < needed) { SetError(GL_INVALID_OPERATION); return; }
            GCHandle handle = GCHandle.Alloc(array, GCHandleType.Pinned);
            try
            {
                glReadPixels(x, y, width, height, format, type, handle.AddrOfPinnedObject());
            }
            finally
            {
                handle.Free();
            }
        }

        // Works out the bytes of one pixel as the buffers hold it after the last glClear. A null
        // pixel means the buffer holds nothing defined yet, and the destination stays untouched.
        private static bool PrepareRead(int width, int height, int format, int type, out byte[] pixel, out int rowBytes, out int stride)
        {
            pixel = null;
            rowBytes = stride = 0;
            if (width < 0 || height < 0) { SetError(GL_INVALID_VALUE); return false; }
            if (_insideBeginEnd) { SetError(GL_INVALID_OPERATION); return false; }
            // Only GL_UNSIGNED_BYTE and GL_FLOAT are accepted in this stub. OpenGL's glReadPixels
            // also accepts other types, such as GL_UNSIGNED_SHORT, GL_SHORT, GL_UNSIGNED_INT and
            // GL_INT.
            if (type != GL_UNSIGNED_BYTE && type != GL_FLOAT) { SetError(GL_INVALID_ENUM); return false; }

            float[] comps;
            if (format == GL_DEPTH_COMPONENT)
            {
                comps = _depthContents.HasValue ? new[] { _depthContents.Value } : null;
            }
            else if (format == GL_RGBA || format == GL_BGRA || format == GL_RGB || format == GL_BGR_EXT
                || format == GL_RED || format == GL_ALPHA)
            {
                comps = _colorContents == null ? null : ColorComponents(format, _colorContents);
            }
            else
            {
                SetError(GL_INVALID_ENUM);
                return false;
            }

            int count = ComponentCount(format);
            int size = type == GL_FLOAT ? 4 : 1;
            rowBytes = width * count * size;
            stride = (rowBytes + _packAlignment - 1) / _packAlignment * _packAlignment;
            if (comps == null) return true;

            pixel = new byte[count * size];
            for (int i = 0; i < count; i++)
            {
                if (type == GL_FLOAT)
                    Buffer.BlockCopy(BitConverter.GetBytes(comps[i]), 0, pixel, i * 4, 4);
                else
                    pixel[i] = (byte)Math.Round(Clamp01(comps[i]) * 255.0);
            }
            return true;
        }

        private static int ComponentCount(int format)
        {
            if (format == GL_RGBA || format == GL_BGRA) return 4;
            if (format == GL_RGB || format == GL_BGR_EXT) return 3;
            return 1;
        }

        private static float[] ColorComponents(int format, float[] rgba)
        {
            switch (format)
            {
                case GL_RGBA: return new[] { rgba[0], rgba[1], rgba[2], rgba[3] };
                case GL_BGRA: return new[] { rgba[2], rgba[1], rgba[0], rgba[3] };
                case GL_RGB: return new[] { rgba[0], rgba[1], rgba[2] };
                case GL_BGR_EXT: return new[] { rgba[2], rgba[1], rgba[0] };
                case GL_RED: return new[] { rgba[0] };
                default: return new[] { rgba[3] };
            }
        }

        private static byte[] BuildRow(byte[] pixel, int width)
        {
            byte[] row = new byte[pixel.Length * width];
            for (int i = 0; i < width; i++) Buffer.BlockCopy(pixel, 0, row, i * pixel.Length, pixel.Length);
            return row;
        }

        private static float Clamp01(float v)
        {
            return v < 0f ? 0f : (v > 1f ? 1f : v);
        }

        #endregion

        #region primitives

        public static void glBegin(int mode)
        {
            if (Deferred(() => glBegin(mode))) return;
            if (_insideBeginEnd) { SetError(GL_INVALID_OPERATION); return; }
            _insideBeginEnd = true;
        }

        public static void glEnd()
        {
            if (Deferred(() => glEnd())) return;
            if (!_insideBeginEnd) { SetError(GL_INVALID_OPERATION); return; }
            _insideBeginEnd = false;
        }

        // Nothing is rasterised: the calls below only take their arguments.
        public static void glVertex2f(float x, float y) { }
        public static void glVertex3d(double x, double y, double z) { }
        public static void glVertex3f(float x, float y, float z) { }
        public static void glNormal3f(float nx, float ny, float nz) { }
        public static void glTexCoord1f(float s) { }
        public static void glTexCoord2f(float s, float t) { }
        public static void glColor3f(float red, float green, float blue) { }
        public static void glColor3ub(byte red, byte green, byte blue) { }
        public static void glColor4d(double red, double green, double blue, double alpha) { }
        public static void glColor4f(float red, float green, float blue, float alpha) { }
        public static void glColor4ub(byte red, byte green, byte blue, byte alpha) { }
        public static void glDrawArrays(int mode, int first, int count) { }
        public static void glDrawElements(int mode, int count, int type, IntPtr indices) { }
        public static void glVertexPointer(int size, int type, int stride, IntPtr pointer) { }
        public static void glTexCoordPointer(int size, int type, int stride, IntPtr pointer) { }
        public static void glEnableClientState(int array) { }
        public static void glDisableClientState(int array) { }
        public static void glFinish() { }

        #endregion

        #region render state without read-back

        /// <summary>
        /// The calls below ignore their arguments and keep no state in this stub, so no query
        /// reports them, no texture image is stored and none is recorded into a list being
        /// compiled. OpenGL applies each to the render state.
        /// </summary>
        public static void glEnable(int cap) { }
        public static void glDisable(int cap) { }
        public static void glAlphaFunc(int func, float @ref) { }
        public static void glBlendFunc(int sfactor, int dfactor) { }
        public static void glClipPlane(int plane, double[] equation) { }
        public static void glColorMaterial(int face, int mode) { }
        public static void glDepthFunc(int func) { }
        public static void glDepthRange(double zNear, double zFar) { }
        public static void glHint(int target, int mode) { }
        public static void glLightModelfv(int pname, float[] @params) { }
        public static void glLightModeli(int pname, int param) { }
        public static void glLightfv(int light, int pname, float[] @params) { }
        public static void glLineStipple(int factor, short pattern) { }
        public static void glLineWidth(float width) { }
        public static void glMaterialfv(int face, int pname, float[] @params) { }
        public static void glPointSize(float size) { }
        public static void glPolygonMode(int face, int mode) { }
        public static void glPolygonOffset(float factor, float units) { }
        public static void glScissor(int x, int y, int width, int height) { }
        public static void glShadeModel(int mode) { }
        public static void glStencilFunc(int func, int @ref, int mask) { }
        public static void glStencilMask(int mask) { }
        public static void glStencilOp(int fail, int zfail, int zpass) { }
        public static void glTexEnvi(int target, int pname, int param) { }
        public static void glTexParameteri(int target, int pname, int param) { }
        public static void glTexImage1D(int target, int level, int internalformat, int width, int border, int format, int type, object pixels) { }
        public static void glTexImage2D(int target, int level, int internalformat, int width, int height, int border, int format, int type, IntPtr pixels) { }
        public static void glTexImage2D(int target, int level, int internalformat, int width, int height, int border, int format, int type, object pixels) { }
        public static void glTexSubImage2D(int target, int level, int xoffset, int yoffset, int width, int height, int format, int type, IntPtr pixels) { }

        #endregion
    }
}
