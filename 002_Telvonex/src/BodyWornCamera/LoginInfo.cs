/*
 * An immutable pair of a login result and optional certificate information. The certificate is
 * null when the constructor is not given one.
 */
using Telvonex.BodyWornCamera.Network;

namespace Telvonex.BodyWornCamera
{
    [System.Serializable]
    public class LoginInfo
    {
        public LoginInfo(LoginResult result, CertificateInfo certificateInfo = null)
        {
            Result = result;
            CertificateInfo = certificateInfo;
        }

        public LoginResult Result { get; }
        public CertificateInfo CertificateInfo { get; }
    }
}
