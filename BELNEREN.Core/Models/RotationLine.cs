/*
 * Decides whether a captured image shows the guided picture rotated, using a line between the
 * centers of two link shapes. Both shapes are located in the captured image at the same time, and
 * each is moved by its own transformation. The angle between the old and new center lines becomes
 * the rotation angle. A rotation center is then chosen from whichever end stayed put, or is
 * computed from both lines. Whenever a check fails, the caller gets a default RotationValue with
 * angle 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BELNEREN.Core.Extensions;
using BELNEREN.Core.Helpers;

namespace BELNEREN.Core.Models
{
    /// <summary>
    /// The line's end shapes are referred to by ID only, so every check looks them up again in the
    /// list passed in.
    /// </summary>
    public class RotationLine
    {
        public bool Enabled { get; set; } = false;
        public string StartShapeId { get; set; }
        public string EndShapeId { get; set; }

        /// <summary>
        /// The unit matches whatever MathHelper.CalculateAngle returns, since the two values are
        /// compared directly.
        /// </summary>
        private const double MIN_ANGLE = 0.1;
        /// <summary>
        /// A disabled line, or one missing either shape ID, makes CheckForRotation return the
        /// default value without touching the images.
        /// </summary>
        public bool IsActive => Enabled && !StartShapeId.IsEmpty() && !EndShapeId.IsEmpty();

        // Checks if the user rotated the guided picture based on this line. 
        public async Task<RotationValue> CheckForRotation(List<BELNEREN.Core.Interfaces.IShape> shapes, BELNEREN.Core.Interfaces.IImage sourceImage, BELNEREN.Core.Interfaces.IImage capturedImage, double threshold)
        {
            // This default (Angle 0, a fresh CPoint center) is what every early exit below
            // returns.
            RotationValue result = new RotationValue();

            if (IsActive && shapes != null && shapes.Count > 0 && sourceImage != null && !sourceImage.IsEmpty && capturedImage != null && !capturedImage.IsEmpty)
            {
                // FirstOrDefault takes the first shape with a matching ID, so with duplicate IDs
                // only the first is used; if both IDs are the same, one shape is measured twice.
                var startShape = shapes.FirstOrDefault(x => x.ID == StartShapeId);
                var endShape = shapes.FirstOrDefault(x => x.ID == EndShapeId);

                if (startShape != null && !startShape.IsEmpty && startShape.IsLinkShape && endShape != null && !endShape.IsEmpty && endShape.IsLinkShape)
                {
                    BELNEREN.Core.Models.Transform.ShapeTransformation startTrans = null, endTrans = null;

                    // The two calculations run at the same time, and each continuation stores its
                    // result in a local variable; if a calculation faults, r.Result throws inside
                    // its continuation and the await below rethrows it.
                    List<Task> tasks = new List<Task>()
                    {

                        sourceImage.CalculateShapeTransformation(capturedImage, startShape, threshold).ContinueWith(r => { startTrans = r.Result; }),
                        sourceImage.CalculateShapeTransformation(capturedImage, endShape, threshold).ContinueWith(r => { endTrans = r.Result; }),
                    };

                    await Task.WhenAll(tasks.ToArray());

                    // The calculation goes on only when both shapes were found and at least one
                    // has a non-empty transformation; if neither moved nor scaled, the result
                    // stays at angle 0.
                    if (startTrans != null && endTrans != null && (!startTrans.Transformation.IsEmpty || !endTrans.Transformation.IsEmpty))
                    {
                        // ApplayTransformation returns moved copies, so the original shapes keep
                        // their centers for the comparison below.
                        BELNEREN.Core.Interfaces.IShape nStartShape = startShape.ApplayTransformation(startTrans.Transformation);
                        BELNEREN.Core.Interfaces.IShape nEndShape = endShape.ApplayTransformation(endTrans.Transformation);

                        // create the two lines between the points
                        CPoint p1 = startShape.Center, p2 = endShape.Center, np1 = nStartShape.Center, np2 = nEndShape.Center;

                        // calculate the angle between the two lines. Only if the angle is smaller than
                        // MIN_ANGLE we wont calculate a transfomation.                           
                        double a = MathHelper.CalculateAngle(p1, p2, np1, np2);
                        // Angles of MIN_ANGLE or less either way are treated as noise and leave the
                        // result at zero.
                        if (Math.Abs(a) > MIN_ANGLE)
                        {
                            // Truncates toward zero at two decimals: 1.237 becomes (int)123.7 =
                            // 123, giving 1.23, and -0.457 becomes -0.45.
                            result.Angle = (int)(a * 100) / 100.0d;

                            // Truncation can only push a value toward zero, so this check only
                            // matters for angles that end up at zero.
                            if (result.Angle != 0)
                            {
                                // If one end's center compares equal to its moved position, that
                                // end is the pivot, and the calculation from both lines is
                                // skipped.
                                if (p1 == np1)
                                {
                                    result.Center = p1;
                                }
                                else if (p2 == np2)
                                {
                                    result.Center = p2;
                                }
                                else
                                {
                                    result.Center = MathHelper.CalculateRotationCenter(p1, p2, np1, np2);
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Copies only the configuration properties; the line holds no other state.
        /// </summary>
        public RotationLine Clone()
        {
            return new RotationLine()
            {
                Enabled = Enabled,
                EndShapeId = EndShapeId,
                StartShapeId = StartShapeId
            };
        }

    }
}
