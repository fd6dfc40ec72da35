/*
 * Owns a native library handle and releases it through NativeMethods.FreeLibrary; zero and -1
 * count as invalid.
 */
using System;
using GleamTech.Interop;
using Microsoft.Win32.SafeHandles;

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
