/*
 * Result of a connection check with no payload beyond the base status. The parameterless
 * constructor reports OK for both codes. The two-argument constructor leaves AampCode null, so it
 * is omitted when serialized. The third constructor serves JSON deserialization.
 */
using System.Net;
using Telvonex.OptimizerCommon.Util.Data;
using Newtonsoft.Json;

namespace Telvonex.OptimizerCommon.DriverCommands.Aamp
{
    public class ConnectionResponseData : BaseResponseData
    {
        public ConnectionResponseData()
            : base(HttpStatusCode.OK, HttpStatusCode.OK)
        {
        }

        public ConnectionResponseData(HttpStatusCode code,
            CertificateInfo certificateInfo)
            : base(code, certificateInfo: certificateInfo)
        {

        }

        [JsonConstructor]
        public ConnectionResponseData(HttpStatusCode code,
                                      HttpStatusCode? aampCode,
                                      CertificateInfo certificateInfo)
            : base(code, aampCode, certificateInfo)
        {
        }

    }
}
