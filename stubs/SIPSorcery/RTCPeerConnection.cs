// Stand-in for SIPSorcery's WebRTC peer connection (SIPSorcery is not served). Two peers exchange a
// plain SDP offer and answer (and, if wanted, host ICE candidates); each peer owns one UDP socket on
// the loopback address and sends RTP and RTCP to the address the other side's description (or
// candidate) names. There is no STUN/TURN, DTLS or SRTP: packets travel in the clear, and the
// connection counts as connected once both descriptions are set.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using SIPSorcery.net.RTP;
using SIPSorceryMedia.Abstractions;

namespace SIPSorcery.Net
{
    public enum RTCPeerConnectionState
    {
        closed,
        failed,
        disconnected,
        @new,
        connecting,
        connected,
    }

    public enum RTCIceConnectionState
    {
        closed,
        failed,
        disconnected,
        @new,
        checking,
        connected,
    }

    public enum RTCIceGatheringState
    {
        @new,
        gathering,
        complete,
    }

    public enum RTCIceCandidateType
    {
        host,
        prflx,
        srflx,
        relay,
    }

    public enum RTCSdpType
    {
        answer,
        offer,
    }

    public enum MediaStreamStatusEnum
    {
        SendRecv,
        SendOnly,
        RecvOnly,
        Inactive,
    }

    public enum SetDescriptionResultEnum
    {
        OK,
        Error,
    }

    public class RTCIceServer
    {
        public string urls;
        public string username;
        public string credential;
    }

    public class RTCConfiguration
    {
        public List<RTCIceServer> iceServers;
        public bool X_UseRtpFeedbackProfile;
    }

    public class RTCOfferOptions
    {
    }

    public class RTCAnswerOptions
    {
    }

    public class RTCSessionDescriptionInit
    {
        public RTCSdpType type;
        public string sdp;
    }

    /// <summary>A session description's text.</summary>
    public class SDP
    {
        private readonly string text;

        public SDP(string text)
        {
            this.text = text;
        }

        public override string ToString() => text;
    }

    public class RTCSessionDescription
    {
        public RTCSdpType type;
        public SDP sdp;
    }

    public class RTCIceCandidateInit
    {
        public string candidate;
        public string sdpMid;
        public ushort sdpMLineIndex;
        public string usernameFragment;
    }

    public class RTCIceCandidate
    {
        public RTCIceCandidate(RTCIceCandidateInit init)
        {
            sdpMid = init.sdpMid;
            sdpMLineIndex = init.sdpMLineIndex;
            usernameFragment = init.usernameFragment;
            // foundation component transport priority address port typ type ...
            var text = init.candidate ?? string.Empty;
            if (text.StartsWith("candidate:", StringComparison.Ordinal))
            {
                text = text.Substring("candidate:".Length);
            }

            var fields = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (fields.Length < 8)
            {
                throw new FormatException("Invalid ICE candidate: " + init.candidate);
            }

            foundation = fields[0];
            address = fields[4];
            port = ushort.Parse(fields[5], CultureInfo.InvariantCulture);
            type = (RTCIceCandidateType)Enum.Parse(typeof(RTCIceCandidateType), fields[7]);
            candidate = text;
        }

        public string foundation { get; }

        public string candidate { get; }

        public string sdpMid { get; }

        public ushort sdpMLineIndex { get; }

        public string usernameFragment { get; }

        public string address { get; }

        public ushort port { get; }

        public RTCIceCandidateType type { get; }

        public override string ToString() => candidate;
    }

    public class MediaStreamTrack
    {
        private static readonly Random SsrcRandom = new Random();

        public MediaStreamTrack(VideoFormat format, MediaStreamStatusEnum streamStatus = MediaStreamStatusEnum.SendRecv)
        {
            Kind = SDPMediaTypesEnum.video;
            VideoFormats = new List<VideoFormat> { format };
            StreamStatus = streamStatus;
            Ssrc = NewSsrc();
        }

        public MediaStreamTrack(AudioFormat format, MediaStreamStatusEnum streamStatus = MediaStreamStatusEnum.SendRecv)
        {
            Kind = SDPMediaTypesEnum.audio;
            AudioFormats = new List<AudioFormat> { format };
            StreamStatus = streamStatus;
            Ssrc = NewSsrc();
        }

        internal MediaStreamTrack(SDPMediaTypesEnum kind, uint ssrc)
        {
            Kind = kind;
            Ssrc = ssrc;
        }

        public SDPMediaTypesEnum Kind { get; }

        public uint Ssrc { get; set; }

        public MediaStreamStatusEnum StreamStatus { get; }

        public List<VideoFormat> VideoFormats { get; } = new List<VideoFormat>();

        public List<AudioFormat> AudioFormats { get; } = new List<AudioFormat>();

        private static uint NewSsrc()
        {
            lock (SsrcRandom)
            {
                return (uint)SsrcRandom.Next(1, int.MaxValue);
            }
        }
    }

    /// <summary>The RTCP side of one media stream: it hands out the periodic receiver reports.</summary>
    public class RTCPSession
    {
        public event Action<SDPMediaTypesEnum, RTCPCompoundPacket> OnReportReadyToSend;

        internal void RaiseReportReady(SDPMediaTypesEnum mediaType, RTCPCompoundPacket report) => OnReportReadyToSend?.Invoke(mediaType, report);
    }

    public class RTCPeerConnection : IDisposable
    {
        private static readonly TimeSpan ReportInterval = TimeSpan.FromSeconds(5);
        private static readonly TimeSpan NoRtpTimeout = TimeSpan.FromSeconds(30);

        private static ILogger Logger => LogFactory.CreateLogger(nameof(RTCPeerConnection));

        private readonly object sync = new object();
        private readonly UdpClient socket;
        private readonly Timer reportTimer;
        private readonly Dictionary<SDPMediaTypesEnum, DateTime> lastRtpReceived = new Dictionary<SDPMediaTypesEnum, DateTime>();
        private readonly Dictionary<int, SDPMediaTypesEnum> payloadTypes = new Dictionary<int, SDPMediaTypesEnum>();
        private readonly Dictionary<SDPMediaTypesEnum, ushort> sendSequenceNumbers = new Dictionary<SDPMediaTypesEnum, ushort>();
        private IPEndPoint remoteEndPoint;
        private SdpDescription remoteSdp;
        private bool isClosed;

        public RTCPeerConnection(RTCConfiguration configuration, int bindPort = 0)
        {
            Configuration = configuration ?? new RTCConfiguration();
            SessionID = Guid.NewGuid().ToString();
            // The socket listens on the loopback address only, so this stub can reach peers on the
            // same machine alone; the library binds its RTP socket to all local interfaces by
            // default and offers host candidates for each of them.
            socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, bindPort));
            LocalEndPoint = (IPEndPoint)socket.Client.LocalEndPoint;
            VideoStream = new VideoStream();
            AudioStream = new AudioStream();
            VideoRtcpSession = new RTCPSession();
            AudioRtcpSession = new RTCPSession();
            new Thread(ReceiveLoop) { IsBackground = true, Name = "RTCPeerConnection " + LocalEndPoint.Port }.Start();
            reportTimer = new Timer(_ =>
            {
                try
                {
                    OnReportTimer();
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, "Report handler failed: " + ex.Message);
                }
            }, null, ReportInterval, ReportInterval);
        }

        public event Action<IPEndPoint, SDPMediaTypesEnum, RTPPacket> OnRtpPacketReceived;

        public event Action<IPEndPoint, SDPMediaTypesEnum, RTCPCompoundPacket> OnReceiveReport;

        public event Action onnegotiationneeded;

        public event Action<SDPMediaTypesEnum> OnTimeout;

        public event Action<RTCPeerConnectionState> onconnectionstatechange;

        public event Action<RTCIceConnectionState> oniceconnectionstatechange;

        public event Action<RTCIceGatheringState> onicegatheringstatechange;

        public event Action<List<AudioFormat>> OnAudioFormatsNegotiated;

        public event Action<List<VideoFormat>> OnVideoFormatsNegotiated;

        public event Action<RTCIceCandidate> onicecandidate;

        public RTCConfiguration Configuration { get; }

        public string SessionID { get; }

        public IPEndPoint LocalEndPoint { get; }

        public VideoStream VideoStream { get; }

        public AudioStream AudioStream { get; }

        public RTCPSession VideoRtcpSession { get; }

        public RTCPSession AudioRtcpSession { get; }

        public RTCPeerConnectionState connectionState { get; private set; } = RTCPeerConnectionState.@new;

        public RTCSessionDescription localDescription { get; private set; }

        public RTCSessionDescription remoteDescription => remoteSdp == null ? null
            : new RTCSessionDescription { type = remoteSdp.Type, sdp = new SDP(remoteSdp.Text) };

        public void addTrack(MediaStreamTrack track)
        {
            GetStream(track.Kind).LocalTrack = track;
            onnegotiationneeded?.Invoke();
        }

        public RTCSessionDescriptionInit createOffer(RTCOfferOptions options)
        {
            var media = new List<SdpMedia>();
            foreach (var stream in new MediaStream[] { VideoStream, AudioStream }.Where(s => s.LocalTrack != null))
            {
                var track = stream.LocalTrack;
                var item = new SdpMedia(track.Kind, track.StreamStatus, track.Ssrc);
                foreach (var format in track.VideoFormats)
                {
                    item.Formats.Add(new SdpFormat(format.FormatID, format.FormatName, format.ClockRate, 0, format.Parameters));
                    // Cameras offer a retransmission (RTX) format beside each video format.
                    item.Formats.Add(new SdpFormat(format.FormatID + 1, "rtx", format.ClockRate, 0, "apt=" + format.FormatID));
                }

                foreach (var format in track.AudioFormats)
                {
                    item.Formats.Add(new SdpFormat(format.FormatID, format.FormatName, format.ClockRate, format.ChannelCount, format.Parameters));
                }

                media.Add(item);
            }

            return new RTCSessionDescriptionInit { type = RTCSdpType.offer, sdp = new SdpDescription(RTCSdpType.offer, LocalEndPoint, media).Text };
        }

        public RTCSessionDescriptionInit createAnswer(RTCAnswerOptions options)
        {
            if (remoteSdp == null)
            {
                throw new InvalidOperationException("createAnswer needs the remote offer first.");
            }

            var media = new List<SdpMedia>();
            foreach (var offered in remoteSdp.Media)
            {
                var track = GetStream(offered.Kind).LocalTrack;
                var answered = new SdpMedia(offered.Kind, track?.StreamStatus ?? MediaStreamStatusEnum.Inactive, track?.Ssrc ?? 0);
                answered.Formats.AddRange(AcceptedFormats(offered, track));
                media.Add(answered);
            }

            return new RTCSessionDescriptionInit { type = RTCSdpType.answer, sdp = new SdpDescription(RTCSdpType.answer, LocalEndPoint, media).Text };
        }

        public SetDescriptionResultEnum setRemoteDescription(RTCSessionDescriptionInit init)
        {
            var description = SdpDescription.Parse(init.type, init.sdp);
            lock (sync)
            {
                remoteSdp = description;
                remoteEndPoint = remoteEndPoint ?? description.EndPoint;
                foreach (var media in description.Media)
                {
                    GetStream(media.Kind).RemoteTrack = new MediaStreamTrack(media.Kind, media.Ssrc);
                    foreach (var format in media.Formats)
                    {
                        payloadTypes[format.PayloadType] = media.Kind;
                    }
                }
            }

            var video = description.Media.Where(m => m.Kind == SDPMediaTypesEnum.video)
                .SelectMany(m => AcceptedFormats(m, VideoStream.LocalTrack))
                .Where(f => !f.Name.Equals("rtx", StringComparison.OrdinalIgnoreCase))
                .Select(f => new VideoFormat(ToVideoCodec(f.Name), f.PayloadType, f.ClockRate, f.Parameters)).ToList();
            var audio = description.Media.Where(m => m.Kind == SDPMediaTypesEnum.audio)
                .SelectMany(m => AcceptedFormats(m, AudioStream.LocalTrack))
                .Select(f => new AudioFormat(f.PayloadType, f.Name, f.ClockRate, Math.Max(1, f.Channels), f.Parameters)).ToList();
            if (video.Count > 0)
            {
                OnVideoFormatsNegotiated?.Invoke(video);
            }

            if (audio.Count > 0)
            {
                OnAudioFormatsNegotiated?.Invoke(audio);
            }

            ConnectIfReady();
            // Any description that parses gives OK, even one with no format in common with the
            // local tracks; the library returns a non-OK result for descriptions it cannot accept.
            return SetDescriptionResultEnum.OK;
        }

        public Task setLocalDescription(RTCSessionDescriptionInit init)
        {
            localDescription = new RTCSessionDescription { type = init.type, sdp = new SDP(init.sdp) };
            onicegatheringstatechange?.Invoke(RTCIceGatheringState.gathering);
            // One loopback host candidate is announced synchronously within this call, and the
            // configured ICE servers are never read; the library gathers candidates for each local
            // interface and adds server-reflexive and relay candidates from its configured ICE
            // servers.
            onicecandidate?.Invoke(new RTCIceCandidate(new RTCIceCandidateInit
            {
                candidate = $"1 1 udp 2130706431 {LocalEndPoint.Address} {LocalEndPoint.Port} typ host generation 0",
                sdpMid = "0",
                sdpMLineIndex = 0,
                usernameFragment = SessionID.Substring(0, 8),
            }));
            onicegatheringstatechange?.Invoke(RTCIceGatheringState.complete);
            ConnectIfReady();
            return Task.CompletedTask;
        }

        public void addIceCandidate(RTCIceCandidateInit candidateInit)
        {
            var candidate = new RTCIceCandidate(candidateInit);
            lock (sync)
            {
                // Only the first usable address is kept, whether it came from the remote
                // description or a candidate, and later candidates never replace it; the library
                // runs STUN connectivity checks over the candidate pairs and uses the nominated
                // pair instead.
                if (remoteEndPoint == null || remoteEndPoint.Port == 0)
                {
                    remoteEndPoint = new IPEndPoint(IPAddress.Parse(candidate.address), candidate.port);
                }
            }

            ConnectIfReady();
        }

        /// <summary>Sends one RTP packet of the media's local track, numbered after the previous one.</summary>
        public void SendRtpRaw(SDPMediaTypesEnum mediaType, byte[] payload, uint timestamp, int markerBit, int payloadTypeID)
        {
            ushort seqNum;
            lock (sync)
            {
                sendSequenceNumbers.TryGetValue(mediaType, out seqNum);
                seqNum++;
            }

            SendRtpRaw(mediaType, payload, timestamp, markerBit, payloadTypeID, seqNum);
        }

        /// <summary>Sends one RTP packet with the given sequence number (a sender's retransmission or a skipped number).</summary>
        public void SendRtpRaw(SDPMediaTypesEnum mediaType, byte[] payload, uint timestamp, int markerBit, int payloadTypeID, ushort seqNum)
        {
            var packet = new RTPPacket(payload.Length) { Payload = payload };
            packet.Header.SyncSource = GetStream(mediaType).LocalTrack?.Ssrc ?? 0;
            packet.Header.SequenceNumber = seqNum;
            packet.Header.Timestamp = timestamp;
            packet.Header.MarkerBit = markerBit;
            packet.Header.PayloadType = payloadTypeID;
            lock (sync)
            {
                sendSequenceNumbers[mediaType] = seqNum;
            }

            Send(packet.GetBytes());
        }

        public void SendRtcpReport(SDPMediaTypesEnum mediaType, RTCPCompoundPacket report) => Send(report.GetBytes());

        public void SendRtcpFeedback(SDPMediaTypesEnum mediaType, RTCPFeedback feedback) => Send(feedback.GetBytes());

        public void SendRtcpRaw(SDPMediaTypesEnum mediaType, byte[] packet) => Send(packet);

        public void close()
        {
            lock (sync)
            {
                if (isClosed)
                {
                    return;
                }

                isClosed = true;
            }

            reportTimer.Dispose();
            socket.Close();
            SetState(RTCPeerConnectionState.closed, RTCIceConnectionState.closed);
        }

        public void Dispose() => close();

        private static IEnumerable<SdpFormat> AcceptedFormats(SdpMedia offered, MediaStreamTrack track)
        {
            if (track == null)
            {
                return Enumerable.Empty<SdpFormat>();
            }

            var names = track.VideoFormats.Select(f => f.FormatName).Concat(track.AudioFormats.Select(f => f.FormatName)).ToList();
            return offered.Formats.Where(f => names.Any(n => n.Equals(f.Name, StringComparison.OrdinalIgnoreCase))).ToList();
        }

        private static VideoCodecsEnum ToVideoCodec(string name) =>
            Enum.TryParse(name, true, out VideoCodecsEnum codec) ? codec : VideoCodecsEnum.Unknown;

        private MediaStream GetStream(SDPMediaTypesEnum kind) => kind == SDPMediaTypesEnum.audio ? (MediaStream)AudioStream : VideoStream;

        private void ConnectIfReady()
        {
            lock (sync)
            {
                if (isClosed || connectionState == RTCPeerConnectionState.connected || localDescription == null
                    || remoteSdp == null || remoteEndPoint == null || remoteEndPoint.Port == 0)
                {
                    return;
                }
            }

            SetState(RTCPeerConnectionState.connecting, RTCIceConnectionState.checking);
            SetState(RTCPeerConnectionState.connected, RTCIceConnectionState.connected);
        }

        private void SetState(RTCPeerConnectionState state, RTCIceConnectionState iceState)
        {
            connectionState = state;
            oniceconnectionstatechange?.Invoke(iceState);
            onconnectionstatechange?.Invoke(state);
        }

        private void Send(byte[] packet)
        {
            IPEndPoint destination;
            lock (sync)
            {
                destination = remoteEndPoint;
                if (isClosed || destination == null)
                {
                    return;
                }
            }

            socket.Send(packet, packet.Length, destination);
        }

        private void ReceiveLoop()
        {
            while (true)
            {
                byte[] packet;
                var from = new IPEndPoint(IPAddress.Any, 0);
                try
                {
                    packet = socket.Receive(ref from);
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                catch (SocketException)
                {
                    if (isClosed)
                    {
                        return;
                    }

                    continue;
                }

                try
                {
                    Dispatch(packet, from);
                }
                catch (ArgumentException)
                {
                    // Not an RTP or RTCP packet: dropped.
                }
                catch (Exception ex)
                {
                    // A failing packet handler does not stop the session.
                    Logger.LogError(ex, "Packet handler failed: " + ex.Message);
                }
            }
        }

        private void Dispatch(byte[] packet, IPEndPoint from)
        {
            if (packet.Length < 4 || packet[0] >> 6 != 2)
            {
                return;
            }

            // RFC 5761: RTCP packet types 192-223 share the port with RTP.
            if (packet[1] >= 192 && packet[1] <= 223)
            {
                var report = new RTCPCompoundPacket(packet);
                OnReceiveReport?.Invoke(from, ReportMediaType(report), report);
                return;
            }

            var rtpPacket = new RTPPacket(packet);
            rtpPacket.Header.ReceivedTime = DateTime.Now;
            SDPMediaTypesEnum mediaType;
            lock (sync)
            {
                if (!payloadTypes.TryGetValue(rtpPacket.Header.PayloadType, out mediaType))
                {
                    return;
                }

                lastRtpReceived[mediaType] = DateTime.UtcNow;
            }

            OnRtpPacketReceived?.Invoke(from, mediaType, rtpPacket);
        }

        private SDPMediaTypesEnum ReportMediaType(RTCPCompoundPacket report)
        {
            uint ssrc = report.SenderReport?.SSRC ?? report.ReceiverReport?.SSRC ?? 0;
            if (report.Feedback != null)
            {
                return AudioStream.LocalTrack != null && report.Feedback.MediaSSRC == AudioStream.LocalTrack.Ssrc
                    ? SDPMediaTypesEnum.audio : SDPMediaTypesEnum.video;
            }

            return AudioStream.RemoteTrack != null && AudioStream.RemoteTrack.Ssrc == ssrc ? SDPMediaTypesEnum.audio : SDPMediaTypesEnum.video;
        }

        private void OnReportTimer()
        {
            if (connectionState != RTCPeerConnectionState.connected)
            {
                return;
            }

            if (VideoStream.LocalTrack != null)
            {
                // Only video gets a report here, and it is a bare receiver report carrying the
                // local SSRC with no statistics, even while this side is sending; in the library,
                // each stream's RTCP session reports on its own, audio included, with sender or
                // receiver statistics.
                VideoRtcpSession.RaiseReportReady(SDPMediaTypesEnum.video, new RTCPCompoundPacket(new RTCPReceiverReport(VideoStream.LocalTrack.Ssrc)));
            }

            List<SDPMediaTypesEnum> timedOut;
            lock (sync)
            {
                timedOut = lastRtpReceived.Where(p => DateTime.UtcNow - p.Value > NoRtpTimeout).Select(p => p.Key).ToList();
                foreach (var mediaType in timedOut)
                {
                    lastRtpReceived.Remove(mediaType);
                }
            }

            foreach (var mediaType in timedOut)
            {
                OnTimeout?.Invoke(mediaType);
            }
        }
    }
}

namespace SIPSorcery.net.RTP
{
    using SIPSorcery.Net;

    public class MediaStream
    {
        public MediaStreamTrack LocalTrack { get; set; }

        public MediaStreamTrack RemoteTrack { get; set; }
    }

    public class VideoStream : MediaStream
    {
    }

    public class AudioStream : MediaStream
    {
    }
}
