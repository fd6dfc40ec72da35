/*
 * Runs a delegate on a thread whose stack is at least a requested size, starting a dedicated
 * thread only when the current one is judged too small. The static constructor probes once whether
 * the stack-limit API is callable and whether the process is a web worker, and every call reuses
 * those answers. Where the API works the stack is measured directly; otherwise it counts as too
 * small only inside a web worker process.
 */
using System;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace GleamTech.Util
{
    public static class RuntimeUtil
    {
        [DllImport("kernel32.dll", EntryPoint = "GetCurrentThreadStackLimits", CallingConvention = CallingConvention.Winapi)]
        private static extern void GetCurrentThreadStackLimits(out UIntPtr lowLimit, out UIntPtr highLimit);

        private static readonly bool _canQueryStackLimits;
        private static readonly bool _isWebWorkerProcess;

        static RuntimeUtil()
        {
            _canQueryStackLimits = CanQueryStackLimits();
            _isWebWorkerProcess = IsWebWorkerProcess();
        }

        /// <summary>
        /// The caller blocks on Join until the worker finishes, so the call stays synchronous. An
        /// exception from the delegate is rethrown wrapped in a new Exception, with the original as
        /// InnerException.
        /// </summary>
        public static T EnsureRunWithStackSize<T>(Func<T> action, int requiredStackSize)
        {
            if (NeedsLargerStack(requiredStackSize))
            {
                T returnValue = default(T);
                Exception exception = null;

                Thread thread = new Thread(() =>
                {
                    try
                    {
                        returnValue = action();
                    }
                    catch (Exception e)
                    {
                        exception = e;
                    }
                }, requiredStackSize);

                thread.Start();
                thread.Join();

                if (exception != null)
                    throw new Exception("Thread exception:\n" + exception.Message, exception);

                return returnValue;
            }

            return action();
        }

        private static bool NeedsLargerStack(int requiredStackSize)
        {
            if (_canQueryStackLimits)
            {
                UIntPtr lowTib, highTib;
                GetCurrentThreadStackLimits(out lowTib, out highTib);
                // Stack size is the distance between the two limits. With a 1 MB stack and
                // requiredStackSize 4194304, 1048576 < 4194304, so a new thread is used.
                return (long)(highTib.ToUInt64() - lowTib.ToUInt64()) < requiredStackSize;
            }
            
            return _isWebWorkerProcess;
        }
        
        private static bool CanQueryStackLimits()
        {
            try
            {
                UIntPtr lowTib, highTib;
                // Any failure, such as the kernel32 entry point being unavailable off Windows,
                // switches off direct measurement for the life of the process.
                GetCurrentThreadStackLimits(out lowTib, out highTib);
                return true;
            }
            catch
            {
                return false;
            }
        }

        private static bool IsWebWorkerProcess()
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                // Only if it's running on Windows we will check what worker process it is
                return false;

            string processName = Path.GetFileNameWithoutExtension(Process.GetCurrentProcess().ProcessName);
            // Case-insensitive substring match on the process name, so any name containing w3wp or
            // iisexpress counts.
            return processName.IndexOf("w3wp", StringComparison.OrdinalIgnoreCase) > -1 || processName.IndexOf("iisexpress", StringComparison.OrdinalIgnoreCase) > -1;
        }
    }
}
