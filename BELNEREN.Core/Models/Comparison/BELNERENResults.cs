/*
 * Groups the per-setting results of one shape with the shared count of points inside it; the
 * comparers fill that count, and rates are computed against it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BELNEREN.Core.Models.Comparison
{
    public class BELNERENResults : IDisposable
    {
        public int TotalPointsInShape { get; set; } = 0;
        public List<BELNERENResult> Results { get; set; } = new List<BELNERENResult>();

        public override string ToString()
        {
            // Shows the total and the result count, for example "500/3"; the count is blank when
            // the list is null.
            return string.Format("{0}/{1}", TotalPointsInShape, Results?.Count);
        }

        public BELNERENResults Clone()
        {
            return new BELNERENResults()
            {
                TotalPointsInShape = TotalPointsInShape,
                Results = Results.Select(x => x.Clone()).ToList(),
            };
        }

        public void Dispose()
        {
            Results?.ForEach(x => x.Dispose());
            Results = null;
        }
    }
}
