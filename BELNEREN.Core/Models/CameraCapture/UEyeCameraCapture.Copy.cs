using System;
using uEye.Defines;

namespace BELNEREN.Core.Models.CameraCapture
{
    using BELNEREN.Core.Covertors;

    internal partial class UEyeCameraCapture
    {
        /// <summary>
        /// Copies the camera's image memory into image (a CImage sized to the frame by the caller,
        /// which holds lockObject), converting the pixel format to B, G, R samples.
        /// </summary>
        private void CopyDataToImage(IntPtr buffer, int width, int height, int bits, int pitch, ColorMode colorMode)
        {
            var bytes = UEyeImageConverter.ToBgrBytes(buffer, width, height, bits, pitch, colorMode);
            image.CopyFrom(width, height, image.PixelMaxValue, bytes);
        }
    }
}
