/*
 * Decides how long to wait before each live-stream reconnect attempt, with longer waits the longer
 * the stopwatch has run. RestartTimer, StopTimer and SetDisconnected set the stopwatch and a
 * disconnected flag. CancelTimeout ends a pending wait through a cancellation source that can be
 * replaced. WaitBeforeReconnectAsync reads all of this shared state.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Telvonex.BodyWornCamera.WebRTC
{
    internal class ReconnectionTimeout : IDisposable
    {
        private readonly TimeSpan minReconnectTimeout = TimeSpan.FromSeconds(5);
        private readonly TimeSpan middleReconnectTimeout = TimeSpan.FromSeconds(30);
        private readonly TimeSpan maxReconnectTimeout = TimeSpan.FromMinutes(5);
        private readonly TimeSpan middleReconnectionThreshold = TimeSpan.FromMinutes(5);
        private readonly TimeSpan maxReconnectionThreshold = TimeSpan.FromMinutes(20);

        private Stopwatch timer = new Stopwatch();
        private CancellationToken ct;
        private CancellationTokenSource stopTimeoutCts;
        private bool disconnected = false;
        private readonly WebRtcLog webRtcLog;

        public ReconnectionTimeout(CancellationToken ct, WebRtcLog webRtcLog)
        {
            this.ct = ct;
            timer.Reset();
            stopTimeoutCts = new CancellationTokenSource();
            this.webRtcLog = webRtcLog;
        }

        public void RestartTimer()
        {
            // Only a stopped watch is started, so repeated calls keep the elapsed time and the
            // back-off keeps growing.
            if (!timer.IsRunning)
            {
                timer.Restart();
            }

            disconnected = false;
        }

        public void StopTimer()
        {
            timer.Reset();
            disconnected = false;
        }

        public void SetDisconnected()
        {
            disconnected = true;
        }

        public void CancelTimeout()
        {
            // Restarting the watch drops the back-off to its shortest step. Cancelling ends a
            // pending wait or, if none is pending, makes the next wait return at once.
            timer.Restart();
            disconnected = false;
            stopTimeoutCts.Cancel();
        }

        public async Task WaitBeforeReconnectAsync(bool useAggressiveConnectionStrategy)
        {
            if (stopTimeoutCts.IsCancellationRequested)
            {
                stopTimeoutCts = new CancellationTokenSource();
                return;
            }

            var timeoutMs = useAggressiveConnectionStrategy
                ? (int)minReconnectTimeout.TotalMilliseconds
                : GetConnectionTimeoutMs();

            // The timed delay also ends when ct is cancelled. WhenAny does not throw when a delay
            // is cancelled. A flag set during the timed wait is caught by the second check, and
            // that wait ends only through CancelTimeout.
            if (!disconnected)
            {
                await Task.WhenAny(Task.Delay(timeoutMs, ct), Task.Delay(Timeout.Infinite, stopTimeoutCts.Token));
            }

            if (disconnected)
            {
                webRtcLog.Debug($"Set disconnected");
                await Task.WhenAny(Task.Delay(Timeout.Infinite, stopTimeoutCts.Token));
            }

            // The used source is replaced so later waits do not start already cancelled.
            if (stopTimeoutCts.IsCancellationRequested)
            {
                stopTimeoutCts = new CancellationTokenSource();
            }
        }

        public void Dispose()
        {
            stopTimeoutCts.Dispose();
            stopTimeoutCts = null;
        }

        private int GetConnectionTimeoutMs()
        {
            // Under 5 minutes elapsed the wait is 5 s, under 20 minutes it is 30 s, and after that
            // it is 5 minutes. At 12 minutes the wait is 30 s. A reset watch reads zero, which
            // gives 5 s.
            if (timer.Elapsed < middleReconnectionThreshold)
            {
                return (int)minReconnectTimeout.TotalMilliseconds;
            }
            if (timer.Elapsed < maxReconnectionThreshold)
            {
                return (int)middleReconnectTimeout.TotalMilliseconds;
            }

            return (int)maxReconnectTimeout.TotalMilliseconds;
        }
    }
}
