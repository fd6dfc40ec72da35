/*
 * Owns a native library handle that is freed by NativeMethods.FreeLibrary on release; zero and
 * minus one count as invalid handles.
 */
using System;
using System.Runtime.ConstrainedExecution;
using Microsoft.Win32.SafeHandles;

using GleamTech.Interop;

internal sealed class LibraryHandle : SafeHandleZeroOrMinusOneIsInvalid
{
    public LibraryHandle(IntPtr handle) : base(true)
    {
        this.handle = handle;
    }

    protected override bool ReleaseHandle()
    {
        return NativeMethods.FreeLibrary(handle);
    }
}
