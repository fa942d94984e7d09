/*
 * Maps an analytics metadata XML stream onto plain classes for XmlSerializer. A VideoAnalytics
 * root holds Frames. Each Frame holds Objects, which carry appearance, behaviour, shape and parent
 * links, and ObjectTree entries, which record deletes, splits and merges. The root also holds
 * stream Extensions that carry consolidated tracks, and appearance extensions carry radar data,
 * both from the imported namespaces. Most types only hold data; the logic sits in a few computed,
 * XmlIgnore members that choose between two schema versions of an element, turn text into enum
 * members, pack colours into an RGB integer or measure rectangles.
 */
using Telvonex.OptimizerCommon.Metadata.Analytics.Consolidated;
using Telvonex.OptimizerCommon.Metadata.Analytics.RadarExtensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

namespace Telvonex.OptimizerCommon.Metadata.Analytics
{
	/// <summary>
	/// Motion of one detected object; Speed is nullable, so a frame without a Speed element reads
	/// as null rather than as zero.
	/// </summary>
	public class Behaviour
	{
		public double? Speed
		{
			get;
			set;
		}

		public Direction Direction
		{
			get;
			set;
		}
	}

    /// <summary>
    /// Everything known about how one object looks; each part is optional and stays null when its
    /// element is absent.
    /// </summary>
    [Localizable(false)]
    public class Appearance
	{
        public Shape Shape { get; set; }

        public ColorDescriptor Color { get; set; }

        public Class Class { get; set; }

        public VehicleInfo VehicleInfo { get; set; }

        public LicensePlateInfo LicensePlateInfo { get; set; }

        /// <remarks>
        /// For V0 this is ver10. For V1 this is ver20. 
        /// Read this way to make sure the code is independent of any namespace names used in the actual schema definition
        /// i.e. V0, V1
        /// </remarks>
        [XmlElement(ElementName = "HumanBody", Namespace = "http://www.onvif.org/ver10/schema")]
        public HumanBody HumanBodyNew { get; set; }

        /// <summary>
        /// Same element name as HumanBodyNew but in the ver20 humanbody namespace; the serializer
        /// uses the namespace to decide which of the two properties receives the element.
        /// </summary>
        [XmlElement(ElementName = "HumanBody", Namespace = "http://www.onvif.org/ver20/analytics/humanbody")]
        public HumanBody HumanBodyLegacy { get; set; }

        /// <summary>
        /// Computed, not serialized: the ver10 element wins when both are present, otherwise the
        /// ver20 one is used, and the result is null when neither was in the XML.
        /// </summary>
        [XmlIgnore]
        public HumanBody HumanBody => HumanBodyNew ?? HumanBodyLegacy;

        /// <summary>
        /// Binds the element named Extension, which carries location and radar data through
        /// AppearanceExtension.
        /// </summary>
        [XmlElement("Extension")]
        public AppearanceExtension AppearanceExtension { get; set; }
    }

    public class AppearanceExtension
    {
        public GeoLocation GeoLocation { get; set; }
        /// <summary>
        /// Radar data is only read from an element qualified with this namespace; the same element
        /// name in another namespace is not bound here.
        /// </summary>
        [XmlElement(Namespace = "http://www.telvonex.com/2017/radar/axrt")]
        public RadarObjectInfo RadarObjectInfo { get; set; }
    }

    [Localizable(false)]
    public class Bottoms
    {
        /// <remarks>
        /// For V0 this is ver10. For V1 this is ver20. 
        /// Read this way to make sure the code is independent of any namespace names used in the actual schema definition
        /// i.e. V0, V1
        /// </remarks>
        [XmlElement(ElementName = "Color", Namespace = "http://www.onvif.org/ver20/analytics/humanbody")]
        public ColorDescriptor ColorNew { get; set; }

        /// <summary>
        /// Same element name in the ver10 namespace; Color below falls back to it only when the
        /// ver20 element is missing.
        /// </summary>
        [XmlElement(ElementName = "Color", Namespace = "http://www.onvif.org/ver10/schema")]
        public ColorDescriptor ColorLegacy { get; set; }

        /// <summary>
        /// Unlike Appearance.HumanBody, here the ver20 element takes priority over the ver10 one.
        /// </summary>
        [XmlIgnore]
        public ColorDescriptor Color => ColorNew ?? ColorLegacy;
    }

    /// <summary>
    /// Object classification: a candidate with a likelihood, plus a textual type that
    /// StringLikelihood resolves to ObjectType.
    /// </summary>
    public class Class
	{
		public ClassCandidate ClassCandidate
		{
			get;
			set;
		}

		public StringLikelihood<ObjectType> Type
		{
			get;
			set;
		}
	}

	public class ClassCandidate
	{
		/// <summary>
		/// XmlSerializer needs a parameterless constructor; chaining to ClassType.Other means a
		/// missing Type element leaves the candidate as Other rather than default(ClassType).
		/// </summary>
		public ClassCandidate() : this(ClassType.Other)
		{
		}

		public ClassCandidate(ClassType type)
		{
			ClassType = type;
		}

		/// <summary>
		/// Read from a Type element, not an attribute; its text must match a ClassType member name
		/// or deserialization fails.
		/// </summary>
		[XmlElement("Type")]
		public ClassType ClassType
		{
			get;
			set;
		}

		public float Likelihood
		{
			get;
			set;
		}
	}

	public class Clothing
	{
		public Tops Tops
		{
			get;
			set;
		}

		public Bottoms Bottoms
		{
			get;
			set;
		}
	}

    /// <remarks>
    /// Can't make it a struct due to Activator.CreateInstance(type) does not even work with casting to object 
    /// it yields ArgumentException: Type System.Drawing.Color is not valid because it is an a struct or interface
    /// </remarks>
    [Localizable(false)]
    public class Color
    {
        [XmlAttribute(AttributeName ="X")]
        public double X { get; set; }

        [XmlAttribute(AttributeName = "Y")]
        public double Y { get; set; }

        [XmlAttribute(AttributeName = "Z")]
        public double Z { get; set; }

        [XmlAttribute(AttributeName = "Colorspace")]
        public string Colorspace { get; set; }

        /// <summary>
        /// Packs the three components into one 24-bit RGB integer, with X in bits 16 to 23, Y in
        /// bits 8 to 15 and Z in bits 0 to 7.
        /// </summary>
        public int ToRgbHexValue()
        {
            // A null or empty Colorspace is taken as RGB; any other name, including lower-case
            // rgb, throws.
            if (!string.IsNullOrEmpty(Colorspace) && Colorspace != "RGB")
            {
                string message = $"Colorspace \"{Colorspace}\" not supported";
                throw new NotImplementedException(message);
            }
            // Each component is truncated to int before shifting; for example X=255, Y=128, Z=0
            // gives 0xFF8000, which is 16744448.
            return ((int)X << 16) | ((int)Y << 8) | (int)Z;
        }
    }

    public class ColorCluster
    {
        public Color Color { get; set; }
    }

    public class ColorDescriptor
    {
        /// <summary>
        /// One list entry per ColorCluster element, in document order.
        /// </summary>
        [XmlElement(ElementName = "ColorCluster", Namespace = "http://www.onvif.org/ver10/schema")]
        public List<ColorCluster> ColorClusters { get; set; }
    }

    /// <summary>
    /// Heading of an object's movement as yaw and pitch attributes; the values are stored as read,
    /// with no unit conversion.
    /// </summary>
    public class Direction
	{
		[XmlAttribute(AttributeName = "yaw")]
		public double Yaw
		{
			get;
			set;
		}

		[XmlAttribute(AttributeName = "pitch")]
		public double Pitch
		{
			get;
			set;
		}
	}

	public class LicensePlateInfo
	{
		public string PlateNumber
		{
			get;
			set;
		}

		public string CountryCode
		{
			get;
			set;
		}
	}

	/// <summary>
	/// Same content as Frame, but it deserializes from a root element named SampleFrame.
	/// </summary>
	[XmlRoot("SampleFrame", Namespace = "http://www.onvif.org/ver10/schema")]
	public class SampleFrame : Frame
	{
	}

	/// <summary>
	/// One analytics frame: its timestamp and source as attributes, an optional coordinate
	/// Transformation, and repeated Object and ObjectTree elements collected into the two lists.
	/// </summary>
	[XmlRoot("Frame", Namespace = "http://www.onvif.org/ver10/schema")]
    public class Frame
	{
        [XmlAttribute(AttributeName = "UtcTime")]
        public DateTime UtcTime { get; set; }

		[XmlAttribute(AttributeName = "Source")]
		public string Source
		{
			get;
			set;
		}

		public Transformation Transformation
		{
			get;
			set;
		}

		/// <summary>
		/// Object elements sit directly under Frame with no wrapper element, so XmlElement is used
		/// rather than XmlArray.
		/// </summary>
		[XmlElement("Object")]
		public List<FrameObject> ObjectList
		{
			get;
			set;
		}

		[XmlElement("ObjectTree")]
		public List<ObjectTree> ObjectTreeList
		{
			get;
			set;
		}
	}

    public class FrameObject
    {
        [XmlAttribute(AttributeName = "ObjectId")]
        public int ObjectId { get; set; }

        /// <summary>
        /// Defaults to -1, which HasParent treats as having no parent, so objects whose XML omits
        /// the Parent attribute read as roots.
        /// </summary>
        [XmlAttribute(AttributeName = "Parent")]
		public int ParentId
        {
            get;
            set;
        } = -1;

        public Appearance Appearance { get; set; }

		public Behaviour Behaviour
		{
			get;
			set;
		}

        public double VelocityX { get; set; }

        public double VelocityY { get; set; }

        [XmlIgnore]
        public bool HasParent => ParentId != -1;

        /// <summary>
        /// DeviceUtcTime, VmsUtcTime and Transformation are not part of the XML; they keep default
        /// values until code assigns them.
        /// </summary>
        [XmlIgnore]
        public DateTime DeviceUtcTime { get; set; }

        [XmlIgnore]
        public DateTime VmsUtcTime { get; set; }

        [XmlIgnore]
        public Transformation Transformation { get; set; }
    }

	/// <summary>
	/// Position as lon, lat and elevation attributes, stored as given with no range checks.
	/// </summary>
	public class GeoLocation
	{
		[XmlAttribute(AttributeName = "lon")]
		public double Longitude
		{
			get;
			set;
		}

		[XmlAttribute(AttributeName = "lat")]
		public double Latitude
		{
			get;
			set;
		}

		[XmlAttribute(AttributeName = "elevation")]
		public double Elevation
		{
			get;
			set;
		}
	}

	/// <summary>
	/// Clothing is read only from the ver20 humanbody namespace, whichever namespace the HumanBody
	/// element itself used.
	/// </summary>
	public class HumanBody
	{
		[XmlElement(Namespace = "http://www.onvif.org/ver20/analytics/humanbody")]
		public Clothing Clothing
		{
			get;
			set;
		}
	}

	/// <summary>
	/// Lists the object ids before (from) and after (to) a split or merge; each from or to element
	/// adds one ObjectId.
	/// </summary>
	public class MergeSplitInfo
	{
		[XmlElement("from")]
		public List<ObjectId> FromList
		{
			get;
			set;
		}

		[XmlElement("to")]
		public List<ObjectId> ToList
		{
			get;
			set;
		}
	}

	/// <summary>
	/// Wraps an id so it can appear as an XML element with an ObjectId attribute, and compares by
	/// value on Id.
	/// </summary>
	public class ObjectId
	{
		[XmlAttribute(AttributeName = "ObjectId")]
		public int Id
		{
			get;
			set;
		}

		/// <summary>
		/// Goes through EqualityComparer.Default, which handles nulls before calling Equals: two
		/// nulls are equal, and null against an instance is not.
		/// </summary>
		public static bool operator ==(ObjectId left, ObjectId right)
		{
			return EqualityComparer<ObjectId>.Default.Equals(left, right);
		}

		public static bool operator !=(ObjectId left, ObjectId right)
		{
			return !(left == right);
		}

		/// <summary>
		/// Only another ObjectId with the same Id is equal; any other type or null gives false.
		/// </summary>
		public override bool Equals(object obj)
		{
			ObjectId objectId = obj as ObjectId;
			return objectId != null && Id == objectId.Id;
		}

		/// <summary>
		/// Equal Ids give equal hashes, consistent with Equals, so the type works as a key in
		/// dictionaries and hash sets.
		/// </summary>
		public override int GetHashCode()
		{
			return 2108858624 + Id.GetHashCode();
		}

		public override string ToString()
		{
			return Id.ToString();
		}
	}

	public class ObjectTree
	{
		/// <summary>
		/// Lists start empty, so a tree without Delete, Split or Merge elements exposes empty lists
		/// instead of null.
		/// </summary>
		public ObjectTree()
		{
			DeleteList = new List<ObjectId>();
			SplitList = new List<MergeSplitInfo>();
			MergeList = new List<MergeSplitInfo>();
		}

		[XmlElement("Delete")]
		public List<ObjectId> DeleteList
		{
			get;
			set;
		}

		[XmlElement("Split")]
		public List<MergeSplitInfo> SplitList
		{
			get;
			set;
		}

		[XmlElement("Merge")]
		public List<MergeSplitInfo> MergeList
		{
			get;
			set;
		}
	}

	public class Polygon
	{
		/// <summary>
		/// Each Point element becomes one Vector, kept in document order.
		/// </summary>
		[XmlElement("Point")]
		public List<Vector> PointList
		{
			get;
			set;
		}
	}

    public class Rectangle
    {
        [XmlAttribute(AttributeName = "left")]
        public double Left { get; set; }

        [XmlAttribute(AttributeName = "top")]
        public double Top { get; set; }

        [XmlAttribute(AttributeName = "right")]
        public double Right { get; set; }

        [XmlAttribute(AttributeName = "bottom")]
        public double Bottom { get; set; }

        /// <summary>
        /// Absolute horizontal extent whatever the order of Left and Right: left 0.6 with right 0.2
        /// gives 0.4, as does left 0.2 with right 0.6.
        /// </summary>
        [XmlIgnore]
        internal double Width
        {
            get
            {
                if (Right > Left)
                {
                    return Right - Left;
                }
                return Left - Right;
            }
        }

        /// <summary>
        /// Same rule for the vertical edges, so the result holds whichever way the y axis runs.
        /// </summary>
        [XmlIgnore]
        internal double Height
        {
            get
            {
                if (Bottom > Top)
                {
                    return Bottom - Top;
                }
                return Top - Bottom;
            }
        }
    }

    public class Scale
    {
        [XmlAttribute(AttributeName = "x")]
        public double X { get; set; }

        [XmlAttribute(AttributeName = "y")]
        public double Y { get; set; }
    }

	public class Shape
	{
		public Rectangle BoundingBox
		{
			get;
			set;
		}

		public Vector CenterOfGravity
		{
			get;
			set;
		}

		public Polygon Polygon
		{
			get;
			set;
		}
	}

    /// <summary>
    /// Keeps the raw text of a classification element together with its Likelihood attribute; Name
    /// turns that text into a member of enum T on every read.
    /// </summary>
    public class StringLikelihood<T>
    {        
        [XmlText]
        public string Text
        {
            get;
            set;
        }
        
        [XmlIgnore]
        public T Name
        {
            get
            {
                // Enum.GetValues throws ArgumentException if T is not an enum, and it orders
                // members by their underlying value.
                var enumValues = Enum.GetValues(typeof(T));
                foreach (object v in enumValues)
                {
                    // Exact, case-sensitive name match, so the text "human" does not match a
                    // member named Human.
                    if (v.ToString() == Text)
                    {
                        return (T)v;
                    }
                }
                // With no match, including null Text, the result is the member with the lowest
                // underlying value rather than an error.
                return (T)enumValues.GetValue(0);
            }
        }

        [XmlAttribute(AttributeName = "Likelihood")]
        public float Likelihood
        {
            get;
            set;
        }
    }

    [Localizable(false)]
    public class Tops
    {
        /// <remarks>
        /// For V0 this is ver10. For V1 this is ver20. 
        /// Read this way to make sure the code is independent of any namespace names used in the actual schema definition
        /// i.e. V0, V1
        /// </remarks>
        [XmlElement(ElementName = "Color", Namespace = "http://www.onvif.org/ver20/analytics/humanbody")]
        public ColorDescriptor ColorNew { get; set; }

        [XmlElement(ElementName = "Color", Namespace = "http://www.onvif.org/ver10/schema")]
        public ColorDescriptor ColorLegacy { get; set; }

        /// <summary>
        /// Same rule as Bottoms.Color: the ver20 element is used first, then the ver10 one.
        /// </summary>
        [XmlIgnore]
        public ColorDescriptor Color => ColorNew ?? ColorLegacy;
    }

    /// <summary>
    /// Translate and Scale as read from the frame; nothing in this type applies them to
    /// coordinates.
    /// </summary>
    public class Transformation
	{
		public Translate Translate
		{
			get;
			set;
		}

		public Scale Scale
		{
			get;
			set;
		}
	}
    public class Translate
	{
		[XmlAttribute(AttributeName = "x")]
		public double X
		{
			get;
			set;
		}

		[XmlAttribute(AttributeName = "y")]
		public double Y
		{
			get;
			set;
		}
	}

	public class Vector
	{
		/// <summary>
		/// Parameterless constructor for XmlSerializer; the other constructor is for code that
		/// builds points directly.
		/// </summary>
		public Vector()
		{
		}

		public Vector(double x, double y)
		{
			X = x;
			Y = y;
		}

		[XmlAttribute(AttributeName = "x")]
		public double X
		{
			get;
			set;
		}

		[XmlAttribute(AttributeName = "y")]
		public double Y
		{
			get;
			set;
		}
	}

	public class VehicleInfo
	{
		public StringLikelihood<VehicleType> Type
		{
			get;
			set;
		}
	}

	/// <summary>
	/// Root of the stream document: its Frame and Extension children are collected directly,
	/// without wrapper elements, into the two lists.
	/// </summary>
	[XmlRoot("VideoAnalytics", Namespace = "http://www.onvif.org/ver10/schema")]
	public class VideoAnalytics
	{
		[XmlElement("Frame", Namespace = "http://www.onvif.org/ver10/schema")]
		public List<Frame> Frames
		{
			get;
			set;
		}

		[XmlElement("Extension", Namespace = "http://www.onvif.org/ver10/schema")]
		public List<VideoAnalyticsStreamExtension> Extensions
		{
			get;
			set;
		}
    }

    /// <summary>
    /// This is the wrapper containing the Consolidated Metadata Tracks
    /// </summary>
    /// <example>
    /// <Extension>
    ///     <AnalyticsObjectDescription Version="0.0.1">
    ///         <Track>
    ///             <ID>71b19b63-9de4-deb7-520f-2b049f8dddfb</ID>
    ///             <StartTime>2024-06-10T08:35:13.1062446Z</StartTime>
    ///             <EndTime>2024-06-10T08:35:54.396927Z</EndTime>
    ///             <Classes>
    ///                 <Class Type="Vehicle" Score="0.8">
    ///                     <Colors>
    ///                         <Color Name="Blue" Score="1" />
    ///                         <Color Name="Black" Score="0.19" />
    ///                     </Colors>
    ///                 </Class>
    ///                 <Class Type="Vehicle.PassengerCar" Score="1" />
    ///             </Classes>
    ///             <Observations>
    ///                 <Observation Timestamp="2024-06-10T08:35:13.1062446Z">
    ///                     <BoundingBox Xmin="0.6226874" Ymin="0.28745332" Xmax="0.636639" Ymax="0.35719097" />
    ///                 </Observation>
    ///                 <Observation Timestamp="2024-06-10T08:35:13.1456061Z">
    ///                     <BoundingBox Xmin="0.6232543" Ymin="0.2874135" Xmax="0.6373511" Ymax="0.3574493" />
    ///                 </Observation>
    ///                 <Observation Timestamp="2024-06-10T08:35:13.5696854Z">
    ///                     <BoundingBox Xmin="0.6332821" Ymin="0.25971967" Xmax="0.6473557" Ymax="0.32607093" />
    ///                 </Observation>
    ///             </Observations>
    ///         </Track>
    ///     </AnalyticsObjectDescription>
    /// </Extension>
    /// </example>
    [XmlRoot("Extension", Namespace = "http://www.onvif.org/ver10/schema")]
	public class VideoAnalyticsStreamExtension
	{
        /// <summary>
        /// This is the wrapper for the stream-level element of the consolidated metadata track.
        /// </summary>
		[XmlElement("AnalyticsObjectDescription", Namespace = "http://www.telvonex.com/2024/am/axcmt")]
		public AnalyticsObjectDescription AnalyticsObjectDescription
		{
			get;
			set;
		}
    }
}
