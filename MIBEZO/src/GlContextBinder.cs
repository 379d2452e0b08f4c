using System.Runtime.InteropServices;

using System;
using System.Reflection;
using System.Windows.Forms;
using ShadowEngine.OpenGL;

namespace MIBEZO
{
    /// <summary>
    /// Amarra um contexto OpenGL a uma janela (HWND), convivendo com o estado global
    /// que o ShadowEngine mantém nos campos estáticos m_hDC/m_hRC do OpenGLControl.
    ///
    /// Política desta classe:
    ///   - Primeira janela: chama OpenGLControl.OpenGLInit e captura o par HDC/HRC
    ///     resultante como contexto compartilhado.
    ///   - Janelas seguintes: copia o pixel format do HDC compartilhado para o HDC próprio
    ///     e amarra nele o RC compartilhado; se o driver recusar, cria um RC próprio.
    ///   - Sem sucesso nessas etapas: cria RC próprio com pixel format default.
    ///   - Contagem de referências: quando o último binder é liberado, o RC compartilhado
    ///     é deletado e os campos estáticos do engine são zerados.
    ///
    /// Thread safety: wglMakeCurrent atua no thread atual.
    /// </summary>
    internal sealed class GlContextBinder : IDisposable
    {
        private const string OglDll = "opengl32.dll";
        private const string GdiDll = "gdi32.dll";
        private const string UsrDll = "user32.dll";

        // -----------------------------------------------------------------------------------------
        // Declarações P/Invoke (opengl32 + user32 + gdi32).
        // -----------------------------------------------------------------------------------------
        [DllImport(OglDll)]
        private static extern bool wglMakeCurrent(uint hdc, uint hglrc);

        [DllImport(OglDll)]
        private static extern uint wglGetCurrentDC();

        [DllImport(OglDll)]
        private static extern uint wglGetCurrentContext();

        [DllImport(OglDll)]
        private static extern uint wglCreateContext(uint hdc);

        [DllImport(OglDll)]
        private static extern bool wglDeleteContext(uint hglrc);

        [DllImport(UsrDll)]
        private static extern uint GetDC(uint hWnd);

        [DllImport(UsrDll)]
        private static extern int ReleaseDC(uint hWnd, uint hDC);

        /// <summary>
        /// Field order and sizes follow the Win32 PIXELFORMATDESCRIPTOR, and Sequential layout
        /// keeps that order for marshalling. nSize must be set from Marshal.SizeOf before each
        /// call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct PixelFormatDescriptor
        {
            public ushort nSize;
            public ushort nVersion;
            public uint dwFlags;
            public byte iPixelType;
            public byte cColorBits;       // 24 bits RGB — suficiente p/ este viewport CAD
            public byte cRedBits;
            public byte cRedShift;
            public byte cGreenBits;
            public byte cGreenShift;
            public byte cBlueBits;
            public byte cBlueShift;
            public byte cAlphaBits;
            public byte cAlphaShift;
            public byte cAccumBits;
            public byte cAccumRedBits;
            public byte cAccumGreenBits;
            public byte cAccumBlueBits;
            public byte cAccumAlphaBits;
            public byte cDepthBits;     // 16 bits de depth
            public byte cStencilBits;
            public byte cAuxBuffers;
            public sbyte iLayerType;
            public byte bReserved;
            public uint dwLayerMask;
            public uint dwVisibleMask;
            public uint dwDamageMask;
        }

        [DllImport(GdiDll)]
        private static extern int ChoosePixelFormat(uint hdc, ref PixelFormatDescriptor ppfd);

        [DllImport(GdiDll)]
        private static extern int SetPixelFormat(uint hdc, int iPixelFormat, ref PixelFormatDescriptor ppfd);

        [DllImport(GdiDll)]
        private static extern int GetPixelFormat(uint hdc);

        [DllImport(GdiDll)]
        private static extern int DescribePixelFormat(uint hdc, int iPixelFormat, int nBytes, ref PixelFormatDescriptor ppfd);

        // -----------------------------------------------------------------------------------------
        // Campos estáticos compartilhados — armazena o par HDC/HRC capturado na primeira
        // inicialização bem-sucedida.
        // -----------------------------------------------------------------------------------------
        private static readonly object Gate = new object();

        // Reflection handles pros campos m_hDC/m_hRC estáticos do OpenGLControl —
        // lidos na captura do contexto primário e zerados quando o último binder é liberado.
        private static readonly FieldInfo EngineHdcField =
            typeof(ShadowEngine.OpenGL.OpenGLControl).GetField("m_hDC",
                BindingFlags.NonPublic | BindingFlags.Static);
        private static readonly FieldInfo EngineHrcField =
            typeof(ShadowEngine.OpenGL.OpenGLControl).GetField("m_hRC",
                BindingFlags.NonPublic | BindingFlags.Static);

        /// <summary>
        /// The shared pair and the binder count change only under Gate. _sharedHrc == 0 means no
        /// primary context exists, and CreateForWindow picks its path from that.
        /// </summary>
        private static uint _sharedHdc;
        private static uint _sharedHrc;
        private static int _liveCount;                // reference-counted: só quando 0 o shared HRC pode ser deletado

        // -----------------------------------------------------------------------------------------
        // Instância por setup — referência a qual HWND/RC este form amarrou.
        // -----------------------------------------------------------------------------------------
        private readonly uint _hwnd;
        private readonly uint _hdc;     // HDC atualmente usado por este form (engine primary OU child próprio)
        private readonly uint _hrc;     // HRC atualmente amarrado neste form (shared static OU próprio)
        private readonly bool _ownsPrivateRc;    // true: _hrc é alocado só pra este form — Dispose cuida de deletar
        private bool _disposed;

        // -----------------------------------------------------------------------------------------
        // Construção privada — use CreateForWindow.
        // -----------------------------------------------------------------------------------------
        private GlContextBinder(uint hwnd, uint hdc, uint hrc, bool ownsPrivateRc)
        {
            _hwnd = hwnd;
            _hdc = hdc;
            _hrc = hrc;
            _ownsPrivateRc = ownsPrivateRc;
        }

        // -----------------------------------------------------------------------------------------
        // Propriedades pra integração.
        // -----------------------------------------------------------------------------------------
        public uint Hdc { get { return _hdc; } }
        public uint Hrc { get { return _hrc; } }
        /// <summary>
        /// False after Dispose or if either handle is 0; MakeCurrent checks this first.
        /// </summary>
        public bool IsReady { get { return !_disposed && _hdc != 0 && _hrc != 0; } }

        // -----------------------------------------------------------------------------------------
        // Ponto de entrada: retorna um binder bem-sucedido ou null.
        // -----------------------------------------------------------------------------------------
        public static GlContextBinder CreateForWindow(Control host, int width, int height)
        {
            if (host == null) throw new ArgumentNullException("host");
            // The window must exist before GetDC or OpenGLInit use its handle.
            if (!host.IsHandleCreated)
                host.CreateControl();

            // Handles are kept as uint throughout, because the engine API and these P/Invoke
            // declarations take them that way.
            uint hwnd = (uint)(long)host.Handle;        // HWND (cast p/ uint como o engine usa)
            // Sizes below 2 px are raised to 2 before they reach OpenGLInit.
            if (width < 2) width = 2;
            if (height < 2) height = 2;

            // Everything that reads or writes the static pair and _liveCount runs under Gate,
            // including Dispose.
            lock (Gate)
            {
                // Caminho 1 — ainda não há contexto compartilhado: deixamos a chamada
                // estática do engine criar normalmente e capturamos os campos UMA vez.
                if (_sharedHrc == 0)
                {
                    return CreatePrimary(hwnd, width, height);
                }

                // Já existe contexto compartilhado: tenta amarrá-lo no HDC desta janela.
                GlContextBinder attached = AttachSibling(hwnd);
                // A null from AttachSibling has already released its DC and any RC it created, so
                // CreatePrivate starts clean.
                if (attached != null) return attached;

                // Fallback: criar contexto GL privado no nosso HWND com pixel format default.
                return CreatePrivate(hwnd);
            }
        }

        // -----------------------------------------------------------------------------------------
        // Strategy 1: primeira inicialização — OpenGLInit estático do engine, depois captura.
        // -----------------------------------------------------------------------------------------
        private static GlContextBinder CreatePrimary(uint hwnd, int width, int height)
        {
            // OpenGLInit takes the handle by ref. A nonzero value left there is taken as the HDC;
            // otherwise m_hDC is read by reflection.
            uint copyOfHwnd = hwnd;
            string ret = "";
            OpenGLControl.OpenGLInit(ref copyOfHwnd, width, height, ref ret);

            // OpenGLInit estático seta m_hDC/m_hRC; capturamos após.
            uint capturedHdc = (copyOfHwnd != 0) ? copyOfHwnd : ReadEngineHdc();
            uint capturedHrc = ReadEngineHrc();

            // On failure nothing static is set and the count is not raised, so the next window
            // tries the primary path again.
            if (capturedHdc == 0 || capturedHrc == 0)
                return null;

            _sharedHdc = capturedHdc;
            _sharedHrc = capturedHrc;
            _liveCount++;

            // Repinamos o contexto na thread atual por garantia.
            wglMakeCurrent(capturedHdc, capturedHrc);

            return new GlContextBinder(hwnd, capturedHdc, capturedHrc, ownsPrivateRc: false);
        }

        // -----------------------------------------------------------------------------------------
        // Strategy 2: já existe contexto compartilhado — copia o pixel format do HDC compartilhado
        // para o HDC desta janela e tenta amarrar nele o RC compartilhado. Se o driver recusar,
        // cria um contexto PRÓPRIO no mesmo HDC.
        // -----------------------------------------------------------------------------------------
        private static GlContextBinder AttachSibling(uint hwnd)
        {
            uint siblingHdc = GetDC(hwnd);
            if (siblingHdc == 0) return null;

            // A window's pixel format can be set only once, and wglMakeCurrent needs the DC's
            // format to match the RC. That is why the shared DC's format is copied first.
            if (!ApplyCompatiblePixelFormat(_sharedHdc, siblingHdc))
            {
                ReleaseDC(hwnd, siblingHdc);
                return null;
            }

            // On success the primary RC is shared, so display lists built under it can be called
            // here. ownsPrivateRc is false, so Dispose leaves this RC to the count.
            if (wglMakeCurrent(siblingHdc, _sharedHrc))
            {
                _liveCount++;
                return new GlContextBinder(hwnd, siblingHdc, _sharedHrc, ownsPrivateRc: false);
            }

            // Contexto PRÓPRIO no nosso HWND (sem listas compartilhadas com o
            // engine). Desenha do zero, mas pelo menos aparece — evita viewport preto de vez.
            uint newRc = wglCreateContext(siblingHdc);
            if (newRc != 0 && wglMakeCurrent(siblingHdc, newRc))
            {
                _liveCount++;
                return new GlContextBinder(hwnd, siblingHdc, newRc, ownsPrivateRc: true);
            }

            // On failure the RC is deleted first, then the DC released, so nothing is left held.
            if (newRc != 0) wglDeleteContext(newRc);
            ReleaseDC(hwnd, siblingHdc);
            return null;
        }

        // -----------------------------------------------------------------------------------------
        // Strategy 3: contexto GL PRÓPRIO no nosso HWND com pixel format default
        // (sem compartilhar listas com o engine). Desenha do zero, mas aparece.
        // -----------------------------------------------------------------------------------------
        private static GlContextBinder CreatePrivate(uint hwnd)
        {
            uint hdc = GetDC(hwnd);
            if (hdc == 0) return null;

            // The default format is 24-bit colour, 16-bit depth, 1 stencil bit, double buffered.
            if (!ApplyDefaultPixelFormat(hdc))
            {
                ReleaseDC(hwnd, hdc);
                return null;
            }

            uint hrc = wglCreateContext(hdc);
            if (hrc == 0 || !wglMakeCurrent(hdc, hrc))
            {
                if (hrc != 0) wglDeleteContext(hrc);
                ReleaseDC(hwnd, hdc);
                return null;
            }

            // Private binders are counted too, so the shared RC outlives every live binder, not
            // just those using it.
            _liveCount++;
            return new GlContextBinder(hwnd, hdc, hrc, ownsPrivateRc: true);
        }

        // -----------------------------------------------------------------------------------------
        // Helper: cópia do pixel format do HDC compartilhado pro HDC filho.
        // -----------------------------------------------------------------------------------------
        private static bool ApplyCompatiblePixelFormat(uint sourceHdc, uint destHdc)
        {
            // With either DC missing, the destination just gets the default format.
            if (sourceHdc == 0 || destHdc == 0) return ApplyDefaultPixelFormat(destHdc);

            int sourceFormat = GetPixelFormat(sourceHdc);
            PixelFormatDescriptor pfd = new PixelFormatDescriptor();
            pfd.nSize = (ushort)Marshal.SizeOf(typeof(PixelFormatDescriptor));
            // DescribePixelFormat fills pfd from the source format. ChoosePixelFormat then picks
            // the closest format the destination DC offers, which need not be the same index.
            if (sourceFormat != 0 && DescribePixelFormat(sourceHdc, sourceFormat, pfd.nSize, ref pfd) != 0)
            {
                int destFormat = ChoosePixelFormat(destHdc, ref pfd);
                if (destFormat != 0)
                    return SetPixelFormat(destHdc, destFormat, ref pfd) != 0;
            }

            // Any failure while copying falls back to the default format instead of giving up.
            return ApplyDefaultPixelFormat(destHdc);
        }

        private static bool ApplyDefaultPixelFormat(uint hdc)
        {
            PixelFormatDescriptor pfd = new PixelFormatDescriptor();
            pfd.nSize = (ushort)Marshal.SizeOf(typeof(PixelFormatDescriptor));
            pfd.nVersion = 1;
            pfd.dwFlags = 0x04 | 0x20 | 0x01; // DRAW_TO_WINDOW | SUPPORT_OPENGL | DOUBLEBUFFER
            pfd.iPixelType = 0; // PFD_TYPE_RGBA
            pfd.cColorBits = 24;
            pfd.cDepthBits = 16;
            pfd.cStencilBits = 1;
            int fmt = ChoosePixelFormat(hdc, ref pfd);
            if (fmt == 0) return false;
            return SetPixelFormat(hdc, fmt, ref pfd) != 0;
        }

        // -----------------------------------------------------------------------------------------
        // Helpers de acesso aos campos estáticos do engine via reflection.
        // -----------------------------------------------------------------------------------------
        private static uint ReadEngineHdc()
        {
            // Returns 0 when the field is not found on OpenGLControl or holds null; callers treat
            // 0 as failure.
            if (EngineHdcField == null) return 0;
            object val = EngineHdcField.GetValue(null);
            return (val == null) ? 0u : Convert.ToUInt32(val);
        }
        private static uint ReadEngineHrc()
        {
            if (EngineHrcField == null) return 0;
            object val = EngineHrcField.GetValue(null);
            return (val == null) ? 0u : Convert.ToUInt32(val);
        }

        /// <summary>
        /// Reflection errors are swallowed so Dispose completes even if the engine fields cannot be
        /// written.
        /// </summary>
        private static void WriteEnginePair(uint hdc, uint hrc)
        {
            try
            {
                if (EngineHdcField != null) EngineHdcField.SetValue(null, hdc);
                if (EngineHrcField != null) EngineHrcField.SetValue(null, hrc);
            }
            catch { }
        }

        // -----------------------------------------------------------------------------------------
        // Pin pro thread que roda o render deste form.
        // -----------------------------------------------------------------------------------------
        public bool MakeCurrent()
        {
            // The current context is per thread, so this must run on the render thread before
            // drawing. This matters after another viewer has made its own context current.
            if (!IsReady) return false;
            if (!wglMakeCurrent(_hdc, _hrc))
                return false;
            return true;
        }

        // -----------------------------------------------------------------------------------------
        // Libera o RC próprio deste binder e, quando não há outro user vivo (_liveCount=0),
        // deleta o RC compartilhado e zera os campos estáticos do engine.
        //
        // wglMakeCurrent(0,0) antes de deletar é mandatório — GL recusa deletar RC que ainda
        // está current no próprio thread.
        // -----------------------------------------------------------------------------------------
        public void Dispose()
        {
            // The flag is set before the lock, so a second Dispose returns at once and _liveCount
            // drops only once per binder.
            if (_disposed) return;
            _disposed = true;

            lock (Gate)
            {
                // Libera contexto atual dessa thread para não causar leak.
                try
                {
                    uint curDc = wglGetCurrentDC();
                    uint curRc = wglGetCurrentContext();
                    // Unbinds only if this binder's DC is current, or its own private RC is.
                    // Another window's context current on this thread is left as it is.
                    if (curDc == _hdc || (_ownsPrivateRc && curRc == _hrc))
                        wglMakeCurrent(0, 0);
                }
                catch { }

                // Apenas o RC criado por nós aqui (private / child com fallback) é deletado aqui.
                if (_ownsPrivateRc && _hrc != 0)
                {
                    try { wglDeleteContext(_hrc); } catch { }
                }

                // A count at or below 0 means this was the last binder, and it is clamped back to
                // 0.
                _liveCount--;
                if (_liveCount <= 0)
                {
                    _liveCount = 0;
                    // Runs while the shared RC still exists, before it is deleted; any exception
                    // is ignored.
                    try { GlShellForceContour.InvalidateGpu(); } catch { }
                    if (_sharedHrc != 0)
                    {
                        try { wglDeleteContext(_sharedHrc); }
                        catch { }
                    }
                    _sharedHdc = 0;
                    _sharedHrc = 0;
                    // Zeroing the engine statics keeps ReadEngineHdc and ReadEngineHrc from
                    // returning stale handles on the next primary creation.
                    WriteEnginePair(0, 0);
                }

                // ReleaseDC do nosso HWND mesmo se o HDC for compartilhado — o DC do HWND
                // volta p/ pool do User32/Windows.
                if (_hdc != 0 && _hwnd != 0)
                {
                    try { ReleaseDC(_hwnd, _hdc); } catch { }
                }
            }
        }
    }
}
