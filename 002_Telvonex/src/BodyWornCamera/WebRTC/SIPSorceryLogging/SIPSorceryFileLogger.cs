/*
 * Forwards media-library log entries at or above a fixed level to the app's WebRTC log, tagged
 * with their level and a sipsorcery marker, and drops entries whose state text starts with either
 * of two prefixes.
 */
using Microsoft.Extensions.Logging;
using System;

namespace Telvonex.BodyWornCamera.WebRTC.SIPSorceryLogging
{
    internal class SIPSorceryFileLogger : ILogger
    {
        private readonly LogLevel currentLogLevel;
        private readonly WebRtcLog webRtcLog;

        public SIPSorceryFileLogger(LogLevel logLevel, WebRtcLog webRtcLog)
        {
            currentLogLevel = logLevel;
            this.webRtcLog = webRtcLog;
        }

        /// <summary>
        /// Scopes are not supported; callers always get null.
        /// </summary>
        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

        public bool IsEnabled(LogLevel logLevel) => logLevel >= currentLogLevel;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
        {
            // Entries below the level given at construction are dropped before any formatting or
            // prefix check.
            if (!IsEnabled(logLevel))
            {
                return;
            }

            //nothing is wrong with the packages, so ignore it
            if (!state.ToString().StartsWith("RTCPCompoundPacket") && !state.ToString().StartsWith("80"))
            {
                webRtcLog.Debug($"[{logLevel}] [sipsorcery] {formatter(state, exception)}");
            }
        }
    }
}
