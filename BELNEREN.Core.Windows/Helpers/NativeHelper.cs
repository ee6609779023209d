/*
 * Wraps user32 and kernel32 calls for window dragging and the touch keyboard. MoveHandle lets a
 * borderless form be dragged. ShowHideKeyboard starts the on-screen keyboard process if its window
 * is absent, then toggles the keyboard through a COM interface.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace BELNEREN.Core.Windows.Helpers
{
    public static partial class NativeHelper
    {
        [DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);

        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();

        [DllImport("user32.dll")]
        public static extern IntPtr GetDesktopWindow();

        [DllImport("user32.dll")]
        public static extern IntPtr FindWindow(string sClassName, string sAppName);

        [DllImport("kernel32.dll")]
        public static extern bool SetProcessWorkingSetSize(IntPtr proc, int min, int max);

        public const int WM_NCLBUTTONDOWN = 0xA1;
        public const int HT_CAPTION = 0x2;

        public static void MoveHandle(IntPtr h)
        {
            ReleaseCapture();
            // Releasing mouse capture first lets the window treat the press as a left-click on its
            // caption, so Windows runs its normal move loop.
            SendMessage(h, WM_NCLBUTTONDOWN, HT_CAPTION, 0);
        }

        private static IntPtr GetKeyboardWindowHandle()
        {
            return FindWindow("IPTip_Main_Window", null);
        }

        public static void ShowHideKeyboard()
        {
            if (GetKeyboardWindowHandle() == IntPtr.Zero)
            {
                try
                {
                    Process.Start(Path.Combine(@"C:\Program Files\Common Files\Microsoft Shared\ink", "TabTip.exe"));
                }
                catch
                { }
            }

            UIHostNoLaunch uiHost = new UIHostNoLaunch();

            var tipInvocation = (ITipInvocation)uiHost;
            tipInvocation.Toggle(GetDesktopWindow());

            // Releases the COM reference right away instead of leaving it to finalization.
            Marshal.ReleaseComObject(uiHost);
        }

        [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("37c994e7-432b-4834-a2f7-dce1f13b834b")]
        private interface ITipInvocation
        {
            void Toggle(IntPtr hwnd);
        }
    }
}
