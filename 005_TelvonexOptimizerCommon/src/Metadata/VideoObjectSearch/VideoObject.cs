/*
 * Represents one detected object over a time span, with its identity, class, tracking, colours,
 * movement and licence-plate data, and a tree of child objects. All of it is serialized under
 * short names. Times are stored in UTC, and equality rests on the id plus the start time to the
 * second. Helpers read a property across the whole tree or pick a colour that fits the object's
 * class.
 */
using System;
using System.Collections.Generic;
using Telvonex.OptimizerCommon.Persistence.Json;
using Telvonex.OptimizerCommon.Util;
using Newtonsoft.Json;
using System.Reflection;
using System.Runtime.Serialization;

namespace Telvonex.OptimizerCommon.Metadata.VideoObjectSearch
{
    [DataContract]
    [System.ComponentModel.Localizable(false)]
    public class VideoObject
    {
        [JsonConstructor]
        public VideoObject(SourceObjectId id, SourceObjectId parentId, List<VideoObject> children, DateTime startTimeUtc,
            DateTime endTimeUtc, DateTime highlightTimeUtc, SafeEnum<ObjectClassType> objectClassType, ObjectTrackingInfo objectTrackingInfo, List<ColorDescriptor> colorDescriptors,
            AbsoluteMovement absoluteMovement, LicensePlateInfo licensePlateInfo)
        {
            Id = id;
            ParentId = parentId;
            // A null child list becomes empty, so GetAllValues can iterate children without a null
            // check.
            Children = children ?? new List<VideoObject>();
            // ToUniversalTime leaves UTC values unchanged and treats Unspecified values as local
            // time, converting them.
            StartTimeUtc = startTimeUtc.ToUniversalTime();
            EndTimeUtc = endTimeUtc.ToUniversalTime();
            HighlightTimeUtc = highlightTimeUtc.ToUniversalTime();
            ObjectClassType = objectClassType;
            ObjectTrackingInfo = objectTrackingInfo;
            ColorDescriptors = colorDescriptors;
            AbsoluteMovement = absoluteMovement;
            LicensePlateInfo = licensePlateInfo;
        }

        [DataMember(Name = "Id")]
        public SourceObjectId Id { get; }

        [DataMember(Name = "ParentId")]
        public SourceObjectId ParentId { get; }

        [DataMember(Name = "Children")]
        public List<VideoObject> Children { get; }

        [DataMember(Name = "Start")]
        public DateTime StartTimeUtc { get; }

        [DataMember(Name = "End")]
        public DateTime EndTimeUtc { get; }

        /// <summary>
        /// Highlight is the only settable time, and it plays no part in equality.
        /// </summary>
        [DataMember(Name = "Highlight")]
        public DateTime HighlightTimeUtc { get; set; }

        [DataMember(Name = "ClassType")]
        [JsonConverter(typeof(SafeEnumConverter<ObjectClassType>))]
        public SafeEnum<ObjectClassType> ObjectClassType { get; }

        [DataMember(Name = "TrackingInfo")]
        public ObjectTrackingInfo ObjectTrackingInfo { get; }

        [DataMember(Name = "Colors")]
        public List<ColorDescriptor> ColorDescriptors { get; }

        [DataMember(Name = "Movement")]
        public AbsoluteMovement AbsoluteMovement { get; }

        [DataMember(Name = "LicensePlateInfo")]
        public LicensePlateInfo LicensePlateInfo { get; }

        /// <summary>
        /// Negative if the end precedes the start.
        /// </summary>
        public TimeSpan Duration => EndTimeUtc - StartTimeUtc;

        public List<T> GetAllValues<T>(string propertyName)
        {
            var retVal = new List<T>();
            // Looks the property up by name on the runtime type, so properties declared by a
            // subclass are found too.
            var property = this.GetType().GetProperty(propertyName);
            if (property == null)
            {
                throw new ArgumentException($"Property name {propertyName} does not exist");
            }
            // The cast throws InvalidCastException if T does not match the property type. Null
            // values are skipped, but a non-nullable value type is always added.
            var value = (T)property.GetValue(this, null);
            if (value != null)
            {
                retVal.Add(value);
            }
            // Children are visited depth first after the object itself, giving pre-order: parent,
            // then each child followed by its own descendants.
            foreach (var child in Children)
            {
                retVal.AddRange(child.GetAllValues<T>(propertyName));
            }
            return retVal;
        }

        public bool TryGetColor(ObjectColor colorType, out KnownColor knownColor)
        {
            // Unknown is the out value whenever false is returned.
            knownColor = KnownColor.Unknown;
            if (ColorDescriptors?.Count > 0)
            {
                switch (colorType)
                {
                    case ObjectColor.Any:
                        {
                            // Any takes the first descriptor, whatever the class.
                            knownColor = (KnownColor)ColorDescriptors[0].KnownColor;
                            return true;
                        }
                    case ObjectColor.Vehicle:
                        {
                            // Vehicle colour is reported only for the general vehicle class and
                            // its subtypes; any other class falls through to false.
                            if (ObjectClassType == Metadata.VideoObjectSearch.ObjectClassType.Vehicle ||
                                ObjectClassType == Metadata.VideoObjectSearch.ObjectClassType.Bike ||
                                ObjectClassType == Metadata.VideoObjectSearch.ObjectClassType.Car ||
                                ObjectClassType == Metadata.VideoObjectSearch.ObjectClassType.Bus ||
                                ObjectClassType == Metadata.VideoObjectSearch.ObjectClassType.Truck)
                            {
                                knownColor = (KnownColor)ColorDescriptors[0].KnownColor;
                                return true;
                            }
                            break;
                        }
                    case ObjectColor.ClothingUpper:
                        {
                            // For humans only, upper clothing is read from the first descriptor
                            // and lower clothing from the second. Lower clothing needs at least
                            // two descriptors.
                            if (ObjectClassType == Metadata.VideoObjectSearch.ObjectClassType.Human)
                            {
                                knownColor = (KnownColor)ColorDescriptors[0].KnownColor;
                                return true;
                            }
                            break;
                        }
                    case ObjectColor.ClothingLower:
                        {
                            if (ObjectClassType == Metadata.VideoObjectSearch.ObjectClassType.Human)
                            {
                                if (ColorDescriptors?.Count > 1)
                                {
                                    knownColor = (KnownColor)ColorDescriptors[1].KnownColor;
                                    return true;
                                }
                            }
                            break;
                        }
                }
            }
            return false;
        }

        public override bool Equals(object obj)
        {
            if (obj  is VideoObject other)
            {
                // Ids compare through their own Equals, and start times only to the whole second:
                // 10:00:00.2 and 10:00:00.9 are equal, but 10:00:00.9 and 10:00:01.1 are not.
                return Equals(Id, other.Id) && GetTotalSeconds(StartTimeUtc) == GetTotalSeconds(other.StartTimeUtc);
            }
            return false;
        }

        public override int GetHashCode()
        {
            var hashCode = -306615569;
            // Uses the same id and truncated seconds as Equals, so equal objects hash alike.
            hashCode = hashCode * -1521134295 + EqualityComparer<SourceObjectId>.Default.GetHashCode(Id);
            hashCode = hashCode * -1521134295 + GetTotalSeconds(StartTimeUtc).GetHashCode();
            return hashCode;
        }

        private long GetTotalSeconds(DateTime dateTime)
        {
            // Integer division drops the sub-second part of the tick count.
            return dateTime.Ticks / TimeSpan.TicksPerSecond;
        }
    }
}
