/*
 * Converts MIP analytics bounding boxes into the optimizer's rectangle coordinates and measures
 * distances between points.
 */
using System;

namespace Telvonex.OptimizerCommon.Metadata.VideoObjectSearch
{
    public class VideoObjectHelper
    {
        /// <summary>
        /// Create a rectangle to the optimizer's coordinate system from a rectangle in the MIP 
        /// </summary>
        public static Rectangle CreateRectangle(Analytics.Rectangle boundingBox, Analytics.Transformation transformation = null)
        {
            // Each coordinate is first shifted by Translate and then multiplied by Scale, per
            // axis.
            if (transformation != null)
            {
                boundingBox = new Analytics.Rectangle
                {
                    Left = (boundingBox.Left + transformation.Translate.X) * transformation.Scale.X,
                    Top = (boundingBox.Top + transformation.Translate.Y) * transformation.Scale.Y,
                    Right = (boundingBox.Right + transformation.Translate.X) * transformation.Scale.X,
                    Bottom = (boundingBox.Bottom + transformation.Translate.Y) * transformation.Scale.Y
                };
            }

            // Maps x from -1..1 to 0..1 and flips y: a top of 1 becomes 0, a bottom of -1 becomes
            // 1, and 0 becomes 0.5 on both axes.
            return new Rectangle(
                (float)((boundingBox.Left + 1) / 2),
                (float)((boundingBox.Top - 1) / -2),
                (float)((boundingBox.Right + 1) / 2),
                (float)((boundingBox.Bottom - 1) / -2));
        }

        public static float CalculateDistance(Point p1, Point p2)
        {
            var v = new Analytics.Vector(p2.X - p1.X, p2.Y - p1.Y);
            // Euclidean length of the difference; for example, (0,0) to (3,4) gives 5.
            return (float)Math.Sqrt(v.X * v.X + v.Y * v.Y);
        }
    }
}
