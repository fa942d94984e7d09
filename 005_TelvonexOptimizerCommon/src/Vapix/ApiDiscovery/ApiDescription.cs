/*
 * Immutable record of one entry in the device's API list, filled from JSON through the constructor
 * with the id, name, version, status and documentation link.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Telvonex.OptimizerCommon.Vapix.ApiDiscovery
{
    [Localizable(false)]
    [DataContract]
    public class ApiDescription
    {
        [JsonConstructor]
        public ApiDescription(string id, string name, string version,
                              string status, string documentationLink)
        {
            Id = id;
            Name = name;
            Version = version;
            Status = status;
            DocumentationLink = documentationLink;
        }

        [DataMember(Name = "id")]
        public string Id { get; }

        [DataMember(Name = "name")]
        public string Name { get; }

        /// <summary>
        /// Kept as the raw string; ApiDiscoveryService later parses it with System.Version, so a
        /// non-numeric version fails any min or max check.
        /// </summary>
        [DataMember(Name = "version")]
        public string Version { get; }

        [DataMember(Name = "status")]
        public string Status { get; }

        [DataMember(Name = "docLink")]
        public string DocumentationLink { get; }
    }
}
