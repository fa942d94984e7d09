using System;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.BodyWorn.Swift.SwiftInterfaces;

namespace Telvonex.BodyWorn.Swift.SwiftCore
{
    /// <summary>
    /// One request of the API: its method, its path below v1.0/Bodyworn/ ("{}" stands for an id
    /// taken from the path), how the request fills the DTO, and the callback answering it.
    /// </summary>
    internal class SwiftRoute
    {
        private readonly string[] pattern;
        private readonly Action<HttpListenerRequest, string[], BodyWornRequestDto> read;
        private readonly Func<IBodyWornRequestDto, CancellationToken, Task<ISwiftResponseDto>> callback;

        public SwiftRoute(string method, string pattern,
                          Action<HttpListenerRequest, string[], BodyWornRequestDto> read,
                          Func<IBodyWornRequestDto, CancellationToken, Task<ISwiftResponseDto>> callback)
        {
            Method = method;
            this.pattern = pattern.Split('/');
            this.read = read;
            this.callback = callback;
        }

        public string Method { get; }

        /// <summary>
        /// True when the path segments have this route's form; ids holds the "{}" segments.
        /// </summary>
        public bool Matches(string[] segments, out string[] ids)
        {
            ids = null;
            if (segments.Length != pattern.Length)
            {
                return false;
            }
            for (int i = 0; i < pattern.Length; i++)
            {
                if (pattern[i] != "{}" && !string.Equals(pattern[i], segments[i], StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }
            ids = segments.Where((segment, i) => pattern[i] == "{}").ToArray();
            return true;
        }

        public IBodyWornRequestDto Read(HttpListenerRequest request, string[] ids)
        {
            var requestDto = new BodyWornRequestDto();
            requestDto.AuthenticationDto.Token = request.Headers[SwiftRequestParser.TokenHeader];
            read(request, ids, requestDto);
            return requestDto;
        }

        public Task<ISwiftResponseDto> CallAsync(IBodyWornRequestDto requestDto, CancellationToken ct)
        {
            return callback(requestDto, ct);
        }
    }
}
