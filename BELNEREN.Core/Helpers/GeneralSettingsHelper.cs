/*
 * Gives the program one static place to read configuration: some values are fixed in code, and the
 * rest come from a GeneralSettings object loaded lazily from the application settings as JSON. The
 * first read of any settings-backed property loads that object and caches it in set; later reads
 * reuse it until ReloadGeneralSettings clears the cache, and the next read then loads it again.
 */
using BELNEREN.Core.Extensions;
using BELNEREN.Core.Models;
using System;

namespace BELNEREN.Core.Helpers
{
    public static class GeneralSettingsHelper
    {
        #region Feilds

        /// <summary>
        /// Cache read by every settings-backed property; null means it is not yet loaded.
        /// </summary>
        static GeneralSettings set = null;

        #endregion Feilds

        #region Properties

        public static GeneralSettings GeneralSettings
        {
            get
            {
                if (set == null)
                {
                    // A new GeneralSettings serialized to JSON is passed as the default, so a
                    // missing entry still yields the model's defaults; a null parse result falls
                    // back to a new instance as well.
                    set = AppSettingsHelper.Get(Enums.SettingOption.GeneralSettings, new GeneralSettings().ToJson()).FromJson<GeneralSettings>() ?? new GeneralSettings();
                }

                return set;
            }
        }

        /// <summary>
        /// Fixed limits set in code; the stored settings and a reload do not affect them.
        /// </summary>
        public static int MaxShapeNameDistance { get => 500; }

        public static float MaxShapeFontSize { get => 24; }

        public static float MinShapeFontSize { get => 3; }

        /// <summary>
        /// Clamps the stored step to 1..100: 0 becomes 1, 250 becomes 100, and 40 stays 40.
        /// </summary>
        public static int Step { get => Math.Max(1, Math.Min(100, GeneralSettings.Step)); }

        /// <summary>
        /// Paths are returned as stored, with no check that the folders exist.
        /// </summary>
        public static string ProjectsDirectory { get => GeneralSettings.ProjectsDirectoryPath; }

        public static string LogDirectory { get => GeneralSettings.LogDirectoryPath; }

        public static string DatabaseDirectory { get => GeneralSettings.DatabaseDirectoryPath; }

        public static string CapturedImagesFolderPath { get => GeneralSettings.CapturedImagesDirectoryPath; }

        public static int MaxShapeMovementDistance { get => GeneralSettings.MaxMovingDistance; }

        public static int MaxRolesCount { get => 8; }

        public static int MaxFilesCount { get => 20; }

        public static int MaxCamerasCount { get => 8; }

        public static string ProgramID { get => "Welvaza15072018"; }
        public static bool SaveComparisonImagesWorkingMode { get => GeneralSettings.SaveComparisonImagesWorkingMode; }

        public static bool CountErrorsComparisons { get => GeneralSettings.CountErrorsComparisons; }

        public static bool DrawOnlyErrorShapesOnResult { get => GeneralSettings.DrawOnlyErrorShapesOnResult; }

        public static bool PlaySound { get => GeneralSettings.PlaySound; }

        public static int LanguageID { get => GeneralSettings.LanguageID; }

        public static bool ShowLogWindow { get => GeneralSettings.ShowLogWindow; }

        public static int FlashDelay { get => GeneralSettings.FlashDelay; }

        public static Enums.SaveType SaveComparisonImagesType { get => GeneralSettings.SaveComparisonImagesType; }

        public static bool AllowDublicateBitOffset { get => GeneralSettings.AllowDublicateBitOffset; }

        public static int MaxScenesInCameraCount { get => 8; }

        /// <summary>
        /// Free disk space, in bytes, at or below which saving images is reported as an error (1 GB).
        /// </summary>
        public static long ErrorDiskFreeSpace { get => 1L * 1024 * 1024 * 1024; }

        /// <summary>
        /// Free disk space, in bytes, at or below which a warning is shown (5 GB); above ErrorDiskFreeSpace.
        /// </summary>
        public static long WarningDiskFreeSpace { get => 5L * 1024 * 1024 * 1024; }

        public static bool ProductionModeEnabled { get => GeneralSettings.ProductionModeEnabled; }

        public static string ProductionModePassword { get => GeneralSettings.ProductionModePassword; }

        public static bool DoubleCheckLink { get => GeneralSettings.DoubleCheckLink; }

        public static bool EnableMultiComparing { get => GeneralSettings.EnableMultiComparing; }

        public static int MultiComparingIterations { get => GeneralSettings.MultiComparingIterations; }

        public static int MultiComparingIterationDelay { get => GeneralSettings.MultiComparingIterationDelay; }

        public static bool SelectGoodReferanceInComparisonMode { get => GeneralSettings.SelectGoodReferanceInComparisonMode; }

        public static bool SelectGoodReferanceInDefineMode { get => GeneralSettings.SelectGoodReferanceInDefineMode; }

        public static Enums.ReferanceSelectionMethod ReferanceSelectionMethod { get => GeneralSettings.ReferanceSelectionMethod; }

        /// <summary>
        /// Unlike the other properties these can be set, and they are held only in memory; they
        /// start at 2592 by 1944 pixels.
        /// </summary>
        public static int MaxImageWidth { get; set; } = 2592;

        public static int MaxImageHeight { get; set; } = 1944;

        #endregion Properties

        #region Methods

        public static void ReloadGeneralSettings()
        {
            // Only drops the cache; nothing is read until a property is next accessed, and that
            // read sees whatever the settings store holds then.
            set = null;
        }

        #endregion Methods
    }
}
