using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Telvonex.BodyWorn.Swift
{
    /// <summary>
    /// Serves the body-worn camera system's requests received by the HTTP listeners: the
    /// authentication path and the API path (v1.0/Bodyworn/...).
    /// </summary>
    public interface ISwiftService
    {
        Task AuthenticateRequestAsync(HttpListenerContext context, CancellationToken ct);

        Task DispatchRequestAsync(HttpListenerContext context, CancellationToken ct);
    }
}
