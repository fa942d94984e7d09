/*
 * Groups a radar object's polar position, velocity and size into one serializable object.
 */
namespace Telvonex.OptimizerCommon.Metadata.Analytics.RadarExtensions
{
    public class RadarObjectInfo
    {
        public PolarCoordinate PolarCoordinate { get; set; }
        public Velocity Velocity { get; set; }
        public Size Size { get; set; }
    }
}
