using System.ComponentModel;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Telvonex.OptimizerCommon.Vapix.FeatureFlags
{
    [Localizable(false)]
    [DataContract]
    public class FeatureFlag
    {
        [JsonConstructor]
        public FeatureFlag(string name, bool value, string description, bool defaultValue)
        {
            Name = name;
            Value = value;
            Description = description;
            DefaultValue = defaultValue;
        }

        /// <summary>
        /// Name of the flag
        /// </summary>
        [DataMember(Name = "name")]
        public string Name { get; }

        /// <summary>
        /// New value of the flag
        /// </summary>
        [DataMember(Name = "value")]
        public bool Value { get; }

        /// <summary>
        /// Description of the flag
        /// </summary>
        [DataMember(Name = "description")]
        public string Description { get; }
        
        /// <summary>
        /// Default value of the flag
        /// </summary>
        [DataMember(Name = "defaultValue")]
        public bool DefaultValue { get; }
    }
}
