/*
 * Holds static preview state for one shape: an on/off flag, the shape, the latest source and
 * captured images, and an event raised with a null sender. Setting an image disposes the one it
 * replaces, so callers must not keep using an image once they pass in a new one.
 */
using System;
using BELNEREN.Core.Interfaces;

namespace BELNEREN.Core.Listener
{
    public static class ShapePreviewListener
    {
        public static bool IsActive { get; set; } = false;
        public static IShape Shape { get; set; } = null;

        public static IImage SourceImage { get; private set; } = null;
        public static IImage CapturedImage { get; private set; } = null;
        public static event EventHandler PreviewChanged;

        internal static void OnPreviewChanged()
        {
            PreviewChanged?.Invoke(null, EventArgs.Empty);
        }
        public static void SetSourceImage(IImage source)
        {
            SourceImage?.Dispose();
            SourceImage = source;
        }
        public static void SetCapturedImage(IImage captured)
        {
            CapturedImage?.Dispose();
            CapturedImage = captured;
        }
        /// <summary>
        /// True only when preview is on, both shapes are set and their IDs match.
        /// </summary>
        internal static bool IsValidShape(IShape shape)
        {
            if (!IsActive)
            {
                return false;
            }
            if (Shape == null)
            {
                return false;
            }
            if (shape == null)
            {
                return false;
            }
            return shape.ID == Shape.ID;
        }
    }
}
