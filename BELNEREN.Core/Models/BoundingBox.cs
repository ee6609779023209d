namespace BELNEREN.Core.Models
{
    /// <summary>
    /// The smallest axis-aligned box around a shape's points.
    /// </summary>
    public class BoundingBox
    {
        public int XMin { get; set; }
        public int XMax { get; set; }
        public int YMin { get; set; }
        public int YMax { get; set; }

        /// <summary>
        /// An empty box: zero width and height at the origin.
        /// </summary>
        public void Reset()
        {
            XMin = XMax = YMin = YMax = 0;
        }
    }
}
