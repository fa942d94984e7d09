/*
 * Human-specific appearance, holding only the clothing description.
 */
namespace Telvonex.OptimizerCommon.Metadata.Analytics
{
    public class HumanBody
    {
        public Clothing Clothing { get; set; }
    }
}
