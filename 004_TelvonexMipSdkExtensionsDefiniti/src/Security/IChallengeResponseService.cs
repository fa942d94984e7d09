/*
 * Contract for issuing a challenge, answering it, and checking a response against it.
 */
namespace Telvonex.MipSdkExtensions.Definitions.Security
{
    public interface IChallengeResponseService
    {
        SecurityChallenge CreateChallenge();
        SecurityResponse CreateResponse(SecurityChallenge challenge);
        void VerifyResponse(SecurityChallenge challenge, SecurityResponse response);
    }
}
