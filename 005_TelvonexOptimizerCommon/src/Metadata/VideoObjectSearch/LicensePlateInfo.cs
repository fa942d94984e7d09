/*
 * Immutable, serializable pair of plate text and country code, set once through the JSON
 * constructor and stored under the names Text and CountryCode.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Telvonex.OptimizerCommon.Metadata.VideoObjectSearch
{
    [DataContract]
    [Localizable(false)]
    public class LicensePlateInfo
    {
        [JsonConstructor]
        public LicensePlateInfo(string text, string countryCode)
        {
            Text = text;
            CountryCode = countryCode;
        }

        [DataMember(Name = "Text")]
        public string Text { get; }

        [DataMember(Name = "CountryCode")]
        public string CountryCode { get; }
    }
}
