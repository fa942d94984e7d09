/*
 * Lists tracking changes in a frame: deleted object ids plus split and merge records, each from
 * repeated elements.
 */
namespace Telvonex.OptimizerCommon.Metadata.Analytics
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    public class ObjectTree
    {
        /// <summary>
        /// Starts every list empty so items can be added without null checks.
        /// </summary>
        public ObjectTree()
        {
            DeleteList = new List<ObjectId>();
            SplitList = new List<MergeSplitInfo>();
            MergeList = new List<MergeSplitInfo>();
        }

        [XmlElement("Delete")]
        public List<ObjectId> DeleteList { get; set; }

        [XmlElement("Split")]
        public List<MergeSplitInfo> SplitList { get; set; }

        [XmlElement("Merge")]
        public List<MergeSplitInfo> MergeList { get; set; }
    }
}
