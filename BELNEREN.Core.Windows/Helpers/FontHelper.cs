/*
 * Builds fonts in one configurable face and scales every point size by Factor. Each getter or
 * GetFont call creates a new Font, so later changes to Factor or FontName only affect fonts
 * created afterwards.
 */
using System.Drawing;

namespace BELNEREN.Core.Windows.Helpers
{
    public static class FontHelper
    {
        public static Font GetFont(float size = 8.25f, FontStyle style = FontStyle.Regular)
        {
            // Example: Factor 1.5 and size 8 give a 12 point font.
            return new Font(FontName, Factor * size, style);
        }

        public static Font DefaultFont => new Font(FontName, Factor * 8f);

        public static Font FormHeaderFont => new Font(FontName, Factor * 12);

        public static Font DialogHeaderFont => new Font(FontName, Factor * 9);

        public static float Factor { get; set; } = 1f;

        public static string FontName { get; set; } = "Arial";
    }
}
