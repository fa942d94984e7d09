/*
 * RTCP feedback packet types and feedback message formats, byte-sized because these numbers are
 * written into packet headers.
 */
namespace Telvonex.BodyWornCamera.WebRTC.RTCP
{
    public enum FeedbackType : byte
    {
        RTPFB = 205,

        PSFB = 206,
    }

    public enum FeedbackMessageType : byte
    {
        NACK = 1,

        TWCC = 15
    }
}
