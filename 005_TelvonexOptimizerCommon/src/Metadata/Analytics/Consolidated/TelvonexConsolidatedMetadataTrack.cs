/*
 * Describes consolidated object tracks for XmlSerializer. An AnalyticsObjectDescription holds
 * Tracks, each with an id, a start and end time, optional speed bounds, the Classes assigned to
 * the object with scores and colours, and timed Observations with a bounding box. Every root
 * declared here uses the same custom namespace, and the types only hold data.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Telvonex.OptimizerCommon.Metadata.Analytics.Consolidated
{
    [XmlRoot("AnalyticsObjectDescription", Namespace = "http://www.telvonex.com/2024/am/axcmt")]
    public class AnalyticsObjectDescription
    {
        [XmlAttribute(AttributeName = "Version")]
        public string Version { get; set; }

        [XmlElement("Track")]
        public List<Track> Tracks { get; set; }
    }

    [XmlRoot("Track", Namespace = "http://www.telvonex.com/2024/am/axcmt")]
    public class Track
    {
        /// <summary>
        /// Read from an Id element as plain text; no format is enforced.
        /// </summary>
        public string Id { get; set; }

        [XmlElement("StartTime")]
        public DateTime StartTimeUtc { get; set; }

        [XmlElement("EndTime")]
        public DateTime EndTimeUtc { get; set; }

        /// <summary>
        /// Both speed bounds are nullable, so a track without these elements reads as null rather
        /// than as zero.
        /// </summary>
        public double? MaximumSpeed { get; set; }

        public double? MinimumSpeed { get; set; }

        public Classes Classes { get; set; }

        public Observations Observations { get; set; }
    }

    [XmlRoot("Observations", Namespace = "http://www.telvonex.com/2024/am/axcmt")]
    public class Observations
    {
        [XmlElement("Observation")]
        public List<Observation> Entries { get; set; }
    }

    [XmlRoot("Observation", Namespace = "http://www.telvonex.com/2024/am/axcmt")]
    public class Observation
    {
        [XmlAttribute(AttributeName = "Timestamp")]
        public DateTime TimestampUtc { get; set; }

        /// <summary>
        /// Uses Rectangle from the parent Analytics namespace, so its attribute mapping and its
        /// Width and Height members apply here too.
        /// </summary>
        public Rectangle BoundingBox { get; set; }
    }

    [XmlRoot("Classes", Namespace = "http://www.telvonex.com/2024/am/axcmt")]
    public class Classes
    {
        [XmlElement("Class")]
        public List<Class> Entries { get; set; }
    }

    /// <summary>
    /// Separate from Analytics.Class; inside this namespace the name resolves to this type, and in
    /// the parent namespace to the other one.
    /// </summary>
    [XmlRoot("Class", Namespace = "http://www.telvonex.com/2024/am/axcmt")]
    public class Class
    {
        [XmlAttribute(AttributeName = "Type")]
        public string Type { get; set; }

        [XmlAttribute(AttributeName = "Score")]
        public double Score { get; set; }

        /// <summary>
        /// Colors, UpperClothingColors and LowerClothingColors share the Color entry type and
        /// differ only in the element names they read.
        /// </summary>
        public Colors Colors { get; set; }

        public UpperClothingColors UpperClothingColors { get; set; }

        public LowerClothingColors LowerClothingColors { get; set; }
    }

    [XmlRoot("Colors", Namespace = "http://www.telvonex.com/2024/am/axcmt")]
    public class Colors
    {
        [XmlElement("Color")]
        public List<Color> Entries { get; set; }
    }

    [XmlRoot("LowerClothingColors", Namespace = "http://www.telvonex.com/2024/am/axcmt")]
    public class LowerClothingColors
    {
        [XmlElement("LowerClothingColor")]
        public List<Color> Entries { get; set; }
    }

    [XmlRoot("UpperClothingColors", Namespace = "http://www.telvonex.com/2024/am/axcmt")]
    public class UpperClothingColors
    {
        [XmlElement("UpperClothingColor")]
        public List<Color> Entries { get; set; }
    }

    /// <summary>
    /// Distinct from Analytics.Color: it holds a colour name and a score, not X, Y and Z
    /// components.
    /// </summary>
    [XmlRoot("Color", Namespace = "http://www.telvonex.com/2024/am/axcmt")]
    public class Color
    {
        /// <summary>
        /// Examples: 
        /// White
        /// Silver
        /// Grey
        /// Black
        /// Red
        /// Maroon
        /// Yellow
        /// Olive
        /// Lime
        /// Green
        /// Aqua
        /// Teal
        /// Blue
        /// Navy
        /// Fuchsia
        /// Purple
        /// </summary>
        [XmlAttribute(AttributeName = "Name")]
        public string Name { get; set; }

        [XmlAttribute(AttributeName = "Score")]
        public double Score { get; set; }
    }

}
