/*
 * A zone as stored in the audio manager configuration, identified by a string id and the id of its
 * site. Only the constructor and deserialization set its values, and ToString shows the Name.
 */
using System.Runtime.Serialization;

namespace Telvonex.OptimizerCommon.Persistence.Stores.AudioProConfig
{
    /// <summary>
    /// A paging zone of the audio manager, within a site.
    /// </summary>
    [DataContract]
    public class AudioProZone
    {
        public AudioProZone(string id, string name, string siteId)
        {
            Id = id;
            Name = name;
            SiteId = siteId;
        }

        [DataMember]
        public string Id { get; private set; }

        [DataMember]
        public string Name { get; private set; }

        [DataMember]
        public string SiteId { get; private set; }

        public override string ToString() => Name;
    }
}
