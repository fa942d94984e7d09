/*
 * Named list of name/value properties in which each name appears once, as long as entries are
 * added through AddProperty. Merge builds a new collection from two collections. The TryGet
 * methods read values and treat a null value the same as a missing name. ToString renders the
 * properties that have a value, one per line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace Telvonex.BodyWornCamera.Recording
{
    [DataContract]
    public class PropertyCollection
    {
        public PropertyCollection(string name)
        {
            Name = name;
            Properties = new List<Property>();
        }

        [DataMember]
        public string Name { get; private set; }

        [DataMember]
        public List<Property> Properties { get; private set; }

        /// <summary>
        /// Removes any earlier property with the same name, compared ordinally and
        /// case-sensitively. The new property goes to the end of the list, so replacing a property
        /// changes its position.
        /// </summary>
        public void AddProperty(string name, object value)
        {
            Property existingProperty = Properties.FirstOrDefault(p => p.Name == name);
            if (existingProperty != null)
            {
                Properties.Remove(existingProperty);
            }

            Properties.Add(new Property(name, value));
        }

        /// <summary>
        /// Returns a new collection named "A+B" and leaves both sources unchanged. Other's
        /// properties override this one's by name unless their value is null or prints as empty.
        /// Example: this holds x=1, y=2 and other holds y=3, z="". The result is x=1, y=3, because
        /// y is replaced and moved to the end, and z is skipped.
        /// </summary>
        public PropertyCollection Merge(PropertyCollection otherPropertyCollection)
        {
            PropertyCollection mergedPropertyCollection = new PropertyCollection(Name + "+" + otherPropertyCollection.Name);
            mergedPropertyCollection.Properties.AddRange(Properties);
            foreach (Property property in otherPropertyCollection.Properties)
            {
                if (property.Value != null && !string.IsNullOrEmpty(property.Value.ToString()))
                {
                    mergedPropertyCollection.AddProperty(property.Name, property.Value);
                }
            }

            return mergedPropertyCollection;
        }

        /// <summary>
        /// A property with a null value reports false, the same as a missing name; if names repeat,
        /// the first match wins.
        /// </summary>
        public bool TryGetValue(string name, out object value)
        {
            value = Properties.FirstOrDefault(p => p.Name == name)?.Value;
            if (value != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// On success the text is the value's ToString; on failure it is an empty string.
        /// </summary>
        public bool TryGetText(string name, out string text)
        {
            if (TryGetValue(name, out object val))
            {
                text = val.ToString();
                return true;
            }

            text = string.Empty;
            return false;
        }

        /// <summary>
        /// Succeeds only when the stored object is a DateTime, so a date stored as a string returns
        /// false. ToUniversalTime shifts a Local value, and treats an Unspecified value as local
        /// time.
        /// </summary>
        public bool TryGetDateTimeUtc(string name, out DateTime dateTimeUtc)
        {
            if (TryGetValue(name, out object val) && val is DateTime)
            {
                dateTimeUtc = ((DateTime)val).ToUniversalTime();
                return true;
            }

            // On failure this gives DateTime.MinValue.
            dateTimeUtc = new DateTime();
            return false;
        }

        /// <summary>
        /// Skips null and whitespace-only values, which is stricter than Merge, since Merge keeps
        /// whitespace-only values. Each remaining property becomes a "Name: value" line.
        /// </summary>
        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            foreach (Property property in Properties)
            {
                if (property.Value != null && !string.IsNullOrWhiteSpace(property.Value.ToString()))
                {
                    stringBuilder.AppendLine(property.Name + ": " + property.Value.ToString());
                }
            }

            return stringBuilder.ToString();
        }
    }
}
