namespace BELNEREN.Core.Models
{
    /// <summary>
    /// The machine identifiers read by HardwareHelper.GetKey and the key built from them.
    /// </summary>
    public class HardwareModel
    {
        public string HDVolumID { get; set; }

        public string MotherBoardID { get; set; }

        public string ProcessorID { get; set; }

        public string Key { get; set; }
    }
}
