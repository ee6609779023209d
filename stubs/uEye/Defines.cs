// Stand-in for the IDS uEye .NET interface (uEyeDotNet.dll): the enumerations of uEye.Defines
// that UEyeCameraCapture uses. Written from the callers; the numbers are this stand-in's own.
using System;

namespace uEye.Defines
{
    /// <summary>
    /// Result of every camera call.
    /// </summary>
    public enum Status
    {
        Success = 0,
        NoSuccess = -1,
        InvalidCameraHandle = 1,
        InvalidParameter = 125,
        CameraNotFound = 3
    }

    /// <summary>
    /// Pixel layouts of the camera's image memory. "BGR" names the order of the colours from the
    /// lowest address (or, in packed words, from the lowest bits).
    /// </summary>
    public enum ColorMode
    {
        Mono8,
        Mono10,
        Mono12,
        Mono16,
        SensorRaw8,
        SensorRaw10,
        SensorRaw12,
        SensorRaw16,
        BGR5Packed,
        BGR565Packed,
        BGR8Packed,
        RGB8Packed,
        BGRA8Packed,
        RGBA8Packed,
        BGR10Packed,
        RGB10Packed,
        BGR10Unpacked,
        RGB10Unpacked,
        BGR12Unpacked,
        RGB12Unpacked,
        BGRA12Unpacked,
        RGBA12Unpacked
    }

    /// <summary>
    /// Mirroring done by the camera.
    /// </summary>
    [Flags]
    public enum RopEffectMode
    {
        None = 0,
        LeftRight = 1,
        UpDown = 2
    }

    /// <summary>
    /// Flags OR-ed into the number given to Camera.Init.
    /// </summary>
    public enum DeviceEnumeration
    {
        /// <summary>
        /// The number is a device ID (from the camera list), not a camera ID.
        /// </summary>
        UseDeviceID = 0x8000
    }

    public static class IO
    {
        /// <summary>
        /// States of the camera's LED.
        /// </summary>
        public enum LedState
        {
            Off,
            LowToHighFlash
        }
    }
}
