/*
 * Supplies the fixed palette for the Windows Forms UI as static read-only Color properties,
 * grouped by control role (button, form, header, dialog, shape, camera and capture controls), plus
 * a set of named flat colors. Each getter is an expression body, so it builds its Color value
 * again on every access, and nothing can be changed at runtime.
 */
using System.Drawing;

namespace BELNEREN.Core.Windows.Helpers
{
    public static class ColorHelper
    {
        /// <summary>
        /// Same ARGB values as FlatBlue, but the two are independent literals, so changing one does
        /// not change the other.
        /// </summary>
        public static Color ButtonBackColor => Color.FromArgb(52, 152, 219);
        public static Color ButtonForeColor => Color.FromArgb(255, 255, 255);
        public static Color FormBackColor => Color.FromArgb(255, 255, 255);
        public static Color FormForeColor => Color.FromArgb(64, 64, 64);
        public static Color HeaderBackColor => Color.FromArgb(41, 128, 185);
        public static Color HeaderForeColor => Color.FromArgb(255, 255, 255);
        /// <summary>
        /// Same values as FlatGreen, likewise kept as a separate literal.
        /// </summary>
        public static Color GreenButtonBackColor => Color.FromArgb(46, 204, 113);
        public static Color GreenButtonForeColor => Color.FromArgb(255, 255, 255);
        public static Color CameraControlBackColor => Color.FromArgb(238, 238, 238);
        public static Color CameraControlForeColor => Color.FromArgb(64, 64, 64);
        public static Color CancelButtonBackColor => Color.Gray;
        public static Color CancelButtonForeColor => Color.FromArgb(244, 244, 244);
        /// <summary>
        /// Derived rather than literal: the dialog border follows whatever HeaderBackColor returns.
        /// </summary>
        public static Color DialogBorderColor => ColorHelper.HeaderBackColor;
        public static Color ShapeControlBackColor => Color.FromArgb(244, 244, 244);
        public static Color ShapeControlForeColor => Color.FromArgb(64, 64, 64);
        public static Color ShapeButtonBackColor => Color.FromArgb(244, 244, 244);
        public static Color ShapeButtonForeColor => Color.FromArgb(64, 64, 64);
        public static Color TransparentButtonBackColor => Color.Transparent;
        public static Color TransparentButtonForeColor => Color.FromArgb(64, 64, 64);

        public static Color FlatOrange => Color.FromArgb(243, 156, 18);
        public static Color FlatRed => Color.FromArgb(231, 76, 60);
        public static Color FlatGreen => Color.FromArgb(46, 204, 113);
        public static Color FlatBlack => Color.FromArgb(44, 62, 80);
        public static Color FlatBlue => Color.FromArgb(52, 152, 219);
        public static Color FlatPurpu => Color.FromArgb(155, 89, 182);
        public static Color FlatTurquas => Color.FromArgb(26, 188, 156);

        /// <summary>
        /// Capture control colors repeat the camera control values as separate literals.
        /// </summary>
        public static Color CaptureControlBackColor => Color.FromArgb(238, 238, 238);

        public static Color CaptureControlForeColor => Color.FromArgb(64, 64, 64);

    }
}
