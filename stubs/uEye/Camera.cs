// Stand-in for the IDS uEye .NET interface (uEyeDotNet.dll): uEye.Camera with the members
// UEyeCameraCapture calls. It simulates one camera (no IDS driver or device is needed): after
// Acquisition.Capture it writes a test pattern (gradient and a moving bright square) into the
// image memory ten times a second, in the pixel format it reports, and raises EventFrame.
// Parameter.Load reads the simulated camera's settings from init.ini when that file exists
// (Width, Height, ColorMode=<uEye.Defines.ColorMode name>); Parameter.Save writes them there.
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using uEye.Defines;
using uEye.Types;

namespace uEye
{
    public class Camera
    {
        internal static readonly CameraInformation SimulatedCamera = new CameraInformation
        {
            CameraID = 1,
            DeviceID = 1,
            SerialNumber = "4102857301"
        };

        internal readonly object sync = new object();
        internal int width = 640;
        internal int height = 480;
        internal ColorMode colorMode = ColorMode.Mono8;
        internal RopEffectMode ropEffect = RopEffectMode.None;

        public event EventHandler EventFrame;

        public bool IsOpened { get; private set; }

        public CameraPixelFormat PixelFormat { get; }
        public CameraRopEffect RopEffect { get; }
        public CameraSize Size { get; }
        public CameraParameter Parameter { get; }
        public CameraMemory Memory { get; }
        public CameraAcquisition Acquisition { get; }
        public CameraIO IO { get; }

        public Camera()
        {
            PixelFormat = new CameraPixelFormat(this);
            RopEffect = new CameraRopEffect(this);
            Size = new CameraSize(this);
            Parameter = new CameraParameter(this);
            Memory = new CameraMemory(this);
            Acquisition = new CameraAcquisition(this);
            IO = new CameraIO();
        }

        /// <summary>
        /// Opens the camera: 0 takes the first free camera, another number is a camera ID, or a
        /// device ID when OR-ed with DeviceEnumeration.UseDeviceID.
        /// </summary>
        public Status Init(int id)
        {
            int flag = (int)DeviceEnumeration.UseDeviceID;
            if ((id & flag) == flag)
            {
                if ((id & ~flag) != SimulatedCamera.DeviceID)
                {
                    return Status.CameraNotFound;
                }
            }
            else if (id != 0 && id != SimulatedCamera.CameraID)
            {
                return Status.CameraNotFound;
            }

            IsOpened = true;
            return Status.Success;
        }

        public Status Exit()
        {
            Acquisition.Stop();
            Memory.FreeAll();
            IsOpened = false;
            return Status.Success;
        }

        internal void RaiseFrame()
        {
            EventFrame?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Bits one pixel takes in image memory.
        /// </summary>
        internal static int BitsPerPixel(ColorMode mode)
        {
            switch (mode)
            {
                case ColorMode.Mono8:
                case ColorMode.SensorRaw8:
                    return 8;
                case ColorMode.Mono10:
                case ColorMode.Mono12:
                case ColorMode.Mono16:
                case ColorMode.SensorRaw10:
                case ColorMode.SensorRaw12:
                case ColorMode.SensorRaw16:
                case ColorMode.BGR5Packed:
                case ColorMode.BGR565Packed:
                    return 16;
                case ColorMode.BGR8Packed:
                case ColorMode.RGB8Packed:
                    return 24;
                case ColorMode.BGRA8Packed:
                case ColorMode.RGBA8Packed:
                case ColorMode.BGR10Packed:
                case ColorMode.RGB10Packed:
                    return 32;
                case ColorMode.BGR10Unpacked:
                case ColorMode.RGB10Unpacked:
                case ColorMode.BGR12Unpacked:
                case ColorMode.RGB12Unpacked:
                    return 48;
                default:
                    return 64;
            }
        }
    }

    public class CameraPixelFormat
    {
        private readonly Camera camera;

        internal CameraPixelFormat(Camera camera)
        {
            this.camera = camera;
        }

        public Status Get(out ColorMode mode)
        {
            mode = camera.colorMode;
            return camera.IsOpened ? Status.Success : Status.InvalidCameraHandle;
        }

        public Status GetBitsPerPixel(out int bits)
        {
            bits = Camera.BitsPerPixel(camera.colorMode);
            return camera.IsOpened ? Status.Success : Status.InvalidCameraHandle;
        }
    }

    public class CameraRopEffect
    {
        private readonly Camera camera;

        internal CameraRopEffect(Camera camera)
        {
            this.camera = camera;
        }

        public Status Get(out RopEffectMode mode)
        {
            mode = camera.ropEffect;
            return Status.Success;
        }

        /// <summary>
        /// Switches the given mirror axis on or off, leaving the other as it is.
        /// </summary>
        public Status Set(RopEffectMode mode, bool enable)
        {
            camera.ropEffect = enable ? (camera.ropEffect | mode) : (camera.ropEffect & ~mode);
            return Status.Success;
        }
    }

    public class CameraSize
    {
        public CameraAOI AOI { get; }

        internal CameraSize(Camera camera)
        {
            AOI = new CameraAOI(camera);
        }
    }

    public class CameraAOI
    {
        private readonly Camera camera;

        internal CameraAOI(Camera camera)
        {
            this.camera = camera;
        }

        public Status Get(out Rectangle rect)
        {
            rect = new Rectangle(0, 0, camera.width, camera.height);
            return camera.IsOpened ? Status.Success : Status.InvalidCameraHandle;
        }
    }

    public class CameraParameter
    {
        private readonly Camera camera;

        internal CameraParameter(Camera camera)
        {
            this.camera = camera;
        }

        /// <summary>
        /// Loads the camera's stored settings: the stand-in keeps them in init.ini in the working
        /// directory; without that file the defaults (640×480, Mono8) stay.
        /// </summary>
        public Status Load()
        {
            if (!camera.IsOpened)
            {
                return Status.InvalidCameraHandle;
            }

            try
            {
                if (!File.Exists("init.ini"))
                {
                    return Status.Success;
                }

                foreach (var line in File.ReadAllLines("init.ini"))
                {
                    var parts = line.Split('=');
                    if (parts.Length != 2)
                    {
                        continue;
                    }
                    var key = parts[0].Trim();
                    var value = parts[1].Trim();
                    if (key == "Width" && int.TryParse(value, out int w) && w > 0)
                    {
                        camera.width = w;
                    }
                    else if (key == "Height" && int.TryParse(value, out int h) && h > 0)
                    {
                        camera.height = h;
                    }
                    else if (key == "ColorMode" && Enum.TryParse(value, out ColorMode mode))
                    {
                        camera.colorMode = mode;
                    }
                }
                return Status.Success;
            }
            catch (Exception)
            {
                return Status.NoSuccess;
            }
        }

        public Status Save(string filePath)
        {
            try
            {
                File.WriteAllLines(filePath, new[]
                {
                    "[Image size]",
                    "Width=" + camera.width,
                    "Height=" + camera.height,
                    "[Parameters]",
                    "ColorMode=" + camera.colorMode
                });
                return Status.Success;
            }
            catch (Exception)
            {
                return Status.NoSuccess;
            }
        }
    }

    public class CameraIO
    {
        public CameraLed Led { get; }

        internal CameraIO()
        {
            Led = new CameraLed();
        }
    }

    public class CameraLed
    {
        /// <summary>
        /// The simulated camera has no LED: the call succeeds and changes nothing.
        /// </summary>
        public Status Set(Defines.IO.LedState state)
        {
            return Status.Success;
        }
    }

    public class CameraAcquisition
    {
        private readonly Camera camera;
        private Timer timer;
        private int frameNumber = 0;

        internal CameraAcquisition(Camera camera)
        {
            this.camera = camera;
        }

        /// <summary>
        /// Starts live capture: a frame every 100 ms into the image memory sequence.
        /// </summary>
        public Status Capture()
        {
            if (!camera.IsOpened)
            {
                return Status.InvalidCameraHandle;
            }
            if (!camera.Memory.HasSequence)
            {
                return Status.NoSuccess;
            }

            Stop();
            timer = new Timer(_ => OnFrame(), null, 0, 100);
            return Status.Success;
        }

        internal void Stop()
        {
            timer?.Dispose();
            timer = null;
        }

        private void OnFrame()
        {
            if (camera.Memory.WriteFrame(frameNumber))
            {
                frameNumber++;
                camera.RaiseFrame();
            }
        }
    }

    /// <summary>
    /// The image memory: one buffer (the product allocates one), written by the frame timer
    /// while it is in the sequence and not locked.
    /// </summary>
    public class CameraMemory
    {
        private class Buffer
        {
            public IntPtr Pointer;
            public int Width;
            public int Height;
            public int Bits;
            public int Pitch;
            public bool Locked;
        }

        private const int BufferId = 1;
        private readonly Camera camera;
        private Buffer buffer;
        private int lastId = 0;

        public CameraSequence Sequence { get; }

        internal CameraMemory(Camera camera)
        {
            this.camera = camera;
            Sequence = new CameraSequence();
        }

        internal bool HasSequence => buffer != null && Sequence.MemId == BufferId;

        /// <summary>The buffer of memId; null for any other number.</summary>
        private Buffer Find(int memId) => memId == BufferId ? buffer : null;

        /// <summary>
        /// Allocates the image memory in the current size and pixel format, in place of any
        /// earlier one; lines are padded to a multiple of 4 bytes.
        /// </summary>
        public Status Allocate(out int memId, bool setAsActive)
        {
            // The setAsActive argument is ignored, and any earlier buffer is freed. The uEye SDK
            // instead keeps earlier image memories alongside the new one. Here only memory ID 1
            // ever exists, and Allocate must be called again after a change of size or colour
            // mode, since the buffer keeps the size and pixel layout it was allocated with.
            lock (camera.sync)
            {
                FreeAll();
                int bits = Camera.BitsPerPixel(camera.colorMode);
                int pitch = ((camera.width * bits / 8) + 3) / 4 * 4;
                buffer = new Buffer
                {
                    Width = camera.width,
                    Height = camera.height,
                    Bits = bits,
                    Pitch = pitch,
                    Pointer = Marshal.AllocHGlobal(pitch * camera.height)
                };
                memId = BufferId;
                return Status.Success;
            }
        }

        public Status GetLast(out int memId)
        {
            memId = lastId;
            return lastId > 0 ? Status.Success : Status.NoSuccess;
        }

        public Status Lock(int memId)
        {
            return SetLocked(memId, true);
        }

        public Status Unlock(int memId)
        {
            return SetLocked(memId, false);
        }

        private Status SetLocked(int memId, bool locked)
        {
            lock (camera.sync)
            {
                Buffer found = Find(memId);
                if (found == null)
                {
                    return Status.InvalidParameter;
                }
                found.Locked = locked;
                return Status.Success;
            }
        }

        public Status ToIntPtr(int memId, out IntPtr pointer)
        {
            lock (camera.sync)
            {
                pointer = Find(memId)?.Pointer ?? IntPtr.Zero;
                return pointer != IntPtr.Zero ? Status.Success : Status.InvalidParameter;
            }
        }

        public Status Inquire(int memId, out int width, out int height, out int bits, out int pitch)
        {
            lock (camera.sync)
            {
                width = height = bits = pitch = 0;
                Buffer found = Find(memId);
                if (found == null)
                {
                    return Status.InvalidParameter;
                }
                width = found.Width;
                height = found.Height;
                bits = found.Bits;
                pitch = found.Pitch;
                return Status.Success;
            }
        }

        internal void FreeAll()
        {
            lock (camera.sync)
            {
                if (buffer != null)
                {
                    Marshal.FreeHGlobal(buffer.Pointer);
                }
                buffer = null;
                Sequence.MemId = 0;
                lastId = 0;
            }
        }

        /// <summary>
        /// Writes the next frame into the buffer; false when it is not in the sequence or is
        /// locked.
        /// </summary>
        internal bool WriteFrame(int frameNumber)
        {
            lock (camera.sync)
            {
                if (!HasSequence || buffer.Locked)
                {
                    return false;
                }
                TestPattern.Write(buffer.Pointer, buffer.Width, buffer.Height, buffer.Pitch, camera.colorMode, camera.ropEffect, frameNumber);
                lastId = BufferId;
                return true;
            }
        }
    }

    public class CameraSequence
    {
        internal int MemId { get; set; }

        public Status Add(int memId)
        {
            // Add keeps only the last memory ID given, replacing any earlier one. The uEye SDK
            // appends each added memory to the sequence instead. Acquisition.Capture then accepts
            // the sequence only when that last ID is the allocated buffer.
            MemId = memId;
            return Status.Success;
        }
    }
}
