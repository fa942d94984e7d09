/*
 * Settable authentication answer; AuthenticateRequestAsync writes its status code, its message and
 * its token fields back as JSON.
 */
using System.Net;
using Telvonex.BodyWorn.Swift.SwiftInterfaces;

namespace Telvonex.BodyWorn.Swift.SwiftCore
{
    public class SwiftAuthenticationResponseDto : ISwiftAuthenticationResponse
    {
        public HttpStatusCode HttpStatusCode { get; set; }

        public string Message { get; set; }

        public SwiftAuthenticationDto AuthenticationResponse { get; set; }
    }
}
