/*
 * Contract for a disposable camera source that is opened through Init. It exposes frame size, bit
 * depth, brightness, contrast, sharpness and flip settings, and it hands out frames as the Image
 * and SmallImage properties. Capture takes a file path and a callback that receives a string.
 */
using System;

namespace BELNEREN.Core.Interfaces
{
    public interface ICameraCapture : IDisposable
    {
        string SourcePath { set; get; }

        decimal FrameRate { set; get; }

        int FramesCount { get; }

        int CameraIndex { set; get; }

        string CameraSerialNumber { get; set; }

        string CameraModel { set; get; }

        int BitSize { get; }

        bool FlipVertical { set; get; }

        bool FlipHorizontal { set; get; }

        bool IsOpened { get; }

        bool IsBusy { get; }

        int Width { get; }

        int Height { get; }

        bool Init();

        IImage Image { get; }

        IImage SmallImage { get; }

        int Brightness { set; get; }

        int Contrast { set; get; }

        int Sharpness { set; get; }

        bool Capture(string filePath, Action<string> finishCapture);
    }
}
