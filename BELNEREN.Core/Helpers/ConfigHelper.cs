/*
 * Declares two static core setup hooks, InitCore and EndInitCore, whose bodies contain no
 * statements.
 */
using CameraControl.Devices;
using CameraControl.Devices.Classes;

namespace BELNEREN.Core.Helpers
{
    public static class ConfigHelper
    {
        public static void InitCore()
        {
        }
        public static void EndInitCore()
        {
        }
    }
}
