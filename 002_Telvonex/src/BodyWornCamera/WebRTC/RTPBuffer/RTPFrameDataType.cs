/*
 * Kinds of item in an RTP buffer: a frame, a stop marker or an error.
 */
namespace Telvonex.BodyWornCamera.WebRTC.RTPBuffer
{
    public enum RTPFrameDataType
    {
        RTPFrame,

        Stop,

        Error
    }
}
