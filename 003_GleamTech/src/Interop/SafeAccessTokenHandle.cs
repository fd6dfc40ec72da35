/*
 * Wraps an existing native token handle so that releasing it goes through
 * NativeMethods.CloseHandle. Both zero and -1 count as invalid, and SafeHandle does not call
 * ReleaseHandle for an invalid handle, so neither value is ever passed to the close call.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using GleamTech.Interop;

namespace GleamTech.Interop
{
    [SecurityCritical]
    public sealed class SafeAccessTokenHandle : SafeHandle
    {
        public SafeAccessTokenHandle(IntPtr handle) : base(IntPtr.Zero, true)
        {
            // The base is given zero as its invalid value, so the real value has to be stored here
            // through SetHandle.
            SetHandle(handle);
        }

        public static SafeAccessTokenHandle InvalidHandle
        {
            [SecurityCritical]
            get
            {
                return new SafeAccessTokenHandle(IntPtr.Zero);
            }
        }

        public override bool IsInvalid
        {
            [SecurityCritical]
            get
            {
                return handle == IntPtr.Zero || handle == new IntPtr(-1);
            }
        }

        [SecurityCritical]
        protected override bool ReleaseHandle()
        {
            return NativeMethods.CloseHandle(handle);
        }
    }
}
