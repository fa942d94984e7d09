/*
 * Queues video payloads in the shared frame buffer as single-channel frames, passing the key frame
 * flag through as the sync marker.
 */
namespace Telvonex.BodyWornCamera.WebRTC.RTPBuffer
{
    public class VideoRTPMediaFrameBuffer : RTPMediaFrameBuffer
    {
        public VideoRTPMediaFrameBuffer(int maxBufferSize) : base(maxBufferSize)
        {
        }

        public void AddRTPPackage(uint timeStamp, byte[] payloadData, bool isKeyFrame, int clockRate)
        {
            AddRTPFrame(timeStamp, payloadData, clockRate, 1, isKeyFrame);
        }
    }
}
