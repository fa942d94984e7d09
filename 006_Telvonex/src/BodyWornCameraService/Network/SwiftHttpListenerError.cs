/*
 * Error kinds for the HTTP listener, covering SSL setup, blocked ports and denied access.
 */
namespace Telvonex.BodyWornCameraService.Network
{
    internal enum SwiftHttpListenerError
    {
        None,
        SslConfiguration,
        PortBlock,
        AccessDenied,
        Other,
    }
}
