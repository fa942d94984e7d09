/*
 * Clothing of a detected person, split into upper and lower garments.
 */
namespace Telvonex.OptimizerCommon.Metadata.Analytics
{
    public class Clothing
    {
        public Tops Tops { get; set; }

        public Bottoms Bottoms { get; set; }
    }
}
