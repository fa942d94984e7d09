/*
 * One analytics frame in the ONVIF schema namespace: time and source as attributes, an optional
 * transformation, and repeated Object and ObjectTree elements gathered into lists.
 */
namespace Telvonex.OptimizerCommon.Metadata.Analytics
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    [XmlRoot("Frame", Namespace = "http://www.onvif.org/ver10/schema")]
    public class Frame
    {
        [XmlAttribute(AttributeName = "UtcTime")]
        public DateTime UtcTime { get; set; }

        [XmlAttribute(AttributeName = "Source")]
        public string Source { get; set; }

        public Transformation Transformation { get; set; }

        /// <summary>
        /// Listed flat, with no wrapper element.
        /// </summary>
        [XmlElement("Object")]
        public List<FrameObject> ObjectList { get; set; }

        [XmlElement("ObjectTree")]
        public List<ObjectTree> ObjectTreeList { get; set; }
    }
}
