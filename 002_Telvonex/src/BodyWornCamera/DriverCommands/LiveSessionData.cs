/*
 * Carries the settings of a live session as plain settable properties: the kind of event, server
 * address and port, credentials, target and session ids, the certificate policy and the session
 * limit. LiveSessionType names the event kinds a session can report.
 */
using Telvonex.BodyWornCamera.Network;

namespace Telvonex.BodyWornCamera.DriverCommands
{
    public class LiveSessionData
    {
        public LiveSessionType LiveSessionType { get; set; }

        public string ServerAddress { get; set; }

        public int ServerPort { get; set; }

        public string User { get; set; }

        public string Password { get; set; }

        public string LiveTargetId { get; set; }
        
        public string LiveSessionId { get; set; }

        /// <summary>
        /// Together with AllowedPublicKey, this matches the mode and key arguments that
        /// CertificateValidationService.AddHostValidationPolicy takes.
        /// </summary>
        public CertificateValidationMode SecurityMode { get; set; }

        public string AllowedPublicKey { get; set; }

        public int StatsMaxSimultaneousSessions { get; set; }
    }

    public enum LiveSessionType
    {
        Unknown,
        Start,
        Stop,
        Resume,
        Disconnected,
        Connected,
        PushToTalk,
        HeartBeat
    }
}
