/*
 * Exposes the project's image resources as static Bitmap properties, so other code can reach them
 * through this helper instead of the Resources class. Each property is expression-bodied, so every
 * read goes back to the matching Resources member rather than using a value stored here.
 */
using BELNEREN.Core.Windows.Properties;
using System.Drawing;
using System.Management;

namespace BELNEREN.Core.Windows.Helpers
{
    /// <summary>
    /// Holds no state of its own. To add an image, add it to Resources first, then add a one-line
    /// forwarding property here.
    /// </summary>
    public static class ResourceHelper
    {
        /// <summary>
        /// Most property names match their Resources member exactly, including size suffixes such
        /// as _16, _32 or _48.
        /// </summary>
        public static Bitmap Add_New_32 => Resources.Add_New_32;
        public static Bitmap Arrowhead_Down_32 => Resources.Arrowhead_Down_32;
        public static Bitmap Arrowhead_Left_01_32 => Resources.Arrowhead_Left_01_32;
        public static Bitmap Arrowhead_Right_01_32 => Resources.Arrowhead_Right_01_32;
        public static Bitmap Arrowhead_Up_32 => Resources.Arrowhead_Up_32;
        public static Bitmap Camera_02_32 => Resources.Camera_02_32;
        public static Bitmap Delete => Resources.Delete;
        public static Bitmap Delete_16 => Resources.Delete_16;
        public static Bitmap Delete_24 => Resources.Delete_24;
        public static Bitmap Edit => Resources.Edit;
        public static Bitmap Keyboard => Resources.Keyboard;
        public static Bitmap Link_48 => Resources.Link_48;
        public static Bitmap Media_Pause_32 => Resources.Media_Pause_32;
        public static Bitmap Media_Play_32 => Resources.Media_Play_32;
        public static Bitmap Minus_32 => Resources.Minus_32;
        public static Bitmap Rectangle_48 => Resources.Rectangle_48;
        public static Bitmap Shape_Circle_48 => Resources.Shape_Circle_48;
        public static Bitmap Shape_Irregular_48 => Resources.Shape_Irregular_48;
        public static Bitmap Compare_32 => Resources.Compare_32;
        public static Bitmap Save_As_32 => Resources.Save_As_32;
        public static Bitmap Folder_Open_32 => Resources.Folder_Open_32;
        public static Bitmap Video_Camera_32 => Resources.Video_Camera_32;
        public static Bitmap Save_32 => Resources.Save_32;
        public static Bitmap Data_Information_32 => Resources.Data_Information_32;
        public static Bitmap Tools_01_32 => Resources.Tools_01_32;
        /// <summary>
        /// The public name differs from the resource name machine1_2, so renaming the resource
        /// means updating this line too. Record below likewise maps to recorde.
        /// </summary>
        public static Bitmap MachineLoading => Resources.machine1_2;
        public static Bitmap Standby => Resources.Standby;
        public static Bitmap Record => Resources.recorde;
    }
}
