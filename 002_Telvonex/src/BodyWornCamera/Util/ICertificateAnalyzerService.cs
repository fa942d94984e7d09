/*
 * Reads host names from a certificate's subject alternative names and checks whether the
 * certificate has a given key usage.
 */
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace Telvonex.BodyWornCamera.Util
{
    public interface ICertificateAnalyzerService
    {
        IList<string> FindHostNamesFromSan(X509Certificate2 certificate);

        bool HasKeyUsage(X509Certificate2 certificate, X509KeyUsageFlags flag);
    }
}
