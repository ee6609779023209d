// Stand-in for digiCamControl's CameraControl.Devices.dll: the event arguments, live-view data,
// device exception and focus enumerations of CameraControl.Devices.Classes that BELNEREN's Canon
// camera code uses. Written from the callers.
using System;

namespace CameraControl.Devices.Classes
{
    public class LogEventArgs : EventArgs
    {
        public object Message { get; set; }

        public Exception Exception { get; set; }
    }

    public delegate void LogEventHandler(LogEventArgs e);

    /// <summary>
    /// One live-view frame: the encoded (JPEG) picture.
    /// </summary>
    public class LiveViewData
    {
        public byte[] ImageData { get; set; }
    }

    public class PhotoCapturedEventArgs : EventArgs
    {
        /// <summary>
        /// The file name the picture has on the camera.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// What TransferFile needs to find the picture on the camera.
        /// </summary>
        public object Handle { get; set; }

        public ICameraDevice CameraDevice { get; set; }
    }

    public delegate void PhotoCapturedEventHandler(object sender, PhotoCapturedEventArgs eventArgs);

    public class DisconnectCameraEventArgs : EventArgs
    {
        public ICameraDevice CameraDevice { get; set; }
    }

    public delegate void CameraDisconnectedEventHandler(object sender, DisconnectCameraEventArgs eventArgs);

    public delegate void CameraConnectedEventHandler(ICameraDevice cameraDevice);

    /// <summary>
    /// A failed camera command; ErrorCode is the device's (PTP or Windows) error number.
    /// </summary>
    public class DeviceException : Exception
    {
        public uint ErrorCode { get; }

        public DeviceException(string message, uint errorCode) : base(message)
        {
            ErrorCode = errorCode;
        }
    }

    public enum FocusDirection
    {
        Near,
        Far
    }

    public enum FocusAmount
    {
        SmallStep,
        MediumStep,
        LargeStep
    }
}
