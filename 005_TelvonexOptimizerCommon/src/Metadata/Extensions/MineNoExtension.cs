/*
 * XML mapping for the MineNo extension's property list.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Telvonex.OptimizerCommon.Metadata.Extensions
{
    public class MineNoExtension
    {
        public List<Property> Properties { get; set; }
    }
}
