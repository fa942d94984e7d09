/*
 * Carries certificate information, and the generic subclass adds a typed Data payload that sits
 * alongside it.
 */
using System.Data.Common;
using Telvonex.OptimizerCommon.Util.Data;

namespace Telvonex.OptimizerCommon.Services.SpeakerManager.Pro.AampApiService
{
    public class AampApiResult
    {
        public CertificateInfo CertificateInfo { get; set; }
    }

    public class AampApiResult<T> : AampApiResult
    {
        public T Data { get; set; }
    }
}
