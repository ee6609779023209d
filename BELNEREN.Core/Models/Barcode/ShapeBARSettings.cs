/*
 * Holds one shape's barcode matching settings: filter method (default Equal), case sensitivity
 * (default off) and the values to match.
 */
using BELNEREN.Core.Enums;
using System.Collections.Generic;
using System.Linq;

namespace BELNEREN.Core.Models.Barcode
{
    public class ShapeBARSettings
    {
        public BarcodeFilterMethod FilterMethod { get; set; } = BarcodeFilterMethod.Equal;
        public bool CaseSensitive { get; set; } = false;

        public List<string> Values { get; set; } = new List<string>();
        public ShapeBARSettings() { }
        public ShapeBARSettings Clone()
        {
            return new ShapeBARSettings
            {
                CaseSensitive = CaseSensitive,
                FilterMethod = FilterMethod,
                Values = Values?.ToList(),
            };
        }
    }
}
