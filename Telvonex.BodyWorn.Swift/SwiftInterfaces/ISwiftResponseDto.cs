using System.Net;

namespace Telvonex.BodyWorn.Swift.SwiftInterfaces
{
    /// <summary>
    /// The answer to a request: its status code and either a message or JSON content.
    /// </summary>
    public interface ISwiftResponseDto
    {
        HttpStatusCode HttpStatusCode { get; }

        string Message { get; }

        /// <summary>
        /// JSON written as the response body as it is; when null the message is written.
        /// </summary>
        string Content { get; }
    }
}
