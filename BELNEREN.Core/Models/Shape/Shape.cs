using BELNEREN.Core.Enums;
using BELNEREN.Core.Interfaces;
using BELNEREN.Core.Models.Comparison;
using BELNEREN.Core.Models.Enhancement;
using BELNEREN.Core.Models.Transform;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace BELNEREN.Core.Models.Shape
{
    /// <summary>
    /// The foundation class from which all similar classes inherit from.
    /// </summary>
    /// <seealso cref="IShape" />
    public abstract class Shape : IShape, IDisposable
    {
        #region Json
        /// <summary>
        /// Every size and position value below (Width, Height, TopLeftPoint, Center, corners) comes
        /// from this box, which each subclass supplies.
        /// </summary>
        [JsonIgnore]
        protected abstract BoundingBox Bounding { get; }

        /// <summary>
        /// Indicates the shape id.
        /// </summary>
        /// <value>The ID.</value>
        public string ID
        {
            get
            {
                // The ID is created on first read, not on construction, so a shape read back from
                // JSON keeps its stored ID. Before that read, an empty string means no ID yet.
                if (id == "") id = Guid.NewGuid().ToString();
                return id;
            }
            set => id = value;
        }
        private string id = "";

        /// <summary>
        /// What is the linked shape id. Usually would be the first shape.
        /// </summary>
        /// <value>The linked shape identifier.</value>
        public string LinkedShapeID { get; set; }

        /// <summary>
        /// If the shape is linked
        /// </summary>
        /// <value><c>true</c> if this instance is link shape; otherwise, <c>false</c>.</value>
        public bool IsLinkShape
        {
            get => isLinked;
            set
            {
                if (isLinked != value)
                {
                    isLinked = value;
                    // Marking a shape as linked clears LinkedShapeID.
                    if (isLinked) LinkedShapeID = "";
                }
            }
        }
        private bool isLinked = false;

        /// <summary>
        /// The shape Number.
        /// </summary>
        /// <value>The number.</value>
        public int Number { get; set; }

        /// <summary>
        /// What is the parent shape id.
        /// </summary>
        /// <value>The parent identifier.</value>
        public string ParentID { get; set; }
        public int BitOffset { get; set; } = 0;

        /// <summary>
        /// The comparison settings for the shape.
        /// </summary>
        /// <value>The comparison settings.</value>
        public BELNERENSettings ComparisonSettings { get; set; } = new BELNERENSettings();

        /// <summary>
        /// The image enhancement threshold for the shape
        /// </summary>
        /// <value>The image enhancement thresholds.</value>
        public ImageEnhancementThresholds ImageEnhancementThresholds { get; set; } = new ImageEnhancementThresholds();

        /// <summary>
        /// The color used to draw the shape.
        /// </summary>
        /// <value>The color of the border.</value>
        public Color BorderColor { get; set; } = Color.Blue;

        /// <summary>
        /// The color used to draw the shape text.
        /// </summary>
        /// <value>The color of the text.</value>
        public Color TextColor { get; set; } = Color.Orange;

        /// <summary>
        /// The color used to draw the shape points.
        /// </summary>
        /// <value>The color of the point.</value>
        public Color PointColor { get; set; } = Color.Aqua;

        /// <summary>
        /// The error color for when it fails to be compared.
        /// </summary>
        /// <value>The color of the error.</value>
        public Color ErrorColor { get; set; } = Color.Red;

        /// <summary>
        /// The success color for when it is compared with success.
        /// </summary>
        /// <value>The color of the pass.</value>
        public Color PassColor { get; set; } = Color.DarkGreen;

        /// <summary>
        /// The shape points
        /// </summary>
        /// <value>The points.</value>
        public List<CPoint> Points { get; set; } = new List<CPoint>();

        #endregion Json

        /// <summary>
        /// These cached objects are overwritten and handed back on every read of Rectangle,
        /// NameLocation, Center, TopLeftPoint and CornersPoints. A caller that keeps a result sees
        /// it change on the next read and must clone it first.
        /// </summary>
        private System.Drawing.Rectangle rec = new System.Drawing.Rectangle();
        private CPoint nl = new CPoint();
        private CPoint ctr = new CPoint();
        private CPoint tlp = new CPoint();
        private List<CPoint> corners = null;

        #region Name

        /// <summary>
        /// The distance from the center where to draw the name
        /// </summary>
        /// <value>The name distance.</value>
        public CPoint NameDistance { get; set; } = new CPoint();

        /// <summary>
        /// How far each key stroke will move.
        /// </summary>
        /// <value>The movement distance.</value>
        public int MovementDistance { get; set; } = 30;

        /// <summary>
        /// The font size
        /// </summary>
        /// <value>The size of the font.</value>
        public float FontSize { get; set; } = 8.25f;

        /// <summary>
        /// The name
        /// </summary>
        /// <value>The name.</value>
        public abstract string Name { get; set; }

        /// <summary>
        /// If true the points cannot be changed except for the over all movement
        /// </summary>
        /// <value><c>true</c> if [points locked]; otherwise, <c>false</c>.</value>
        public bool PointsLocked { get; set; } = false;

        #endregion Name

        #region Calculations

        /// <summary>
        /// If the shape is an empty one
        /// </summary>
        /// <value><c>true</c> if this instance is empty; otherwise, <c>false</c>.</value>
        [JsonIgnore]
        public bool IsEmpty { get => Width == 0 && Height == 0; }

        /// <summary>
        /// The rectangle that represent the shape
        /// </summary>
        /// <value>The rectangle.</value>
        [JsonIgnore]
        public System.Drawing.Rectangle Rectangle
        {
            get
            {
                rec.Location = TopLeftPoint.ToPoint();
                rec.Width = Width;
                rec.Height = Height;
                return rec;
            }
        }

        /// <summary>
        /// The area of the bounding rectangle.
        /// </summary>
        /// <value>The bound area.</value>
        [JsonIgnore]
        public double BoundArea { get => Width * Height; }

        /// <summary>
        /// The name location.
        /// </summary>
        /// <value>The name location.</value>
        [JsonIgnore]
        public CPoint NameLocation
        {
            get
            {
                // This local hides the ctr field; Center itself fills the shared ctr instance.
                var ctr = Center;
                nl.Set(ctr);
                nl.Offset(NameDistance);
                return nl;
            }
        }

        /// <summary>
        /// Gets the center.
        /// </summary>
        /// <value>The center.</value>
        [JsonIgnore]
        public CPoint Center
        {
            get
            {
                var tlp = TopLeftPoint;
                ctr.Set(tlp);
                // Integer halves round down. For example, a Width of 5 puts the center 2 to the
                // right of the left edge.
                ctr.Offset(Width / 2, Height / 2);
                return ctr;
            }
        }

        /// <summary>
        /// Gets the width.
        /// </summary>
        /// <value>The width.</value>
        [JsonIgnore]
        public int Width { get { var b = Bounding; return b.XMax - b.XMin; } }

        /// <summary>
        /// Gets the height.
        /// </summary>
        /// <value>The height.</value>
        [JsonIgnore]
        public int Height { get { var b = Bounding; return b.YMax - b.YMin; } }

        /// <summary>
        /// Gets the top left point.
        /// </summary>
        /// <value>The top left point.</value>
        [JsonIgnore]
        public CPoint TopLeftPoint { get { var b = Bounding; tlp.Set(b.XMin, b.YMin); return tlp; } }

        /// <summary>
        /// Gets the corners points.
        /// </summary>
        /// <value>The corners points.</value>
        [JsonIgnore]
        public List<CPoint> CornersPoints
        {
            get
            {
                if (corners == null)
                {
                    // The list is built once and its four points are updated in place on each
                    // read, so the same list instance is always returned.
                    corners = new List<CPoint>() { new CPoint(), new CPoint(), new CPoint(), new CPoint() };
                }
                var tlp = TopLeftPoint;
                int width = Width;
                int height = Height;
                corners[0].Set(tlp);
                corners[1].Set(tlp.X + width, tlp.Y);
                corners[2].Set(tlp.X + width, tlp.Y + height);
                corners[3].Set(tlp.X, tlp.Y + height);
                return corners;
            }
        }

        #endregion Calculations

        #region Methods

        /// <summary>
        /// Determines whether <see cref="BELNEREN.Core.Interfaces.IShape" /> contains a specific point.
        /// </summary>
        /// <param name="p">The point.</param>
        /// <returns><c>true</c> if the point is contained, <c>false</c> otherwise.</returns>
        public abstract bool Contains(CPoint p);

        /// <summary>
        /// Determines whether <see cref="BELNEREN.Core.Interfaces.IShape" /> intersect with the specified <see cref="IShape" />.
        /// </summary>
        /// <param name="shape">The <see cref="IShape" />.</param>
        /// <returns><c>true</c> if intersected, <c>false</c> otherwise.</returns>
        public abstract bool Intersect(IShape shape);

        /// <summary>
        /// Determines whether <see cref="BELNEREN.Core.Interfaces.IShape" /> contains the specified <see cref="IShape" />.
        /// </summary>
        /// <param name="shape">The <see cref="IShape" />.</param>
        /// <returns><c>true</c> if [contains] [the specified shape]; otherwise, <c>false</c>.</returns>
        public abstract bool Contains(IShape shape);

        /// <summary>
        /// Adds the point from a GUI.
        /// </summary>
        /// <param name="p">The point to add.</param>
        /// <returns><c>true</c> if successful, <c>false</c> otherwise.</returns>
        public abstract bool AddPointFromGUI(CPoint p);

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns>IShape.</returns>
        public abstract IShape Clone();

        /// <summary>
        /// Clone a basic set of parameter for the shape
        /// </summary>
        /// <param name="s"></param>
        protected void InternalCloneShape(Shape s)
        {
            // Points, settings, NameDistance and deleted cells are deep-copied so the clone can be
            // edited alone. The ID is copied as it is, so the clone shares this shape's identity.
            s.Points.Clear();
            Points.ForEach(x => s.Points.Add(x.Clone()));
            s.BorderColor = BorderColor;
            s.ComparisonSettings = ComparisonSettings.Clone();
            s.ImageEnhancementThresholds = ImageEnhancementThresholds.Clone();
            s.ErrorColor = ErrorColor;
            s.TextColor = TextColor;
            s.FontSize = FontSize;
            s.ID = ID;
            // This is set before LinkedShapeID, because setting IsLinkShape to true clears
            // LinkedShapeID and would otherwise erase the copied value.
            s.IsLinkShape = IsLinkShape;
            s.LinkedShapeID = LinkedShapeID;
            s.MovementDistance = MovementDistance;
            // Name is read through its getter, so a subclass default name is copied as a real
            // string.
            s.Name = Name;
            s.NameDistance = NameDistance.Clone();
            s.Number = Number;
            s.ParentID = ParentID;
            s.PassColor = PassColor;
            s.PointColor = PointColor;
            s.PointsLocked = PointsLocked;
            s.BitOffset = BitOffset;
            s.Columns = Columns;
            s.Rows = Rows;
            s.DeletedCells = DeletedCells.Select(x => x.Clone()).ToList();
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String" /> that represents this instance.</returns>
        public abstract override string ToString();

        /// <summary>
        /// Increases the bound.
        /// </summary>
        /// <param name="space">The space.</param>
        /// <returns>Rectangle.</returns>
        public System.Drawing.Rectangle IncreasedBound(int space, int minx, int miny, int maxx, int maxy)
        {
            // The box grows by space on every side and is then clipped to [minx,maxx] by
            // [miny,maxy]. For example, X=5, W=10, space=10, minx=0 gives X=-5, W=30, then X=0,
            // W=25. The same rectangle instance is reused between calls.
            incBound.Location = TopLeftPoint.ToPoint();
            incBound.Width = Width;
            incBound.Height = Height;
            incBound.X -= space;
            incBound.Y -= space;
            incBound.Width += (2 * space);
            incBound.Height += (2 * space);
            if (incBound.X < minx)
            {
                incBound.Width = incBound.Width - (minx - incBound.X);
                incBound.X = minx;
            }
            if (incBound.Y < miny)
            {
                incBound.Height = incBound.Height - (miny - incBound.Y);
                incBound.Y = miny;
            }
            if (incBound.Width + incBound.X > maxx)
            {
                incBound.Width = maxx - incBound.X;
            }
            if (incBound.Height + incBound.Y > maxy)
            {
                incBound.Height = maxy - incBound.Y;
            }

            return incBound;
        }

        /// <summary>
        /// The inc bound
        /// </summary>
        private System.Drawing.Rectangle incBound = new System.Drawing.Rectangle();

        /// <summary>
        /// Decreases the bound.
        /// </summary>
        /// <param name="space">The space.</param>
        /// <param name="allowToBecomeZero">The allow to become zero.</param>
        /// <returns>Rectangle.</returns>
        public System.Drawing.Rectangle DecreasedBound(int space, bool allowToBecomeZero = false)
        {
            decBound.Location = TopLeftPoint.ToPoint();
            decBound.Width = Width;
            decBound.Height = Height;
            // A box too small to shrink by space on both sides is left as it is, unless
            // allowToBecomeZero is set; in that case it collapses to width zero at its middle. The
            // height is handled the same way.
            if ((space * 2) >= decBound.Width)
            {
                if (allowToBecomeZero)
                {
                    decBound.X += (decBound.Width / 2);
                    decBound.Width = 0;
                }
            }
            else
            {
                decBound.X += space;
                decBound.Width -= (2 * space);
            }
            if ((space * 2) >= decBound.Height)
            {
                if (allowToBecomeZero)
                {
                    decBound.Y += (decBound.Height / 2);
                    decBound.Height = 0;
                }
            }
            else
            {
                decBound.Y += space;
                decBound.Height -= (2 * space);
            }
            return decBound;
        }

        /// <summary>
        /// The dec bound
        /// </summary>
        private System.Drawing.Rectangle decBound = new System.Drawing.Rectangle();

        /// <summary>
        /// These are eight w-by-w handle squares, clockwise from the top-left corner: corner, top
        /// middle, corner, right middle, corner, bottom middle, corner, left middle. The array is
        /// reused, but a new list is returned on each call.
        /// </summary>
        private System.Drawing.Rectangle[] br = null;

        /// <summary>
        /// Gets the bound rectangles.
        /// </summary>
        /// <param name="w">The w.</param>
        /// <returns>List&lt;Rectangle&gt;.</returns>
        public List<System.Drawing.Rectangle> BoundRectangles(int w)
        {
            if (br == null)
            {
                br = new System.Drawing.Rectangle[8]
                {
                    new System.Drawing.Rectangle(),
                    new System.Drawing.Rectangle(),
                    new System.Drawing.Rectangle(),
                    new System.Drawing.Rectangle(),
                    new System.Drawing.Rectangle(),
                    new System.Drawing.Rectangle(),
                    new System.Drawing.Rectangle(),
                    new System.Drawing.Rectangle(),
                    };
            }
            CPoint tlp = TopLeftPoint;
            for (int i = 0; i < br.Length; i++)
            {
                CPoint cp = tlp.Clone();
                if (i == 0) { cp.Offset(-1 * w, -1 * w); }
                // The middle handles use (Width - w) / 2, so a handle of size w is centered on the
                // edge.
                if (i == 1) { cp.Offset(((-1 * w) + Width) / 2, -1 * w); }
                if (i == 2) { cp.Offset(Width, -1 * w); }
                if (i == 3) { cp.Offset(Width, ((-1 * w) + Height) / 2); }
                if (i == 4) { cp.Offset(Width, Height); }
                if (i == 5) { cp.Offset((-w + Width) / 2, Height); }
                if (i == 6) { cp.Offset(-1 * w, Height); }
                if (i == 7) { cp.Offset(-1 * w, ((-1 * w) + Height) / 2); }
                br[i].Location = cp.ToPoint();
                br[i].Width = w;
                br[i].Height = w;
            }
            return br.ToList();
        }

        /// <summary>
        /// Applies the transformation.
        /// </summary>
        /// <param name="transformation">The transformation.</param>
        /// <returns>Shape.</returns>
        public abstract IShape ApplayTransformation(Transformation transformation);

        internal void InternalApplayTransformation(Transformation transformation)
        {
            if (transformation != null)
            {
                var scaleFactor = transformation.Scale;
                // A scale of zero on an axis is treated as 1, so it never collapses the points.
                if (scaleFactor.X == 0) { scaleFactor.X = 1; }
                if (scaleFactor.Y == 0) { scaleFactor.Y = 1; }
                // The offset is applied before scaling, so the scale also acts on the moved
                // coordinates.
                Points.ForEach(e => e.Offset(transformation.Offset));
                if (scaleFactor.X != 1 || scaleFactor.Y != 1)
                {
                    // MovementDistance and FontSize follow only the X scale; NameDistance is
                    // scaled on each axis separately.
                    MovementDistance = (int)(MovementDistance * scaleFactor.X);
                    FontSize *= scaleFactor.X;
                    NameDistance = new CPoint((int)(NameDistance.X * scaleFactor.X), (int)(NameDistance.Y * scaleFactor.Y));
                    Points.ForEach(e => e.Scale(scaleFactor));
                }
            }
        }

        #region Movement

        /// <summary>
        /// Moves the whole shape in the specified <see cref="MoveDirection"/>.
        /// </summary>
        /// <param name="directions">The MoveDirection.</param>
        /// <param name="step">The step.</param>
        /// <param name="minx">The min x.</param>
        /// <param name="miny">The min y.</param>
        /// <param name="maxx">The max x.</param>
        /// <param name="maxy">The max y.</param>
        /// <returns><c>true</c> if it moves successful, <c>false</c> otherwise.</returns>
        public abstract bool MoveShape(MoveDirection directions, int step, int minx, int miny, int maxx, int maxy);

        /// <summary>
        /// Moves point in the specified <see cref="MoveDirection"/>.
        /// </summary>
        /// <param name="directions">The MoveDirection.</param>
        /// <param name="step">The step.</param>
        /// <param name="minx">The min x.</param>
        /// <param name="miny">The min y.</param>
        /// <param name="maxx">The max x.</param>
        /// <param name="maxy">The max y.</param>
        /// <returns><c>true</c> if the point moves successful, <c>false</c> otherwise.</returns>
        public abstract bool MoveSelectedPoint(MoveDirection directions, CPoint selected, int step, int minx, int miny, int maxx, int maxy);

        /// <summary>
        /// Changes the width.
        /// </summary>
        /// <param name="increase">if set to <c>true</c> [increase].</param>
        /// <param name="step">The step.</param>
        /// <param name="minx">The min x.</param>
        /// <param name="miny">The min y.</param>
        /// <param name="maxx">The max x.</param>
        /// <param name="maxy">The max y.</param>
        /// <returns><c>true</c> if it is successful, <c>false</c> otherwise.</returns>
        public abstract bool ChangeWidth(bool increase, int step, int minx, int miny, int maxx, int maxy);

        /// <summary>
        /// Changes the height.
        /// </summary>
        /// <param name="increase">if set to <c>true</c> [increase].</param>
        /// <param name="step">The step.</param>
        /// <param name="minx">The min x.</param>
        /// <param name="miny">The min y.</param>
        /// <param name="maxx">The max x.</param>
        /// <param name="maxy">The max y.</param>
        /// <returns><c>true</c> if it is successful, <c>false</c> otherwise.</returns>
        public abstract bool ChangeHeight(bool increase, int step, int minx, int miny, int maxx, int maxy);

        #endregion Movement

        #region Extra

        /// <summary>
        /// The bounding box is split into a Columns by Rows grid for cell exclusion. A value of
        /// zero makes the cell size infinite, and PointCell then returns cell 0.
        /// </summary>
        public int Columns { get; set; } = 10;
        public int Rows { get; set; } = 10;

        public List<Cell> DeletedCells { get; set; } = new List<Cell>();

        public Cell PointCell(CPoint point)
        {
            CPoint tlp = TopLeftPoint;
            var x = point.X - tlp.X;
            var y = point.Y - tlp.Y;

            double eachWidth = Width * 1.0 / Columns;
            double eachHeight = Height * 1.0 / Rows;
            // Cell is built as (row, column). Points left of or above the box get truncated
            // indexes that may be 0 or negative. Points on the right or bottom edge give index
            // Columns or Rows.
            return new Cell((int)(y / eachHeight), (int)(x / eachWidth));
        }

        public bool IsPointInDeletedCell(CPoint point)
        {
            var cell = PointCell(point);
            if (DeletedCells == null || DeletedCells.Count == 0) return false;
            return DeletedCells.Any(x => x.Row == cell.Row && x.Column == cell.Column);
        }

        public double GetCellArea()
        {
            return BoundArea / (Columns * Rows);
        }

        public Dictionary<Cell, int> CalculateActiveCellsRatios(List<CPoint> points)
        {
            Dictionary<Cell, int> dic = new Dictionary<Cell, int>();
            points.ForEach(x =>
            {
                var cell = PointCell(x);
                // Points in deleted cells are not counted.
                if (DeletedCells == null || DeletedCells.Count == 0 || !DeletedCells.Any(y => y.Row == cell.Row && y.Column == cell.Column))
                {
                    if (dic.ContainsKey(cell))
                    {
                        dic[cell] = dic[cell] + 1;
                    }
                    else
                    {
                        dic.Add(cell, 1);
                    }
                }
            }
            );
            double cellArea = GetCellArea();
            var k = new List<Cell>(dic.Keys);
            foreach (var l in k)
            {
                // The result is a percentage of cell pixels hit, capped at 100. For example, with
                // 12 points in a cell of area 24, the value is 50.
                dic[l] = (int)Math.Min(100, (dic[l] / cellArea) * 100);
            }
            return dic;
        }

        #endregion Extra

        #endregion Methods

        #region IDisposable Support
        public void Dispose()
        {

        }

        #endregion

        public bool IncludePoint(CPoint p, List<IShape> childrenShapes, bool ignoreDeletedCells = false)
        {
            bool includePoint = true;
            // Deleted cells are checked first. Then any child shape whose comparison settings
            // include ExcludeFromComparison removes the points it covers. Only then is this
            // shape's own Contains consulted.
            if (!ignoreDeletedCells && IsPointInDeletedCell(p)) return false;
            if (childrenShapes != null && childrenShapes.Count > 0)
            {
                if (childrenShapes.Any(x => x.ComparisonSettings.Settings.Any(y => y.ComparisonType == Enums.ComparisonType.ExcludeFromComparison) && x.Contains(p)))
                {
                    includePoint = false;
                }
            }
            if (includePoint)
            {
                bool contained = Contains(p);
                if (contained)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
