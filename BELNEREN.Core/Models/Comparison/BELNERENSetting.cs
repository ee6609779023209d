/*
 * Holds one comparison setting: how to compare, how sensitive to be, which outcome to collect, and
 * the low and high percentage bounds that decide an error. Results are tied to a setting through
 * its ID. The clone keeps that ID so results still find it.
 */
using BELNEREN.Core.Enums;
using BELNEREN.Core.Models.Barcode;
using BELNEREN.DeepLearning.Models;
using System;

namespace BELNEREN.Core.Models.Comparison
{
    public class BELNERENSetting
    {
        string id = null;
        public string ID
        {
            get
            {
                // Only null triggers a new GUID; an ID set to an empty string stays empty.
                if (id == null) { id = Guid.NewGuid().ToString(); }
                return id;
            }
            set => id = value;
        }

        /// <summary>
        /// Decides how this setting's error is joined with the errors of the settings before it in
        /// the list.
        /// </summary>
        public ComparisonUnion ComparisonUnion { get; set; } = ComparisonUnion.AND;
        /// <summary>
        /// Low and high are compared with a rate in percent; which side counts as an error depends
        /// on the comparison type.
        /// </summary>
        public int ComparisonLowRatio { get; set; } = 1;
        public int ComparisonHighRatio { get; set; } = 100;
        public int ComparisonSensitivity { get; set; } = 100;
        public int ComparisonThreshold { get; set; } = 10;
        public ComparisonType ComparisonType { get; set; } = ComparisonType.CompareNotMatching;
        public ComparisonMethod ComparisonMethod { get; set; } = ComparisonMethod.GrayPoints;
        public bool ApplyComparisonToCells { get; set; } = false;
        public ShapeBARSettings ShapeBarcodeSettings { get; set; }
        public TrainingModel TrainingModel { get; set; }

        public BELNERENSetting Clone()
        {
            BELNERENSetting setting = new BELNERENSetting()
            {
                ID = ID,
                ComparisonUnion = ComparisonUnion,
                ComparisonMethod = ComparisonMethod,
                ComparisonLowRatio = ComparisonLowRatio,
                ComparisonHighRatio = ComparisonHighRatio,
                ComparisonSensitivity = ComparisonSensitivity,
                ComparisonThreshold = ComparisonThreshold,
                ComparisonType = ComparisonType,
                ApplyComparisonToCells = ApplyComparisonToCells,
                ShapeBarcodeSettings = ShapeBarcodeSettings?.Clone(),
                TrainingModel = TrainingModel?.Clone(),
            };
            return setting;
        }
    }
}
