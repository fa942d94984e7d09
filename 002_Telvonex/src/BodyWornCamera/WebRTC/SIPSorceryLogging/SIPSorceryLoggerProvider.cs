/*
 * Hands out loggers that all write to one shared WebRTC log at one fixed level, ignoring the
 * category name.
 */
using Microsoft.Extensions.Logging;
using System;

namespace Telvonex.BodyWornCamera.WebRTC.SIPSorceryLogging
{
    public class SIPSorceryLoggerProvider : ILoggerProvider
    {
        private readonly LogLevel currentLogLevel;
        private readonly WebRtcLog webRtcLog;
        private bool disposedValue;

        public SIPSorceryLoggerProvider(LogLevel logLevel, WebRtcLog webRtcLog)
        {
            currentLogLevel = logLevel;
            this.webRtcLog = webRtcLog;
        }

        public ILogger CreateLogger(string categoryName)
        {
            // Returns a new logger on each call; all of them share the same level and the same log
            // sink.
            return new SIPSorceryFileLogger(currentLogLevel, webRtcLog);
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // The provider holds nothing to release, so Dispose only records that it has run.
                disposedValue = true;
            }
        }
    }
}
