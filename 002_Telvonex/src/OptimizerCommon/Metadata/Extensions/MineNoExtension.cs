/*
 * Holds the name-value properties of the MineNo extension element.
 */
namespace Telvonex.OptimizerCommon.Metadata.Extensions
{
    using System.Collections.Generic;

    public class MineNoExtension
    {
        public List<Property> Properties { get; set; }
    }
}
