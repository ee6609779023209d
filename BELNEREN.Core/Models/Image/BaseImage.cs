using BELNEREN.Core.Extensions;
using BELNEREN.Core.Helpers;
using BELNEREN.Core.Interfaces;
using BELNEREN.Core.Models.AutoContrast;
using BELNEREN.Core.Models.Barcode;
using BELNEREN.Core.Models.Comparison;
using BELNEREN.Core.Models.Enhancement;
using BELNEREN.Core.Models.Transform;
using Emgu.CV;
using Emgu.CV.Features2D;
using Emgu.CV.Flann;
using Emgu.CV.Structure;
using Emgu.CV.Util;
using Emgu.CV.XFeatures2D;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using ZBar;
using IImage = BELNEREN.Core.Interfaces.IImage;

namespace BELNEREN.Core.Models.Image
{
    /// <summary>
    /// An image wrapper
    /// </summary>
    public abstract partial class BaseImage : IImage
    {
        /// <summary>
        /// Gets the EmguCV image as grayscale(single channel) image
        /// </summary>
        protected Emgu.CV.Image<Emgu.CV.Structure.Gray, ushort> GImage
        {
            get
            {
                // Yields null when the wrapped image is not single-channel 16-bit, so callers
                // check Channels before using it.
                return Image as Emgu.CV.Image<Emgu.CV.Structure.Gray, ushort>;
            }
        }

        /// <summary>
        /// Gets the EmguCV image as color(multiple channels) image
        /// </summary>
        protected Emgu.CV.Image<Emgu.CV.Structure.Bgr, ushort> CImage
        {
            get
            {
                // Yields null when the wrapped image is not three-channel Bgr 16-bit;
                // single-channel images go through GImage.
                return Image as Emgu.CV.Image<Emgu.CV.Structure.Bgr, ushort>;
            }
        }

        protected CvArray<ushort> Array
        {
            get
            {
                // Untyped view shared by both layouts, used for byte copies, fills and cvCopy
                // whatever the channel count.
                return Image as CvArray<ushort>;
            }
        }

        /// <summary>
        /// Gets the EmguCV image from inherited class
        /// </summary>
        protected Emgu.CV.IImage Image { get; set; } = null;

        /// <summary>
        /// Gets the width of the image
        /// </summary>
        public int Width { get; protected set; }

        /// <summary>
        /// Gets the height of the image
        /// </summary>
        public int Height { get; protected set; }

        /// <summary>
        /// Gets if the image is null (Images has no valid data)
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                // Width and Height are kept apart from Image, so both are checked: Bytes and
                // CopyFrom can clear Image while keeping the size, or set the size before Image
                // exists.
                return Width == 0 || Height == 0 || Image == null || Image.Size.Width == 0 || Image.Size.Height == 0;
            }
        }

        /// <summary>
        /// Gets the system drawing image which can be used with pictures boxs
        /// </summary>
        public System.Drawing.Image SystemImage
        {
            get
            {
                // Returns null rather than throwing, so callers must handle a missing bitmap.
                if (IsEmpty)
                {
                    return null;
                }

                if (Channels == 1)
                {
                    return GImage.Bitmap;
                }
                else
                {
                    return CImage.Bitmap;
                }
            }
        }

        /// <summary>
        /// Gets the channels count of the image
        /// </summary>
        public int Channels { get; protected set; }

        /// <summary>
        /// Gets or sets the bytes of the image
        /// </summary>
        public byte[] Bytes
        {
            get
            {
                if (IsEmpty)
                {
                    return null;
                }
                else
                {
                    return Array.Bytes;
                }
            }
            set
            {
                // Null frees the buffer but keeps Width, Height and Channels, so a later non-null
                // value reallocates at the same size.
                if (value == null)
                {
                    Image?.Dispose();
                    Image = null;
                }
                else
                {
                    // The buffer is created lazily from the current Size and Channels; the
                    // assigned bytes must fill exactly that layout.
                    if (Image == null)
                    {
                        if (Channels == 1)
                        {
                            Image = new Emgu.CV.Image<Gray, ushort>(Size);
                        }
                        else
                        {
                            Image = new Emgu.CV.Image<Bgr, ushort>(Size);
                        }
                    }

                    Array.Bytes = value;
                }
            }
        }

        /// <summary>
        /// Gets the image size as a System.Drawing.Size struct
        /// </summary>
        public Size Size { get { return new Size(Width, Height); } }

        private Double pmv = 255;
        /// <summary>
        /// Gets the PixelMaxValue
        /// </summary>
        public double PixelMaxValue
        {
            get
            {
                // Zero or negative counts as unset and falls back to 255, so clamping never works
                // against a bound of zero.
                return pmv <= 0 ? 255 : pmv;
            }
            protected set
            {
                pmv = value;
            }
        }

        /// <summary>
        /// Calculating  transformation between current image(as source image) and the captured image(to get a transformation for each shape)
        /// </summary>
        /// <param name="capturedImage"></param>
        /// <param name="shapes"></param>
        /// <param name="threshold"></param>
        /// <returns></returns>
        public async Task<List<ShapeTransformation>> CalculateShapeTransformation(IImage capturedImage, List<IShape> shapes, Double threshold)
        {
            List<ShapeTransformation> lst = new List<ShapeTransformation>();
            // Any missing input gives an empty list, not an exception.
            if (IsEmpty || shapes == null || shapes.Count == 0 || capturedImage == null || capturedImage.IsEmpty)
            {
                return lst;
            }

            List<Task> tasks = new List<Task>();
            foreach (IShape s in shapes)
            {
                // Only link shapes get a transformation; the other shapes reuse the one of the
                // shape they link to.
                if (s.IsLinkShape)
                {
                    tasks.Add(CalculateShapeTransformation(capturedImage, s, threshold).ContinueWith(t =>
                    {
                        // Continuations run at the same time, so adds to the shared list are
                        // locked; list order follows completion order, not input order.
                        lock (lst)
                        {
                            lst.Add(t.Result);
                        }
                    }));
                }
            }

            await Task.WhenAll(tasks.ToArray());

            return lst;
        }

        /// <summary>
        /// Calculating  transformation between the current image (as source image) and the captured image to get a transformation for an IShape object
        /// </summary>
        /// <param name="capturedImage">The captured image to comparision</param>
        /// <param name="shape">IShape</param>
        /// <param name="threshold">The threshold to match</param>
        /// <returns></returns>
        public async Task<ShapeTransformation> CalculateShapeTransformation(IImage capturedImage, IShape shape, Double threshold)
        {
            // Made before the checks so every early return still hands back the shape with an
            // identity transformation.
            ShapeTransformation t = new ShapeTransformation(shape, new Transformation());

            if (IsEmpty || shape == null || shape.IsEmpty || !shape.IsLinkShape || capturedImage == null || capturedImage.IsEmpty)
            {
                return t;
            }

            // The shape rectangle is used unchanged in both images, so sizes must match; otherwise
            // the identity transformation is returned.
            if(Size != capturedImage.Size)
            {
                return t;
            }

            Rectangle boundAsRec = shape.Rectangle;

            if (boundAsRec.X < 0 || boundAsRec.Y < 0 || boundAsRec.IsEmpty || boundAsRec.Width == 0 || boundAsRec.Height == 0)
            {
                return t;
            }

            
            // The search area grows by MovementDistance on each side, clipped to the captured
            // image, so the template can be found when shifted by up to that distance.
            Rectangle searchBound = shape.IncreasedBound(shape.MovementDistance, 0, 0, capturedImage.Width, capturedImage.Height);

            using (IImage ctemp = CloneRectangle(boundAsRec))
            {
                using (IImage tctemp = ctemp.ApplyEnhancement(shape.ImageEnhancementThresholds 
                , true))
                {
                    using (IImage search = capturedImage.CloneRectangle(searchBound))
                    {
                        // Auto contrast brings the captured search area to the brightness of the
                        // same area in this image before the template is looked for.
                        if(shape.ImageEnhancementThresholds.AutoContrast)
                        {
                            using (IImage source = CloneRectangle(searchBound))
                            {
                                AutoContrastHelper.ApplyAutoContrast(source, search);
                            }
                        }

                        using (IImage tsearch = search.ApplyEnhancement(shape.ImageEnhancementThresholds, false))
                        {
                            // Passing the template's original location lets the subclass express
                            // the result as an offset from where the shape sits in this image.
                            t.Transformation = await tsearch.CalculateTemplateTransformation(tctemp, boundAsRec.Location, searchBound, threshold);
                        }
                    }
                }
            }

            return t;
        }

        /// <summary>
        /// Comparing the current image (as source image) with the captured image to get a list of IShape comparision results.
        /// </summary>
        /// <param name="capturedImage"></param>
        /// <param name="shapes"></param>
        /// <returns></returns>
        public async Task<List<ShapeBELNERENResult>> Compare(IImage capturedImage, List<IShape> shapes, List<ShapeTransformation> shapesTransformations, List<ShapeAutoContrast> shapesAutoContrast)
        {
            List<ShapeBELNERENResult> lst = new List<ShapeBELNERENResult>();
            if (IsEmpty || shapes == null || shapes.Count == 0 || capturedImage == null || capturedImage.IsEmpty)
            {
                return lst;
            }

            List<Task> tasks = new List<Task>();
            foreach (IShape shape in shapes)
            {
                // A shape finds its transformation by its own ID or by its linked shape's ID, and
                // its auto contrast by the shape named in its enhancement settings; a missing
                // match passes null. The shapes whose parent it is go along as its children.
                tasks.Add(Compare(capturedImage, shape, shapes.Where(x => x.ParentID == shape.ID).ToList(),
                    shapesTransformations?.FirstOrDefault(x => x.ShapeID == shape.ID || x.ShapeID == shape.LinkedShapeID),
                    shapesAutoContrast?.FirstOrDefault(x => x.ShapeID == shape.ImageEnhancementThresholds.AutoContrastShapeId))
                    .ContinueWith(t =>
                   {
                       lock (lst)
                       {
                           lst.Add(t.Result);
                       }
                   }));
            }

            await Task.WhenAll(tasks.ToArray());

            return lst;
        }

        /// <summary>
        /// Copy Bitmap , Height and Width into the image
        /// 1-If the image is not created yet, this method will reserve the memory needed to support the image.
        /// 2-if the image is already created, this image used previously created memory and just copy the  Bitmap, Height and Width
        /// </summary>
        /// <param name="image">Bitmap to copy from</param>
        public void CopyFrom(IImage image)
        {
            // A null, empty or different-channel source leaves this image cleared; channels are
            // never converted here.
            if (image == null || image.IsEmpty || Channels != image.Channels)
            {
                Image?.Dispose();
                Image = null;
                return;
            }

            PixelMaxValue = image.PixelMaxValue;

            // The buffer is reused when the size already matches, and reallocated only on empty or
            // a size change.
            if (IsEmpty ||  Size != image.Size)
            {
                Image?.Dispose();
                Image = null;

                Width = image.Width;
                Height = image.Height;

                if (Channels == 1)
                {
                    Image = new Emgu.CV.Image<Gray, ushort>(Size);
                }
                else
                {
                    Image = new Emgu.CV.Image<Bgr, ushort>(Size);
                }
            }

            // Only BaseImage sources are copied; any other IImage leaves a newly allocated buffer
            // unfilled.
            if (!(image is BaseImage bImage))
            {
                return;
            }

            CvInvoke.cvCopy(bImage.Array, Array, IntPtr.Zero);
        }

        /// <summary>
        /// Copy  Bytes , Height and Width into the image. 
        /// 1-If the image is not created yet, this method will reserve the memory needed to support the image.
        /// 2-if the image is already created, this image used previously created memory and just copy the bytes, Height and Width        
        /// </summary>
        /// <param name="width">Width to copy from</param>
        /// <param name="height">Height to copy from</param>
        /// <param name="bytes">Bytes stream to copy from</param>
        public void CopyFrom(int width, int height, double pixelMaxValue, byte[] bytes)           
        {
            if (bytes == null )
            {
                Width = width;
                Height = height;
                Image?.Dispose();
                Image = null;
                return;
            }

            // A change in PixelMaxValue also reallocates, even when the size is unchanged.
            if (IsEmpty || Width != width || Height != height || PixelMaxValue != pixelMaxValue)
            {
                Image?.Dispose();
                Image = null;

                PixelMaxValue = pixelMaxValue;

                Width = width;
                Height = height;

                if (Channels == 1)
                {
                    Image = new Emgu.CV.Image<Gray, ushort>(Size);
                }
                else
                {
                    Image = new Emgu.CV.Image<Bgr, ushort>(Size);
                }
            }

            // The byte count must fit Width × Height × Channels 16-bit samples.
            Array.Bytes = bytes;
        }

        /// <summary>
        /// Copy a grayscale bitmap image into the current image.
        /// </summary>
        /// <param name="image"></param>
        public void CopyFrom(Bitmap image)
        {
            if (image == null)
            {
                Image?.Dispose();
                Image = null;
                return;
            }

            // Bitmaps always count as 8-bit range, so PixelMaxValue is forced to 255.
            if (IsEmpty || Width != image.Width || Height != image.Height || PixelMaxValue != 255)
            {
                Image?.Dispose();
                Image = null;

                PixelMaxValue = 255;

                Width = image.Width;
                Height = image.Height;

                if (Channels == 1)
                {
                    Image = new Emgu.CV.Image<Gray, ushort>(Size);
                }
                else
                {
                    Image = new Emgu.CV.Image<Bgr, ushort>(Size);
                }
            }

            if (Channels == 1)
            {
                GImage.Bitmap = image;
            }
            else
            {
                CImage.Bitmap = image;
            }
        }

        /// <summary>
        /// Dispose the internel EmguCV image
        /// </summary>
        public void Dispose()
        {
            Image?.Dispose();
            Image = null;
        }

        /// <summary>
        /// Scan the image  barcodes and return a list of IShape barcode results.
        /// </summary>
        /// <param name="shapes">The barcode shapes to scan</param>
        /// <param name="shapesTransformations">OPT . shapes can be linked shape which means they will be based on other link IShape for based positions.</param>
        /// <returns></returns>
        public async Task<List<ShapeBARResult>> ScanBarcodes(List<IShape> shapes, List<ShapeTransformation> shapesTransformations, List<ShapeAutoContrast> shapesAutoContrast)
        {
            List<ShapeBARResult> lst = new List<ShapeBARResult>();
            if (IsEmpty || shapes == null || shapes.Count == 0)
            {
                return lst;
            }

            List<Task> tasks = new List<Task>();
            foreach (IShape shape in shapes)
            {
                tasks.Add(ScanBarcodes(shape,
                    shapesTransformations?.FirstOrDefault(x => x.ShapeID == shape.ID || x.ShapeID == shape.LinkedShapeID),
                   shapesAutoContrast?.FirstOrDefault(x => x.ShapeID == shape.ImageEnhancementThresholds.AutoContrastShapeId))
                     .ContinueWith(t =>
                     {
                         lock (lst)
                         {
                             lst.Add(t.Result);
                         }
                     }));
            }

            await Task.WhenAll(tasks.ToArray());

            return lst;
        }

        /// <summary>
        /// Scan the image for barcodes and return a barcode results of an IShape object.
        /// </summary>
        /// <param name="shape"></param>
        /// <param name="shapeTransformation">OPT . shapes can be linked shape which mean they will be based on other link IShape for based positions.</param>
        /// <returns></returns>
        public async Task<ShapeBARResult> ScanBarcodes(IShape shape, ShapeTransformation shapeTransformation, ShapeAutoContrast shapeAutoContrast)
        {
            BARResults result = new BARResults();
            ShapeBARResult scanResult = new ShapeBARResult(shape, result);
            if (IsEmpty || shape == null || shape.IsEmpty)
            {
                return scanResult;
            }

            // Linked shapes are moved by their transformation so the scan reads the region where
            // it was found in this image.
            Rectangle shapeBound = shape.Rectangle.ApplayTransformationToRectangle(shapeTransformation?.Transformation);

            try
            {
                using (IImage cImage = CloneRectangle(shapeBound))
                {
                    if (cImage == null)
                    {
                        return scanResult;
                    }

                    await Task.Run(() =>
                    {
                        using (IImage bImage = cImage.ApplyEnhancement(shape.ImageEnhancementThresholds, false))
                        {
                            List<Symbol> symbols = new List<Symbol>();
                            //add 90 degress to fix some issues with Scan
                            for (int i = 0; i <= 90 + 75; i += 15)
                            {
                                using (IImage iImage = bImage.Rotate(i, System.Drawing.Color.White, false))
                                {
                                    using (System.Drawing.Image image = iImage.SystemImage)
                                    {
                                        using (ImageScanner scanner = new ImageScanner())
                                        {
                                            List<Symbol> lsymbols = scanner.Scan(image);
                                            foreach (Symbol s in lsymbols)
                                            {
                                                // Results are merged across rotations by their data,
                                                // so the same code found at several angles counts
                                                // once, keeping the first symbol found.
                                                if (!symbols.Any(x => x.Data == s.Data))
                                                    symbols.Add(s);
                                            }
                                        }
                                    }
                                }
                            }

                            result.Results = symbols.Select(x => new BARResult()
                            {
                                Barcode = x.Data,
                                Count = x.Count,
                                Quality = x.Quality,
                                Type = x.Type.ToString()
                            }).ToList();
                        }
                    });
                }
            }
            catch (Exception exc)
            {
                DebugLogHelper.LogException(exc);
            }

            return scanResult;
        }

        /// <summary>
        /// Returns a new image with a given scaled value
        /// </summary>
        /// <param name="scale">The scale to resize the image with</param>
        /// <returns>A new image with a given scaled value</returns>
        public IImage Resize(double scale)
        {
            // Sizes are truncated toward zero: a 101-pixel width at scale 0.5 becomes 50.
            return Resize((int)(Width * scale), (int)(Height * scale));
        }

        /// <summary>
        /// Draw IShape and all its children with their comparision outputs.
        /// </summary>
        /// <param name="originImageSize"></param>
        /// <param name="shapes"></param>
        /// <param name="transformations"></param>
        /// <param name="results"></param>
        /// <param name="livePreview"></param>
        /// <param name="drawName"></param>
        /// <param name="drawScore"></param>
        /// <param name="selectedShapeId"></param>
        public void Draw(Size originImageSize, List<IShape> shapes, List<ShapeTransformation> transformations, List<ShapeBELNERENResult> results, bool livePreview, bool drawName, bool drawScore, string selectedShapeId, bool drawOnlyErrorShapes = false)
        {
            if (IsEmpty || shapes == null || shapes.Count == 0)
            {
                return;
            }

            // Shapes are drawn in parallel, so the per-shape Draw must tolerate concurrent writes
            // to the same image.
            Parallel.For(0, shapes.Count, i =>
            {
                IShape shape = shapes[i];

                ShapeTransformation t = null;
                if (shape.IsLinkShape)
                {
                    // SingleOrDefault throws when the list holds two transformations for the same
                    // ID, so IDs must be unique in transformations and results.
                    t = transformations?.SingleOrDefault(x => x.ShapeID == shape.ID);
                }
                else if (!shape.LinkedShapeID.IsEmpty())
                {
                    t = transformations?.SingleOrDefault(x => x.ShapeID == shape.LinkedShapeID);
                }

                ShapeBELNERENResult result = results?.SingleOrDefault(x => x.ShapeID == shape.ID);

                Draw(originImageSize, shape, t, result, livePreview, drawName, drawScore, !selectedShapeId.IsEmpty() && selectedShapeId == shape.ID, drawOnlyErrorShapes);
            });
        }

        /// <summary>
        /// Generates a result image with all other areas covered inside white colors from the IShape and its children.
        /// </summary>
        /// <param name="shape"></param>
        /// <param name="children"></param>
        /// <returns></returns>
        public async Task<List<CPoint>> ShowOnlyShapePoints(IShape shape, List<IShape> children)
        {
            var points = new List<CPoint>();
            if (IsEmpty || shape == null || shape.IsEmpty)
            {
                return points;
            }

            // Pixels outside the shape are set to 0, black, although the summary speaks of white.
            ushort v = 0;
            await Task.Run(() =>
            {
                CPoint p = new CPoint();
                Rectangle shapeBound = shape.Rectangle;
                unsafe
                {
                    if (DataPointer != IntPtr.Zero)
                    {
                        ushort* pixels = (ushort*)DataPointer;
                        // The loop walks this image's pixels; adding the shape's offset assumes
                        // this image is already cropped to the shape rectangle.
                        for (int i = 0; i < Width * Height; i++)
                        {
                            // Index to point: with Width 100, i = 250 is column 50, row 2, moved
                            // by the shape origin.
                            p.Set(i % Width + shapeBound.X, i / Width + shapeBound.Y);

                            if (shape.IncludePoint(p, children))
                            {
                                // p is reused each pass, so a clone is stored.
                                points.Add(p.Clone());
                            }
                            else
                            {
                                if (Channels == 1)
                                {
                                    pixels[i] = v;
                                }
                                else
                                {
                                    pixels[i * 3] = v;
                                    pixels[i * 3 + 1] = v;
                                    pixels[i * 3 + 2] = v;
                                }
                            }
                        }
                    }
                }
            });

            return points;
        }


        /// <summary>
        /// Generates a result image with all other areas covered inside white colors from the IShape and its children.
        /// </summary>
        /// <param name="capturedImage"></param>
        /// <param name="shape"></param>
        /// <param name="children"></param>
        /// <returns></returns>
        public async Task<List<CPoint>> ShowOnlyShapePoints(IImage capturedImage, IShape shape, List<IShape> children)
        {
            List<CPoint> points = new List<CPoint>();
            if (IsEmpty || shape == null || shape.IsEmpty || capturedImage == null || capturedImage.IsEmpty)
            {
                return points;
            }

            CPoint p = new CPoint();
            Rectangle shapeBound = shape.Rectangle;
            ushort v = 0;
            await Task.Run(() =>
            {
                unsafe
                {
                    if (DataPointer != IntPtr.Zero)
                    {
                        ushort* pixels = (ushort*)DataPointer;

                        if (capturedImage.DataPointer != IntPtr.Zero)
                        {
                            ushort* capturedPixels = (ushort*)capturedImage.DataPointer;
                            // Both buffers are indexed with this image's Width and Height, so the
                            // captured image must have the same size and channel count.
                            for (int i = 0; i < Width * Height; i++)
                            {

                                p.Set(i % Width + shapeBound.X, i / Width + shapeBound.Y);
                                if (shape.IncludePoint(p, children))
                                {
                                    points.Add(p.Clone());
                                }
                                else
                                {
                                    if (Channels == 1)
                                    {
                                        pixels[i] = v;
                                        capturedPixels[i] = v;
                                    }
                                    else
                                    {
                                        pixels[i * 3] = v;
                                        pixels[i * 3 + 1] = v;
                                        pixels[i * 3 + 2] = v;

                                        capturedPixels[i * 3] = v;
                                        capturedPixels[i * 3 + 1] = v;
                                        capturedPixels[i * 3 + 2] = v;
                                    }
                                }
                            }
                        }
                    }
                }
            });

            return points;
        }

        /// <summary>
        /// Calculate histogram for channels
        /// </summary>
        /// <param name="channelIndex">The channel number to calculate the histogram (/!\ Be carefull ! channels number start with 0)</param>
        /// <param name="denseHistogram">The returnable DenseHistogram output</param>
        public void CalculateHistogram(int channelIndex, DenseHistogram denseHistogram)
        {
            if (IsEmpty)
            {
                return;
            }

            if (channelIndex >= Channels)
            {
                return;
            }

            if (Channels == 1)
            {
                using (Image<Gray, ushort> channel = GImage[channelIndex])
                {
                    denseHistogram.Calculate(new[] { channel }, true, null);
                }
            }
            else
            {
                using (Image<Gray, ushort> channel = CImage[channelIndex])
                {
                    denseHistogram.Calculate(new[] { channel }, true, null);
                }
            }
        }

        /// <summary>
        /// Set the entire array with the value 0
        /// </summary>
        public void SetZero()
        {
            if (Image == null)
            {
                if (Channels == 1)
                {
                    Image = new Emgu.CV.Image<Gray, ushort>(Size);
                }
                else
                {
                    Image = new Emgu.CV.Image<Bgr, ushort>(Size);
                }
            }

            Array.SetZero();
        }

        public void SetValue(ushort value)
        {
            if (Image == null)
            {
                if (Channels == 1)
                {
                    Image = new Emgu.CV.Image<Gray, ushort>(Size);
                }
                else
                {
                    Image = new Emgu.CV.Image<Bgr, ushort>(Size);
                }
            }

            Array.SetValue(value);
        }

        /// <summary>
        /// Normalize the images
        /// </summary>
        /// <param name="normal"></param>
        public void Normalize(ushort normal = 10)
        {
            if (Image == null)
            {
                if (Channels == 1)
                {
                    Image = new Emgu.CV.Image<Gray, ushort>(Size);
                }
                else
                {
                    Image = new Emgu.CV.Image<Bgr, ushort>(Size);
                }
            }

            if (Channels == 1)
            {
                // Integer divide then multiply drops the low part of every value: with normal 10,
                // 57 becomes 50.
                using (Image<Gray, ushort> img = GImage / normal)
                {
                    Image.Dispose();
                    Image = img * normal;
                }
            }
            else
            {
                using (Image<Bgr, ushort> img = CImage / normal)
                {
                    Image.Dispose();
                    Image = img * normal;
                }
            }
        }

        /// <summary>
        /// Adjust the image using auto contrast with a stored non changed image.
        /// </summary>
        /// <param name="avgValue"></param>
        public void AutoContrast(AvgValue avgValue)
        {
            if (avgValue == null || avgValue.IsEmpty)
            {
                return;
            }

            if (Image == null)
            {
                if (Channels == 1)
                {
                    Image = new Emgu.CV.Image<Gray, ushort>(Size);
                }
                else
                {
                    Image = new Emgu.CV.Image<Bgr, ushort>(Size);
                }
            }

            if (Channels == 1)
            {
                double sbAvgIntensity = avgValue.I;
                unsafe
                {
                    if (DataPointer != IntPtr.Zero)
                    {
                        ushort* sbeforePtr = (ushort*)DataPointer;
                        for (int i = 0; i < Width * Height; i++)
                        {
                            // The factor comes from a stored average ratio; results above
                            // PixelMaxValue are clamped before the cast so they do not wrap.
                            double v = sbeforePtr[i] * sbAvgIntensity;

                            sbeforePtr[i] = (ushort)Math.Min(PixelMaxValue, v);
                        }
                    }
                }
            }
            else
            {
                double sbAvgB = avgValue.B;
                double sbAvgG = avgValue.G;
                double sbAvgR = avgValue.R;
                unsafe
                {
                    if (DataPointer != IntPtr.Zero)
                    {
                        ushort* sbeforePtr = (ushort*)DataPointer;

                        for (int i = 0; i < Width * Height; i++)
                        {
                            double tempB = sbeforePtr[i * 3] * sbAvgB;
                            double tempG = sbeforePtr[i * 3 + 1] * sbAvgG;
                            double tempR = sbeforePtr[i * 3 + 2] * sbAvgR;

                            sbeforePtr[i * 3] = (ushort)Math.Min(PixelMaxValue, tempB);
                            sbeforePtr[i * 3 + 1] = (ushort)Math.Min(PixelMaxValue, tempG);
                            sbeforePtr[i * 3 + 2] = (ushort)Math.Min(PixelMaxValue, tempR);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adjust the image using autocontrast with an external image.
        /// </summary>
        /// <param name="sourceImage"></param>
        public void AutoContrast(IImage sourceImage)
        {
            if (sourceImage == null || sourceImage.IsEmpty || sourceImage.Size != Size || sourceImage.Channels != Channels)
            {
                return;
            }

            if (Image == null)
            {
                if (Channels == 1)
                {
                    Image = new Emgu.CV.Image<Gray, ushort>(Size);
                }
                else
                {
                    Image = new Emgu.CV.Image<Bgr, ushort>(Size);
                }
            }

            if (Channels == 1)
            {
                Gray sbGAvg = GImage.GetAverage();
                double sbAvgIntensity = sbGAvg.Intensity;
                // The source must be a GImage when single-channel, and a CImage below, or the cast
                // gives null.
                Image<Gray, ushort> gImage = (sourceImage as GImage).GImage;
                Gray dbGAvg = gImage.GetAverage();
                double dbAvgIntensity = dbGAvg.Intensity;
                // Ratio of the source average to this image's average: a source at 120 and this
                // image at 60 doubles every pixel, clamped to PixelMaxValue.
                double avgIntensity = dbAvgIntensity / sbAvgIntensity;

                unsafe
                {
                    if (DataPointer != IntPtr.Zero)
                    {
                        ushort* sbeforePtr = (ushort*)DataPointer;

                        for (int i = 0; i < Width * Height; i++)
                        {
                            double v = sbeforePtr[i] * avgIntensity;

                            sbeforePtr[i] = (ushort)Math.Min(PixelMaxValue, v);
                        }
                    }
                }
            }
            else
            {
                Bgr sbAvg = CImage.GetAverage();
                Image<Bgr, ushort> sImage = (sourceImage as CImage).CImage;
                Bgr dbAvg = sImage.GetAverage();

                // Each channel is scaled on its own, which also moves the colour balance toward
                // the source.
                double avgB = dbAvg.Blue / sbAvg.Blue;
                double avgG = dbAvg.Green / sbAvg.Green;
                double avgR = dbAvg.Red / sbAvg.Red;

                unsafe
                {
                    if (DataPointer != IntPtr.Zero)
                    {
                        ushort* sbeforePtr = (ushort*)DataPointer;

                        for (int i = 0; i < Width * Height; i++)
                        {
                            double tempB = sbeforePtr[i * 3] * avgB;
                            double tempG = sbeforePtr[i * 3 + 1] * avgG;
                            double tempR = sbeforePtr[i * 3 + 2] * avgR;

                            sbeforePtr[i * 3] = (ushort)Math.Min(PixelMaxValue, tempB);
                            sbeforePtr[i * 3 + 1] = (ushort)Math.Min(PixelMaxValue, tempG);
                            sbeforePtr[i * 3 + 2] = (ushort)Math.Min(PixelMaxValue, tempR);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resize current image into 32X32 ( It can be used for the small revoler to achive a better processing on the ani features computing )
        /// </summary>
        /// <returns></returns>
        public IImage ResizeTo32X32()
        {
            return Resize(32, 32);
        }

        /// <summary>
        /// Calculate all ShapeAutoContrast results for an IShape collections
        /// </summary>
        /// <param name="capturedImage"></param>
        /// <param name="autoContrastShapes"></param>
        /// <param name="transformations"></param>
        /// <returns></returns>
        public async Task<List<ShapeAutoContrast>> CalculateShapeAutoContrast(IImage capturedImage, List<IShape> autoContrastShapes, List<ShapeTransformation> transformations)
        {
            List<ShapeAutoContrast> lst = new List<ShapeAutoContrast>();
            if (IsEmpty || capturedImage == null || capturedImage.IsEmpty || autoContrastShapes == null || autoContrastShapes.Count == 0)
            {
                return lst;
            }

            List<Task> tasks = new List<Task>();
            foreach (IShape autoContrastShape in autoContrastShapes)
            {
                // Each auto contrast shape takes the transformation of the shape it links to, so
                // it is measured where that shape moved.
                tasks.Add(CalculateShapeAutoContrast(capturedImage, autoContrastShape, transformations?.FirstOrDefault(x => x.ShapeID == autoContrastShape.LinkedShapeID))
                     .ContinueWith(t =>
                     {
                         lock (lst)
                         {
                             lst.Add(t.Result);
                         }
                     }));
            }

            await Task.WhenAll(tasks.ToArray());

            return lst;
        }

        /// <summary>
        /// Calculate all ShapeAutoContrast results for an IShape object
        /// </summary>
        /// <param name="capturedImage"></param>
        /// <param name="autoContrastShape"></param>
        /// <param name="transformation"></param>
        /// <returns></returns>
        public async Task<ShapeAutoContrast> CalculateShapeAutoContrast(IImage capturedImage, IShape autoContrastShape, ShapeTransformation transformation)
        {
            AvgValue avgSource = new AvgValue();
            AvgValue avgCaptured = new AvgValue();
            ShapeAutoContrast res = new ShapeAutoContrast(autoContrastShape, avgSource, avgCaptured);

            if (IsEmpty || capturedImage == null || capturedImage.IsEmpty || autoContrastShape == null || autoContrastShape.IsEmpty)
            {
                return res;
            }

            Rectangle shapeBound = autoContrastShape.Rectangle;

            try
            {
                using (IImage sImage = CloneRectangle(shapeBound))
                {
                    // This image uses the plain rectangle; only the captured side is moved by the
                    // transformation.
                    Rectangle cshapeBound = shapeBound.ApplayTransformationToRectangle(transformation?.Transformation);

                    using (IImage cImage = capturedImage.CloneRectangle(cshapeBound))
                    {
                        if (sImage == null || cImage == null)
                        {
                            return res;
                        }

                        await Task.Run(() =>
                        {
                            avgSource.Set(sImage.GetAverage());
                            avgCaptured.Set(cImage.GetAverage());
                        });
                    }
                }
            }
            catch (Exception exc)
            {
                DebugLogHelper.LogException(exc);
            }

            return res;
        }

        /// <summary>
        /// Compare the dedected features between two images using the included threshold value.
        /// </summary>
        /// <param name="img"></param>
        /// <returns></returns>
        public async Task<double> CompareDedectedFeatures(IImage img, float sensitivity)
        {
            double matchRatio = 0;

            if (img != null && !img.IsEmpty && !IsEmpty)
            {
                await Task.Run(() =>
                {
                    using (ImageKeyPointsDescriptions spt = ComputeDescriptors())
                    {
                        using (ImageKeyPointsDescriptions tpt = img.ComputeDescriptors())
                        {
                            // One key point or fewer in the other image counts as no match.
                            if (tpt == null || tpt.MKeyPointsCount <= 1)
                            {
                                matchRatio = 0;
                                return;
                            }

                            // Too few key points here to judge (100 or fewer) counts as a full
                            // match, so plain regions do not fail.
                            if (spt == null || spt.MKeyPointsCount <= 100)
                            {
                                matchRatio = 100;
                                return;
                            }

                            using (Emgu.CV.Mat tMat = tpt.DescriptionsAsInputArray)
                            {
                                using (LinearIndexParams linearIndexParams = new LinearIndexParams())
                                using (SearchParams searchParams = new SearchParams(32, 0, true))
                                using (FlannBasedMatcher fb = new FlannBasedMatcher(linearIndexParams, searchParams))
                                using (Mat sMat = spt.DescriptionsAsInputArray)
                                {
                                    fb.Add(tMat);
                                    using (VectorOfVectorOfDMatch matches = new VectorOfVectorOfDMatch())
                                    {
                                        int totalCount = spt.MKeyPointsCount;
                                        int goodCount = 0;
                                        fb.KnnMatch(sMat, matches, 2, null);
                                        for (int i = 0; i < matches.Size; i++)
                                        {
                                            VectorOfDMatch match = matches[i];
                                            // Ratio test: a match counts only when its best
                                            // distance beats the second best by the sensitivity
                                            // factor, e.g. 0.7.
                                            if (match[0].Distance < sensitivity * match[1].Distance)
                                                goodCount++;
                                        }

                                        // Percentage of this image's key points with a good match,
                                        // capped at 100.
                                        matchRatio = Math.Min(100f, (goodCount * 100f) / totalCount);
                                    }
                                }
                            }
                        }
                    }
                });
            }

            return matchRatio;
        }

        /// <summary>
        /// Write an image to a video using VideoWriter.
        /// </summary>
        /// <param name="writer"></param>
        public void WriteToVideo(VideoWriter writer)
        {
            // Samples are scaled to 8 bits from the frame's own range when it leaves 0..255.
            if (Channels == 1)
            {
                using (Image<Gray, byte> gray = GImage.Convert<Gray, byte>())
                {
                    writer.Write(gray.Mat);
                }
            }
            else
            {
                using (Image<Bgr, byte> color = CImage.Convert<Bgr, byte>())
                {
                    writer.Write(color.Mat);
                }
            }
        }

        /// <summary>
        /// Compute all features or key points from the image.
        /// </summary>
        /// <returns></returns> 
        public ImageKeyPointsDescriptions ComputeDescriptors()
        {
            if (!IsEmpty)
            {
                // Hessian threshold 500, four octaves with two layers each, extended 128-value
                // descriptors.
                using (SURF surf = new SURF(500, 4, 2, true))
                {
                    using (Image<Gray, byte> img = Channels == 1 ? GImage?.Convert<Gray, byte>() : CImage.Convert<Gray, byte>())
                    {
                        using (VectorOfKeyPoint kpts = new VectorOfKeyPoint())
                        {
                            // The descriptor Mat is not disposed here; the returned object owns
                            // it.
                            Mat desc = new Mat();
                            surf.DetectAndCompute(img, null, kpts, desc, false);
                            return new ImageKeyPointsDescriptions()
                            {
                                MKeyPointsCount = kpts.Size,
                                Descriptors = desc
                            };
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Computes the percantage of the image brightness in the range 0..100
        /// </summary>
        /// <returns></returns> 
        public double ImageBrightness()
        {
            if (Channels == 1)
            {
                // Average V channel after converting to 8-bit HSV, so the value lies in 0..255,
                // not 0..100.
                using (Image<Hsv, byte> color = GImage.Convert<Hsv, byte>())
                {
                    Hsv avr = color.GetAverage();
                    return avr.Value;
                }
            }
            else
            {
                using (Image<Hsv, byte> color = CImage.Convert<Hsv, byte>())
                {
                    return color.GetAverage().Value;
                }
            }
        }

        public abstract Task<Transformation> CalculateTemplateTransformation(IImage template, Point templateLocation, Rectangle searchBound, double threshold);

        /// <summary>
        /// Clone the current image.
        /// </summary>
        /// <returns></returns>
        public abstract IImage Clone();

        /// <summary>
        /// Clone current image in a specific IShape bounds
        /// </summary>
        /// <param name="bound"></param>        
        /// <returns></returns>
        public abstract IImage CloneRectangle(Rectangle bound);

        /// <summary>
        /// Comparing the current image (as source image) with the captured image to get a comparision result of an IShape object.
        /// </summary>
        /// <param name="capturedImage"></param>
        /// <param name="shape"></param>
        /// <param name="shapeChilds"></param>
        /// <param name="shapeTransformation"></param>
        /// <param name="shapeAutoContrast"></param>
        /// <returns></returns>
        public abstract Task<ShapeBELNERENResult> Compare(IImage capturedImage, IShape shape, List<IShape> shapeChilds, ShapeTransformation shapeTransformation, ShapeAutoContrast shapeAutoContrast);

        /// <summary>
        /// Adjust the image based on provided image enhancement modifiers.
        /// </summary>
        /// <param name="imageEnhancement"></param>
        /// <param name="isSourceImage"></param>
        /// <returns></returns>
        public abstract IImage ApplyEnhancement(ImageEnhancementThresholds imageEnhancement, bool isSourceImage);

        /// <summary>
        /// Rotate image with a specific degree.
        /// </summary>
        /// <param name="degree">Any degree can be passed to rotate the image with. Note that there are core helped values if we can pass from RotationValue enum class</param>
        /// <param name="areaColor">Color for the empty area results from rotate with degree.</param>
        /// <param name="crop">Set it to true to crop the image which will have the equal with and height</param>
        /// <returns></returns>
        public abstract IImage Rotate(double degree, Color areaColor, bool crop);
        public abstract IImage Rotate(RotationValue rotationValue, Color areaColor, bool crop);

        /// <summary>
        /// Convert current images to be a 3 channels image.
        /// </summary>
        /// <returns>Returns this image as a color image</returns>
        public abstract IImage ToColor();

        /// <summary>
        /// Convert current images to be a single channel image.
        /// </summary>
        /// <returns>Returns this image as a grayscale image</returns>
        public abstract IImage ToGray();

        /// <summary>
        /// Get a resized image with selected width and height.
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns>The image resized</returns>
        public abstract IImage Resize(int width, int height);

        /// <summary>
        /// Draw a the image a single shape with its comparision results.
        /// </summary>
        /// <param name="originImageSize">The size of the original image if the image is a different one.</param>
        /// <param name="shape">The IShape to use</param>
        /// <param name="transformation">OPT: original and captured images can have transformation if they need to be re aligned for accurately error free comparison.</param>
        /// <param name="result"></param>
        /// <param name="livePreview"></param>
        /// <param name="drawName"></param>
        /// <param name="drawScore"></param>
        /// <param name="isSelectedShape"></param>
        public abstract void Draw(Size originImageSize, IShape shape, ShapeTransformation transformation, ShapeBELNERENResult result, bool livePreview, bool drawName, bool drawScore, bool isSelectedShape, bool drawOnlyErrorShapes = false);

        /// <summary>
        /// Drawing a colored rectangle on the image.
        /// </summary>
        /// <param name="rec"></param>
        /// <param name="color">Any color to use to draw the rectangle.</param>
        public abstract void Draw(Rectangle rec, Color color);

        /// <summary>
        /// Convert the image to use a filed canny algorithm
        /// /// 
        /// </summary>
        /// <param name="threshold">
        /// Values around average image values can be used to achive a good results        
        /// </param>
        /// <remarks>
        /// More details about filter can be found here https://en.wikipedia.org/wiki/Canny_edge_detector
        /// </remarks>
        /// <returns></returns>
        public abstract IImage ToCannyEdge(double threshold);

        /// <summary>
        /// Convert the image to use a filed Soble algorithm
        /// /// 
        /// </summary>
        /// <param name="threshold">
        /// Values around 0.02-0.05 of image average values can be used to achive a good results 
        /// </param>
        /// <remarks>
        /// More details about filter can be found here https://en.wikipedia.org/wiki/Sobel_operator
        /// </remarks>
        /// <returns></returns>
        public abstract IImage ToSobleEdge(double threshold);

        /// <summary>
        /// Get the half image average for the two colors 255,0
        /// </summary>
        /// <returns></returns>
        public abstract AvgValue GetAverage();

        public abstract Task<double> CompareFeatures(IImage img);
    }
}
