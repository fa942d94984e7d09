/*
 * Sets up a receive-only peer connection for one H.264 video stream and one MPEG4-GENERIC audio
 * stream, and routes what arrives into the two frame buffers. CreatePeerConnection comes first: it
 * builds the retransmit and adaptive-bitrate handlers and wires the peer's events to the private
 * handlers here. Video RTP passes through the retransmit buffer, whose OnVideoFrame event hands
 * payloads to the video buffer. Audio RTP goes straight to the audio buffer, and RTCP sender
 * reports give both buffers timing pairs. GetSDPResponse answers the remote offer, and SetDSPData
 * stores the parsed offer that video handling reads, while OnCloseFeed fires on a peer media
 * timeout or when both feeds stay disabled too long.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using Telvonex.BodyWornCamera.WebRTC.AdaptiveBitrate;
using Telvonex.BodyWornCamera.WebRTC.RTPBuffer;
using Telvonex.BodyWornCamera.WebRTC.Retransmit;
using Telvonex.BodyWornCamera.WebRTC.Retransmit.Events;
using Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.JsonParsing.PeerToPeer.Receive;
using Telvonex.BodyWornCamera.WebRTC.Stats;
using SIPSorcery.Net;
using SIPSorceryMedia.Abstractions;

namespace Telvonex.BodyWornCamera.WebRTC.WebRTCClientHandler
{
    internal class WebRTCClient
    {
        /// <summary>
        /// How long both feeds may stay disabled before OnCloseFeed is raised. It is checked only
        /// when packets arrive.
        /// </summary>
        protected static readonly TimeSpan CloseFeedTimeout = TimeSpan.FromMinutes(5);

        private readonly VideoRTPMediaFrameBuffer videoRTPMediaFrameBuffer;
        private readonly AudioRTPMediaFrameBuffer audioRTPMediaFrameBuffer;
        private readonly WebRtcLog webRtcLog;
        private readonly SessionStatistics statistics;

        /// <summary>
        /// Counts video RTP packets over the client's lifetime. At 0 it triggers the
        /// connection-type lookup, and below 10 it allows debug logging.
        /// </summary>
        private int videoPackageCounter;
        /// <summary>
        /// Hold the first negotiated H.264 and MPEG4-GENERIC formats, or the type's default when
        /// none matches. They are passed to the buffers along with the packets.
        /// </summary>
        private VideoFormat videoFormat;
        private AudioFormat audioFormat;
        private SDPData sdpInfo;
        /// <summary>
        /// Keeps the idle check from raising OnCloseFeed more than once per peer connection.
        /// CreatePeerConnection clears it.
        /// </summary>
        private bool closeFeedInvoked = false;
        /// <summary>
        /// Runs from construction. Any packet that arrives with a feed enabled resets (stops) it,
        /// and the next packet with both feeds disabled restarts it from zero.
        /// </summary>
        private readonly Stopwatch closeFeedWatch = Stopwatch.StartNew();
        private RetransmitBufferHandler retransmitBuffer;
        private AdaptiveBitrateHandler adaptiveBitrateHandler;


        public WebRTCClient(VideoRTPMediaFrameBuffer videoRTPMediaFrameBuffer,
            AudioRTPMediaFrameBuffer audioRTPMediaFrameBuffer, WebRtcLog webRtcLog,
            SessionStatistics statistics)
        {
            this.videoRTPMediaFrameBuffer = videoRTPMediaFrameBuffer;
            this.audioRTPMediaFrameBuffer = audioRTPMediaFrameBuffer;
            this.webRtcLog = webRtcLog;
            this.statistics = statistics;

            videoPackageCounter = 0;
        }

        public virtual event LocalIceCandidateEventHandler OnLocalIceCandidate;

        public event Action<RTCPeerConnectionState> OnWebRTCClientStateChange;

        public event EventHandler OnCloseFeed;


        public RTCPeerConnection CreatePeerConnection(List<TurnServers> turnServers,
            List<StunServers> stunServers)
        {
            try
            {
                closeFeedInvoked = false;

                var config = new RTCConfiguration();
                config.iceServers = new List<RTCIceServer>();
                config.X_UseRtpFeedbackProfile = true;
                AddTurnServers(config, turnServers);
                AddStunServers(config, stunServers);

                // Bind port 0 lets the peer's RTP socket take any free local port.
                var peer = new RTCPeerConnection(config, 0);

                // Both handlers are created for each peer connection before the RTP handler is
                // attached, since OnRtpPacketReceived uses them for every video packet.
                adaptiveBitrateHandler = new AdaptiveBitrateHandler(peer, webRtcLog, statistics);

                retransmitBuffer = new RetransmitBufferHandler(peer, webRtcLog, statistics);
                // Every frame the retransmit buffer releases is counted, but it reaches the video
                // buffer only while the video feed is enabled.
                retransmitBuffer.OnVideoFrame += (sender, args) =>
                {
                    statistics.ReceivedVideoPackage();
                    if (videoRTPMediaFrameBuffer.FeedEnabled)
                    {
                        AddVideoPackage(args.Timestamp, args.PayloadData, args.IsKeyFrame);
                    }
                };

                // Receive-only H.264 track with payload type 100 and the 90 kHz video clock.
                var videoTrack = new MediaStreamTrack(new VideoFormat(VideoCodecsEnum.H264, 100, 90000, null),
                    MediaStreamStatusEnum.RecvOnly);
                peer.addTrack(videoTrack);

                // Receive-only MPEG4-GENERIC audio track with payload type 101, 48 kHz and two
                // channels. The negotiation handler below looks up this same format name.
                var audioTrack = new MediaStreamTrack(new AudioFormat(101, "MPEG4-GENERIC", 48000, 2, null),
                    MediaStreamStatusEnum.RecvOnly);
                peer.addTrack(audioTrack);

                peer.OnRtpPacketReceived += (rep, media, rtpPkt) => { OnRtpPacketReceived(peer, rep, media, rtpPkt); };

                // RTCP reports produced by the video RTCP session are sent out through the peer.
                peer.VideoRtcpSession.OnReportReadyToSend +=
                    (type, packet) => { peer.SendRtcpReport(type, packet); };

                peer.OnReceiveReport += (ep, type, pack) =>
                {
                    AddRTCPData(type, pack);
                };

                peer.onnegotiationneeded += () => { webRtcLog.Debug("onnegotiationneeded"); };

                // A media timeout raises OnCloseFeed at once, independent of the idle stopwatch
                // and closeFeedInvoked.
                peer.OnTimeout += mediaType =>
                {
                    webRtcLog.Debug($"Timeout on media {mediaType} close feed.");
                    OnCloseFeed?.Invoke(this, EventArgs.Empty);
                };

                peer.onconnectionstatechange += state =>
                {
                    webRtcLog.Debug($"***** onconnectionstatechange ***** {state}");
                    OnWebRTCClientStateChange?.Invoke(state);
                };

                peer.oniceconnectionstatechange += state =>
                    webRtcLog.Debug(
                        $"WebRTC ICE connection state change to {state}.");

                peer.onicegatheringstatechange += state =>
                {
                    webRtcLog.Debug($"WebRTC ICE gathering state : {state}.");
                };

                peer.OnAudioFormatsNegotiated += formats =>
                {
                    audioFormat = formats.Where(format => format.FormatName == "MPEG4-GENERIC")
                        .FirstOrDefault();
                    LogAudioFormat(formats);
                };

                peer.OnVideoFormatsNegotiated += formats =>
                {
                    videoFormat = formats.Where(format => format.Codec == VideoCodecsEnum.H264).FirstOrDefault();
                    LogVideoFormat(formats);
                };

                peer.onicecandidate += iceCandidate =>
                {
                    // Local candidates are forwarded to subscribers as plain strings, to be
                    // relayed through signaling.
                    OnLocalIceCandidate?.Invoke(this,
                        new LocalIceCandidateEventArgs(iceCandidate.candidate.ToString(),
                            iceCandidate.sdpMLineIndex, iceCandidate.sdpMid, iceCandidate.usernameFragment));
                    LogIceCandidate(iceCandidate);
                };

                return peer;
            }
            catch (Exception ex)
            {
                // Failures are logged and rethrown to the caller, including a TURN or STUN URL
                // that Uri cannot parse.
                webRtcLog.Error("Create peer connection error: " + ex.Message);
                throw;
            }
        }

        public void AddIceCandidate(RTCPeerConnection peer, SignalingServer.Events.PeerToPeer.IceCandidateEventArgs e)
        {
            // A null event or a blank candidate marks end-of-candidates and is only logged.
            // Otherwise the candidate goes to the peer and, parsed into RTCIceCandidate, to
            // statistics.
            if (e != null && !string.IsNullOrWhiteSpace(e.Candidate))
            {
                var iceCandidateInit = new RTCIceCandidateInit
                {
                    candidate = e.Candidate,
                    sdpMid = e.SdpMid,
                    sdpMLineIndex = (ushort)e.SdpMLineIndex,
                    usernameFragment = e.UsernameFragment
                };

                peer.addIceCandidate(iceCandidateInit);

                var candidate = new RTCIceCandidate(iceCandidateInit);
                statistics.AddRemoteIceCandidate(candidate);

                webRtcLog.Debug("Received remote iceCandidate for " + iceCandidateInit.candidate + " ");
            }
            else
            {
                webRtcLog.Debug("End of ICE candidates received from remote peer.");
            }
        }

        /// <summary>
        /// Order matters: the remote offer must be applied before createAnswer, and the answer must
        /// be set locally before localDescription holds it. The returned SDP is what the session
        /// post-processes and sends.
        /// </summary>
        public string GetSDPResponse(RTCPeerConnection peer, string message)
        {
            var init = new RTCSessionDescriptionInit { sdp = message };

            peer.setRemoteDescription(init);

            var answer = peer.createAnswer(null);
            peer.setLocalDescription(answer);

            return peer.localDescription.sdp.ToString();
        }

        /// <summary>
        /// OnRtpPacketReceived reads VideoChannel from this data for every video packet, so it has
        /// to be set before video arrives.
        /// </summary>
        public void SetDSPData(SDPData sDPData)
        {
            sdpInfo = sDPData;
        }

        /// <summary>
        /// Only the media buffers are stopped. The peer connection itself is closed by the caller.
        /// </summary>
        public void Close()
        {
            videoRTPMediaFrameBuffer?.Stop();
            audioRTPMediaFrameBuffer?.Stop();
        }

        /// <summary>
        /// Runs for every received RTP packet. It updates the idle check, counts payload bytes and
        /// drops packets with sequence number 0. It then sends audio to the audio buffer, and video
        /// through the retransmit buffer and bitrate tracking.
        /// </summary>
        private void OnRtpPacketReceived(RTCPeerConnection peer, IPEndPoint rep, SDPMediaTypesEnum media,
            RTPPacket rtpPkt)
        {
            if (!videoRTPMediaFrameBuffer.FeedEnabled && !audioRTPMediaFrameBuffer.FeedEnabled)
            {
                // Example: with audio already off, video is disabled at t=0. The next packet
                // restarts the watch, and the first packet after t=5 min raises OnCloseFeed, once.
                if (!closeFeedWatch.IsRunning)
                {
                    closeFeedWatch.Restart();
                }
                else if (closeFeedWatch.Elapsed > CloseFeedTimeout && !closeFeedInvoked)
                {
                    webRtcLog.Debug("Feed closed " + $"video {videoRTPMediaFrameBuffer.FeedEnabled} "
                        + $"audio {audioRTPMediaFrameBuffer.FeedEnabled}");

                    OnCloseFeed?.Invoke(this, EventArgs.Empty);
                    closeFeedInvoked = true;
                }
            }
            else
            {
                closeFeedWatch.Reset();
            }

            // Bytes are counted before the sequence-number check, so skipped packets still add to
            // the received size.
            statistics.ReceivedPackageSize(rtpPkt.Payload.Length);
            if (rtpPkt.Header.SequenceNumber == 0)
            {
                webRtcLog.Debug($"SequenceNumber == 0 return due to payload issue {media}");
                return;
            }

            if (media == SDPMediaTypesEnum.audio)
            {
                AddAudioPackage(media, rtpPkt);
            }

            if (media == SDPMediaTypesEnum.video)
            {
                // The retransmit buffer reports whether the packet was a retransmission, and that
                // flag is passed on to the bitrate tracker.
                var isRetransmit = retransmitBuffer.AddRTPPackage(peer, rtpPkt, sdpInfo);

                // Among the first 10 video packets overall, logs those whose payload type equals
                // the offer's video channel. int.Parse throws if VideoChannel is not numeric.
                if (rtpPkt.Header.PayloadType == int.Parse(sdpInfo.VideoChannel) && videoPackageCounter < 10)
                {
                    LogRtpPackage(media, rtpPkt);
                }

                adaptiveBitrateHandler.Track(rtpPkt, rtpPkt.Header.ReceivedTime, isRetransmit);

                // The source endpoint of the first video packet decides the reported connection
                // type. Later packets do not update it.
                if (videoPackageCounter == 0)
                {
                    statistics.SetConnectionType(rep.Address, (ushort)rep.Port);
                }

                videoPackageCounter++;
            }
        }

        private void AddVideoPackage(uint timestamp, byte[] payloadData, bool isKeyFrame)
        {
            // The negotiated video clock rate, 90000 for the track added above, goes with each
            // payload.
            videoRTPMediaFrameBuffer.AddRTPPackage(timestamp, payloadData, isKeyFrame, videoFormat.ClockRate);
        }

        private void AddAudioPackage(SDPMediaTypesEnum media, RTPPacket rtpPkt)
        {
            if (audioRTPMediaFrameBuffer.FeedEnabled)
            {
                audioRTPMediaFrameBuffer.AddRTPData(rtpPkt, audioFormat);
            }
        }

        /// <summary>
        /// Only RTCP sender reports are used: their NTP and RTP timestamp pair goes to the matching
        /// buffer. Compounds without a sender report are ignored.
        /// </summary>
        private void AddRTCPData(SDPMediaTypesEnum type, RTCPCompoundPacket pack)
        {
            if (type == SDPMediaTypesEnum.video)
            {
                if (pack.SenderReport != null)
                {
                    if (pack.SenderReport != null)
                    {
                        videoRTPMediaFrameBuffer.AddRTCPData(new RTCPData(pack.SenderReport.NtpTimestamp,
                            pack.SenderReport.RtpTimestamp));
                    }
                }
            }
            else if (type == SDPMediaTypesEnum.audio)
            {
                if (pack.SenderReport != null)
                {
                    audioRTPMediaFrameBuffer.AddRTCPData(new RTCPData(pack.SenderReport.NtpTimestamp,
                        pack.SenderReport.RtpTimestamp));
                }
            }
        }

        /// <summary>
        /// Each URL becomes its own ICE server entry that shares the item's credentials, rebuilt
        /// from its authority and query. Host H, port 3478 and query ?transport=udp give
        /// turn:H:3478?transport=udp. new Uri throws on a URL that is not an absolute URI.
        /// </summary>
        private void AddTurnServers(RTCConfiguration config, List<TurnServers> turnServers)
        {
            foreach (var item in turnServers)
            {
                foreach (var url in item.Urls)
                {
                    var data = new Uri(url);
                    var turnServerId = $"turn:{data.Host}:{data.Port}{data.Query}";
#pragma warning disable CA2000 // Dispose objects before losing scope
                    config.iceServers.Add(new RTCIceServer
                    {
                        urls = turnServerId,
                        username = item.Username,
                        credential = item.Password
                    });
#pragma warning restore CA2000 // Dispose objects before losing scope
                }
            }

        }

        /// <summary>
        /// Same rebuild as for TURN, with the stun: scheme and no credentials.
        /// </summary>
        private void AddStunServers(RTCConfiguration config, List<StunServers> stunServers)
        {
            foreach (var item in stunServers)
            {
                foreach (var url in item.Urls)
                {
                    var data = new Uri(url);
                    var stunServerId = $"stun:{data.Host}:{data.Port}{data.Query}";
                    config.iceServers.Add(new RTCIceServer
                    {
                        urls = stunServerId
                    });
                }
            }
        }

        private void LogAudioFormat(List<AudioFormat> formats)
        {
            foreach (var format in formats)
            {
                webRtcLog.Debug("Audio format " + $"codec {format.Codec} " + $"Id {format.FormatID} " + $"Name {format.FormatName} " + $"clock {format.ClockRate}" + $"ChannelCount {format.ChannelCount}" + $"params {format.Parameters}");
            }
        }

        private void LogVideoFormat(List<VideoFormat> formats)
        {
            foreach (var format in formats)
            {
                webRtcLog.Debug("Video format " + $"codec {format.Codec} " + $"Id {format.FormatID} " + $"Name {format.FormatName} " + $"clock {format.ClockRate}" + $"params {format.Parameters}");
            }
        }

        private void LogIceCandidate(RTCIceCandidate iceCandidate)
        {
            webRtcLog.Debug("Send local iceCandidate for to server " + " candidate: " + iceCandidate.candidate.ToString() + " sdpMid: " + iceCandidate.sdpMid + " " + $"sdpMLineIndex: {iceCandidate.sdpMLineIndex} " + "usernameFragment: " + iceCandidate.usernameFragment + " ");
        }

        private void LogRtpPackage(SDPMediaTypesEnum media, RTPPacket rtpPacket)
        {
            webRtcLog.Debug($"First RTP {media} packages " +
                              $" type {rtpPacket.Header.PayloadType}  " +
                              $" time {rtpPacket.Header.Timestamp}  " +
                              $" ssrc {rtpPacket.Header.SyncSource} " +
                              $" seq {rtpPacket.Header.SequenceNumber} " +
                              $" length {rtpPacket.Payload.Length} ");
        }
    }
}
