/*
 * Passes every call through to a wrapped logger, but formats the message itself first and hands
 * the base a formatter that returns that fixed text.
 */
using Microsoft.Extensions.Logging;
using System;

namespace Telvonex.BodyWornCamera.WebRTC.SIPSorceryLogging
{
    public class ContextualLogger : ILogger
    {
        private readonly ILogger baseLogger;

        public ContextualLogger(ILogger baseLogger)
        {
            this.baseLogger = baseLogger ?? throw new ArgumentNullException(nameof(baseLogger));
        }

        public IDisposable? BeginScope<TState>(TState state) where TState : notnull
        {
            return baseLogger.BeginScope(state);
        }

        public bool IsEnabled(LogLevel logLevel)
        {
            return baseLogger.IsEnabled(logLevel);
        }

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
        {
            // Formatted eagerly, even when the base logger would discard the level; a null result
            // becomes an empty string.
            string prefixedMessage = formatter(state, exception) ?? "";

            // The base still receives the original state and exception; only the formatter is
            // replaced.
            baseLogger.Log(
                logLevel,
                eventId,
                state,
                exception,
                (_, _) => prefixedMessage);
        }
    }
}
