/*
 * Accumulates per-session receive statistics and derives an average bitrate from the bytes
 * received over the total time spent connected. SetConnectionType starts a connected period and
 * classifies it against remote ICE candidates collected earlier through AddRemoteIceCandidate.
 * Disconnected folds that period into the accumulated time. The counter methods each update the
 * shared data object and trigger a throttled debug log line. GetStats fills in the bitrate and
 * returns that same data object each time, not a snapshot.
 */
using Telvonex.BodyWornCamera.WebRTC.WebRTCClientHandler.Stats.Ice;
using SIPSorcery.Net;
using System;
using System.Net;

namespace Telvonex.BodyWornCamera.WebRTC.Stats
{
    public class SessionStatistics
    {
        /// <summary>
        /// Divisor that turns bits per second into kilobits per second in GetBitrateKbps.
        /// </summary>
        public const int KB = 1024;

        /// <summary>
        /// Connection type until a connection has been classified; it also gates the bitrate math.
        /// </summary>
        public const string NotConnected = "not-connected";
        private readonly WebRtcLog webRtcLog;
        private readonly TimeSpan interval;
        private readonly SessionStatisticsData sessionStatisticsData;
        private readonly RemoteIceCandidates remoteIceCandidates;

        /// <summary>
        /// Counts calls to SetConnectionType, so every reconnect raises it; it only appears in the
        /// log line.
        /// </summary>
        private int numberOfConnections;

        private long totalBytesReceived;

        private DateTime connectedTime;

        private bool connectedPeriodOpen;

        /// <summary>
        /// Sum of finished connected periods; the open period is added on the fly in
        /// GetBitrateKbps.
        /// </summary>
        private TimeSpan accumulatedConnectedTime;

        /// <summary>
        /// Set at construction, so the first log line appears only once a full interval has passed.
        /// </summary>
        private DateTime lastLogTime = DateTime.UtcNow;

        public SessionStatistics(string statsText, TimeSpan interval, WebRtcLog webRtcLog)
        {
            this.webRtcLog = webRtcLog;
            this.interval = interval;

            sessionStatisticsData = new SessionStatisticsData()
            {
                SessionStartTime = DateTime.UtcNow,
                ConnectionType = NotConnected
            };

            remoteIceCandidates = new RemoteIceCandidates();

            totalBytesReceived = 0;
            numberOfConnections = 0;

            accumulatedConnectedTime = TimeSpan.Zero;
        }

        public void ReceivedPackageSize(int sizeBytes)
        {
            totalBytesReceived += sizeBytes;
            LogStats();
        }

        public void ReceivedVideoPackage()
        {
            sessionStatisticsData.ReceivedVideoPackages++;
            LogStats();
        }

        public void MissingPackage()
        {
            sessionStatisticsData.MissingPackages++;
            LogStats();
        }

        public void DroppedPackage(int count)
        {
            sessionStatisticsData.DroppedPackages += count;
            LogStats();
        }

        public void Disconnected()
        {
            // Only an open connected period has a meaningful connectedTime to close out.
            if (connectedPeriodOpen)
            {
                accumulatedConnectedTime += (DateTime.UtcNow - connectedTime);
                connectedPeriodOpen = false;
            }
        }

        public void AddRemoteIceCandidate(RTCIceCandidate iceData)
        {
            remoteIceCandidates.AddIceCandidate(iceData);
        }

        public void SetConnectionType(IPAddress address, ushort port)
        {
            // Looks the used endpoint up among the candidates added earlier, so candidates must
            // arrive before this call to be matched.
            string connectionType = remoteIceCandidates.GetType(address, port);
            webRtcLog.Debug($"Used connection type {connectionType} address {address} port {port}");

            sessionStatisticsData.ConnectionType = connectionType;
            numberOfConnections++;
            // Starts a new connected period; any earlier period must already have been added by
            // Disconnected.
            connectedTime = DateTime.UtcNow;
            connectedPeriodOpen = true;
        }

        public SessionStatisticsData GetStats()
        {
            sessionStatisticsData.AvgBitrateKbps = GetBitrateKbps();
            return sessionStatisticsData;
        }

        private int GetBitrateKbps()
        {
            if (sessionStatisticsData.ConnectionType != NotConnected)
            {
                TimeSpan currentConnectedTime = accumulatedConnectedTime + (connectedPeriodOpen ? DateTime.UtcNow - connectedTime : TimeSpan.Zero);
                if (currentConnectedTime.TotalSeconds <= 0)
                {
                    return 0;
                }
                // Example: 1,280,000 bytes over 10 connected seconds gives 10,240,000 bits / 10 =
                // 1,024,000, then / 1024 = 1000 Kbps; integer division rounds down.
                return (int)(totalBytesReceived * 8 / currentConnectedTime.TotalSeconds) / KB;
            }

            return 0;
        }

        private void LogStats()
        {
            DateTime currentTime = DateTime.UtcNow;
            // Every counter update calls this, but a line is written at most once per interval, so
            // per-packet calls do not flood the log.
            if ((currentTime - lastLogTime) > interval)
            {
                int avgKbitRate = GetBitrateKbps();
                lastLogTime = currentTime;
                webRtcLog.Debug(
                    $"Received video frames {sessionStatisticsData.ReceivedVideoPackages} " +
                    $"Bitrate: {avgKbitRate} Kbps " +
                    $"missing packages {sessionStatisticsData.MissingPackages} " +
                    $"dropped packages {sessionStatisticsData.DroppedPackages} " +
                    $"conection type {sessionStatisticsData.ConnectionType} " +
                    $"numberOfConnections {numberOfConnections} " +
                    $"duration {sessionStatisticsData.Duration.TotalMinutes.ToString("0.00")} minutes"
                );
            }
        }
    }
}
