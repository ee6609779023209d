/*
 * Shared enumerations for comparison methods and how their results combine, camera kinds, logging,
 * movement, language direction, stored setting keys and save modes. Some members carry
 * DescriptionAttribute text in Arabic for display. Members without explicit numbers take their
 * value from their position, so inserting or reordering members changes those numbers.
 */
using System.ComponentModel;

namespace BELNEREN.Core.Enums
{
    /// <summary>
    /// Implicit numbering gives GrayPoints 0 through Hashing 7. The explicit members then take 8,
    /// 9, 11 and 12, so no two names share a value and 10 is left unassigned.
    /// </summary>
    public enum ComparisonMethod
    {
        GrayPoints,
        ColorPoints,
        EdgePoints,
        BlackWhitePoints,
        SobleEdgePoints,
        FeaturePoints,
        HistogramPoints,
        Hashing,
        PerceptualHashing = 12,
        BlackWhiteInvertedPoints = 8,
        RangedGrayPoints = 9,
        FeatureDedectionPoints = 11
    }

    public enum ReferanceSelectionMethod
    {
        ByBrightness,
        ByFeatures
    }

    public enum ComparisonUnion
    {
        AND,
        OR
    }

    public enum VersionType
    {
        ComparisonProgram,
        CapturingProgram
    }

    public enum LogGeneratedBy
    {
        Device,
        User
    }

    public enum LogType
    {
        Debug,
        Error,
        Info
    }

    /// <summary>
    /// Each value is a distinct power of two, so directions can be combined bitwise; for example,
    /// Up | Left gives 5. Non is the empty combination.
    /// </summary>
    public enum MoveDirection
    {
        Non = 0,
        Up = 1,
        Down = 2,
        Left = 4,
        Right = 8,
    }

    public enum CameraType
    {
        Normal,
        UEye,
        Canon,
        Virtual
    }

    public enum RedirectShapeResult
    {
        Ignore,
        Expression
    }

    public enum ComparisonType
    {
        [Description("تجاوجز-فحص-عدم-تطابق")]
        CompareNotMatching,
        [Description("تجاوجز-فحص-تطابق")]
        CompareMatching,
        [Description("تجاوجز-فحص")]
        ExcludeFromComparison,
    }

    public enum OperationUnion : int
    {
        [Description("و")]
        AND,
        [Description("أو")]
        OR,
        [Description("إقصاء")]
        XOR,
    }

    public enum LanguageDirection
    {
        RightToLeft,
        LeftToRight
    }

    public enum SettingOption
    {
        LicenseKey,
        GeneralSettings,
        LastOpenedFilePath,
        BELNERENEmailSettings,
        CurrentLogRows,
        BELNERENCommunicationMethods,
        SerialPortSettings,
        EmailsList,
        SendGridApiKey,
        TTime,
        LicenseVersion,
        Standby
    }

    public enum SaveType
    {
        All,
        WithErrors
    }
}
