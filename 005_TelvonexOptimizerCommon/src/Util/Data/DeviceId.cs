/*
 * Identifies a device by the string form of its ObjectId. Equality and hashing use only that
 * string, so ids built from a string, an FQID or an Item are equal when the text matches. The type
 * converter lets strings become DeviceId values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Telvonex.OptimizerCommon.Util.Data
{
    [Localizable(false)]
    [TypeConverter(typeof(DeviceIdConverter))]
    [DataContract]
    public class DeviceId
    {
        [JsonConstructor]
        public DeviceId(string id)
        {
            Id = id;
        }

        public DeviceId(VideoOS.Platform.FQID fqid)
        {
            Id = fqid.ObjectId.ToString();
        }

        /// <summary>
        /// Takes the ObjectId from the item's FQID, so an id built from an Item equals one built
        /// from that item's FQID.
        /// </summary>
        public DeviceId(VideoOS.Platform.Item item)
        {
            Id = item.FQID.ObjectId.ToString();
        }

        [DataMember(Name = "Id")]
        public string Id { get; }

        public static bool operator ==(DeviceId left, DeviceId right)
        {
            // Goes through Equals, so two nulls are equal and a null is never equal to an
            // instance.
            return EqualityComparer<DeviceId>.Default.Equals(left, right);
        }

        public static bool operator !=(DeviceId left, DeviceId right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            var item = obj as DeviceId;

            if (item == null)
            {
                return false;
            }

            // Ordinal, case-sensitive comparison of the Id text.
            return Id == item.Id;
        }

        public override int GetHashCode()
        {
            // Derived only from Id, which keeps it consistent with Equals for use as a dictionary
            // key.
            return 2108858624 + EqualityComparer<string>.Default.GetHashCode(Id);
        }

        public override string ToString()
        {
            return Id.ToString();
        }
    }

    /// <summary>
    /// Converts strings into DeviceId, for example when a string must become a DeviceId key; other
    /// source types go to the base converter.
    /// </summary>
    internal class DeviceIdConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string)) { return true; }

            return base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string)
            {
                return new DeviceId(value.ToString());
            }

            return base.ConvertFrom(context, culture, value);
        }
    }

}
