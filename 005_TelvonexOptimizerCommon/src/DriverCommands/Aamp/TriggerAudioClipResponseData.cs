/*
 * Result of an audio clip trigger, carrying only the base status. The parameterless constructor
 * reports OK for both codes; the other restores the code, AAMP code and certificate from JSON.
 */
using System.Net;
using Telvonex.OptimizerCommon.Util.Data;
using Newtonsoft.Json;

namespace Telvonex.OptimizerCommon.DriverCommands.Aamp
{
    public class TriggerAudioClipResponseData : BaseResponseData
    {
        public TriggerAudioClipResponseData()
            : base(HttpStatusCode.OK, HttpStatusCode.OK)
        {
        }

        [JsonConstructor]
        public TriggerAudioClipResponseData(HttpStatusCode code,
                                      HttpStatusCode? aampCode,
                                      CertificateInfo certificateInfo)
            : base(code, aampCode, certificateInfo)
        {
        }
    }
}
