/*
 * Declares native calls that read the chip ID and read or write a GPIO value at an integer
 * address.
 */
using System.Runtime.InteropServices;

namespace GPIOWrapper
{
    static class NativMethods
    {
        /// <summary>
        /// SetLastError lets callers read the native error with Marshal.GetLastWin32Error right
        /// after the call.
        /// </summary>
        [DllImport("Fintek.dll", EntryPoint = "GetNowICID", SetLastError = true)]
        internal static extern int GetNowIcId(out uint icid);
        
        [DllImport("Fintek.dll", EntryPoint = "GPIO_LPC_R", SetLastError = true)]
        internal static extern int ReadGPIO(int addres, out int value);
        
        [DllImport("Fintek.dll", EntryPoint = "GPIO_LPC_W", SetLastError = true)]
        internal static extern int WriteGPIO(int addres, int value);
    }
}
