/*
 * Lets callers request a memory cleanup without waiting. FreeMemory starts FlushMemory and
 * swallows its exceptions. FlushMemory forces a full garbage collection, waits for finalizers and,
 * on Windows NT, asks the OS to trim the process working set. The isProcessing flag drops new
 * requests while a cleanup is still running.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace BELNEREN.Core.Helpers
{
    public static class MemoryHelper
    {
        [DllImport("kernel32.dll", EntryPoint = "SetProcessWorkingSetSize")]
        public static extern bool SetProcessWorkingSetSize(IntPtr proc, int min, int max);

        private static bool isProcessing = false;
        private static async Task FlushMemory()
        {
            if (isProcessing)
            {
                return;
            }
            isProcessing = true;
            await Task.Run(() =>
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    // Passing -1 for both sizes tells Windows to remove as many pages as possible
                    // from the working set.
                    SetProcessWorkingSetSize(Process.GetCurrentProcess().Handle, -1, -1);
                }
                isProcessing = false;
            });
        }

        public static async void FreeMemory()
        {
            if (isProcessing) return;
            try
            {
                await FlushMemory();
            }
            catch { }
        }
    }
}
