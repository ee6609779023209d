/*
 * Defines the disposable image contract the core works against. Pixel data is reachable as a byte
 * array, a native pointer and a System.Drawing image, and most operations either return another
 * IImage or work on shapes. The per-shape signatures line up into a pipeline:
 * CalculateShapeTransformation yields ShapeTransformation values, CalculateShapeAutoContrast
 * accepts them, and both results feed Compare, ScanBarcodes and Draw. Most of these come as a list
 * form and a single-shape form.
 */
using BELNEREN.Core.Models;
using BELNEREN.Core.Models.AutoContrast;
using BELNEREN.Core.Models.Barcode;
using BELNEREN.Core.Models.Comparison;
using BELNEREN.Core.Models.Enhancement;
using BELNEREN.Core.Models.Transform;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;

namespace BELNEREN.Core.Interfaces
{
    public interface IImage : IDisposable
    {
        int Width { get; }
        int Height { get; }
        bool IsEmpty { get; }
        Image SystemImage { get; }
        double PixelMaxValue { get; }
        int Channels { get; }
        /// <summary>
        /// Bytes is the only data member with a setter, so the raw buffer can be replaced directly
        /// as well as through CopyFrom.
        /// </summary>
        byte[] Bytes { get; set; }
        IntPtr DataPointer { get; }
        Size Size { get; }

        IImage Clone();

        IImage ToColor();
        IImage ToGray();
        IImage ToCannyEdge(double threshold);
        IImage ToSobleEdge(double threshold);

        void CopyFrom(IImage image);
        /// <summary>
        /// Takes the same four values that Width, Height, PixelMaxValue and Bytes expose.
        /// </summary>
        void CopyFrom(int width, int height, double pixelMaxValue, byte[] bytes);
        void CopyFrom(System.Drawing.Bitmap image);

        void WriteToVideo(Emgu.CV.VideoWriter writer);
        IImage CloneRectangle(Rectangle bound);
        IImage Rotate(double degree, Color areaColor, bool crop);
        IImage Rotate(RotationValue rotationValue, Color areaColor, bool crop);
        IImage ApplyEnhancement(ImageEnhancementThresholds imageEnhancement, bool isSourceImage);
        /// <summary>
        /// Each overload returns a Task, so the caller awaits the transformations before passing
        /// them on to CalculateShapeAutoContrast, Compare or ScanBarcodes.
        /// </summary>
        Task<List<ShapeTransformation>> CalculateShapeTransformation(IImage capturedImage, List<IShape> shapes, double threshold);
        Task<ShapeTransformation> CalculateShapeTransformation(IImage capturedImage, IShape shape, double threshold);
        Task<Transformation> CalculateTemplateTransformation(IImage template, Point templateLocation, Rectangle searchBound, double threshold);

        /// <summary>
        /// The list overload takes shapes, transformations and auto-contrast values as separate
        /// lists, while the single overload also receives the shape's children explicitly.
        /// </summary>
        Task<List<ShapeBELNERENResult>> Compare(IImage capturedImage, List<IShape> shapes, List<ShapeTransformation> shapesTransformations, List<ShapeAutoContrast> shapesAutoContrasts);
        Task<ShapeBELNERENResult> Compare(IImage capturedImage, IShape shape, List<IShape> shapeChilds, ShapeTransformation shapeTransformation, ShapeAutoContrast shapeAutoContrast);
        Task<List<ShapeBARResult>> ScanBarcodes(List<IShape> shapes, List<ShapeTransformation> shapesTransformations, List<ShapeAutoContrast> shapesAutoContrast);
        Task<ShapeBARResult> ScanBarcodes(IShape shape, ShapeTransformation shapeTransformation, ShapeAutoContrast shapeAutoContrast);

        IImage Resize(double sizeFactor);
        IImage Resize(int width, int height);
        /// <summary>
        /// The list form marks the selected shape by its ID string and the single form by a flag;
        /// drawOnlyErrorShapes defaults to false in both.
        /// </summary>
        void Draw(Size originImageSize, List<IShape> shapes, List<ShapeTransformation> transformations, List<ShapeBELNERENResult> results, bool livePreview, bool drawName, bool drawScore, string selectedShapeId, bool drawOnlyErrorShapes = false);
        void Draw(Size originImageSize, IShape shape, ShapeTransformation transformation, ShapeBELNERENResult result, bool livePreview, bool drawName, bool drawScore, bool isSelectedShape, bool drawOnlyErrorShapes = false);
        void Draw(Rectangle rec, Color color);
        void Draw(string text, int x, int y, Color color);
        Task<List<CPoint>> ShowOnlyShapePoints(IShape shape, List<IShape> children);
        Task<List<CPoint>> ShowOnlyShapePoints(IImage capturedImage, IShape shape, List<IShape> children);
        void CalculateHistogram(int channelIndex, Emgu.CV.DenseHistogram denseHistogram);
        void SetZero();
        void SetValue(UInt16 value);
        /// <summary>
        /// normal is 10 when the caller omits it.
        /// </summary>
        void Normalize(UInt16 normal = 10);
        /// <summary>
        /// Auto-contrast is driven either by another image or by an AvgValue, the type that
        /// GetAverage returns.
        /// </summary>
        void AutoContrast(IImage sourceImage);
        void AutoContrast(AvgValue avgValue);
        IImage ResizeTo32X32();
        Task<List<ShapeAutoContrast>> CalculateShapeAutoContrast(IImage capturedImage, List<IShape> autoContrastShapes, List<ShapeTransformation> transformations);
        Task<ShapeAutoContrast> CalculateShapeAutoContrast(IImage capturedImage, IShape autoContrastShape, ShapeTransformation transformation);
        AvgValue GetAverage();
        Task<double> CompareFeatures(IImage img);
        Task<double> CompareDedectedFeatures(IImage img, float sensitivity);
        ImageKeyPointsDescriptions ComputeDescriptors();
        double ImageBrightness();
        IImage ToANNEdge(double threshold);
        float[] ToANNData(bool forSvm);

    }
}
