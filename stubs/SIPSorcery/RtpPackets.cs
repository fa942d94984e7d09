// Stand-in for SIPSorcery's RTP and RTCP packet classes (SIPSorcery is not served). Packets are
// written and read in their RFC 3550 / RFC 4585 wire form: RTP, RTCP sender and receiver reports,
// and transport (NACK, TWCC) and payload-specific (PLI) feedback.
using System;
using System.Collections.Generic;

namespace SIPSorcery.Net
{
    public enum SDPMediaTypesEnum
    {
        audio = 0,
        video = 1,
        application = 2,
        data = 3,
        text = 4,
        message = 5,
    }

    public enum RTCPReportTypesEnum : byte
    {
        SR = 200,
        RR = 201,
        SDES = 202,
        BYE = 203,
        APP = 204,
        RTPFB = 205,
        PSFB = 206,
    }

    public enum RTCPFeedbackTypesEnum : int
    {
        unassigned = 0,
        NACK = 1,
        TWCC = 15,
    }

    public enum PSFBFeedbackTypesEnum : int
    {
        unassigned = 0,
        PLI = 1,
        FIR = 4,
    }

    internal static class NetConvert
    {
        public static ushort ReadUInt16(byte[] buffer, int index) => (ushort)((buffer[index] << 8) | buffer[index + 1]);

        public static uint ReadUInt32(byte[] buffer, int index) =>
            (uint)((buffer[index] << 24) | (buffer[index + 1] << 16) | (buffer[index + 2] << 8) | buffer[index + 3]);

        public static void Write(List<byte> buffer, ushort value)
        {
            buffer.Add((byte)(value >> 8));
            buffer.Add((byte)value);
        }

        public static void Write(List<byte> buffer, uint value)
        {
            Write(buffer, (ushort)(value >> 16));
            Write(buffer, (ushort)value);
        }
    }

    public class RTPHeader
    {
        public const int MIN_HEADER_LEN = 12;

        public int Version { get; set; } = 2;

        public int MarkerBit { get; set; }

        public int PayloadType { get; set; }

        public ushort SequenceNumber { get; set; }

        public uint Timestamp { get; set; }

        public uint SyncSource { get; set; }

        public DateTime ReceivedTime { get; set; }

        public int Length { get; private set; } = MIN_HEADER_LEN;

        public static RTPHeader Parse(byte[] packet)
        {
            if (packet.Length < MIN_HEADER_LEN)
            {
                throw new ArgumentException("An RTP header must be at least 12 bytes.");
            }

            var header = new RTPHeader
            {
                Version = packet[0] >> 6,
                MarkerBit = packet[1] >> 7,
                PayloadType = packet[1] & 0x7F,
                SequenceNumber = NetConvert.ReadUInt16(packet, 2),
                Timestamp = NetConvert.ReadUInt32(packet, 4),
                SyncSource = NetConvert.ReadUInt32(packet, 8),
            };
            var csrcCount = packet[0] & 0x0F;
            var length = MIN_HEADER_LEN + 4 * csrcCount;
            if ((packet[0] & 0x10) != 0 && packet.Length >= length + 4)
            {
                length += 4 + 4 * NetConvert.ReadUInt16(packet, length + 2);
            }

            header.Length = length;
            return header;
        }

        public byte[] GetBytes()
        {
            var buffer = new List<byte> { (byte)(Version << 6), (byte)((MarkerBit << 7) | (PayloadType & 0x7F)) };
            NetConvert.Write(buffer, SequenceNumber);
            NetConvert.Write(buffer, Timestamp);
            NetConvert.Write(buffer, SyncSource);
            // No CSRC list, header extension or padding is written, and their flags stay clear
            // whatever the parsed packet held; the library's header writes them when its flags are
            // set.
            return buffer.ToArray();
        }
    }

    public class RTPPacket
    {
        public RTPPacket(int payloadSize)
        {
            Header = new RTPHeader();
            Payload = new byte[payloadSize];
        }

        public RTPPacket(byte[] packet)
        {
            Header = RTPHeader.Parse(packet);
            var padding = (packet[0] & 0x20) != 0 ? packet[packet.Length - 1] : 0;
            Payload = new byte[Math.Max(0, packet.Length - Header.Length - padding)];
            Buffer.BlockCopy(packet, Header.Length, Payload, 0, Payload.Length);
        }

        public RTPHeader Header { get; }

        public byte[] Payload { get; set; }

        public byte[] GetBytes()
        {
            var header = Header.GetBytes();
            var packet = new byte[header.Length + Payload.Length];
            Buffer.BlockCopy(header, 0, packet, 0, header.Length);
            Buffer.BlockCopy(Payload, 0, packet, header.Length, Payload.Length);
            return packet;
        }
    }

    public class RTCPHeader
    {
        public RTCPReportTypesEnum PacketType { get; set; }

        /// <summary>Report count for reports, feedback message type (FMT) for feedback.</summary>
        public int ReceptionReportCount { get; set; }

        public RTCPFeedbackTypesEnum FeedbackMessageType => (RTCPFeedbackTypesEnum)ReceptionReportCount;

        public PSFBFeedbackTypesEnum PayloadFeedbackMessageType => (PSFBFeedbackTypesEnum)ReceptionReportCount;

        internal static List<byte> Write(RTCPReportTypesEnum type, int count, List<byte> body)
        {
            var buffer = new List<byte> { (byte)(0x80 | (count & 0x1F)), (byte)type };
            NetConvert.Write(buffer, (ushort)(body.Count / 4));
            buffer.AddRange(body);
            return buffer;
        }
    }

    public class RTCPSenderReport
    {
        public RTCPSenderReport(uint ssrc, ulong ntpTimestamp, uint rtpTimestamp, uint packetCount, uint octetCount)
        {
            SSRC = ssrc;
            NtpTimestamp = ntpTimestamp;
            RtpTimestamp = rtpTimestamp;
            PacketCount = packetCount;
            OctetCount = octetCount;
        }

        public uint SSRC { get; }

        public ulong NtpTimestamp { get; }

        public uint RtpTimestamp { get; }

        public uint PacketCount { get; }

        public uint OctetCount { get; }

        internal static RTCPSenderReport Parse(byte[] packet, int offset) =>
            new RTCPSenderReport(NetConvert.ReadUInt32(packet, offset + 4),
                ((ulong)NetConvert.ReadUInt32(packet, offset + 8) << 32) | NetConvert.ReadUInt32(packet, offset + 12),
                NetConvert.ReadUInt32(packet, offset + 16), NetConvert.ReadUInt32(packet, offset + 20),
                NetConvert.ReadUInt32(packet, offset + 24));

        public byte[] GetBytes()
        {
            var body = new List<byte>();
            NetConvert.Write(body, SSRC);
            NetConvert.Write(body, (uint)(NtpTimestamp >> 32));
            NetConvert.Write(body, (uint)NtpTimestamp);
            NetConvert.Write(body, RtpTimestamp);
            NetConvert.Write(body, PacketCount);
            NetConvert.Write(body, OctetCount);
            // The report is written with a count of zero and no reception report blocks; a library
            // sender report also carries reception report blocks for the sources it receives.
            return RTCPHeader.Write(RTCPReportTypesEnum.SR, 0, body).ToArray();
        }
    }

    public class RTCPReceiverReport
    {
        public RTCPReceiverReport(uint ssrc)
        {
            SSRC = ssrc;
        }

        public uint SSRC { get; }

        public byte[] GetBytes()
        {
            var body = new List<byte>();
            NetConvert.Write(body, SSRC);
            // Only the reporter's SSRC is written, with a report count of zero; the library's
            // receiver report also carries reception report blocks with loss and jitter figures.
            return RTCPHeader.Write(RTCPReportTypesEnum.RR, 0, body).ToArray();
        }
    }

    public class RTCPFeedback
    {
        public RTCPFeedback(uint senderSsrc, uint mediaSsrc, RTCPFeedbackTypesEnum feedbackMessageType, ushort pid, ushort blp)
        {
            Header = new RTCPHeader { PacketType = RTCPReportTypesEnum.RTPFB, ReceptionReportCount = (int)feedbackMessageType };
            SenderSSRC = senderSsrc;
            MediaSSRC = mediaSsrc;
            PID = pid;
            BLP = blp;
        }

        public RTCPFeedback(uint senderSsrc, uint mediaSsrc, PSFBFeedbackTypesEnum payloadFeedbackMessageType)
        {
            Header = new RTCPHeader { PacketType = RTCPReportTypesEnum.PSFB, ReceptionReportCount = (int)payloadFeedbackMessageType };
            SenderSSRC = senderSsrc;
            MediaSSRC = mediaSsrc;
        }

        private RTCPFeedback()
        {
        }

        public RTCPHeader Header { get; private set; }

        public uint SenderSSRC { get; private set; }

        public uint MediaSSRC { get; private set; }

        /// <summary>NACK: the first lost packet's sequence number.</summary>
        public ushort PID { get; private set; }

        /// <summary>NACK: the bitmask of the 16 packets lost after PID.</summary>
        public ushort BLP { get; private set; }

        /// <summary>The feedback control information as received (after the two SSRCs).</summary>
        public byte[] FeedbackControlInformation { get; private set; } = new byte[0];

        internal static RTCPFeedback Parse(byte[] packet, int offset, int length)
        {
            var feedback = new RTCPFeedback
            {
                Header = new RTCPHeader { PacketType = (RTCPReportTypesEnum)packet[offset + 1], ReceptionReportCount = packet[offset] & 0x1F },
                SenderSSRC = NetConvert.ReadUInt32(packet, offset + 4),
                MediaSSRC = NetConvert.ReadUInt32(packet, offset + 8),
            };
            var fciLength = length - 12;
            feedback.FeedbackControlInformation = new byte[Math.Max(0, fciLength)];
            Buffer.BlockCopy(packet, offset + 12, feedback.FeedbackControlInformation, 0, feedback.FeedbackControlInformation.Length);
            if (feedback.Header.PacketType == RTCPReportTypesEnum.RTPFB && feedback.Header.FeedbackMessageType == RTCPFeedbackTypesEnum.NACK && fciLength >= 4)
            {
                feedback.PID = NetConvert.ReadUInt16(packet, offset + 12);
                feedback.BLP = NetConvert.ReadUInt16(packet, offset + 14);
            }

            return feedback;
        }

        public byte[] GetBytes()
        {
            var body = new List<byte>();
            NetConvert.Write(body, SenderSSRC);
            NetConvert.Write(body, MediaSSRC);
            if (Header.PacketType == RTCPReportTypesEnum.RTPFB && Header.FeedbackMessageType == RTCPFeedbackTypesEnum.NACK)
            {
                NetConvert.Write(body, PID);
                NetConvert.Write(body, BLP);
            }
            else
            {
                body.AddRange(FeedbackControlInformation);
            }

            return RTCPHeader.Write(Header.PacketType, Header.ReceptionReportCount, body).ToArray();
        }
    }

    public class RTCPCompoundPacket
    {
        public RTCPCompoundPacket(RTCPSenderReport senderReport)
        {
            SenderReport = senderReport;
        }

        public RTCPCompoundPacket(RTCPReceiverReport receiverReport)
        {
            ReceiverReport = receiverReport;
        }

        /// <summary>Reads every RTCP packet of a compound packet.</summary>
        public RTCPCompoundPacket(byte[] packet)
        {
            var offset = 0;
            while (offset + 4 <= packet.Length)
            {
                var length = (NetConvert.ReadUInt16(packet, offset + 2) + 1) * 4;
                if (offset + length > packet.Length)
                {
                    break;
                }

                // SDES, BYE and APP packets are stepped over unread, and if a type appears twice
                // the later one wins; the library's compound packet also exposes the SDES and BYE
                // packets it reads.
                switch ((RTCPReportTypesEnum)packet[offset + 1])
                {
                    case RTCPReportTypesEnum.SR:
                        SenderReport = RTCPSenderReport.Parse(packet, offset);
                        break;
                    case RTCPReportTypesEnum.RR:
                        ReceiverReport = new RTCPReceiverReport(NetConvert.ReadUInt32(packet, offset + 4));
                        break;
                    case RTCPReportTypesEnum.RTPFB:
                    case RTCPReportTypesEnum.PSFB:
                        Feedback = RTCPFeedback.Parse(packet, offset, length);
                        break;
                }

                offset += length;
            }
        }

        public RTCPSenderReport SenderReport { get; }

        public RTCPReceiverReport ReceiverReport { get; }

        public RTCPFeedback Feedback { get; }

        public byte[] GetBytes()
        {
            var buffer = new List<byte>();
            if (SenderReport != null)
            {
                buffer.AddRange(SenderReport.GetBytes());
            }

            if (ReceiverReport != null)
            {
                buffer.AddRange(ReceiverReport.GetBytes());
            }

            if (Feedback != null)
            {
                buffer.AddRange(Feedback.GetBytes());
            }

            return buffer.ToArray();
        }
    }
}
