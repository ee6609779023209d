/*
 * Holds the points one comparison setting produced, linked to that setting by its ID. Cloning
 * clones each point. Disposing clears the list and leaves it null, so Clone must not be called
 * after Dispose.
 */
using BELNEREN.Core.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BELNEREN.Core.Models.Comparison
{
    public class BELNERENResult : IDisposable
    {
        public List<CPoint> ComparisonPoints { get; set; } = new List<CPoint>();
        public string SettingID { get; }

        public BELNERENResult(string BELNERENSettingId)
        {
            SettingID = BELNERENSettingId;
        }

        public BELNERENResult Clone()
        {
            return new BELNERENResult(SettingID)
            {
                ComparisonPoints = ComparisonPoints.Select(x => x.Clone()).ToList()
            };
        }

        public void Dispose()
        {
            ComparisonPoints?.Clear();
            ComparisonPoints = null;
        }
    }
}
