/*
 * Connects sequence tracking to the peer connection. Each tracked number may trigger NACKs for due
 * missing packets and, when MissingPacketTracker asks, a PLI key frame request. Track returns the
 * tracker's high-loss flag.
 */
using Telvonex.BodyWornCamera.WebRTC.RTCP.Nack;
using SIPSorcery.Net;
using System;
using static SIPSorcery.net.RTP.MediaStream;

namespace Telvonex.BodyWornCamera.WebRTC.Retransmit
{
    class RetransmitHandler
    {
        private readonly WebRtcLog webRtcLog;
        private readonly MissingPacketTracker missingFramesTracker;
        private RTCPeerConnection peer;

        public RetransmitHandler(RTCPeerConnection peer, WebRtcLog webRtcLog)
        {
            this.missingFramesTracker = new MissingPacketTracker();
            this.peer = peer;
            this.webRtcLog = webRtcLog;
        }

        public bool Track(ushort seq, bool retransmit)
        {
            this.missingFramesTracker.Track(seq, retransmit);
            this.StartRetransmit();

            if (this.missingFramesTracker.TrackRequestKeyFrame(out var highLoss))
            {
                this.RequestKeyFrame();
            }

            return highLoss;
        }

        private void StartRetransmit()
        {
            var packetToRetransmit = this.missingFramesTracker.GetTransmitData();

            // Sorting is needed because GenerateMask takes the first entry as the lowest and
            // builds the mask upward from it.
            packetToRetransmit.Sort();
            while (packetToRetransmit.Count > 0)
            {
                // Create a nack package fill in missing packages
                var nack = new RTCPNack();
                // In each round, the lowest remaining number is the base, with a mask for numbers
                // up to 16 after it. Everything up to the last covered number is then removed. For
                // example, [5, 7, 30] sends base 5 with mask 0x0002, then base 30 with mask 0.
                var res = nack.GenerateMask(packetToRetransmit, out var mask, out var last);
                RTCPFeedback nackPkt = new RTCPFeedback(
                    peer.VideoStream.LocalTrack.Ssrc,
                    peer.VideoStream.RemoteTrack.Ssrc,
                    RTCPFeedbackTypesEnum.NACK,
                    res, mask);

                peer.SendRtcpFeedback(SDPMediaTypesEnum.video, nackPkt);
                packetToRetransmit.RemoveAll(n => n <= last);
            }
        }

        private void RequestKeyFrame()
        {
            // Create a rtcp package and send a key frame request
            this.webRtcLog.Debug("Requesting extra key frame");
            var keyFrame = new RTCPFeedback(
                peer.VideoStream.LocalTrack.Ssrc,
                peer.VideoStream.RemoteTrack.Ssrc,
                PSFBFeedbackTypesEnum.PLI);
            peer.SendRtcpFeedback(SDPMediaTypesEnum.video, keyFrame);
        }
    }
}
