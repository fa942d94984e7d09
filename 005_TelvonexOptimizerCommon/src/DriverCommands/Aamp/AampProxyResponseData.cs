/*
 * Response body for a proxied AAMP call: the base status fields plus the endpoint's raw JSON, kept
 * as an unparsed string under "aampResponseJsonData". The string-only constructor marks both codes
 * OK and carries no certificate information.
 */
using System.Net;
using Telvonex.OptimizerCommon.Util.Data;
using Newtonsoft.Json;

namespace Telvonex.OptimizerCommon.DriverCommands.Aamp
{
    public class AampProxyResponseData : BaseResponseData
    {
        public AampProxyResponseData(string jsonData)
            : base(HttpStatusCode.OK, HttpStatusCode.OK)
        {
            JsonData = jsonData;
        }

        [JsonConstructor]
        public AampProxyResponseData(HttpStatusCode code,
                                     HttpStatusCode? aampCode,
                                     CertificateInfo certificateInfo,
                                     string jsonData)
            : base(code, aampCode, certificateInfo)
        {
            JsonData = jsonData;
        }

        [JsonProperty("aampResponseJsonData")]
        public string JsonData { get; private set; }
    }
}
