using System.Net;
using Telvonex.BodyWorn.Swift.SwiftCore;

namespace Telvonex.BodyWorn.Swift.SwiftInterfaces
{
    /// <summary>
    /// The answer to an authentication request; AuthenticationResponse holds the token when it
    /// succeeded.
    /// </summary>
    public interface ISwiftAuthenticationResponse
    {
        HttpStatusCode HttpStatusCode { get; }

        string Message { get; }

        SwiftAuthenticationDto AuthenticationResponse { get; }
    }
}
