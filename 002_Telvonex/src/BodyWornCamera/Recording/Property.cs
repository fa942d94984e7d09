using System;
using System.Runtime.Serialization;

namespace Telvonex.BodyWornCamera.Recording
{
    /// <summary>
    /// One named value of a recording's property collection.
    /// </summary>
    [DataContract]
    [KnownType(typeof(DateTime))]
    public class Property
    {
        public Property(string name, object value)
        {
            Name = name;
            Value = value;
        }

        [DataMember]
        public string Name { get; private set; }

        [DataMember]
        public object Value { get; private set; }
    }
}
