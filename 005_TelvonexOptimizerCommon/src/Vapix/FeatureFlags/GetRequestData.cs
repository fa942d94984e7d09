/*
 * Payload of the feature-flag get request, serialized as a names array; GetAsync fills it with the
 * single flag it asks for.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Telvonex.OptimizerCommon.Vapix.FeatureFlags
{
    /// <summary>
    /// Get request data
    /// </summary>
    [Localizable(false)]
    [DataContract]
    internal class GetRequestData
    {
        [JsonConstructor]
        public GetRequestData(List<string> flagNames)
        {
            FlagNames = flagNames;
        }

        /// <summary>
        /// List of flag names
        /// </summary>
        [DataMember(Name = "names")]
        public List<string> FlagNames { get; }
    }
}
