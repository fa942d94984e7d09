/*
 * Live stream events: start, stop and resume, peer connects and disconnects, positioning,
 * push-to-talk, heartbeat and unknown.
 */
namespace Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.EventCloudData
{
    public enum LiveStreamEventType
    {
        StreamStart,
        StreamStop,
        StreamResume,
        PeerConnected,
        PeerDisconnected,
        Positioning,
        Unknown,
        Push2Talk,
        HeartBeat
    }
}
