/*
 * Keeps the latest value of type T per device, keyed by the device's ObjectId, both in memory and
 * in an object store tied to the constructor's id. InitAsync must finish before other calls, since
 * SetData and TryGetData throw until the cache is loaded. SetData only records a timestamped entry
 * in a pending dictionary; FlushAsync moves pending entries into the cache, keeping the newer
 * timestamp on conflicts, and saves the whole cache. Reads look at pending entries before the
 * cache. A semaphore keeps loading and flushing from overlapping.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.LoggerRegistryConfig;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.Persistence.DeviceData.Private
{   
    /// <summary>
    /// Provides a cache that can be bootstrapped with data from a source or it can computed at init.
    /// All operations are THREAD SAFE
    /// </summary>
    class DeviceDataCacheService<T> : IDeviceDataCacheService<T>, IDisposable
    {
        /// <summary>
        /// Writes not yet flushed, one per device; a later SetData replaces an earlier one.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, DeviceData<T>> pendingChanges = new ConcurrentDictionary<Guid, DeviceData<T>>();
        private readonly IObjectStoreService<DeviceDataCache<T>> objectStoreService;
        private DeviceDataCache<T> cache;
        /// <summary>
        /// Single-slot async lock taken by InitAsync and FlushAsync, so a load and a save never run
        /// at the same time.
        /// </summary>
        private readonly SemaphoreSlim cacheSemaphore = new SemaphoreSlim(1, 1);
        private bool disposedValue;

        public DeviceDataCacheService(Guid id, string name, Guid deviceKind)
        {
            Name = name;
            DeviceKind = deviceKind;
            objectStoreService = new MilestoneItemStoreService<DeviceDataCache<T>>(id, false);
        }

        public string Name { get; }
        public Guid DeviceKind { get; }

        public void SetData(FQID device, T data)
        {
            // Both checks throw before anything is recorded: a device of another kind gives
            // ArgumentException, an unloaded cache InvalidOperationException.
            CheckKind(device);
            CheckCache();

            var newData = new DeviceData<T>(data, DateTime.UtcNow);
            pendingChanges.AddOrUpdate(device.ObjectId, newData, (k, oldVal) => newData);
        }

        public async Task SetAndFlushDataAsync(FQID device, T data)
        {
            SetData(device, data);
            await FlushAsync();
        }

        public async Task FlushAsync()
        {
            // With nothing pending, returns at once without taking the lock or saving.
            if (pendingChanges.Any())
            {
                await cacheSemaphore.WaitAsync();
                try
                {
                    // Lock for "global readers"
                    MovePendingChangesToCache();

                    // Save changes
                    await Task.Run(() => objectStoreService.Save(cache));
                }
                finally
                {
                    cacheSemaphore.Release();
                }
            }
        }

        public async Task InitAsync()
        {
            await cacheSemaphore.WaitAsync();
            try
            {
                // A repeated InitAsync finds the cache set and skips loading.
                if (cache == null)
                {
                    await Task.Run(() =>
                    {
                        LoadCacheFromObjectStore();
                    });
                }
            }
            finally
            {
                cacheSemaphore.Release();
            }
        }

        public bool TryGetData(FQID device, out IDeviceData<T> data)
        {
            CheckKind(device);
            CheckCache();

            // Pending entries are checked first, so an unflushed write is visible straight away.
            var found = pendingChanges.TryGetValue(device.ObjectId, out var intDeviceData);
            if (!found)
            {
                found = cache.DeviceMap.TryGetValue(device.ObjectId, out intDeviceData);
            }

            data = intDeviceData;
            return found;
        }

        /// <summary>
        /// Age is measured from the entry's UTC timestamp. Example: with maxAge of 5 minutes, an
        /// entry stored 6 minutes ago returns false with data null; an age exactly equal to maxAge
        /// still counts.
        /// </summary>
        public bool TryGetData(FQID device, TimeSpan maxAge, out IDeviceData<T> data)
        {
            if (TryGetData(device, out data) && (DateTime.UtcNow - data.TimestampUtc <= maxAge))
            {
                return true;
            }
            else
            {
                data = null;
                return false;
            }
        }
        
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the semaphore is released; after disposal, InitAsync or a flush with pending data
        /// throws ObjectDisposedException when waiting on it.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    cacheSemaphore.Dispose();
                }

                disposedValue = true;
            }
        }

        /// <summary>
        /// A SerializationException resets to an empty cache and saves it at once, replacing the
        /// stored data; any other exception propagates out of InitAsync.
        /// </summary>
        void LoadCacheFromObjectStore()
        {
            try
            {
                cache = objectStoreService.Load();
            }
            catch (SerializationException ex)
            {
                Log.Error($"Failed to load cache '{Name}', performing a reset. {ex.Message}");
                cache = new DeviceDataCache<T>();
                objectStoreService.Save(cache);
            }
        }

        /// <summary>
        /// Keeps the entry with the later timestamp, and on equal timestamps the cached one stays.
        /// Removing by key and value together deletes a pending entry only if SetData has not
        /// replaced it meanwhile, so a newer write stays pending for the next flush.
        /// </summary>
        void MovePendingChangesToCache()
        {
            foreach(var data in pendingChanges.ToArray())
            {
                var newValue = data.Value;
                cache.DeviceMap.AddOrUpdate(data.Key, newValue, (k, oldValue) =>
                {
                    return newValue.TimestampUtc > oldValue.TimestampUtc ? newValue : oldValue;
                });
                ((ICollection<KeyValuePair<Guid, DeviceData<T>>>)pendingChanges).Remove(data);
            }
        }

        void CheckCache()
        {
            if(cache == null)
            {
                throw new InvalidOperationException("Cache has not been initialized");
            }
        }

        void CheckKind(FQID device)
        {
            if(device.Kind != DeviceKind)
            {
                throw new ArgumentException("Invalid device kind");
            }
        }
    }
}
