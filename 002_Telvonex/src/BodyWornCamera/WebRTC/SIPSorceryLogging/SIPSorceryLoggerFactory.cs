/*
 * Acts as a logger factory backed by a list of providers. One lock guards the list, so providers
 * can be added and loggers created from different threads. Only the first provider added serves
 * CreateLogger. The others are kept so that Dispose can release them.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;

namespace Telvonex.BodyWornCamera.WebRTC.SIPSorceryLogging
{
    public class SIPSorceryLoggerFactory : ILoggerFactory
    {
        private readonly List<ILoggerProvider> providers = new List<ILoggerProvider>();
        private readonly object providerLock = new object();
        private bool disposedValue;

        public void AddProvider(ILoggerProvider provider)
        {
            if (provider == null)
            {
                throw new ArgumentNullException(nameof(provider));
            }

            lock (providerLock)
            {
                providers.Add(provider);
            }
        }

        public ILogger CreateLogger(string categoryName)
        {
            lock (providerLock)
            {
                // Fails fast instead of returning a logger that writes nowhere, so AddProvider
                // must run before any logger is requested.
                if (providers.Count == 0)
                {
                    throw new InvalidOperationException("No logger providers are configured.");
                }

                return providers[0].CreateLogger(categoryName);
            }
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
                    lock (providerLock)
                    {
                        foreach (var provider in providers)
                        {
                            // Every provider ever added is disposed here, including those that
                            // never served a logger, and the list is then emptied.
                            provider.Dispose();
                        }

                        providers.Clear();
                    }
                }
                disposedValue = true;
            }
        }
    }
}
