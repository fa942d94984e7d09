/*
 * Cache service that stores nothing: writes and flushes are discarded, and each lookup reports not
 * found with null data. It keeps only the loading rule of the real cache, so every method other
 * than InitAsync throws InvalidOperationException until InitAsync has run.
 */
using System;
using System.Threading.Tasks;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.Persistence.DeviceData.Private
{
    /// <summary>
    /// Thread safe
    /// </summary>
    class DummyDeviceDataCacheService<T> : IDeviceDataCacheService<T>
    {
        /// <summary>
        /// Includes the type argument, for example DummyDeviceDataCache&lt;System.String&gt; when T
        /// is string.
        /// </summary>
        public string Name { get => $"DummyDeviceDataCache<{typeof(T)}>"; }

        /// <summary>
        /// Set by InitAsync and never cleared.
        /// </summary>
        bool isInitialized = false;

        public void SetData(FQID device, T data)
        {
            CheckInitialized();
        }

        public Task SetAndFlushDataAsync(FQID device, T data)
        {
            CheckInitialized();
            return Task.CompletedTask;
        }

        public Task FlushAsync()
        {
            CheckInitialized();
            return Task.CompletedTask;
        }

        public Task InitAsync()
        {
            isInitialized = true;
            return Task.CompletedTask;
        }

        public bool TryGetData(FQID device, out IDeviceData<T> data)
        {
            CheckInitialized();
            data = null;
            return false;
        }

        public bool TryGetData(FQID device, TimeSpan maxAge, out IDeviceData<T> data)
        {
            CheckInitialized();
            data = null;
            return false;
        }

        void CheckInitialized()
        {
            if (!isInitialized)
            {
                throw new InvalidOperationException("Cache has not been initialized");
            }
        }
    }
}
