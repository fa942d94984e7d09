/*
 * Wraps an integer id read from an attribute with value equality: same number means equal, same
 * hash and same text.
 */
namespace Telvonex.OptimizerCommon.Metadata.Analytics
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    public class ObjectId
    {
        [XmlAttribute(AttributeName = "ObjectId")]
        public int Id { get; set; }

        public static bool operator ==(ObjectId left, ObjectId right)
        {
            // Goes through the default comparer, which handles nulls before calling Equals, so two
            // nulls are equal and one null is not.
            return EqualityComparer<ObjectId>.Default.Equals(left, right);
        }

        public static bool operator !=(ObjectId left, ObjectId right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return obj is ObjectId id &&
                   Id == id.Id;
        }

        public override int GetHashCode()
        {
            return 2108858624 + this.Id.GetHashCode();
        }

        public override string ToString()
        {
            return this.Id.ToString();
        }
    }
}
