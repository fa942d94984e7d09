using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Telvonex.BodyWorn.Swift.SwiftStreaming
{
    /// <summary>
    /// Writes a status code and a JSON body to the listener's response; the listener closes it.
    /// </summary>
    internal static class SwiftResponseWriter
    {
        public static async Task WriteAsync(HttpListenerResponse response, HttpStatusCode statusCode, string json, CancellationToken ct)
        {
            var body = Encoding.UTF8.GetBytes(json ?? string.Empty);

            response.StatusCode = (int)statusCode;
            response.ContentType = "application/json; charset=utf-8";
            response.ContentLength64 = body.Length;
            await response.OutputStream.WriteAsync(body, 0, body.Length, ct);
        }
    }
}
