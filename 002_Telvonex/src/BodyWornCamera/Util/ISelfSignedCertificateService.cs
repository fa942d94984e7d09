/*
 * Creates a self-signed certificate for a subject and a list of IPs, valid for a given number of
 * years; it returns whether this worked.
 */
using System.Collections.Generic;

namespace Telvonex.BodyWornCamera.Util
{
    public interface ISelfSignedCertificateService
    {
        bool Create(
            string subjectName,
            IList<string> ipList,
            double periodOfValidityYears,
            string friendlyName = null);
    }
}
