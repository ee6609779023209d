using BELNEREN.Core.Interfaces;
using Emgu.CV;
using Emgu.CV.CvEnum;
using System;
using System.Drawing;
using System.Threading.Tasks;
using IImage = BELNEREN.Core.Interfaces.IImage;

namespace BELNEREN.Core.Helpers
{
    public static class VideoRecordHelper
    {
        public static bool IsRecord { get; private set; }
        private static VideoWriter writer;
        private static readonly object lockObject = new object();
        /// <summary>
        /// Any running recording is stopped first. IsRecord is set before the writer exists, and
        /// frames that arrive in between are skipped by the null writer check.
        /// </summary>
        public static async void Start(string filePath, Size size)
        {
            if (IsRecord)
                Stop();
            try
            {
                IsRecord = true;
                await Task.Run(() =>
                {
                    // Codec MJPG (code -1 asks for a codec in a Windows dialog and opens no writer
                    // elsewhere), 10 frames per second, colour frames of the given size. A writer the
                    // stopped recording's worker has not closed yet is closed here.
                    lock (lockObject)
                    {
                        writer?.Dispose();
                        writer = new VideoWriter(filePath, VideoWriter.Fourcc('M', 'J', 'P', 'G'), 10, size, true);
                    }
                });
            }
            catch (Exception exc)
            {
                DebugLogHelper.LogException(exc);
                IsRecord = false;
            }
        }

        public static async void Stop()
        {
            if (!IsRecord) return;
            IsRecord = false;
            await Task.Run(() =>
            {
                // Waits for a frame being written; leaves the writer of a recording started since.
                lock (lockObject)
                {
                    if (!IsRecord && writer != null)
                    {
                        writer.Dispose();
                        writer = null;
                    }
                }
            });
        }

        private static bool writing = false;

        public static async void TryAddFrame(IImage image)
        {
            try
            {
                if (IsRecord && writer != null)
                {
                    // A frame that arrives while the previous one is still being written is
                    // dropped, not queued.
                    if(!writing)
                    {
                        writing = true;
                        await Task.Run(() =>
                        {
                            lock (lockObject)
                            {
                                if (writer != null)
                                    image.WriteToVideo(writer);
                            }
                        });
                        writing = false;
                    }
                }
            }
            catch (Exception exc)
            {
                writing = false;
                DebugLogHelper.LogException(exc);
            }
        }
    }
}
