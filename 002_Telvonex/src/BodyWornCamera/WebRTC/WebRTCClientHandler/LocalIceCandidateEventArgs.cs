/*
 * Carries one local ICE candidate as event data: the candidate text, the media line index, the
 * media id and the username fragment, all set by the constructor.
 */
using System;

namespace Telvonex.BodyWornCamera.WebRTC.WebRTCClientHandler
{
    public class LocalIceCandidateEventArgs : EventArgs
    {
        public LocalIceCandidateEventArgs(string candidate, int sdpMLineIndex, string sdpMid, string usernameFragment)
        {
            Candidate = candidate;
            SdpMid = sdpMid;
            SdpMLineIndex = sdpMLineIndex;
            UsernameFragment = usernameFragment;
        }

        public string Candidate { get; private set; }

        public int SdpMLineIndex { get; private set; }

        public string SdpMid { get; private set; }

        /// <summary>
        /// Unlike the other properties, this one has a public setter, so a handler can change it
        /// after the event is raised.
        /// </summary>
        public string UsernameFragment { get; set; }
    }
}
