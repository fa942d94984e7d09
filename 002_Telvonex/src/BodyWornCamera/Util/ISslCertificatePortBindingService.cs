/*
 * Binds a certificate to the SSL port by its hash, reports the current hash and clears the
 * binding.
 */
namespace Telvonex.BodyWornCamera.Util
{
    public interface ISslCertificatePortBindingService
    {
        string CurrentCertificateHash { get; }

        void Bind(string certificateHash);

        bool Clear();
    }
}
