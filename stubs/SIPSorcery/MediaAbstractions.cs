// Stand-in for SIPSorceryMedia.Abstractions (not served): the audio and video format descriptions that
// the WebRTC peer connection negotiates through SDP.
namespace SIPSorceryMedia.Abstractions
{
    public enum VideoCodecsEnum
    {
        VP8 = 100,
        H264 = 102,
        Unknown = 999,
    }

    /// <summary>
    /// Only Unknown is listed here, so every AudioFormat's Codec is Unknown. The
    /// SIPSorceryMedia.Abstractions enum also lists codecs such as PCMU, PCMA and OPUS.
    /// </summary>
    public enum AudioCodecsEnum
    {
        Unknown = 999,
    }

    public struct VideoFormat
    {
        public VideoFormat(VideoCodecsEnum codec, int formatID, int clockRate = 90000, string parameters = null)
        {
            Codec = codec;
            FormatID = formatID;
            FormatName = codec.ToString();
            ClockRate = clockRate;
            Parameters = parameters;
        }

        public VideoCodecsEnum Codec { get; set; }

        public int FormatID { get; set; }

        public string FormatName { get; set; }

        public int ClockRate { get; set; }

        public string Parameters { get; set; }
    }

    public struct AudioFormat
    {
        public AudioFormat(int formatID, string formatName, int clockRate, int channelCount = 1, string parameters = null)
        {
            Codec = AudioCodecsEnum.Unknown;
            FormatID = formatID;
            FormatName = formatName;
            ClockRate = clockRate;
            RtpClockRate = clockRate;
            ChannelCount = channelCount;
            Parameters = parameters;
        }

        public AudioCodecsEnum Codec { get; set; }

        public int FormatID { get; set; }

        public string FormatName { get; set; }

        public int ClockRate { get; set; }

        public int RtpClockRate { get; set; }

        public int ChannelCount { get; set; }

        public string Parameters { get; set; }
    }
}
