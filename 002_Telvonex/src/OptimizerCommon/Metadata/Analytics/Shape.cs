/*
 * Where an object is: bounding box, centre of gravity and outline polygon.
 */
namespace Telvonex.OptimizerCommon.Metadata.Analytics
{
    public class Shape
    {
        public Rectangle BoundingBox { get; set; }

        public Vector CenterOfGravity { get; set; }

        public Polygon Polygon { get; set; }
    }
}
