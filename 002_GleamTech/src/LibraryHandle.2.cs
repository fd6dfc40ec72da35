/*
 * Owns a native library handle and releases it through FreeLibrary when disposed or finalized.
 */
using System;
using GleamTech.Interop;
using Microsoft.Win32.SafeHandles;

sealed class LibraryHandle : SafeHandleZeroOrMinusOneIsInvalid
{
    public LibraryHandle(IntPtr handle) : base(true)
    {
        SetHandle(handle);
    }

    protected override bool ReleaseHandle()
    {
        return NativeMethods.FreeLibrary(handle);
    }
}
