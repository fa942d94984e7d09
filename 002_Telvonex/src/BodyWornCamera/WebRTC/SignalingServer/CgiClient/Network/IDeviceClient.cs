/*
 * Asynchronous GET and POST requests to a signaling server device, at a path with query text or
 * post data. Each call takes its own allowedPublicKey and cancellation token, and each returns a
 * string.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Telvonex.BodyWornCamera.WebRTC.SignalingServer.CgiClient.Network
{
    internal interface IDeviceClient
    {
        Task<string> GetAsync(SignalingServerDevice device, string path, string query, string allowedPublicKey, CancellationToken ct = default(CancellationToken));

        Task<string> PostAsync(SignalingServerDevice device, string path, IPostData data, string allowedPublicKey, string contentType = null, CancellationToken ct = default(CancellationToken));
    }
}
