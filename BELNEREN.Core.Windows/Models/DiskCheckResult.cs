using BELNEREN.Core.Helpers;
using BELNEREN.Core.Windows.Enums;

namespace BELNEREN.Core.Windows.Models
{
    /// <summary>
    /// Result of the function that check the remaining space in disk
    /// </summary>
    public class DiskCheckResult
    {
        /// <summary>
        /// Recomputed from FreeSpace on every read, so it always matches the current byte count.
        /// </summary>
        public string FreeSpaceAsString => FileHelper.BytesToString(this.FreeSpace);
        public long FreeSpace { get; set; }
        public FreeSpaceStatus Status { get; set; }
    }
}
