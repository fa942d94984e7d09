/*
 * Holds the values a WebRTCConnection is built from, each set once by its constructor.
 * WebRTCConnectionInfo carries the signaling server address, port, credentials and certificate
 * validation mode, plus an optional public key that is null by default, and is passed whole to the
 * signaling client. WebRTCSessionInfo carries the camera target id, the session id, the video,
 * audio and metadata buffers prepared for each new session, and the session count used in
 * telemetry.
 */
using Telvonex.BodyWornCamera.Network;
using Telvonex.BodyWornCamera.WebRTC.RTPBuffer;
using System.Net;

namespace Telvonex.BodyWornCamera.WebRTC
{
    public class WebRTCConnectionInfo
    {
        public WebRTCConnectionInfo(string signalingServerAddress,
            int signalingServerPort,
            NetworkCredential networkCredential,
            CertificateValidationMode securityMode,
            string allowedPublicKey = null)
        {
            this.SignalingServerAddress = signalingServerAddress;
            this.SignalingServerPort = signalingServerPort;
            this.NetworkCredential = networkCredential;
            this.SecurityMode = securityMode;
            this.AllowedPublicKey = allowedPublicKey;
        }

        public string SignalingServerAddress { get; }
        public int SignalingServerPort { get; }
        public NetworkCredential NetworkCredential { get; }
        public CertificateValidationMode SecurityMode { get; }
        public string AllowedPublicKey { get; }      
    }

    public class WebRTCSessionInfo
    {
        /// <summary>
        /// TargetId is hashed for telemetry but used raw as the log prefix; SessionId is sent with
        /// InitSession and must match the id given to StopWebRTC for the end event.
        /// </summary>
        public WebRTCSessionInfo(string targetId, 
            string sessionId,            
            VideoRTPMediaFrameBuffer videoRTPMediaFrameBuffer,
            AudioRTPMediaFrameBuffer audioRTPMediaFrameBuffer,
            MetadataBuffer metadataBuffer,
            int statsMaxSimultaneousSessions) 
        {
            this.TargetId = targetId;
            this.SessionId = sessionId;
            VideoRTPMediaFrameBuffer = videoRTPMediaFrameBuffer;
            AudioRTPMediaFrameBuffer = audioRTPMediaFrameBuffer;
            MetadataBuffer = metadataBuffer;
            StatsMaxSimultaneousSessions = statsMaxSimultaneousSessions;
        }

        public string TargetId { get; }
        public string SessionId { get; }
        public VideoRTPMediaFrameBuffer VideoRTPMediaFrameBuffer { get; }
        public AudioRTPMediaFrameBuffer AudioRTPMediaFrameBuffer { get; }
        public MetadataBuffer MetadataBuffer { get; }
        /// <summary>
        /// The only settable property; WebRTCConnection reads it once in its constructor, so later
        /// changes do not reach the shared maximum.
        /// </summary>
        public int StatsMaxSimultaneousSessions { get; set; }
    }
}
