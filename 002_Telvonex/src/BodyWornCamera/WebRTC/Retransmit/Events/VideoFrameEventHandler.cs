/*
 * Handler signature for events that deliver a video frame through VideoFrameEventArgs.
 */
namespace Telvonex.BodyWornCamera.WebRTC.Retransmit.Events
{
    public delegate void VideoFrameEventHandler(object sender, VideoFrameEventArgs e);
}
