// Stand-in for digiCamControl's CameraControl.Devices.dll: CameraDeviceManager, Log and
// ICameraDevice as CanonDevicesManager and CanonCameraCapture call them. ConnectToCamera finds one
// simulated camera (no camera, driver or USB link is needed). Its live view gives a JPEG test
// pattern (gradient with a moving square and the frame number); CapturePhoto raises PhotoCaptured
// a moment later and TransferFile writes that picture as a JPEG file.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using CameraControl.Devices.Classes;

namespace CameraControl.Devices
{
    /// <summary>
    /// Only Log.Info raises an event here; LogDebug and LogError are never raised. Captured
    /// pictures are kept in memory under their file name, which also serves as the handle.
    /// TransferFile removes a picture once it has been written, so transferring the same handle a
    /// second time throws DeviceException.
    /// </summary>
    public static class Log
    {
        public static event LogEventHandler LogDebug;
        public static event LogEventHandler LogError;
        public static event LogEventHandler LogInfo;

        public static void Info(object message, Exception exception = null)
        {
            LogInfo?.Invoke(new LogEventArgs { Message = message, Exception = exception });
        }
    }

    public interface ICameraDevice
    {
        string DeviceName { get; }
        string SerialNumber { get; }
        bool IsConnected { get; }
        bool IsBusy { get; set; }

        event PhotoCapturedEventHandler PhotoCaptured;
        event CameraDisconnectedEventHandler CameraDisconnected;

        LiveViewData GetLiveViewImage();
        void StartLiveView();
        void StopLiveView();
        void CapturePhoto();
        void Focus(FocusDirection direction, FocusAmount amount);
        void TransferFile(object handle, string fileName);
    }

    public class CameraDeviceManager
    {
        private readonly List<ICameraDevice> connected = new List<ICameraDevice>();

        /// <summary>
        /// Only DisableNativeDrivers is read in this stub. The other three switches change nothing
        /// here, whereas digiCamControl uses them to choose which kinds of device to look for.
        /// </summary>
        public bool LoadWiaDevices { get; set; }
        public bool DetectWebcams { get; set; }
        public bool DisableNativeDrivers { get; set; }
        public bool UseExperimentalDrivers { get; set; }

        public event CameraConnectedEventHandler CameraConnected;
        public event CameraConnectedEventHandler CameraDisconnected;

        public CameraDeviceManager(string dataFolder)
        {
        }

        public IEnumerable<ICameraDevice> ConnectedDevices
        {
            get
            {
                lock (connected)
                {
                    return connected.ToArray();
                }
            }
        }

        /// <summary>
        /// Looks for cameras: the stand-in finds its one simulated camera, unless native drivers
        /// are disabled.
        /// </summary>
        public bool ConnectToCamera()
        {
            if (DisableNativeDrivers)
            {
                return false;
            }

            SimulatedCameraDevice device;
            lock (connected)
            {
                if (connected.Count > 0)
                {
                    return true;
                }
                device = new SimulatedCameraDevice("Canon EOS (stand-in)", "SIM0001");
                connected.Add(device);
            }
            Log.Info("Camera connected: " + device.DeviceName);
            CameraConnected?.Invoke(device);
            return true;
        }

        public void CloseAll()
        {
            List<ICameraDevice> devices;
            lock (connected)
            {
                devices = new List<ICameraDevice>(connected);
                connected.Clear();
            }
            foreach (var device in devices)
            {
                ((SimulatedCameraDevice)device).Disconnect();
                CameraDisconnected?.Invoke(device);
            }
        }
    }

    internal class SimulatedCameraDevice : ICameraDevice
    {
        private int frameNumber = 0;
        private int photoNumber = 0;
        private bool liveView = false;
        private readonly Dictionary<string, byte[]> photos = new Dictionary<string, byte[]>();

        public SimulatedCameraDevice(string name, string serialNumber)
        {
            DeviceName = name;
            SerialNumber = serialNumber;
            IsConnected = true;
        }

        public string DeviceName { get; }
        public string SerialNumber { get; }
        public bool IsConnected { get; private set; }
        public bool IsBusy { get; set; }

        public event PhotoCapturedEventHandler PhotoCaptured;
        public event CameraDisconnectedEventHandler CameraDisconnected;

        public LiveViewData GetLiveViewImage()
        {
            CheckConnected();
            if (!liveView)
            {
                return null;
            }
            return new LiveViewData { ImageData = Picture(640, 424, frameNumber++) };
        }

        public void StartLiveView()
        {
            CheckConnected();
            liveView = true;
        }

        public void StopLiveView()
        {
            CheckConnected();
            liveView = false;
        }

        /// <summary>
        /// Takes a picture; PhotoCaptured follows 200 ms later on another thread.
        /// </summary>
        public void CapturePhoto()
        {
            CheckConnected();
            IsBusy = true;
            int number = Interlocked.Increment(ref photoNumber);
            string fileName = $"IMG_{number:0000}.JPG";
            lock (photos)
            {
                photos[fileName] = Picture(1296, 864, number);
            }
            Task.Delay(200).ContinueWith(_ =>
            {
                PhotoCaptured?.Invoke(this, new PhotoCapturedEventArgs { FileName = fileName, Handle = fileName, CameraDevice = this });
            });
        }

        /// <summary>
        /// In this stub Focus only checks the connection and moves nothing. A real camera steps its
        /// lens toward near or far.
        /// </summary>
        public void Focus(FocusDirection direction, FocusAmount amount)
        {
            CheckConnected();
        }

        public void TransferFile(object handle, string fileName)
        {
            byte[] data;
            lock (photos)
            {
                if (!photos.TryGetValue(handle as string ?? "", out data))
                {
                    throw new DeviceException("No such file on the camera: " + handle, 0x2009);
                }
                photos.Remove((string)handle);
            }
            File.WriteAllBytes(fileName, data);
        }

        internal void Disconnect()
        {
            if (!IsConnected)
            {
                return;
            }
            IsConnected = false;
            liveView = false;
            CameraDisconnected?.Invoke(this, new DisconnectCameraEventArgs { CameraDevice = this });
        }

        private void CheckConnected()
        {
            if (!IsConnected)
            {
                // 0x2019 is the PTP "device busy" answer; the stand-in uses 0x200F (not connected).
                throw new DeviceException("Camera not connected", 0x200F);
            }
        }

        /// <summary>
        /// A JPEG test picture: horizontal gradient, a white square moving with number, and the number.
        /// </summary>
        private static byte[] Picture(int width, int height, int number)
        {
            using (var bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb))
            {
                using (var g = Graphics.FromImage(bitmap))
                using (var brush = new System.Drawing.Drawing2D.LinearGradientBrush(new Rectangle(0, 0, width, height), Color.Navy, Color.Orange, 0f))
                using (var font = new Font(FontFamily.GenericSansSerif, 20))
                {
                    g.FillRectangle(brush, 0, 0, width, height);
                    int size = height / 6;
                    int x = (number * 10) % Math.Max(1, width - size);
                    g.FillRectangle(Brushes.White, x, height / 2 - size / 2, size, size);
                    g.DrawString(number.ToString(), font, Brushes.White, 8, 8);
                }
                using (var ms = new MemoryStream())
                {
                    bitmap.Save(ms, ImageFormat.Jpeg);
                    return ms.ToArray();
                }
            }
        }
    }
}
