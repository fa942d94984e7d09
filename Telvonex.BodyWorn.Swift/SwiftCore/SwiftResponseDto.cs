using System.Net;
using Telvonex.BodyWorn.Swift.SwiftInterfaces;

namespace Telvonex.BodyWorn.Swift.SwiftCore
{
    public class SwiftResponseDto : ISwiftResponseDto
    {
        public SwiftResponseDto()
        {
        }

        /// <param name="content">JSON written back as the response body.</param>
        /// <param name="httpStatusCode">Status code of the response.</param>
        public SwiftResponseDto(string content, HttpStatusCode httpStatusCode)
        {
            Content = content;
            HttpStatusCode = httpStatusCode;
        }

        public HttpStatusCode HttpStatusCode { get; set; }

        public string Message { get; set; }

        public string Content { get; set; }
    }
}
