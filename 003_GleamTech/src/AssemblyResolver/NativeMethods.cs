/*
 * Windows P/Invoke declaration for releasing a loaded native module handle.
 */
using System;
using System.Runtime.InteropServices;

namespace GleamTech.AssemblyResolver
{
    internal static class NativeMethods
    {
        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error report why a false return happened.
        /// </summary>
        [DllImport("kernel32", SetLastError = true)]
        public static extern bool FreeLibrary(IntPtr hModule);
    }
}
