/*
 * Carries one secure connection exchange as a JSON payload. SecureConnectionClient sends it with
 * Parameters holding the identity token and Response left null, and it reads the address, token,
 * key and expiry from Response in the reply.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Telvonex.OptimizerCommon.SystemControl.Communication.SecureConnection
{
    [DataContract]
    [Localizable(false)]
    internal class SecureConnectionData
    {
        /// <summary>
        /// The JsonConstructor attribute lets Newtonsoft set the get-only properties through
        /// matching constructor parameters when it decodes the payload.
        /// </summary>
        [JsonConstructor]
        public SecureConnectionData(SecureConnectionParameters parameters = null, SecureConnectionResponse response = null)
        {
            Parameters = parameters;
            Response = response;
        }

        [DataMember(Name = nameof(Parameters))]
        public SecureConnectionParameters Parameters { get; }

        [DataMember(Name = nameof(Response))]
        public SecureConnectionResponse Response { get; }
    }
}
