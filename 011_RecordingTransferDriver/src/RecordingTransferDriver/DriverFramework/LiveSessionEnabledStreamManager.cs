/*
 * Brings live body-worn-camera streams into the driver framework. Three buffers (video, audio and
 * metadata) are created once per manager and shared. A WebRTC connection built on a Start command
 * writes into them, metadata commands add to the metadata buffer, and the live sessions made in
 * CreateSession read from them. Live session commands arrive as XML and control at most one
 * connection at a time: Start replaces any previous connection and Stop drops it. Device ids other
 * than the three playback ones go to the base session handling.
 */
using Telvonex.BodyWornCamera;
using Telvonex.BodyWornCamera.DriverCommands;
using Telvonex.BodyWornCamera.WebRTC;
using System;
using System.IO;
using System.Net;
using System.Xml.Serialization;
using VideoOS.Platform.DriverFramework;
using VideoOS.Platform.DriverFramework.Data;
using VideoOS.Platform.DriverFramework.Managers;
using Telvonex.BodyWornCamera.WebRTC.RTPBuffer;
using Telvonex.LoggerRegistryConfig;
using RecordingTransferDriver.DriverFramework.DriverCommands;
using RecordingTransferDriver.DriverFramework.StreamSessions;

namespace RecordingTransferDriver.DriverFramework
{
    public class LiveSessionEnabledStreamManager : SessionEnabledStreamManager, IDriverLiveSessionManager, IDriverLiveMetadataManager, IDisposable
    {
        /// <summary>
        /// Each buffer is created here with a capacity argument of 1000 and lives as long as the
        /// manager. The same instance goes to every WebRTC connection and to every live session, so
        /// producers and consumers meet only through these fields.
        /// </summary>
        private readonly VideoRTPMediaFrameBuffer videoRTPMediaFrameBuffer = new VideoRTPMediaFrameBuffer(1000);
        private readonly AudioRTPMediaFrameBuffer audioRTPMediaFrameBuffer = new AudioRTPMediaFrameBuffer(1000);
        private readonly MetadataBuffer metadataBuffer = new MetadataBuffer(1000);
        /// <summary>
        /// Kept for the life of the manager, so each metadata command reuses one serializer.
        /// </summary>
        private readonly XmlSerializer liveMetadataSerializer = new XmlSerializer(typeof(LiveMetadata));
        /// <summary>
        /// Null while no live session is active; Start replaces it and Stop clears it.
        /// </summary>
        private WebRTCConnection webRTCConnection;

        public LiveSessionEnabledStreamManager(Container container) : base(container)
        {
        }


        private RecordingTransferDriverContainer Container => base.Container as RecordingTransferDriverContainer;

        public void ExecuteLiveSessionCommand(string deviceId, string liveSessionDefinitionString)
        {

            var xmlSerializer = new XmlSerializer(typeof(LiveSessionData));
            // Deserialize throws InvalidOperationException when the XML does not match
            // LiveSessionData.
            var data = xmlSerializer.Deserialize(new StringReader(liveSessionDefinitionString)) as LiveSessionData;
            Log.Debug($"LiveSessionCommand {data.LiveSessionType} " + $"TargetId: {data.LiveTargetId}");
            if (data.LiveSessionType == LiveSessionType.Start)
            {
                // When a connection already exists, Start first stops it, passing the new
                // command's session id. The old connection is shut down before a new one is built
                // on the same buffers.
                webRTCConnection?.StopWebRTC(data.LiveSessionId);
                webRTCConnection = null;
                webRTCConnection = new WebRTCConnection(
                    new WebRTCConnectionInfo(
                        data.ServerAddress,
                        data.ServerPort,
                        new NetworkCredential(data.User, data.Password),
                        data.SecurityMode,
                        data.AllowedPublicKey),
                    new WebRTCSessionInfo(
                        data.LiveTargetId,
                        data.LiveSessionId,
                        videoRTPMediaFrameBuffer,
                        audioRTPMediaFrameBuffer,
                        metadataBuffer,
                        data.StatsMaxSimultaneousSessions));

                // The started event is raised only after StartWebRTC returns. If StartWebRTC
                // throws, no event is sent and the field still holds the new connection.
                webRTCConnection.StartWebRTC();
                Container.EventManager.NewEvent(deviceId, Constants.LiveStreamStarted);
            }
            else if (data.LiveSessionType == LiveSessionType.Resume)
            {
                // Resume and Disconnected are forwarded only when a connection exists; otherwise
                // they are ignored.
                webRTCConnection?.ResumeWebRTC();
            }
            else if (data.LiveSessionType == LiveSessionType.Stop)
            {
                webRTCConnection?.StopWebRTC(data.LiveSessionId);
                webRTCConnection = null;
                Container.EventManager.NewEvent(deviceId, Constants.LiveStreamStopped);
            }
            else if (data.LiveSessionType == LiveSessionType.Disconnected)
            {
                webRTCConnection?.WebRTCDisconnected();
            }
        }
        
        public void ExecuteLiveMetadataCommand(string deviceId, string liveSessionDefinitionString)
        {
            LiveMetadata data;
            using (var sr = new StringReader(liveSessionDefinitionString))
            {
                data = liveMetadataSerializer.Deserialize(sr) as LiveMetadata;
            }
            // RoundtripKind keeps the Kind encoded in the string, so a value ending in Z stays UTC
            // instead of being shifted to local time. The entry is then read by
            // LiveMetadataStreamSession.
            metadataBuffer.AddMetadata(
                DateTime.Parse(data.UtcTimeString, null, System.Globalization.DateTimeStyles.RoundtripKind),
                data.Data,
                data.TargetId);
        }

        public override GetLiveFrameResult GetLiveFrame(Guid sessionId, TimeSpan timeout)
        {
            return base.GetLiveFrame(sessionId, timeout);
        }

        protected override BaseStreamSession CreateSession(string deviceId, Guid streamId, Guid sessionId)
        {
            // Throws FormatException when the device id is not a Guid string. Each of the three
            // playback Guids selects a live session bound to the matching shared buffer.
            var deviceGuid = new Guid(deviceId);
            if (deviceGuid == Constants.VideoPlayback)
            {
                return new LiveVideoStreamSession(sessionId, videoRTPMediaFrameBuffer);
            }
            else if (deviceGuid == Constants.AudioPlayback)
            {
                return new LiveAudioStreamSession(sessionId, audioRTPMediaFrameBuffer);
            }
            else if (deviceGuid == Constants.MetadataPlayback)
            {
                return new LiveMetadataStreamSession(sessionId, metadataBuffer);
            }

            // Any other device is handled by the base manager.
            return base.CreateSession(deviceId, streamId, sessionId);
        }

        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// Follows the standard dispose pattern: disposedValue turns repeated calls into no-ops,
        /// and the buffers and connection are released only when called through Dispose().
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    videoRTPMediaFrameBuffer.Dispose();
                    audioRTPMediaFrameBuffer.Dispose();
                    webRTCConnection?.Dispose();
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
