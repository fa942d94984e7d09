/*
 * Object ids before and after a merge or split, from repeated lowercase from and to elements.
 */
namespace Telvonex.OptimizerCommon.Metadata.Analytics
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    public class MergeSplitInfo
    {
        [XmlElement("from")]
        public List<ObjectId> FromList { get; set; }

        [XmlElement("to")]
        public List<ObjectId> ToList { get; set; }
    }
}
