/*
 * Reads the video payload numbers from an SDP offer and writes retransmission and feedback lines
 * into another SDP text. ParseSdpOffer takes two numbers from the offer's m=video line into an
 * SDPData. AddRtxAndNackHandling uses that pair to extend every m=video line and joins the result
 * with CRLF.
 */
using System.Linq;
using System.Text.RegularExpressions;

namespace Telvonex.BodyWornCamera.WebRTC.WebRTCClientHandler
{
    /// <summary>
    /// Holds the pair of payload numbers taken from an offer's m=video line: the main video number
    /// and the number paired with it as rtx.
    /// </summary>
    public class SDPData
    {
        public SDPData(string videoChannel, string retransmitChannel)
        {
            VideoChannel = videoChannel;
            RetransmitChannel = retransmitChannel;
        }

        public string VideoChannel { get; }
        public string RetransmitChannel { get; }
    }

    public class SDPDataTool
    {
        public static SDPData ParseSdpOffer(string sdp)
        {
            string videoChannel = string.Empty;
            string retransmitChannel = string.Empty;
            // Splits on CRLF or LF, so offers with either line ending parse line by line.
            var lineList = sdp.Split(new[] { "\r\n", "\n" }, System.StringSplitOptions.None).ToList();
            for (var i = 0; i < lineList.Count; i++)
            {
                // If there are several m=video lines, the last one wins; if there are none, both
                // values stay empty strings.
                if (lineList[i].StartsWith("m=video"))
                {
                    // Collects every standalone digit run on the line. For "m=video 9
                    // UDP/TLS/RTP/SAVPF 96 97" these are 9, 96 and 97, so index 1 (96) becomes the
                    // video number and index 2 (97) the retransmit number, skipping the port. A
                    // line with fewer than three numbers makes this indexing throw
                    // IndexOutOfRangeException.
                    var all = Regex.Matches(lineList[i], @"\b\d+\b").Cast<Match>().Select(m => m.Value).ToArray();
                    videoChannel = all[1];
                    retransmitChannel = all[2];
                }
            }

            return new SDPData(videoChannel, retransmitChannel);
        }

        public static string AddRtxAndNackHandling(string sdp, SDPData sdpOfferData)
        {
            // Uses the same split as ParseSdpOffer, and the list is edited in place while i walks
            // it.
            var strings = sdp.Split(new[] { "\r\n", "\n" }, System.StringSplitOptions.None).ToList();
            for (var i = 0; i < strings.Count; i++)
            {
                if (strings[i].StartsWith("m=video"))
                {
                    // The post-increments leave i on each new slot, so the seven lines land right
                    // after the m=video line in this order. With video 96 and retransmit 97, the
                    // line gains " 97" and is followed by "a=rtpmap:97 rtx/90000", "a=fmtp:97
                    // apt=96" and the feedback lines for 96. The loop's own increment then moves
                    // past them, so inserted lines are never scanned again.
                    strings[i++] += " " + sdpOfferData.RetransmitChannel;
                    strings.Insert(i++, $"a=rtpmap:{sdpOfferData.RetransmitChannel} rtx/90000");
                    strings.Insert(i++, $"a=fmtp:{sdpOfferData.RetransmitChannel} apt={sdpOfferData.VideoChannel}");
                    strings.Insert(i++, $"a=rtcp-fb:{sdpOfferData.VideoChannel} transport-cc");
                    strings.Insert(i++, $"a=rtcp-fb:{sdpOfferData.VideoChannel} nack");
                    strings.Insert(i++, $"a=rtcp-fb:{sdpOfferData.VideoChannel} nack pli");
                    strings.Insert(i++, $"a=rtcp-fb:{sdpOfferData.VideoChannel} ccm fir");
                    strings.Insert(i++, "a=extmap:3 http://www.ietf.org/id/draft-holmer-rmcat-transport-wide-cc-extensions-01");
                }
            }

            // Dropping blank and whitespace-only lines also removes the empty entry a trailing
            // newline leaves, so the result has no final line break.
            var sdpOffer = string.Join("\r\n", strings.Where(line => !string.IsNullOrWhiteSpace(line)).ToList());
            return sdpOffer;
        }
    }
}
