/*
 * Wraps one colour so a descriptor can list several clusters.
 */
namespace Telvonex.OptimizerCommon.Metadata.Analytics
{
    public class ColorCluster
    {
        public Color Color { get; set; }
    }
}
