/*
 * Per-packet receive status in transport-wide congestion control feedback; the declaration order
 * gives the values 0 to 3.
 */
namespace Telvonex.BodyWornCamera.WebRTC.RTCP.TWCC
{
    public enum PacketStatus
    {
        NotReceived,
        SmallDelta,
        LargeDelta,
        Reserved
    }
}
