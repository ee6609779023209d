/*
 * Describes a drawable region of an image: a polygon of Points with identity, parent and link
 * references, colors, comparison and enhancement settings, and a grid of Columns by Rows cells,
 * some of which may be deleted. Get-only geometry such as Rectangle, Center and the corner points
 * is marked JsonIgnore so it stays out of Newtonsoft JSON output.
 */
using BELNEREN.Core.Enums;
using BELNEREN.Core.Models;
using BELNEREN.Core.Models.Comparison;
using BELNEREN.Core.Models.Enhancement;
using BELNEREN.Core.Models.Transform;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace BELNEREN.Core.Interfaces
{
    public interface IShape : IDisposable
    {
        string ID { get; set; }
        string LinkedShapeID { get; set; }
        bool IsLinkShape { get; set; }
        int BitOffset { get; set; }
        BELNERENSettings ComparisonSettings { get; set; }
        ImageEnhancementThresholds ImageEnhancementThresholds { get; set; }
        Color BorderColor { get; set; }

        Color TextColor { get; set; }
        Color PointColor { get; set; }
        Color ErrorColor { get; set; }
        Color PassColor { get; set; }

        string Name { get; set; }
        int Number { get; set; }
        string ParentID { get; set; }
        List<CPoint> Points { get; set; }
        [JsonIgnore]
        Rectangle Rectangle { get; }
        [JsonIgnore]
        double BoundArea { get; }
        [JsonIgnore]
        CPoint NameLocation { get; }
        [JsonIgnore]
        CPoint Center { get; }
        [JsonIgnore]
        int Width { get; }
        [JsonIgnore]
        int Height { get; }
        [JsonIgnore]
        bool IsEmpty { get; }
        [JsonIgnore]
        CPoint TopLeftPoint { get; }
        [JsonIgnore]
        List<CPoint> CornersPoints { get; }
        CPoint NameDistance { get; set; }
        int MovementDistance { get; set; }
        float FontSize { get; set; }

        bool Contains(CPoint p);
        /// <summary>
        /// Unlike Contains, IncludePoint also receives the child shapes; ignoreDeletedCells is
        /// false when omitted.
        /// </summary>
        bool IncludePoint(CPoint p, List<IShape> childrenShapes, bool ignoreDeletedCells = false);
        bool Intersect(IShape shape);
        bool Contains(IShape shape);
        bool AddPointFromGUI(CPoint p);
        IShape Clone();
        bool PointsLocked { get; set; }
        /// <summary>
        /// Each move and resize method receives the allowed area as minx, miny, maxx and maxy and
        /// reports its outcome as a bool.
        /// </summary>
        bool MoveShape(MoveDirection directions, int step, int minx, int miny, int maxx, int maxy);
        bool MoveSelectedPoint(MoveDirection directions, CPoint selected, int step, int minx, int miny, int maxx, int maxy);
        bool ChangeWidth(bool increase, int step, int minx, int miny, int maxx, int maxy);
        bool ChangeHeight(bool increase, int step, int minx, int miny, int maxx, int maxy);
        Rectangle IncreasedBound(int space, int minx, int miny, int maxx, int maxy);
        /// <summary>
        /// allowToBecomeZero defaults to false, and unlike IncreasedBound this method takes no
        /// outer limits.
        /// </summary>
        Rectangle DecreasedBound(int space, bool allowToBecomeZero = false);

        List<Rectangle> BoundRectangles(int w);
        IShape ApplayTransformation(Transformation transformation);

        /// <summary>
        /// Columns and Rows are settable counts paired with the Cell-based members below: PointCell
        /// maps a CPoint to a Cell, and CalculateActiveCellsRatios returns an int per Cell for a
        /// list of points.
        /// </summary>
        int Columns { get; set; }
        int Rows { get; set; }
        List<Cell> DeletedCells { get; set; }
        Cell PointCell(CPoint point);
        bool IsPointInDeletedCell(CPoint point);
        double GetCellArea();
        Dictionary<Cell, int> CalculateActiveCellsRatios(List<CPoint> points);
    }
}
