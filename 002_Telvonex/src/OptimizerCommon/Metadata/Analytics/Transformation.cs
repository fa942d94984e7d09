/*
 * Pairs a translation with a scale in one serializable object.
 */
namespace Telvonex.OptimizerCommon.Metadata.Analytics
{
    public class Transformation
    {
        public Translate Translate { get; set; }
        public Scale Scale { get; set; }
    }
}
