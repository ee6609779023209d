/*
 * Wraps one camera back end behind ICameraCapture and forwards every property and method call to
 * it. The constructor picks the back end from the CameraType and copies the source path, index,
 * serial number and model onto it. It then calls the back end's Init. If no back end was created,
 * getters return fixed defaults, setters do nothing, and Capture and Init return false. All state
 * lives in the back end, so this class holds no values of its own.
 */
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using System;
using System.Windows.Forms;

namespace BELNEREN.Core.Models.CameraCapture
{
    using BELNEREN.Core.Enums;
    using BELNEREN.Core.Extensions;
    using BELNEREN.Core.Helpers;
    using BELNEREN.Core.Interfaces;

    public class CameraCapture : ICameraCapture
    {

        #region Fields
        /// <summary>
        /// The back end is chosen once, in CreateCameraCapture, and is never replaced. It stays
        /// null when the type matches none of the four checks, which is why every member tests it
        /// before use.
        /// </summary>
        private ICameraCapture icc = null;
        #endregion

        /// <summary>
        /// Returns null when no back end was created, so callers must check it before use.
        /// </summary>
        public ICameraCapture InternalInstance => icc;

        public int FramesCount
        {
            get
            {
                if (icc != null)
                {
                    return icc.FramesCount;
                }
                return 0;
            }
        }

        public int BitSize
        {
            get
            {
                if (icc != null)
                {
                    return icc.BitSize;
                }
                // Without a back end this reports 8. The shown back ends report their own value:
                // the Canon one always reports 32, and the uEye one reads its pixel format or
                // falls back to 24.
                return 8;
            }
        }

        public bool FlipVertical
        {
            get
            {
                if (icc != null)
                {
                    return icc.FlipVertical;
                }
                return false;
            }
            set
            {
                if (icc != null)
                {
                    icc.FlipVertical = value;
                }
            }
        }

        public bool FlipHorizontal
        {
            get
            {
                if (icc != null)
                {
                    return icc.FlipHorizontal;
                }
                return false;
            }
            set
            {
                if (icc != null)
                {
                    icc.FlipHorizontal = value;
                }
            }
        }

        public bool IsOpened
        {
            get
            {
                if (icc != null)
                {
                    return icc.IsOpened;
                }
                return false;
            }
        }

        public bool IsBusy
        {
            get
            {
                if (icc != null)
                {
                    return icc.IsBusy;
                }
                return false;
            }
        }

        public int Width
        {
            get
            {
                if (icc != null)
                {
                    return icc.Width;
                }
                return 0;
            }
        }

        public int Height
        {
            get
            {
                if (icc != null)
                {
                    return icc.Height;
                }
                return 0;
            }
        }

        public int CameraIndex
        {
            // The null-conditional plus coalesce yields 0 when there is no back end, matching the
            // other integer getters.
            get => icc?.CameraIndex ?? 0;
            set { if (icc != null) icc.CameraIndex = value; }
        }

        public string CameraSerialNumber
        {
            // Unlike the integer getters, the string getters yield null, not an empty string, when
            // there is no back end.
            get => icc?.CameraSerialNumber;
            set { if (icc != null) icc.CameraSerialNumber = value; }
        }

        public string CameraModel
        {
            get => icc?.CameraModel;
            set { if (icc != null) icc.CameraModel = value; }
        }

        /// <summary>
        /// Every back end returns a copy, which the caller owns and may dispose.
        /// </summary>
        public IImage Image => icc?.Image;
        /// <summary>
        /// Gets the small sizse image.
        /// </summary>
        /// <value>
        /// The small sizse image.
        /// </value>
        public IImage SmallImage => icc?.SmallImage;

        public int Brightness
        {
            get
            {
                if (icc != null)
                {
                    return icc.Brightness;
                }
                return 0;
            }
            set
            {
                if (icc != null)
                {
                    icc.Brightness = value;
                }
            }
        }

        public int Contrast
        {
            get
            {
                if (icc != null)
                {
                    return icc.Contrast;
                }
                return 0;
            }
            set
            {
                if (icc != null)
                {
                    icc.Contrast = value;
                }
            }
        }

        public int Sharpness
        {
            get
            {
                if (icc != null)
                {
                    return icc.Sharpness;
                }
                return 0;
            }
            set
            {
                if (icc != null)
                {
                    icc.Sharpness = value;
                }
            }
        }

        public string SourcePath
        {
            get
            {
                if (icc != null)
                {
                    return icc.SourcePath;
                }
                return null;
            }
            set
            {
                if (icc != null)
                {
                    icc.SourcePath = value;
                }
            }
        }

        public decimal FrameRate
        {
            get
            {
                if (icc != null)
                {
                    return icc.FrameRate;
                }
                // Without a back end the rate reads as 0; a value set then is dropped, so reading
                // it back still gives 0.
                return 0;
            }
            set
            {
                if (icc != null)
                {
                    icc.FrameRate = value;
                }
            }
        }

        #region Methods
        /// <summary>
        /// Initializes a new instance of the <see cref="CameraCapture"/> class.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="index">Index of the device.</param>
        /// <param name="model">The camera model.</param>
        /// <param name="serialNumber">The camera device serial number.</param>
        /// <param name="sourcePath">The source path.</param>
        public CameraCapture(CameraType type, int index, string model, string serialNumber, string sourcePath)
        {            
            CreateCameraCapture(type, index, model, serialNumber, sourcePath);
        }

        /// <summary>
        /// The four checks are independent ifs, and each type maps to exactly one class. The
        /// identifying values are copied before Init because the back ends read them there. For
        /// example, the uEye Init looks the camera up by CameraSerialNumber when it is non-empty,
        /// and otherwise uses CameraIndex. The Canon Init passes index, model and serial number to
        /// the device lookup.
        /// </summary>
        private void CreateCameraCapture(CameraType cameraType, int cameraIndex, string model, string serialNumber, string sourcePath)
        {
          
            if (cameraType == CameraType.Normal)
            {
                icc = new NormalCameraCapture();
            }
            if (cameraType == CameraType.UEye)
            {
                icc = new UEyeCameraCapture();
            }
            if (cameraType == CameraType.Canon)
            {
                icc = new CanonCameraCapture();
            }
            if (cameraType == CameraType.Virtual)
            {
                icc = new VirtualCameraCapture();
            }

            if (icc != null)
            {
                icc.SourcePath = sourcePath;
                icc.CameraIndex = cameraIndex;
                icc.CameraSerialNumber = serialNumber;
                icc.CameraModel = model;

                // The back end's Init result is not kept, so the wrapper is built even when that
                // call returned false.
                if (icc.Init())
                {

                }
            }
            
        }

        /// <summary>
        /// Disposes the camera.
        /// </summary>
        public void Dispose()
        {
            // icc is not cleared here. After Dispose, properties and Capture still forward to the
            // disposed back end.
            icc?.Dispose();
        }

        /// <summary>
        /// Captures the specified file path.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="finishCapture">The finish capture.</param>
        /// <returns></returns>
        public bool Capture(string filePath, Action<string> finishCapture)
        {

            // Returns false without a back end; otherwise it returns the back end's result, whose
            // timing differs. The Canon back end returns true once its capture thread starts and
            // reports the file later through finishCapture. The uEye back end saves the current
            // frame and invokes finishCapture before returning.
            return icc == null ? false :  icc.Capture(filePath, finishCapture);
        }
        /// <summary>
        /// Initializes the instance.
        /// </summary>
        /// <returns></returns>
        public bool Init()
        {
            // This does not run the back end's Init again, since that already happened in the
            // constructor. It only reports whether a back end object exists.
            return icc != null;

        }

        #endregion
    }
}
