/*
 * Holds one camera scene: a main reference image, optional alternative reference images, a
 * rotation line, and two shape sets, one for comparison and one for auto-contrast. It runs
 * comparison or barcode scans of a captured image against them. The main image is stored
 * serialized in ImageData and decoded on demand into a cached IImage guarded by lockObject; every
 * method that swaps or replaces image data drops that cache so the next read decodes again.
 * Compare and ScanBarcodes work on cloned shape snapshots and compute per-shape transformations,
 * then auto-contrast, then final results, each step feeding the next. They then publish the
 * outcomes into lists that each have their own lock, and readers of those lists get element
 * clones.
 */
using BELNEREN.Core.Helpers;
using BELNEREN.Core.Interfaces;
using BELNEREN.Core.Models.Image;
using BELNEREN.Core.Models.Shape;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using Rectangle = BELNEREN.Core.Models.Shape.Rectangle;

namespace BELNEREN.Core.Models.Camera
{
    /// <summary>
    /// Members marked JsonIgnore are built from the serialized lists and ImageData, so only the
    /// typed shape lists, image data, rotation line, name, number and ID go through
    /// Newtonsoft.Json.
    /// </summary>
    public class CameraScene
    {
        #region Fields
        /// <summary>
        /// Guards the img cache for the lazy decode in the Image getter and for every place that
        /// disposes or replaces it (Image setter, Set, SetActiveImage, Dispose, ImageSize).
        /// </summary>
        private object lockObject = new object();
        /// <summary>
        /// Empty means no ID has been assigned yet; the ID getter creates one on first read.
        /// </summary>
        private string id = "";
        /// <summary>
        /// Decoded form of ImageData, built lazily by the Image getter; null means it must be
        /// rebuilt from ImageData on the next read.
        /// </summary>
        private IImage img = null;
        /// <summary>
        /// Merged view of Circles, Rectangles and Polygons, refreshed on each Shapes read;
        /// RemoveShape walks this cache to clear links.
        /// </summary>
        private List<IShape> shapes = null;
        /// <summary>
        /// Merged view of the three auto-contrast lists, refreshed on each AutoContrastShapes read.
        /// </summary>
        private List<IShape> autoContshapes = null;
        /// <summary>
        /// Guards the write of LastRotationValue at the end of Compare.
        /// </summary>
        private readonly object locRV = new object();
        #endregion

        /// <summary>
        /// Used by Clone; leaves ImageData and img null, so Image returns null until image data is
        /// assigned.
        /// </summary>
        public CameraScene() { }

        #region Constructor
        /// <summary>
        /// Ensures a scene built this way always has an image: a null or empty default is replaced
        /// by a blank one.
        /// </summary>
        public CameraScene(string name, int number, IImage defaultImage = null)
        {
            Name = name;
            Number = number;

            if (defaultImage == null || defaultImage.IsEmpty)
            {
                // A 100 by 100 image with pixel maximum 255, zeroed through SetZero, then stored
                // through the Image setter so ImageData is filled from it as well.
                CImage blankImage = new CImage(100, 100, 255);
                blankImage.SetZero();
                Image = blankImage;
            }
            else
                Image = defaultImage;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Scene id
        /// </summary>
        public string ID
        {
            get
            {
                // The GUID is fixed on the first read and kept afterwards; assigning null or an
                // empty string makes the next read create a new one. Clone copies it, so a clone
                // shares the same ID.
                if (string.IsNullOrEmpty(id))
                    id = Guid.NewGuid().ToString();

                return id;
            }
            set => id = value;
        }

        #region Image
        /// <summary>
        /// Entry i here is reported under key i in AllImagesData and is the index used by
        /// GetAlternativeImage, SetActiveImage and the other alternative-image methods.
        /// </summary>
        public List<Image.ImageData> AlternativeImagesData { get; set; } = new List<Image.ImageData>();

        [JsonIgnore]
        public List<KeyValuePair<int, Image.ImageData>> AllImagesData
        {
            get
            {
                // Key -1 marks the main ImageData and keys 0..n-1 the alternatives. For example, a
                // main image plus two alternatives gives keys -1, 0, 1. Compare treats a returned
                // -1 as the main image and anything else as an alternative index.
                List<KeyValuePair<int, Image.ImageData>> l = new List<KeyValuePair<int, Image.ImageData>>();
                if (ImageData != null)
                    l.Add(new KeyValuePair<int, Image.ImageData>(-1, ImageData));

                if (AlternativeImagesData != null)
                {
                    for (int i = 0; i < AlternativeImagesData.Count; i++)
                    {
                        l.Add(new KeyValuePair<int, Image.ImageData>(i, AlternativeImagesData[i]));
                    }
                }

                return l;
            }
        }

        /// <summary>
        /// Null-safe count; the index checks in the alternative-image methods use it, so a null
        /// list behaves like an empty one.
        /// </summary>
        [JsonIgnore]
        public int CountAlternativeImagesData => AlternativeImagesData?.Count ?? 0;

        /// <summary>
        /// Image
        /// </summary>
        public Image.ImageData ImageData { get; set; }

        /// <summary>
        /// Scene name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Scene number
        /// </summary>
        public int Number { get; set; }


        /// <summary>
        /// Rotation Line information..
        /// Every scene can have a rotation information for detecting how far image is rotated
        /// </summary>
        public RotationLine RotationLine { get; set; }

        /// <summary>
        /// Shapes on the this scene.
        /// This shapes defining points which compare is happen
        /// </summary>
        public List<Circle> Circles { get; set; }

        /// <summary>
        /// Shapes on the this scene.
        /// This shapes defining points which compare is happen
        /// </summary>
        public List<Rectangle> Rectangles { get; set; }

        /// <summary>
        /// Shapes on the this scene.
        /// This shapes defining points which compare is happen
        /// </summary>
        public List<Polygon> Polygons { get; set; }


        /// <summary>
        /// Shapes on the this scene.
        /// This shapes defining points to optimize a Camera image's contrast according to only one Reference Image
        /// Most of A.Contrast Shapes is generally located where there is no text on the image.
        /// </summary>
        public List<Circle> AutoContrastCircles { get; set; }

        /// <summary>
        /// Shapes on the this scene.
        /// This shapes defining points to optimize a Camera image's contrast according to only one Reference Image
        /// Most of A.Contrast Shapes is generally located where there is no text on the image.
        /// </summary>
        public List<Rectangle> AutoContrastRectangles { get; set; }

        /// <summary>
        /// Shapes on the this scene.
        /// This shapes defining points to optimize a Camera image's contrast according to only one Reference Image
        /// Most of A.Contrast Shapes is generally located where there is no text on the image.
        /// </summary>
        public List<Polygon> AutoContrastPolygons { get; set; }


        /// <summary>
        /// Reads only the already decoded cache and does not trigger decoding, so it returns an
        /// empty 0 by 0 Size until Image has been read or set, even when ImageData exists.
        /// </summary>
        [JsonIgnore]
        public Size ImageSize
        {
            get
            {
                lock (lockObject)
                {
                    if (img == null)
                        return new Size();

                    return img.Size;
                }
            }
        }

        /// <summary>
        /// Image which is defined in scene
        /// </summary>
        [JsonIgnore]
        public IImage Image
        {
            get
            {
                try
                {
                    lock (lockObject)
                    {
                        // Decodes only on the first read after the cache was dropped. If GetData
                        // returns null, the new CImage keeps whatever content its constructor gave
                        // it.
                        if (img == null && ImageData != null)
                        {
                            img = new CImage(ImageData.Width, ImageData.Height, ImageData.PixelMaxValue);

                            byte[] data = ImageData.GetData();
                            if (data != null)
                            {
                                img.Bytes = data;
                            }
                        }

                        // The cached instance stays inside the class; callers get what Clone
                        // returns, and Compare and ScanBarcodes dispose what they receive in a
                        // using block.
                        return img?.Clone();
                    }
                }
                catch
                {
                    // ignored
                }
                // Any exception while decoding or cloning is swallowed and the getter returns
                // null.
                return null;
            }
            // Disposes the old cache, keeps a clone of the value, and writes it back into
            // ImageData (creating one if needed). Assigning null only drops the cache, so
            // ImageData stays and the next read decodes the previous data again.
            set
            {
                lock (lockObject)
                {
                    img?.Dispose();
                    img = value?.Clone();
                    if (img != null)
                    {
                        if (ImageData == null)
                            ImageData = new Image.ImageData();
                        ImageData.FillFromImage(img, true);
                    }
                }
            }
        }
        #endregion

        #region Shapes
        /// <summary>
        /// Defined shapes in the scene
        /// </summary>
        [JsonIgnore]
        public List<IShape> Shapes
        {
            get
            {
                // Rebuilt from the three typed lists on every read by ShapeHelper.MergeShapes,
                // which gets the cache field by ref; edits to Circles, Rectangles or Polygons
                // appear here on the next read.
                ShapeHelper.MergeShapes(ref shapes, Circles, Rectangles, Polygons);
                return shapes;
            }
        }

        /// <summary>
        /// Defined shapes in the scene
        /// </summary>
        [JsonIgnore]
        public List<IShape> AutoContrastShapes
        {
            get
            {
                // Same merge as Shapes, but over the three auto-contrast lists and into
                // autoContshapes.
                ShapeHelper.MergeShapes(ref autoContshapes, AutoContrastCircles, AutoContrastRectangles, AutoContrastPolygons);
                return autoContshapes;
            }
        }

        /// <summary>
        /// Defined shapes in the scene
        /// </summary>
        [JsonIgnore]
        public List<IShape> ClonedShapes => Shapes.Select(s => s.Clone()).ToList();

        /// <summary>
        /// Defined shapes in the scene
        /// </summary>
        [JsonIgnore]
        public List<IShape> AutoContrastClonedShapes => AutoContrastShapes.Select(s => s.Clone()).ToList();


        /// <summary>
        /// Renmove the specified shape from scene
        /// </summary>
        /// <param name="s"></param>
        public void RemoveShape(IShape s)
        {
            // Clears LinkedShapeID on every cached shape that points to the removed one. This uses
            // the merged cache as last filled by Shapes, so if Shapes was never read, shapes is
            // null and no links are cleared.
            if (s.IsLinkShape)
                shapes?.ForEach(x => { if (x.LinkedShapeID == s.ID) { x.LinkedShapeID = null; } });


            // The type tests are independent, and each one removes the shape from the typed list
            // matching its type; the merged cache changes only on the next Shapes read.
            if (s is Circle)
                Circles?.Remove((Circle)s);

            if (s is Rectangle)
                Rectangles?.Remove((Rectangle)s);

            if (s is Polygon)
                Polygons?.Remove((Polygon)s);
        }

        /// <summary>
        /// Renmove the specified shape from scene
        /// </summary>
        /// <param name="s"></param>
        public void RemoveAutoContrastShape(IShape s)
        {
            // Same link clearing as RemoveShape, but over the auto-contrast merged cache, which
            // stays null until AutoContrastShapes has been read.
            if (s.IsLinkShape)
                autoContshapes?.ForEach(x => { if (x.LinkedShapeID == s.ID) { x.LinkedShapeID = null; } });


            if (s is Circle)
                AutoContrastCircles?.Remove((Circle)s);

            if (s is Rectangle)
                AutoContrastRectangles?.Remove((Rectangle)s);

            if (s is Polygon)
                AutoContrastPolygons?.Remove((Polygon)s);
        }


        /// <summary>
        /// Add shape to scene
        /// </summary>
        /// <param name="s"></param>
        public void AddShape(IShape s)
        {
            // Creates each typed list on first use; a shape that is not a Circle, Rectangle or
            // Polygon is silently ignored. The merged Shapes view picks the addition up on its
            // next read.
            if (s is Circle)
            {
                if (Circles == null)
                    Circles = new List<Circle>();
                Circles.Add((Circle)s);
            }

            if (s is Rectangle)
            {
                if (Rectangles == null)
                    Rectangles = new List<Rectangle>();
                Rectangles.Add((Rectangle)s);
            }

            if (s is Polygon)
            {
                if (Polygons == null)
                    Polygons = new List<Polygon>();
                Polygons.Add((Polygon)s);
            }
        }


        /// <summary>
        /// Add shape to scene
        /// </summary>
        /// <param name="s"></param>
        public void AddAutoContrastShape(IShape s)
        {
            // Same lazy list creation as AddShape, but into the auto-contrast lists.
            if (s is Circle)
            {
                if (AutoContrastCircles == null)
                    AutoContrastCircles = new List<Circle>();
                AutoContrastCircles.Add((Circle)s);
            }

            if (s is Rectangle)
            {
                if (AutoContrastRectangles == null)
                    AutoContrastRectangles = new List<Rectangle>();
                AutoContrastRectangles.Add((Rectangle)s);
            }

            if (s is Polygon)
            {
                if (AutoContrastPolygons == null)
                    AutoContrastPolygons = new List<Polygon>();
                AutoContrastPolygons.Add((Polygon)s);
            }
        }
        #endregion

        #region LastShapeResultsLock

        /// <summary>
        /// Set true at the start of Compare and ScanBarcodes and back to false just before their
        /// callback runs; this and the callback are the only signs of completion, since those
        /// methods are async void.
        /// </summary>
        public bool IsTaskRuning { get; private set; } = false;

        /// <summary>
        /// Guards lastShapesAutoContrasts, which Compare and ScanBarcodes replace wholesale instead
        /// of modifying.
        /// </summary>
        private readonly object locA = new object();
        List<Models.AutoContrast.ShapeAutoContrast> lastShapesAutoContrasts = new List<Models.AutoContrast.ShapeAutoContrast>();
        /// <summary>
        /// Copies element clones out under the lock, so a caller never holds the stored list and a
        /// concurrent run can swap it safely.
        /// </summary>
        public List<Models.AutoContrast.ShapeAutoContrast> LastShapesAutoContrasts()
        {
            List<Models.AutoContrast.ShapeAutoContrast> l = new List<Models.AutoContrast.ShapeAutoContrast>();
            lock (locA)
                l.AddRange(lastShapesAutoContrasts.Select(x => x.Clone()));

            return l;
        }

        /// <summary>
        /// Guards lastShapesTransformations, replaced by both Compare and ScanBarcodes.
        /// </summary>
        private readonly object locT = new object();
        List<Models.Transform.ShapeTransformation> lastShapesTransformations = new List<Models.Transform.ShapeTransformation>();
        /// <summary>
        /// Returns element clones taken under locT, in the same way as LastShapesAutoContrasts.
        /// </summary>
        public List<Models.Transform.ShapeTransformation> LastShapesTransformations()
        {
            List<Models.Transform.ShapeTransformation> l = new List<Models.Transform.ShapeTransformation>();
            lock (locT)
                l.AddRange(lastShapesTransformations.Select(x => x.Clone()));

            return l;
        }

        /// <summary>
        /// Guards lastShapesComparisonResults, which only Compare replaces.
        /// </summary>
        private readonly object locR = new object();
        List<Models.Comparison.ShapeBELNERENResult> lastShapesComparisonResults = new List<Models.Comparison.ShapeBELNERENResult>();
        /// <summary>
        /// Returns element clones of the last comparison results; the list stays empty until a
        /// Compare run finishes.
        /// </summary>
        public List<Models.Comparison.ShapeBELNERENResult> LastShapesComparisonResults()
        {
            List<Models.Comparison.ShapeBELNERENResult> l = new List<Models.Comparison.ShapeBELNERENResult>();
            lock (locR)
            {
                l.AddRange(lastShapesComparisonResults.Select(x => x.Clone()));
            }

            return l;
        }

        /// <summary>
        /// Guards lastShapesScanBarcodeResults, which only ScanBarcodes replaces.
        /// </summary>
        private readonly object locB = new object();
        List<Models.Barcode.ShapeBARResult> lastShapesScanBarcodeResults = new List<Models.Barcode.ShapeBARResult>();
        /// <summary>
        /// Returns element clones of the last barcode results; the list stays empty until a
        /// ScanBarcodes run finishes.
        /// </summary>
        public List<Models.Barcode.ShapeBARResult> LastShapesScanBarcodeResults()
        {
            List<Models.Barcode.ShapeBARResult> l = new List<Models.Barcode.ShapeBARResult>();
            lock (locB)
            {
                l.AddRange(lastShapesScanBarcodeResults.Select(x => x.Clone()));
            }

            return l;
        }


        /// <summary>
        /// Only Compare assigns this, storing a clone under locRV; ScanBarcodes leaves it
        /// unchanged.
        /// </summary>
        public RotationValue LastRotationValue { get; private set; } = new RotationValue();

        #endregion

        #endregion

        #region Methods

        #region Public Methods
        /// <summary>
        /// Compare the given capturedImage to Default Image under Scene and with Shape information
        /// </summary>
        /// <param name="capturedImage"></param>
        /// <param name="enableReferanceSelection"></param>
        public async void Compare(IImage capturedImage, bool enableReferanceSelection, Action<CameraScene, IImage> callBack, Action<string, int> selectedReferanceImageCallBack = null)
        {
            // Because the method is async void, callers cannot await it; completion is reported
            // only through callBack and IsTaskRuning.
            IsTaskRuning = true;
            // Works on cloned shape snapshots, so shape edits made while the awaits are pending do
            // not affect this run.
            List<IShape> shapes = ClonedShapes;
            List<IShape> autoContrastShapes = AutoContrastClonedShapes;
            List<Models.AutoContrast.ShapeAutoContrast> shapesAutoContrasts = new List<Models.AutoContrast.ShapeAutoContrast>();
            List<Models.Transform.ShapeTransformation> shapesTransformations = new List<Models.Transform.ShapeTransformation>();
            List<Models.Comparison.ShapeBELNERENResult> shapesComparisonResults = new List<Models.Comparison.ShapeBELNERENResult>();
            RotationValue rotationValue = new RotationValue();

            IImage cimage = capturedImage;
            // -1 stands for the main image; any other value is an alternative index.
            int mostMatchingIndex = -1;

            if (enableReferanceSelection)
                mostMatchingIndex = await ReferanceSelectionHelper.FindMostMatchingReferanceImage(cimage, AllImagesData);

            // Reports the scene as its ToString text, plus a 1-based alternative number or -1 for
            // the main image. For example, index 0 is reported as 1.
            selectedReferanceImageCallBack?.Invoke(ToString(), mostMatchingIndex == -1 ? -1 : mostMatchingIndex + 1);

            // The source comes from the Image getter or from GetAlternativeImage, both of which
            // can return null, and it is disposed when the block ends.
            using (IImage sourceImage = mostMatchingIndex == -1 ? Image : GetAlternativeImage(mostMatchingIndex))
            {
                if (RotationLine != null && RotationLine.IsActive)
                {
                    rotationValue = await RotationLine.CheckForRotation(shapes, sourceImage, cimage, 0.8f);
                }

                // When a nonzero angle was found, the capture is rotated with a white fill, the
                // original capture is disposed, and cimage refers to the rotated image from here
                // on.
                if (rotationValue.Angle != 0)
                {
                    cimage = capturedImage?.Rotate(rotationValue, Color.White, true);
                    capturedImage?.Dispose();
                }

                // Each step uses the previous one: transformations from the shapes with 0.7f,
                // auto-contrast using those transformations, then the comparison using both. With
                // a null source, each step falls back to the empty list already held.
                shapesTransformations = await (sourceImage?.CalculateShapeTransformation(cimage, shapes, 0.7f) ?? Task.FromResult(shapesTransformations));
                shapesAutoContrasts = await (sourceImage?.CalculateShapeAutoContrast(cimage, autoContrastShapes, shapesTransformations) ?? Task.FromResult(shapesAutoContrasts));
                shapesComparisonResults = await (sourceImage?.Compare(cimage, shapes, shapesTransformations, shapesAutoContrasts) ?? Task.FromResult(shapesComparisonResults));
            }

            // Results are published after the source image is disposed, each under its own lock,
            // by swapping the reference; lists handed out earlier keep the old values.
            lock (locA)
            {
                lastShapesAutoContrasts = shapesAutoContrasts;
            }

            lock (locT)
            {
                lastShapesTransformations = shapesTransformations;
            }

            lock (locR)
            {
                lastShapesComparisonResults = shapesComparisonResults;
            }

            lock (locRV)
            {
                LastRotationValue = rotationValue.Clone();
            }

            // Without a callback, the possibly rotated capture is disposed here; otherwise
            // ownership of cimage passes to the callback.
            if (callBack == null)
                cimage?.Dispose();
            // Cleared before the callback runs, so the callback sees the scene as idle and may
            // start another run.
            IsTaskRuning = false;
            callBack?.Invoke(this, cimage);
        }

        /// <summary>
        /// Scan Barcode the given capturedImage under Scene and with Shape informations
        /// </summary>
        /// <param name="capturedImage"></param>
        public async void ScanBarcodes(IImage capturedImage, Action<CameraScene, IImage> callBack)
        {
            // Same pipeline as Compare, but always against the main image and with no reference
            // selection or rotation; barcodes are scanned on the captured image, not on the
            // source.
            IsTaskRuning = true;
            List<IShape> shapes = ClonedShapes;
            List<IShape> autoContrastShapes = AutoContrastClonedShapes;
            List<Models.AutoContrast.ShapeAutoContrast> shapesAutoContrasts = new List<Models.AutoContrast.ShapeAutoContrast>();
            List<Models.Transform.ShapeTransformation> shapesTransformations = new List<Models.Transform.ShapeTransformation>();
            List<Models.Barcode.ShapeBARResult> shapesScanBarcodeResults = new List<Models.Barcode.ShapeBARResult>();
            using (IImage sourceImage = Image)
            {
                shapesTransformations = await (sourceImage?.CalculateShapeTransformation(capturedImage, shapes, 0.7f) ?? Task.FromResult(shapesTransformations));
                shapesAutoContrasts = await (sourceImage?.CalculateShapeAutoContrast(capturedImage, autoContrastShapes, shapesTransformations) ?? Task.FromResult(shapesAutoContrasts));
                shapesScanBarcodeResults = await (capturedImage?.ScanBarcodes(shapes, shapesTransformations, shapesAutoContrasts) ?? Task.FromResult(shapesScanBarcodeResults));
            }

            // Only the auto-contrast, transformation and barcode results are published; comparison
            // results and LastRotationValue stay as the last Compare left them.
            lock (locA)
            {
                lastShapesAutoContrasts = shapesAutoContrasts;
            }

            lock (locT)
            {
                lastShapesTransformations = shapesTransformations;
            }

            lock (locB)
            {
                lastShapesScanBarcodeResults = shapesScanBarcodeResults;
            }

            // Without a callback, the capture is disposed here; otherwise it goes to the callback
            // unchanged.
            if (callBack == null)
                capturedImage?.Dispose();
            IsTaskRuning = false;
            callBack?.Invoke(this, capturedImage);
        }
        #endregion

        #region Override Methods
        /// <summary>
        /// Scene label passed to the reference-selection callback in Compare; for example, Number 3
        /// and Name "Front" give "3-Front".
        /// </summary>
        public override string ToString() => $"{Number}-{Name}";
        #endregion

        /// <summary>
        /// Empties and nulls the comparison shape lists and the merged cache, and disposes the
        /// cached image. The auto-contrast lists, ImageData and alternatives are kept, so a later
        /// Image read decodes ImageData again.
        /// </summary>
        public void Dispose()
        {
            Circles?.Clear();
            Rectangles?.Clear();
            Polygons?.Clear();
            shapes?.Clear();
            lock (lockObject)
            {
                img?.Dispose();
                img = null;
            }
            Circles = null;
            Rectangles = null;
            Polygons = null;
            shapes = null;
        }

        public CameraScene Clone()
        {
            // Copies name, number and ID, and each image data, rotation line and shape entry
            // through its Clone. The cached img and the last results are not carried over, so the
            // clone decodes on first read and starts with empty result lists.
            CameraScene clone = new CameraScene() { Name = Name, Number = Number };
            clone.AlternativeImagesData = AlternativeImagesData?.Select(x => x.Clone()).ToList();
            clone.ImageData = ImageData?.Clone();
            clone.ID = ID;

            clone.RotationLine = RotationLine?.Clone();
            clone.Circles = Circles?.Select(x => x.Clone()).Cast<Circle>().ToList();
            clone.Polygons = Polygons?.Select(x => x.Clone()).Cast<Polygon>().ToList();
            clone.Rectangles = Rectangles?.Select(x => x.Clone()).Cast<Rectangle>().ToList();

            clone.AutoContrastCircles = AutoContrastCircles?.Select(x => x.Clone()).Cast<Circle>().ToList();
            clone.AutoContrastPolygons = AutoContrastPolygons?.Select(x => x.Clone()).Cast<Polygon>().ToList();
            clone.AutoContrastRectangles = AutoContrastRectangles?.Select(x => x.Clone()).Cast<Rectangle>().ToList();

            return clone;
        }

        /// <summary>
        /// Copies references rather than clones, so both scenes share the same lists, ImageData and
        /// RotationLine afterwards. Name, Number and ID are not copied. The cache is dropped so the
        /// next Image read decodes the new ImageData.
        /// </summary>
        public void Set(CameraScene from)
        {
            AlternativeImagesData = from.AlternativeImagesData;
            ImageData = from.ImageData;
            RotationLine = from.RotationLine;
            Circles = from.Circles;
            Polygons = from.Polygons;
            Rectangles = from.Rectangles;

            AutoContrastCircles = from.AutoContrastCircles;
            AutoContrastPolygons = from.AutoContrastPolygons;
            AutoContrastRectangles = from.AutoContrastRectangles;

            lock (lockObject)
            {
                img?.Dispose();
                img = null;
            }
        }

        #region Alternative Images Methods

        /// <summary>
        /// Set current(default) image on this scene with alternate image
        /// </summary>
        /// <param name="alternateImageIndex"></param>
        /// <returns></returns>
        public bool SetActiveImage(int alternateImageIndex)
        {
            // Swaps the contents of the main ImageData with one alternative. For example, with
            // main A and alternatives [B, C], index 1 leaves main C and alternatives [B, A]. Then
            // it drops the decoded cache.
            if (alternateImageIndex < 0 || alternateImageIndex > CountAlternativeImagesData - 1)
                return false;

            try
            {
                Image.ImageData img = AlternativeImagesData.ElementAt(alternateImageIndex);
                // The backup is needed because the alternative entry is overwritten with the main
                // data before the main data is refilled from it.
                Image.ImageData backup = img.Clone();
                img.FillFromImageData(ImageData);

                ImageData.FillFromImageData(backup);

                lock (lockObject)
                {
                    this.img?.Dispose();
                    this.img = null;
                }

                return true;
            }
            catch
            {
                //ignored
            }
            return false;
        }

        /// <summary>
        /// Get the desired alternative image
        /// </summary>
        /// <param name="alternateImageIndex"></param>
        /// <returns></returns>
        public IImage GetAlternativeImage(int alternateImageIndex)
        {
            // Builds a new CImage on every call without caching it; the caller owns the result, as
            // the using block in Compare shows. An out-of-range index, a null entry or an
            // exception gives null.
            if (alternateImageIndex < 0 || alternateImageIndex > CountAlternativeImagesData - 1)
                return null;

            try
            {
                Image.ImageData img = AlternativeImagesData.ElementAt(alternateImageIndex);

                if (img != null)
                {
                    CImage result = new CImage(img.Width, img.Height, img.PixelMaxValue);

                    byte[] data = img.GetData();
                    if (data != null)
                    {
                        result.Bytes = data;
                    }

                    return result;
                }
            }
            catch
            {
                //ignored
            }

            return null;
        }

        /// <summary>
        /// Set alternate image for the scene to be able to return to it
        /// </summary>
        /// <param name="img"></param>
        /// <returns></returns>
        public bool AddAlternativeImage(IImage img)
        {
            // The list is created even when the image is then rejected. A null or empty image
            // returns false before anything is appended.
            try
            {
                if (AlternativeImagesData == null)
                    AlternativeImagesData = new List<Image.ImageData>();

                if (img == null || img.IsEmpty)
                    return false;

                // Appends an empty placeholder so that SetAlternativeImage, which only accepts
                // existing indices, can fill the new last slot.
                AlternativeImagesData.Add(new Image.ImageData());

                return SetAlternativeImage(CountAlternativeImagesData - 1, img);
            }
            catch
            {
                //ignored
            }

            return false;
        }

        /// <summary>
        /// Set alternate image for the scene to be able to return to it
        /// </summary>
        /// <param name="alternateImageIndex"></param>
        /// <param name="img"></param>
        /// <returns></returns>
        public bool SetAlternativeImage(int alternateImageIndex, IImage img)
        {
            // Only replaces existing slots; a null entry at that index is first replaced with a
            // new ImageData. It fills with FillFromImage passing false, where the Image setter
            // passes true.
            if (alternateImageIndex < 0 || alternateImageIndex > CountAlternativeImagesData - 1)
                return false;

            if (img == null)
                return false;

            try
            {
                Image.ImageData imageData = AlternativeImagesData.ElementAt(alternateImageIndex);

                if (imageData == null)
                {
                    imageData = new Image.ImageData();

                    AlternativeImagesData[alternateImageIndex] = imageData;
                }

                imageData.FillFromImage(img, false);
                return true;
            }
            catch
            {
                //ignored
            }
            return false;
        }

        /// <summary>
        /// delete alternate image from the list
        /// </summary>
        /// <param name="alternateImageIndex"></param>
        /// <returns></returns>
        public bool DeleteAlternativeImage(int alternateImageIndex)
        {
            // Looks up the entry by index, then removes it by value; later entries shift down by
            // one, so deleting index 0 from [B, C] leaves C at index 0.
            if (alternateImageIndex < 0 || alternateImageIndex > CountAlternativeImagesData - 1)
                return false;

            try
            {
                Image.ImageData imageData = AlternativeImagesData.ElementAt(alternateImageIndex);

                AlternativeImagesData.Remove(imageData);

                return true;
            }
            catch
            {
                //ignored
            }
            return false;
        }

        #endregion

        #endregion
    }
}
