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
        PosFrames = 1,
        FrameWidth = 3,
        FrameHeight = 4,
        Fps = 5,
        FrameCount = 7,
        Brightness = 10,
        Contrast = 11,
        Sharpness = 20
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
        HersheyComplexSmall = 5,
        HersheyScriptSimplex = 6
    }

    public enum TemplateMatchingType
    {
        SqdiffNormed = 1,
        CcorrNormed = 3,
        Ccoeff = 4,
        CcoeffNormed = 5
    }

    public enum HistogramCompMethod
    {
        Correl = 0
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
