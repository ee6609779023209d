// Stands in for Emgu.CV's enumerations (Emgu.CV.CvEnum, Emgu.CV.ML.MlEnum), with OpenCV's numeric values,
// so they pass straight on to OpenCvSharp.
namespace Emgu.CV.CvEnum
{
    public enum DepthType
    {
        Default = -1,
        Cv8U = 0,
        Cv8S = 1,
        Cv16U = 2,
        Cv16S = 3,
        Cv32S = 4,
        Cv32F = 5,
        Cv64F = 6
    }

    /// <summary>Video capture properties.</summary>
    public enum CapProp
    {
        PosMsec = 0,
        PosFrames = 1,
        PosAviRatio = 2,
        FrameWidth = 3,
        FrameHeight = 4,
        Fps = 5,
        FourCC = 6,
        FrameCount = 7,
        Format = 8,
        Mode = 9,
        Brightness = 10,
        Contrast = 11,
        Saturation = 12,
        Hue = 13,
        Gain = 14,
        Exposure = 15,
        ConvertRgb = 16,
        WhiteBalanceBlueU = 17,
        Rectification = 18,
        Monochrome = 19,
        Sharpness = 20,
        AutoExposure = 21,
        Gamma = 22,
        Temperature = 23
    }

    public enum Inter
    {
        Nearest = 0,
        Linear = 1,
        Cubic = 2,
        Area = 3,
        Lanczos4 = 4
    }

    public enum LineType
    {
        Filled = -1,
        FourConnected = 4,
        EightConnected = 8,
        AntiAlias = 16
    }

    public enum FontFace
    {
        HersheySimplex = 0,
        HersheyPlain = 1,
        HersheyDuplex = 2,
        HersheyComplex = 3,
        HersheyTriplex = 4,
        HersheyComplexSmall = 5,
        HersheyScriptSimplex = 6,
        HersheyScriptComplex = 7
    }

    public enum TemplateMatchingType
    {
        Sqdiff = 0,
        SqdiffNormed = 1,
        Ccorr = 2,
        CcorrNormed = 3,
        Ccoeff = 4,
        CcoeffNormed = 5
    }

    public enum HistogramCompMethod
    {
        Correl = 0,
        Chisqr = 1,
        Intersect = 2,
        Bhattacharyya = 3,
        Hellinger = 3,
        ChisqrAlt = 4,
        KldDiv = 5
    }
}

namespace Emgu.CV.ML.MlEnum
{
    /// <summary>Whether each sample of a train data matrix is a row or a column.</summary>
    public enum DataLayoutType
    {
        RowSample = 0,
        ColSample = 1
    }
}
