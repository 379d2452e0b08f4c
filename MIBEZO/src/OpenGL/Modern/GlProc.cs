/*
 * Turns a GL function name into a typed delegate by trying wglGetProcAddress, then opengl32.dll's
 * own exports, then the name with an ARB suffix. It returns null when none of these yields a
 * usable pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace MIBEZO.OpenGL.Modern
{
    internal static class GlProc
    {
        [DllImport("opengl32.dll", CharSet = CharSet.Ansi)]
        private static extern IntPtr wglGetProcAddress(string name);

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern IntPtr GetModuleHandle(string lpModuleName);

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
        private static extern IntPtr GetProcAddress(IntPtr hModule, string procName);

        internal static T Get<T>(string name) where T : class
        {
            IntPtr ptr = wglGetProcAddress(name);
            // Zero and the values 1 to 3 are all treated as no pointer; opengl32.dll exports older
            // core functions such as glDrawArrays directly, which this lookup finds.
            if (ptr == IntPtr.Zero || ptr == new IntPtr(1) || ptr == new IntPtr(2) || ptr == new IntPtr(3))
            {
                IntPtr mod = GetModuleHandle("opengl32.dll");
                if (mod != IntPtr.Zero) ptr = GetProcAddress(mod, name);
            }
            // The ARB retry runs only when ptr is exactly zero. If the first result was 1 to 3 and
            // the module handle was zero, ptr is unchanged and the check below returns null.
            if (ptr == IntPtr.Zero) ptr = wglGetProcAddress(name + "ARB");
            if (ptr == IntPtr.Zero || ptr == new IntPtr(1) || ptr == new IntPtr(2) || ptr == new IntPtr(3)) return null;
            return Marshal.GetDelegateForFunctionPointer(ptr, typeof(T)) as T;
        }
    }
}
