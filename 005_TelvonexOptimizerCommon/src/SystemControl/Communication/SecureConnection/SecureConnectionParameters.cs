/*
 * Wraps the identity token that the client sends as its request payload, under the DataMember name
 * JwtToken.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Telvonex.OptimizerCommon.SystemControl.Communication.SecureConnection
{
    [DataContract]
    [Localizable(false)]
    internal class SecureConnectionParameters
    {
        [JsonConstructor]
        public SecureConnectionParameters(string jwtToken)
        {
            JwtToken = jwtToken;
        }

        [DataMember]
        public string JwtToken { get; }
    }
}
