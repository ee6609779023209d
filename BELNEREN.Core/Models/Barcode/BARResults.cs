/*
 * Holds barcode read results. BARResults is a list of BARResult entries with barcode text, type,
 * count and quality, and ShapeBARResult pairs one result set with a shape. ShapeBARResult's
 * read-only properties fall back to 0 or an empty string when the shape, the set or its list is
 * missing. Clones copy each entry field by field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BELNEREN.Core.Interfaces;
using BELNEREN.Core.Helpers;

namespace BELNEREN.Core.Models.Barcode
{
    public class BARResults: IDisposable
    {
        public override string ToString()
        {
            // Shows the number of results, or an empty string once Dispose has cleared the list.
            return $"{Results?.Count}";
        }

        public List<BARResult> Results { get; set; } = new List<BARResult>();

        public BARResults Clone()
        {
            return new BARResults() { Results = Results.Select(x => x.Clone()).ToList() };
        }

        public void Dispose()
        {
            Results?.ForEach(x => x.Dispose());

            // Clearing the list makes ShapeBARResult report a count of 0 and an empty first
            // barcode afterwards.
            Results = null;
        }
    }

    public class BARResult : IDisposable
    {
        public int Count { get; set; }
        public int Quality { get; set; }
        public string Barcode { get; set; }
        public string Type { get; set; }

        public BARResult Clone()
        {
            return new BARResult() { Count = this.Count, Quality = this.Quality, Type = this.Type, Barcode = this.Barcode };
        }
        public void Dispose()
        {
            
        }
    }

    public class ShapeBARResult : IDisposable
    {
        private IShape Shape { get; }
        private BARResults Results { get; }

        public int ResultsCount => Results?.Results?.Count ?? 0;
        public string ShapeID => this.Shape?.ID ?? "";
        public string ShapeName => this.Shape?.Name ?? "";
        public string FirstBarcode => Results?.Results?.FirstOrDefault()?.Barcode ?? "";

        public ShapeBARResult(IShape shape, BARResults results)
        {
            this.Shape = shape;
            this.Results = results;
        }

        public ShapeBARResult Clone()
        {
            // Shares the same Shape but copies the Results, so disposing either copy leaves the
            // results of the other.
            return new ShapeBARResult(this.Shape, Results?.Clone());
        }

        public void Dispose()
        {
            this.Results?.Dispose();
        }
    }
}
