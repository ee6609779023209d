// Stand-in for the IDS uEye .NET interface (uEyeDotNet.dll): the camera list entry of
// uEye.Types and the static camera list of uEye.Info, as UEyeCameraCapture reads them.
namespace uEye.Types
{
    /// <summary>
    /// One connected camera as the camera list gives it.
    /// </summary>
    public struct CameraInformation
    {
        public int CameraID { get; set; }

        public int DeviceID { get; set; }

        public string SerialNumber { get; set; }
    }
}

namespace uEye.Info
{
    using uEye.Defines;
    using uEye.Types;

    public static class Camera
    {
        /// <summary>
        /// The cameras this stand-in simulates: one camera.
        /// </summary>
        public static Status GetCameraList(out CameraInformation[] cameras)
        {
            cameras = new[] { uEye.Camera.SimulatedCamera };
            return Status.Success;
        }
    }
}
