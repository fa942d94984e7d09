/*
 * Data contract wrapping the items keyed by id; this is the whole unit that ItemStore loads from
 * and saves to its file.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Telvonex.BodyWornCamera.Persistance
{
    [DataContract]
    internal class ItemCollection<T>
    {
        [DataMember]
        public Dictionary<string, T> Items { get; private set; } = new Dictionary<string, T>();
    }
}
