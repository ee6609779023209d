using BELNEREN.Core.Enums;
using BELNEREN.Core.Factories;

namespace BELNEREN.Core.Models
{
    /// <summary>
    /// The program's general options, stored as one JSON string under SettingOption.GeneralSettings
    /// in Settings.set and served through GeneralSettingsHelper. The values set here are the
    /// defaults of a fresh installation.
    /// </summary>
    public class GeneralSettings
    {
        #region Shapes

        /// <summary>
        /// Pixels a shape moves or grows by per step; GeneralSettingsHelper clamps it to 1..100.
        /// </summary>
        public int Step { get; set; } = 5;

        /// <summary>
        /// Furthest distance, in pixels, a shape is searched for when it has moved.
        /// </summary>
        public int MaxMovingDistance { get; set; } = 50;

        public bool AllowDublicateBitOffset { get; set; } = false;

        public bool DoubleCheckLink { get; set; } = false;

        #endregion Shapes

        #region Folders

        public string ProjectsDirectoryPath { get; set; } = "Projects";

        public string LogDirectoryPath { get; set; } = "Logs";

        public string DatabaseDirectoryPath { get; set; } = "Database";

        public string CapturedImagesDirectoryPath { get; set; } = "CapturedImages";

        #endregion Folders

        #region Comparison

        public bool SaveComparisonImagesWorkingMode { get; set; } = false;

        public SaveType SaveComparisonImagesType { get; set; } = SaveType.WithErrors;

        public bool CountErrorsComparisons { get; set; } = true;

        public bool DrawOnlyErrorShapesOnResult { get; set; } = false;

        /// <summary>
        /// Delay in milliseconds between switching the light on and taking the picture.
        /// </summary>
        public int FlashDelay { get; set; } = 100;

        public bool EnableMultiComparing { get; set; } = false;

        public int MultiComparingIterations { get; set; } = 3;

        /// <summary>
        /// Delay in milliseconds between two comparisons of one multi-comparing run.
        /// </summary>
        public int MultiComparingIterationDelay { get; set; } = 200;

        public bool SelectGoodReferanceInComparisonMode { get; set; } = false;

        public bool SelectGoodReferanceInDefineMode { get; set; } = false;

        public ReferanceSelectionMethod ReferanceSelectionMethod { get; set; } = ReferanceSelectionMethod.ByBrightness;

        #endregion Comparison

        #region Interface

        /// <summary>
        /// ID of the interface language (LanguagesFactory); 1 is Turkish.
        /// </summary>
        public int LanguageID { get; set; } = LanguagesFactory.DEFAULT_LANGUAGE_ID;

        public bool PlaySound { get; set; } = true;

        public bool ShowLogWindow { get; set; } = false;

        public bool ProductionModeEnabled { get; set; } = false;

        public string ProductionModePassword { get; set; } = "";

        #endregion Interface
    }
}
