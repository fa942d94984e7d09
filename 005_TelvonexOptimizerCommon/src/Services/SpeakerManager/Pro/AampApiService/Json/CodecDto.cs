/*
 * Immutable JSON model of an audio codec description, built only through its annotated
 * constructor.
 */
using Newtonsoft.Json;

namespace Telvonex.OptimizerCommon.Services.SpeakerManager.Pro.AampApiService.Json
{
    public class CodecDto
    {
        /// <summary>
        /// sampleRate and bitrate default to null, so callers can supply just the codec, format and
        /// layout.
        /// </summary>
        [JsonConstructor]
        public CodecDto(
            string codec, string sampleFormat, string channelLayout,
            int? sampleRate = null, int? bitrate = null)
        {
            Codec = codec;
            SampleFormat = sampleFormat;
            ChannelLayout = channelLayout;
            SampleRate = sampleRate;
            Bitrate = bitrate;
        }

        [JsonProperty("codec")]
        public string Codec { get; }

        [JsonProperty("sampleFormat")]
        public string SampleFormat { get; }

        [JsonProperty("channelLayout")]
        public string ChannelLayout { get; }

        /// <summary>
        /// A null sample rate is still written as JSON null, whereas a null Bitrate is omitted
        /// entirely.
        /// </summary>
        [JsonProperty("sampleRate")]
        public int? SampleRate { get; }

        [JsonProperty("bitrate", NullValueHandling = NullValueHandling.Ignore)]
        public int? Bitrate { get; }
    }
}
