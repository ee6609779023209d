/*
 * Edge filter that passes the first threshold to ToANNEdge and ignores the second; a null image
 * gives null.
 */
using BELNEREN.Core.Interfaces;
using System;

namespace BELNEREN.Core.Models.Filter
{
    public class ANNEdgeFilter : IFilter, IDisposable
    {
        public IImage? Applay(IImage? image, double threshold, double threshold3)
        {
            return image?.ToANNEdge(threshold);
        }
        public void Dispose() { }


    }
}
