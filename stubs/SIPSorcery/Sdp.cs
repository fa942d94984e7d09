// Stand-in for SIPSorcery's SDP handling (SIPSorcery is not served): writes and reads the few SDP
// lines the peer connection needs (address, media lines, rtpmap/fmtp, direction, ssrc).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;

namespace SIPSorcery.Net
{
    internal class SdpFormat
    {
        public SdpFormat(int payloadType, string name, int clockRate, int channels, string parameters)
        {
            PayloadType = payloadType;
            Name = name;
            ClockRate = clockRate;
            Channels = channels;
            Parameters = parameters;
        }

        public int PayloadType { get; }

        public string Name { get; set; }

        public int ClockRate { get; set; }

        public int Channels { get; set; }

        public string Parameters { get; set; }
    }

    internal class SdpMedia
    {
        public SdpMedia(SDPMediaTypesEnum kind, MediaStreamStatusEnum status, uint ssrc)
        {
            Kind = kind;
            Status = status;
            Ssrc = ssrc;
        }

        public SDPMediaTypesEnum Kind { get; }

        public MediaStreamStatusEnum Status { get; set; }

        public uint Ssrc { get; set; }

        public int Port { get; set; }

        public List<SdpFormat> Formats { get; } = new List<SdpFormat>();
    }

    internal class SdpDescription
    {
        private static readonly Dictionary<MediaStreamStatusEnum, string> Directions = new Dictionary<MediaStreamStatusEnum, string>
        {
            { MediaStreamStatusEnum.SendRecv, "sendrecv" },
            { MediaStreamStatusEnum.SendOnly, "sendonly" },
            { MediaStreamStatusEnum.RecvOnly, "recvonly" },
            { MediaStreamStatusEnum.Inactive, "inactive" },
        };

        public SdpDescription(RTCSdpType type, IPEndPoint endPoint, List<SdpMedia> media)
        {
            Type = type;
            EndPoint = endPoint;
            Media = media;
            // The text carries no ice-ufrag, ice-pwd, fingerprint, setup or mid attributes and no
            // candidates, which the offers and answers of SIPSorcery's RTCPeerConnection include;
            // only the address, the media lines, the codecs, the direction and the ssrc are
            // written.
            var text = new StringBuilder();
            text.Append("v=0\r\n");
            text.Append($"o=- {Environment.TickCount & int.MaxValue} 0 IN IP4 {endPoint.Address}\r\n");
            text.Append("s=-\r\nt=0 0\r\n");
            text.Append($"c=IN IP4 {endPoint.Address}\r\n");
            foreach (var item in media)
            {
                var port = item.Formats.Count == 0 ? 0 : endPoint.Port;
                var formats = item.Formats.Count == 0 ? "0" : string.Join(" ", item.Formats.Select(f => f.PayloadType));
                text.Append($"m={item.Kind} {port} UDP/TLS/RTP/SAVPF {formats}\r\n");
                foreach (var format in item.Formats)
                {
                    var channels = format.Channels > 1 ? "/" + format.Channels : string.Empty;
                    text.Append($"a=rtpmap:{format.PayloadType} {format.Name}/{format.ClockRate}{channels}\r\n");
                    if (!string.IsNullOrEmpty(format.Parameters))
                    {
                        text.Append($"a=fmtp:{format.PayloadType} {format.Parameters}\r\n");
                    }
                }

                text.Append($"a={Directions[item.Status]}\r\n");
                if (item.Ssrc != 0)
                {
                    text.Append($"a=ssrc:{item.Ssrc} cname:{endPoint.Port}\r\n");
                }
            }

            Text = text.ToString();
        }

        private SdpDescription(RTCSdpType type, string text, IPEndPoint endPoint, List<SdpMedia> media)
        {
            Type = type;
            Text = text;
            EndPoint = endPoint;
            Media = media;
        }

        public RTCSdpType Type { get; }

        public string Text { get; }

        public IPEndPoint EndPoint { get; }

        public List<SdpMedia> Media { get; }

        public static SdpDescription Parse(RTCSdpType type, string text)
        {
            var address = IPAddress.Loopback;
            var media = new List<SdpMedia>();
            SdpMedia current = null;
            // Candidate, ICE credential and fingerprint lines match no branch below and are
            // dropped, whereas SIPSorcery's SDP parser keeps them on each media announcement.
            foreach (var line in text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Only an IPv4 connection line at session level is read, and without one the
                // address stays loopback; SIPSorcery's parser also reads IP6 connection lines and
                // keeps a connection line for each media section.
                if (line.StartsWith("c=IN IP4 ", StringComparison.Ordinal) && current == null)
                {
                    address = IPAddress.Parse(line.Substring(9).Trim());
                }
                else if (line.StartsWith("m=", StringComparison.Ordinal))
                {
                    var fields = line.Substring(2).Split(' ');
                    if (!Enum.TryParse(fields[0], out SDPMediaTypesEnum kind))
                    {
                        current = null;
                        continue;
                    }

                    current = new SdpMedia(kind, MediaStreamStatusEnum.SendRecv, 0) { Port = int.Parse(fields[1], CultureInfo.InvariantCulture) };
                    foreach (var payloadType in fields.Skip(3))
                    {
                        if (int.TryParse(payloadType, out var id) && current.Port != 0)
                        {
                            current.Formats.Add(new SdpFormat(id, string.Empty, 0, 0, null));
                        }
                    }

                    media.Add(current);
                }
                else if (current != null && line.StartsWith("a=rtpmap:", StringComparison.Ordinal))
                {
                    var parts = line.Substring(9).Split(new[] { ' ' }, 2);
                    var format = current.Formats.FirstOrDefault(f => f.PayloadType.ToString(CultureInfo.InvariantCulture) == parts[0]);
                    if (format != null && parts.Length == 2)
                    {
                        var encoding = parts[1].Split('/');
                        format.Name = encoding[0];
                        format.ClockRate = encoding.Length > 1 ? int.Parse(encoding[1], CultureInfo.InvariantCulture) : 0;
                        format.Channels = encoding.Length > 2 ? int.Parse(encoding[2], CultureInfo.InvariantCulture) : 0;
                    }
                }
                else if (current != null && line.StartsWith("a=fmtp:", StringComparison.Ordinal))
                {
                    var parts = line.Substring(7).Split(new[] { ' ' }, 2);
                    var format = current.Formats.FirstOrDefault(f => f.PayloadType.ToString(CultureInfo.InvariantCulture) == parts[0]);
                    if (format != null && parts.Length == 2)
                    {
                        format.Parameters = parts[1];
                    }
                }
                else if (current != null && line.StartsWith("a=ssrc:", StringComparison.Ordinal))
                {
                    current.Ssrc = uint.Parse(line.Substring(7).Split(' ')[0], CultureInfo.InvariantCulture);
                }
                else if (current != null && line.StartsWith("a=", StringComparison.Ordinal))
                {
                    var direction = Directions.FirstOrDefault(d => d.Value == line.Substring(2));
                    if (direction.Value != null)
                    {
                        current.Status = direction.Key;
                    }
                }
            }

            var port = media.Select(m => m.Port).FirstOrDefault(p => p != 0);
            return new SdpDescription(type, text, new IPEndPoint(address, port), media);
        }
    }
}
