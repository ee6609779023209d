/*
 * Gives point-list shapes a bounding box, keyboard-style moving, resizing about the center, and
 * transformation into a new copy. Every move and resize keeps points inside a bound rectangle. For
 * link shapes that rectangle is inset on each side by MovementDistance. Moves are all-or-nothing:
 * a trial pass checks every affected point before any is offset. Resizes that would collapse the
 * width or height are undone from a snapshot of the points.
 */
using BELNEREN.Core.Enums;
using BELNEREN.Core.Interfaces;
using BELNEREN.Core.Models.Transform;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace BELNEREN.Core.Models.Shape
{
    public abstract class NormalShape : Shape
    {
        /// <summary>
        /// One BoundingBox instance is reused, so a box returned by Bounding changes on the next
        /// read.
        /// </summary>
        BoundingBox bb = new BoundingBox();

        [JsonIgnore]
        protected override BoundingBox Bounding
        {
            get
            {
                // Starting from the first point instead of a fixed value keeps the min/max fold
                // correct for any coordinates; with no points the box is reset.
                if (Points.Count > 0)
                {
                    bb.XMin = Points[0].X;
                    bb.XMax = Points[0].X;
                    bb.YMin = Points[0].Y;
                    bb.YMax = Points[0].Y;
                }
                else
                {
                    bb.Reset();
                }

                Points.ForEach(x =>
                {
                    bb.XMin = Math.Min(bb.XMin, x.X);
                    bb.XMax = Math.Max(bb.XMax, x.X);
                    bb.YMin = Math.Min(bb.YMin, x.Y);
                    bb.YMax = Math.Max(bb.YMax, x.Y);
                });

                return bb;
            }
        }

        public override bool MoveShape(MoveDirection directions, int step, int minx, int miny, int maxx, int maxy)
        {
            var extraDistance = IsLinkShape ? MovementDistance : 0;
            // The bound starts at (minx+d, miny+d) and is maxx-2d wide and maxy-2d high, where d
            // is MovementDistance for link shapes and 0 otherwise. Example: minx 0, maxx 100, d 5
            // gives x from 5, width 90.
            System.Drawing.Rectangle bound = new System.Drawing.Rectangle(minx + extraDistance, miny + extraDistance, maxx - 2 * extraDistance, maxy - 2 * extraDistance);

            bool ret = false;
            int countApplyOffset = 0;
            // Each direction runs a trial pass with the last argument false, counting the points
            // that succeed. The offset is applied with true only if every point succeeds, so the
            // shape moves rigidly. Directions are handled separately, so a diagonal move can
            // succeed on one axis only.
            if ((directions & MoveDirection.Up) == MoveDirection.Up)
            {
                countApplyOffset = 0;
                Points.ForEach(p => { if (p.OffsetInsideBounds(0, -step, bound, false)) countApplyOffset++; });

                // With no points, both counts are 0, so the move reports success without changing
                // anything.
                if (countApplyOffset == Points.Count)
                {
                    Points.ForEach(p => p.OffsetInsideBounds(0, -step, bound, true));
                    ret = true;
                }
            }
            if ((directions & MoveDirection.Down) == MoveDirection.Down)
            {
                countApplyOffset = 0;
                Points.ForEach(p => { if (p.OffsetInsideBounds(0, step, bound, false)) countApplyOffset++; });
                
                if (countApplyOffset == Points.Count)
                {
                    Points.ForEach(p => p.OffsetInsideBounds(0, step, bound, true));
                    ret = true;
                }
            }
            if ((directions & MoveDirection.Left) == MoveDirection.Left)
            {
                countApplyOffset = 0;
                Points.ForEach(p => { if (p.OffsetInsideBounds(-step, 0, bound, false)) countApplyOffset++; });
                
                if (countApplyOffset == Points.Count)
                {
                    Points.ForEach(p => p.OffsetInsideBounds(-step, 0, bound, true));
                    ret = true;
                }
            }
            if ((directions & MoveDirection.Right) == MoveDirection.Right)
            {
                countApplyOffset = 0;
                Points.ForEach(p => { if (p.OffsetInsideBounds(step, 0, bound, false)) countApplyOffset++; });

                if (countApplyOffset == Points.Count)
                {
                    Points.ForEach(p => p.OffsetInsideBounds(step, 0, bound, true));
                    ret = true;
                }
            }

            return ret;
        }

        /// <summary>
        /// Only the passed point is moved, and each requested direction is applied directly with no
        /// trial pass.
        /// </summary>
        public override bool MoveSelectedPoint(MoveDirection directions, CPoint selected, int step, int minx, int miny, int maxx, int maxy)
        {
            var extraDistance = IsLinkShape ? MovementDistance : 0;
            System.Drawing.Rectangle bound = new System.Drawing.Rectangle(minx + extraDistance, miny + extraDistance, maxx - 2 * extraDistance, maxy - 2 * extraDistance);
            // The copy taken before moving lets the result tell whether any offset took effect.
            var oldSelected = selected.Clone();
            if ((directions & MoveDirection.Up) == MoveDirection.Up)
            {
                selected.OffsetInsideBounds(0, -step, bound, true);
            }
            if ((directions & MoveDirection.Down) == MoveDirection.Down)
            {
                selected.OffsetInsideBounds(0, step, bound, true);
            }
            if ((directions & MoveDirection.Left) == MoveDirection.Left)
            {
                selected.OffsetInsideBounds(-step, 0, bound, true);
            }
            if ((directions & MoveDirection.Right) == MoveDirection.Right)
            {
                selected.OffsetInsideBounds(step, 0, bound, true);
            }

            return oldSelected != selected;
        }

        public override bool ChangeWidth(bool increase, int step, int minx, int miny, int maxx, int maxy)
        {
            // Steps below 4 are raised to 4, because the offsets below scale the step by at most a
            // quarter before truncating.
            if (step < 4) step = 4;
            int w = Width;
            // A shape with no width can still grow but can't shrink.
            if (w <= 0 && !increase) return false;

            var extraDistance = IsLinkShape ? MovementDistance : 0;
            System.Drawing.Rectangle bound = new System.Drawing.Rectangle(minx + extraDistance, miny + extraDistance, maxx - 2 * extraDistance, maxy - 2 * extraDistance);

            var c = Center;
            var points = Points.Select(x => x.Clone()).ToList();
            // Points at or left of the center make up the left side, and points right of it the
            // right side; they are the shape's own point objects, so offsets applied through these
            // lists move the shape.
            List<CPoint> left = Points.Where(x => x.X <= c.X).ToList();
            List<CPoint> right = Points.Where(x => x.X > c.X).ToList();

            int countBefore = 0, countAfter = 0;
            bool ret = false;

            // Each point moves by its distance from the center divided by 2w, times the step.
            // Example: w 100, center x 50, step 4: a point at x 0 moves by (int)(0.25*-4) = -1
            // when growing, a point at x 100 moves by +1, and a point on the center doesn't move.
            left.ForEach(x => { if (x.OffsetInsideBounds((int)(((c.X - x.X) / (double)(w) / 2) * (increase ? (-1) * step : step)), 0, bound, false)) countBefore++; });
            right.ForEach(x => { if (x.OffsetInsideBounds((int)(((x.X - c.X) / (double)(w) / 2) * (increase ? step : (-1) * step)), 0, bound, false)) countAfter++; });

            // Each side is applied on its own, so a side blocked by the bound stays put while the
            // other side still moves.
            if (countBefore == left.Count)
            {
                left.ForEach(x =>
                {
                    // The actual move uses Offset, so the bound is enforced only by the trial pass
                    // above.
                    x.Offset((int)(((c.X - x.X) / (double)(w) / 2) * (increase ? (-1) * step : step)), 0);
                });

                ret = true;
            }

            if (countAfter == right.Count)
            {
                right.ForEach(x =>
                {
                    x.Offset((int)(((x.X - c.X) / (double)(w) / 2) * (increase ? step : (-1) * step)), 0);
                });
                ret = true;
            }

            // A resize that leaves zero width or height is undone. The shape gets the cloned
            // snapshot, so point objects held from before the call no longer belong to it.
            if (ret && (Width <= 0 || Height <= 0))
            {
                ret = false;
                Points = points;
            }

            return ret;
        }

        /// <summary>
        /// Same scheme as ChangeWidth, along Y: points at or above the center are the top side, and
        /// a zero width or height after the change restores the snapshot.
        /// </summary>
        public override bool ChangeHeight(bool increase, int step, int minx, int miny, int maxx, int maxy)
        {
            if (step < 4) step = 4;
            int h = Height;
            if (h <= 0 && !increase) return false;

            var extraDistance = IsLinkShape ? MovementDistance : 0;
            System.Drawing.Rectangle bound = new System.Drawing.Rectangle(minx + extraDistance, miny + extraDistance, maxx - 2 * extraDistance, maxy - 2 * extraDistance);

            var c = Center;
            List<CPoint> points = Points.Select(x => x.Clone()).ToList();
            List<CPoint> top = Points.Where(x => x.Y <= c.Y).ToList();
            List<CPoint> bottom = Points.Where(x => x.Y > c.Y).ToList();

            int countBefore = 0, countAfter = 0;
            bool ret = false;

            top.ForEach(x => { if (x.OffsetInsideBounds(0, (int)(((c.Y - x.Y) / (double)(h) / 2) * (increase ? (-1) * step : step)), bound, false)) countBefore++; });
            bottom.ForEach(x => { if (x.OffsetInsideBounds(0, (int)(((x.Y - c.Y) / (double)(h) / 2) * (increase ? step : (-1) * step)), bound, false)) countAfter++; });

            if (countBefore == top.Count)
            {
                top.ForEach(x =>
                {
                    x.Offset(0, (int)(((c.Y - x.Y) / (double)(h) / 2) * (increase ? (-1) * step : step)));
                });
                ret = true;
            }

            if (countAfter == bottom.Count)
            {
                bottom.ForEach(x =>
                {
                    x.Offset(0, (int)(((x.Y - c.Y) / (double)(h) / 2) * (increase ? step : (-1) * step)));

                });
                ret = true;
            }

            if (ret && (Width <= 0 || Height <= 0))
            {
                ret = false;
                Points = points;
            }

            return ret;
        }

        public override Interfaces.IShape ApplayTransformation(Transformation transformation)
        {
            // The transformation is applied to a clone and the clone is returned, so the original
            // shape is left unchanged; if the clone isn't a Shape, null is returned.
            Shape shape = Clone() as Shape;
            shape?.InternalApplayTransformation(transformation);
            return shape;
        }

    }
}
