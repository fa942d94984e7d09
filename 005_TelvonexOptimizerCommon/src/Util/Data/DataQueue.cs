/*
 * Bounded producer/consumer queue. One semaphore counts free slots and another counts queued
 * items, and every successful operation takes from one and releases the other. Waits end with
 * TimeoutException after the timeout, or with OperationCanceledException when the token is
 * cancelled.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Telvonex.OptimizerCommon.Util.Data
{
    public class DataQueue<T> : IDisposable
    {
        private const int DefaultMaxLength = 5;
        private const int DefaultTimeoutMs = 10000;
        /// <summary>
        /// Starts at length free slots; each enqueue takes one and each dequeue returns one.
        /// </summary>
        private readonly SemaphoreSlim enqueueSemaphore;
        /// <summary>
        /// Starts at zero and counts the items available to consumers, never more than length.
        /// </summary>
        private readonly SemaphoreSlim dequeueSemaphore;
        private readonly TimeSpan timeout;
        private readonly ConcurrentQueue<T> queue;

        public DataQueue() : this(DefaultMaxLength, TimeSpan.FromMilliseconds(DefaultTimeoutMs)) { }
        public DataQueue(int length) : this(length, TimeSpan.FromMilliseconds(DefaultTimeoutMs)) { }

        /// <summary>
        /// SemaphoreSlim needs a maximum count above zero, so length must be at least 1. With the
        /// default of 5, a sixth Enqueue waits until a consumer dequeues, or throws
        /// TimeoutException after 10 seconds.
        /// </summary>
        public DataQueue(int length, TimeSpan timeout)
        {
            enqueueSemaphore = new SemaphoreSlim(length, length);
            dequeueSemaphore = new SemaphoreSlim(0, length);
            this.timeout = timeout;
            queue = new ConcurrentQueue<T>();
        }

        public void Enqueue(T message, CancellationToken ct = default)
        {
            if(!enqueueSemaphore.Wait(timeout, ct))
            {
                throw new TimeoutException("Operation timed out when waiting to add new data");
            }

            queue.Enqueue(message);
            // Released only after the item is in the queue, so a consumer that wakes always finds
            // it.
            dequeueSemaphore.Release();
        }

        public async Task EnqueueAsync(T message, CancellationToken ct = default)
        {
            if(!await enqueueSemaphore.WaitAsync(timeout, ct))
            {
                throw new TimeoutException("Operation timed out when waiting to add new data");
            }

            queue.Enqueue(message);
            dequeueSemaphore.Release();
        }

        public async Task<T> DequeueAsync(CancellationToken ct = default)
        {
            if(!await dequeueSemaphore.WaitAsync(timeout, ct))
            {
                throw new TimeoutException("Operation timed out when waiting for new data");
            }

            if (!queue.TryDequeue(out T item))
            {
                throw new InvalidOperationException("Failed to dequeue");
            }

            // Frees a slot for producers only once the item has been removed.
            enqueueSemaphore.Release();
            return item;
        }

        /// <summary>
        /// Non-throwing variant: returns (false, default) when no item arrives within the given
        /// timeout, or within the queue's own timeout if none is given; cancellation still throws.
        /// </summary>
        public async Task<(bool, T)> TryDequeueAsync(TimeSpan? timeout = null, CancellationToken ct = default)
        {
            timeout ??= this.timeout;
            if (await dequeueSemaphore.WaitAsync(timeout.Value, ct) && queue.TryDequeue(out T item))
            {
                enqueueSemaphore.Release();
                return (true, item);
            }

            return (false, default);
        }


        #region IDisposable Support

        private bool disposedValue;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    enqueueSemaphore.Dispose();
                    dequeueSemaphore.Dispose();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
