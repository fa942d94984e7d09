/*
 * Holds the status part shared by the AAMP response types: an HTTP code that the JSON must always
 * contain, plus an optional AAMP-side code and certificate details that are left out of the JSON
 * when null. Subclasses add their own payload and pass these three values through to the base
 * constructor.
 */
using System.Net;
using Telvonex.OptimizerCommon.Util.Data;
using Newtonsoft.Json;

namespace Telvonex.OptimizerCommon.DriverCommands.Aamp
{
    public class BaseResponseData
    {
        public BaseResponseData(HttpStatusCode code = HttpStatusCode.OK, HttpStatusCode? aampCode = null, CertificateInfo certificateInfo = null)
        {
            Code = code;
            AampCode = aampCode;
            CertificateInfo = certificateInfo;
        }

        [JsonProperty("code", Required = Required.Always)]
        public HttpStatusCode Code { get; private set; }

        [JsonProperty("aampCode", NullValueHandling = NullValueHandling.Ignore)]
        public HttpStatusCode? AampCode { get; private set; }

        [JsonProperty("certificateInfo", NullValueHandling = NullValueHandling.Ignore)]
        public CertificateInfo CertificateInfo { get; private set; }

        /// <summary>
        /// Judges success by Code alone and ignores AampCode, so an OK Code passes even when the
        /// AAMP code is an error. For example, 204 returns silently, while 404 throws with a
        /// message ending "NotFound (404)." that names the given endpoint.
        /// </summary>
        public void EnsureSuccessStatusCode(string endpoint)
        {
            var responseCode = (int)Code;
            if ((responseCode >= 200) && (responseCode < 300))
            {
                return;
            }

            throw new AampDriverResponseException(
                $"AAMP driver endpoint '{endpoint}' returned non-success status code: " +
                    $"{Code} ({responseCode}).",
                Code);


        }
    }
}
