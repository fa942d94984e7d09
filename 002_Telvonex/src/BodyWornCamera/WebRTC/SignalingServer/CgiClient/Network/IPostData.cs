/*
 * Gives post body bytes in a chosen encoding; ReleaseDataBuffer is called once they are no longer
 * needed.
 */
using System.Text;

namespace Telvonex.BodyWornCamera.WebRTC.SignalingServer.CgiClient.Network
{
    public interface IPostData
    {
        byte[] GetDataBuffer(Encoding encoding);

        void ReleaseDataBuffer();
    }
}
