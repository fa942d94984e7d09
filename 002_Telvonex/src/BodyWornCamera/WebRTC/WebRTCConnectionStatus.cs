/*
 * The states a WebRTC connection is reported in.
 */
namespace Telvonex.BodyWornCamera.WebRTC
{
    public enum WebRTCConnectionStatus
    {
        Stopped,
        Connecting,
        Connected,
        Disconnected,
        Error
    }
}
