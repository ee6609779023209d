using System.Runtime.InteropServices;

namespace BELNEREN.Core.Windows.Helpers
{
    public static partial class NativeHelper
    {
        /// <summary>
        /// The touch keyboard's host (TabTip) as a COM class; ShowHideKeyboard creates it and asks it
        /// for ITipInvocation. Windows only.
        /// </summary>
        [ComImport, Guid("4ce576fa-83dc-4f88-951c-9d0782b4e376")]
        private class UIHostNoLaunch
        {
        }
    }
}
