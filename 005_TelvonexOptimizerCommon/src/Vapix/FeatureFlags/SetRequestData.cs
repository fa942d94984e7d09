/*
 * Payload of the feature-flag set request, serialized as a flagValues object of name-to-boolean
 * pairs; SetAsync builds it with one entry, so each call changes a single flag.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Telvonex.OptimizerCommon.Vapix.FeatureFlags
{
    /// <summary>
    /// Set request data
    /// </summary>
    [Localizable(false)]
    [DataContract]
    internal class SetRequestData
    {
        [JsonConstructor]
        public SetRequestData(Dictionary<string, bool> flagValues)
        {
            FlagValues = flagValues;
        }

        /// <summary>
        /// FlagName - flagValue collection
        /// </summary>
        [DataMember(Name = "flagValues")]
        public Dictionary<string, bool> FlagValues { get; }
    }
}
