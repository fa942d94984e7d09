/*
 * Checks that a response verifies only against the challenge it was made for, and that LoginInfo
 * refuses an expiry time that is not UTC.
 */
using System;
using System.Security.Authentication;
using Telvonex.MipSdkExtensions.Definitions;
using Telvonex.MipSdkExtensions.Definitions.Security;
using Xunit;

namespace Telvonex.Tests.SmallLibraries
{
    public class ChallengeResponseTests
    {
        private readonly ChallengeResponseService service = new ChallengeResponseService();

        [Fact]
        public void ResponseToChallengeIsVerified()
        {
            var challenge = service.CreateChallenge();

            // The test passes when VerifyResponse does not throw.
            service.VerifyResponse(challenge, service.CreateResponse(challenge));
        }

        [Fact]
        public void ResponseToAnotherChallengeIsRefused()
        {
            var challenge = service.CreateChallenge();
            var otherResponse = service.CreateResponse(service.CreateChallenge());

            Assert.Throws<AuthenticationException>(() => service.VerifyResponse(challenge, otherResponse));
        }

        [Fact]
        public void LoginInfoRefusesNonUtcExpiry()
        {
            // DateTime.Now has local kind, which the constructor rejects with ArgumentException.
            Assert.Throws<ArgumentException>(() => new LoginInfo(new Uri("http://127.0.0.1/"), "S-1-5-21-1", "operator", "token", DateTime.Now, false));
        }
    }
}
