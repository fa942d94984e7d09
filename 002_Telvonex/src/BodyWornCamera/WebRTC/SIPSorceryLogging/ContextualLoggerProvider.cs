/*
 * Wraps another provider so that each logger it creates is a ContextualLogger around the base
 * provider's logger for the same category. It owns the base provider and disposes it along with
 * itself.
 */
using Microsoft.Extensions.Logging;
using System;

namespace Telvonex.BodyWornCamera.WebRTC.SIPSorceryLogging
{
    public class ContextualLoggerProvider : ILoggerProvider
    {
        private readonly ILoggerProvider baseProvider;
        private bool disposedValue;

        public ContextualLoggerProvider(ILoggerProvider baseProvider)
        {
            // A null base provider is rejected at construction, so CreateLogger needs no null
            // check.
            this.baseProvider = baseProvider ?? throw new ArgumentNullException(nameof(baseProvider));
        }

        public ILogger CreateLogger(string categoryName)
        {
            return new ContextualLogger(baseProvider.CreateLogger(categoryName));
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Disposing this provider also disposes the wrapped one, so the base must not
                    // be in use anywhere else.
                    baseProvider.Dispose();
                }

                disposedValue = true;
            }
        }
    }
}
