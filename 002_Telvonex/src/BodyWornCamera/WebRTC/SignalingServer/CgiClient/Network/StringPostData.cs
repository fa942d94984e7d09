/*
 * Supplies request body bytes from a plain string, encoding it anew on every call. The same
 * encoding must be used until ReleaseDataBuffer clears it, as with the secure variant.
 */
using System;
using System.Text;

namespace Telvonex.BodyWornCamera.WebRTC.SignalingServer.CgiClient.Network
{
    internal class StringPostData: IPostData
    {
        readonly string data;
        Encoding encoding;

        public StringPostData(string data)
        { 
            this.data = data;
        }


        public byte[] GetDataBuffer(Encoding encoding)
        {
            if (this.encoding == null)
                this.encoding = encoding;
            else if (this.encoding != encoding)
                throw new ArgumentException("Cannot change encoding before buffer is released");

            return encoding.GetBytes(this.data);
        }


        public void ReleaseDataBuffer()
        {
            this.encoding = null;
        }
    }
}
