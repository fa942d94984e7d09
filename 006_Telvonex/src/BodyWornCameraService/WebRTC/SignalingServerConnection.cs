/*
 * Listens to a WebRTC signaling server's cloud events and forwards them as driver commands to the
 * VMS camera item of the matching user or device. StartAsync registers a receiver for driver
 * responses, starts the event client and waits on startCompletionSource. The client-state handler
 * completes that source with the first status other than Starting or Idle, and after 30 seconds
 * without one the result is NoContact. Live-stream events update session counters and send
 * LiveSessionData, while position events send LiveMetadata with a location; both map the event to
 * a SourceId by system mode and skip events that have no camera. Stop and Dispose shut the event
 * client down.
 */
using Telvonex.BodyWornCamera;
using Telvonex.BodyWornCamera.Network;
using Telvonex.BodyWornCamera.User;
using Telvonex.BodyWornCamera.WebRTC;
using Telvonex.BodyWornCamera.WebRTC.SignalingServer.Events.CloudEvent;
using Telvonex.BodyWornCamera.WebRTC.SignalingServer.Events.SignalingServerState;
using Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket;
using Telvonex.BodyWornCamera.WebRTC.SignalingServer.WebSocket.EventCloudData;
using Telvonex.BodyWornCameraService.Management;
using Telvonex.LoggerRegistryConfig;
using Telvonex.OptimizerCommon.Metadata;
using Telvonex.OptimizerCommon.Metadata.Extensions;
using System;
using System.Net;
using System.Text;
using System.IO;
using System.Xml.Serialization;
using System.Threading.Tasks;
using VideoOS.Platform;
using VideoOS.Platform.ConfigurationItems;
using VideoOS.Platform.Messaging;
using Telvonex.BodyWornCamera.DriverCommands;

namespace Telvonex.BodyWornCameraService.WebRTC
{
    class SignalingServerConnection : IDisposable
    {
        /// <summary>
        /// This serializer is reused for every position message, while the live session serializer
        /// is built on each call.
        /// </summary>
        readonly XmlSerializer driverCommandDataSerializer = new XmlSerializer(typeof(LiveMetadata));
        /// <summary>
        /// Caps metadata failure logs at five. The count is static, so it is shared by all
        /// instances and reset by each constructor.
        /// </summary>
        const int MaxMetadataErrorLogs = 5;
        static readonly TimeSpan StartTimeout = TimeSpan.FromSeconds(30);
        static int metadataErrorCount = 0;

        readonly SignalingServerEventClient signalingServerWebSocketCloudEvents;
        readonly SystemMode systemMode;
        readonly string signalingServerAddress;
        readonly int signalingServerPort ;
        readonly NetworkCredential credential;
        readonly CertificateValidationMode securityMode;
        readonly string allowedPublicKey;

        /// <summary>
        /// Session counts last as long as this object, and the maximum is sent in every
        /// LiveSessionData as a statistic.
        /// </summary>
        int maxSimultaneousSessions = 0;
        int currentSimultaneousSessions = 0;

        /// <summary>
        /// Non-null only while StartAsync waits. It is set before the client starts, so a state
        /// raised during Start has something to complete.
        /// </summary>
        TaskCompletionSource<SignalingServerConnectionInfo> startCompletionSource;
        /// <summary>
        /// Token returned by RegisterReceiver, kept so Stop can unregister it.
        /// </summary>
        object responseReceiver;

        public SignalingServerConnection(string signalingServerAddress, int signalingServerPort, NetworkCredential credential, SystemMode systemMode, CertificateValidationMode securityMode, string allowedPublicKey)
        {

            LoggerRegistryConfig.Log.Debug($"start WebRTC listening to cloud events");
            this.systemMode = systemMode;
            this.signalingServerAddress = signalingServerAddress;
            this.signalingServerPort = signalingServerPort;
            this.credential = credential;
            this.securityMode = securityMode;
            this.allowedPublicKey = allowedPublicKey;

            metadataErrorCount = 0;

            signalingServerWebSocketCloudEvents = new SignalingServerEventClient(new WebRTCConnectionInfo(signalingServerAddress, signalingServerPort, credential, securityMode, allowedPublicKey));
            signalingServerWebSocketCloudEvents.OnLiveStreamEvent += SignalingServerWebSocketCloudEvents_OnLiveStreamEvent;
            signalingServerWebSocketCloudEvents.OnPositionEvent += SignalingServerWebSocketCloudEvents_OnPositionEvent;
            // Handlers are attached once here and stay for the object's life, and StartAsync only
            // starts the client.
            signalingServerWebSocketCloudEvents.OnEventClientState += SignalingServerWebSocketCloudEvents_OnEventClientState;
        }

        public bool IsConnected { get; private set; } = false;

        async public Task<SignalingServerConnectionInfo> StartAsync()
        {
            // A second call made while one is still waiting throws instead of replacing the wait.
            if (startCompletionSource != null)
            {
                throw new InvalidOperationException("Start operation already in progress");
            }

            // A receiver is registered on each start, before the client starts, and
            // Control.DriverResponse messages then go to ReceiveResponse.
            responseReceiver = EnvironmentManager.Instance.RegisterReceiver(ReceiveResponse, new MessageIdFilter("Control.DriverResponse"));
            
            startCompletionSource = new TaskCompletionSource<SignalingServerConnectionInfo>();

            signalingServerWebSocketCloudEvents.Start();
            var started = startCompletionSource.Task;
            // A server that takes the connection but never answers is no contact.
            var state = await Task.WhenAny(started, Task.Delay(StartTimeout)) == started ?
                started.Result : new SignalingServerConnectionInfo(SignalingServerStatus.NoContact);
            // Cleared so a later start is allowed and late state events no longer complete
            // anything. Example: a server that never reports a state gives NoContact after 30
            // seconds.
            startCompletionSource = null;

            // Every result other than Connected stops the client, while the driver response
            // receiver stays registered until Stop.
            if (state.Status != SignalingServerStatus.Connected)
            {
                signalingServerWebSocketCloudEvents.Stop();
            }

            return state;
        }

        public void Stop()
        {
            // Stop leaves the client undisposed, and Dispose handles that.
            signalingServerWebSocketCloudEvents.Stop();

            EnvironmentManager.Instance.UnRegisterReceiver(responseReceiver);
            responseReceiver = null;
        }

        #region IDisposable Support
        bool disposedValue = false;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the managed event client is released, and only when disposing is true.
        /// disposedValue makes further calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    signalingServerWebSocketCloudEvents.Stop();
                    signalingServerWebSocketCloudEvents.Dispose();
                }
                
                disposedValue = true;
            }
        }
        #endregion

        void SignalingServerWebSocketCloudEvents_OnLiveStreamEvent(object sender, LiveStreamEventArgs e)
        {
            LoggerRegistryConfig.Log.Debug($"Cloud event: {e.StreamEvent.EventType} {e.StreamEvent.LiveTargetId}");
            // Counted before the camera lookup, so events for users without a camera still change
            // the counts.
            SessionCounter(e.StreamEvent.EventType);

            IDriverManagement driverManagement = new DriverManagement();

            IUserSourceIdFactory factory = new UserSourceIdFactory();
            SourceId sourceId;

            // DeviceCentric mode keys cameras by live target id and every other mode by device id.
            // The second argument is always 0.
            if(systemMode != SystemMode.DeviceCentric)
            {
                sourceId = factory.CreateNew(e.StreamEvent.DeviceId, 0);
            }
            else
            {
                sourceId = factory.CreateNew(e.StreamEvent.LiveTargetId, 0);
            }

            if (TryGetCamera(driverManagement, sourceId, out Camera camera))
            {
                SendDriverMessage(e.StreamEvent, camera);
            }
        }

        void SignalingServerWebSocketCloudEvents_OnPositionEvent(object sender, PositionEventArgs e)
        {
            // Position events leave the session counters untouched.
            IDriverManagement driverManagement = new DriverManagement();

            IUserSourceIdFactory factory = new UserSourceIdFactory();
            SourceId sourceId;

            // Uses the same mapping as live-stream events.
            if (systemMode != SystemMode.DeviceCentric)
            {
                sourceId = factory.CreateNew(e.DeviceId, 0);
            }
            else
            {
                sourceId = factory.CreateNew(e.LiveTargetId, 0);
            }

            if (TryGetCamera(driverManagement, sourceId, out Camera camera))
            {
                SendGPSDriverMessage(camera, e.LiveTargetId, e.Time, e.Latitude, e.Longitude);
            }
        }

        /// <summary>
        /// An event for a wearer without VMS hardware is logged and skipped, so the event
        /// connection stays.
        /// </summary>
        static bool TryGetCamera(IDriverManagement driverManagement, SourceId sourceId, out Camera camera)
        {
            try
            {
                driverManagement.GetCamera(sourceId, out camera);
                return true;
            }
            catch (DriverManagementException ex)
            {
                LoggerRegistryConfig.Log.Error("Cloud event skipped: " + ex.Message);
                camera = null;
                return false;
            }
        }

        /// <summary>
        /// Example: Start, Start, Stop leaves current at 1 and max at 2. A Stop at 0 keeps 0, and
        /// other event types only re-check the maximum.
        /// </summary>
        void SessionCounter(LiveStreamEventType type)
        {
            if(type == LiveStreamEventType.StreamStart)
            {
                currentSimultaneousSessions++;
            }
            else if (type == LiveStreamEventType.StreamStop)
            {
                currentSimultaneousSessions = Math.Max(0, currentSimultaneousSessions - 1);
            }

            maxSimultaneousSessions = Math.Max(maxSimultaneousSessions, currentSimultaneousSessions);
        }

        void SendDriverMessage(LiveStreamEvent streamEvent, Camera camera)
        {
            // The camera Id must be a GUID string. The item found also serves as the sync object
            // and the message destination.
            Item item = Configuration.Instance.GetItem(new Guid(camera.Id), Kind.Camera);

            var sessionType = GetSessionType(streamEvent.EventType);

            LoggerRegistryConfig.Log.Debug("Driver trace info: target " + streamEvent.LiveTargetId +
                " deviceId " + streamEvent.DeviceId +
                " Name " + streamEvent.DeviceName +
                " sessionId " + streamEvent.LiveSessionId + " " +
                    $"camera Name {item.Name} eventType {streamEvent.EventType}");

            // The payload carries the signaling server address, port, user name and password, next
            // to the session ids and the current maximum session count.
            var data = new LiveSessionData()
            {
                ServerAddress = signalingServerAddress,
                ServerPort = signalingServerPort,
                User = credential.UserName,
                Password = credential.Password,
                LiveSessionType = sessionType,
                LiveTargetId = streamEvent.LiveTargetId,
                LiveSessionId = streamEvent.LiveSessionId,
                SecurityMode = securityMode,
                AllowedPublicKey = allowedPublicKey, 
                StatsMaxSimultaneousSessions = maxSimultaneousSessions
            };

            var xmlSerializer = new XmlSerializer(typeof(LiveSessionData));
            var sb = new StringBuilder();
            xmlSerializer.Serialize(new StringWriter(sb), data);
            // The XML text becomes the command parameter.
            string param = sb.ToString();

            var drvData = new DriverCommandData()
            {
                Command = DriverCommandDefinitionId.LiveSessionId,
                Parameter = param,
                SyncObject = item
            };
            
            var message = new Message("Control.DriverCommand", drvData);
            LoggerRegistryConfig.Log.Debug($"Send message to driver {sessionType} {streamEvent.LiveTargetId}");
            // The driver's reply comes back as a Control.DriverResponse message to
            // ReceiveResponse.
            EnvironmentManager.Instance.SendMessage(message, item.FQID);
        }

        void SendGPSDriverMessage(Camera camera, string targetId, DateTime time, double latitude, double longitude)
        {
            Item item = Configuration.Instance.GetItem(new Guid(camera.Id), Kind.Camera);

            // The time is written in the round-trip "o" format, and the target id is sent both
            // here and inside the location data.
            var data = new LiveMetadata()
            {
                Data = CreateLocationMetadata(targetId, latitude, longitude),
                UtcTimeString = time.ToString("o"),
                TargetId = targetId
            };

            string param;
            using (var sw = new StringWriter())
            {
                driverCommandDataSerializer.Serialize(sw, data);
                param = sw.ToString();
            }

            var drvData = new DriverCommandData()
            {
                Command = DriverCommandDefinitionId.LiveMetadataId,
                Parameter = param,
                SyncObject = item
            };

            var message = new Message("Control.DriverCommand", drvData);
            EnvironmentManager.Instance.SendMessage(message, item.FQID);
        }

        /// <summary>
        /// Event types not listed here fall through to default(LiveSessionType).
        /// </summary>
        LiveSessionType GetSessionType(LiveStreamEventType eventType)
        {
            LiveSessionType sessionType = default(LiveSessionType);

            if (eventType == LiveStreamEventType.StreamStart)
                sessionType = LiveSessionType.Start;
            else if(eventType == LiveStreamEventType.StreamStop)
                sessionType = LiveSessionType.Stop;
            else if(eventType == LiveStreamEventType.Push2Talk)
                sessionType = LiveSessionType.PushToTalk;
            else if (eventType == LiveStreamEventType.HeartBeat)
                sessionType = LiveSessionType.HeartBeat;
            else if (eventType == LiveStreamEventType.StreamResume)
                sessionType = LiveSessionType.Resume;
            else if (eventType == LiveStreamEventType.PeerConnected)
                sessionType = LiveSessionType.Connected;
            else if (eventType == LiveStreamEventType.PeerDisconnected)
                sessionType = LiveSessionType.Disconnected;
            return sessionType;
        }

        void SignalingServerWebSocketCloudEvents_OnEventClientState(object sender, SignalingServerStateEventArgs e)
        {
            LoggerRegistryConfig.Log.Debug("SignalingServerWebSocketCloudEvents_OnEventClientState" +
                $" {e.SignalingServerConnectionInfo.Status}");

            // Starting and Idle are passing states: they neither change IsConnected nor end the
            // start wait, so the first other status decides StartAsync.
            if (e.SignalingServerConnectionInfo.Status == SignalingServerStatus.Starting || 
                e.SignalingServerConnectionInfo.Status == SignalingServerStatus.Idle)
            {
                return;
            }

            // IsConnected follows the latest decisive status and is true only for Connected.
            var connected = e.SignalingServerConnectionInfo.Status == SignalingServerStatus.Connected;

            if (connected != IsConnected)
            {
                IsConnected = connected;
            }

            // After StartAsync has finished, the source is null, so later states only update
            // IsConnected.
            startCompletionSource?.SetResult(e.SignalingServerConnectionInfo);
            startCompletionSource = null;
        }

        /// <summary>
        /// Responses are told apart by whether the response text contains a command id. Live
        /// session results are logged on both success and failure, and metadata results only on
        /// failure, at most MaxMetadataErrorLogs times.
        /// </summary>
        object ReceiveResponse(Message message, FQID destination, FQID sender)
        {
            // The cast assumes every message that passes the filter carries DriverResponseData.
            var messageResponse = (DriverResponseData)message.Data;
            var item = (Item)messageResponse.SyncObject;
            if (messageResponse.Success == true)
            {
                if(messageResponse.Response.Contains(DriverCommandDefinitionId.LiveSessionId))
                    LoggerRegistryConfig.Log.Debug("Driver command "+ messageResponse.Response + " sent OK ");
            }
            else
            {
                if (messageResponse.Response.Contains(DriverCommandDefinitionId.LiveSessionId))
                {
                    LoggerRegistryConfig.Log.Debug("Error sending driver " + messageResponse.Response + " command sent "+ messageResponse.ErrorText+" ");
                }
                else if (messageResponse.Response.Contains(DriverCommandDefinitionId.LiveMetadataId) && metadataErrorCount < MaxMetadataErrorLogs)
                {
                    metadataErrorCount++;
                    LoggerRegistryConfig.Log.Debug("Metadata Error sending driver " + messageResponse.Response + " command sent " + 
                        messageResponse.ErrorText + " ");
                }
            }

            return message.Data as DriverResponseData;
        }

        /// <summary>
        /// Latitude and longitude go into one navigational extension, with the target id in its
        /// Version field, and the metadata service writes the stream into memory.
        /// </summary>
        string CreateLocationMetadata(string target, double latitude, double longitude)
        {
            var metadataStream = new MetadataStream
            {
                Extensions = new System.Collections.Generic.List<Extension>
                {
                    new Extension
                    {
                        NavigationalData = new NavigationalData
                        {
                            Latitude = latitude,
                            Longitude = longitude,
                            Version = target
                        }
                    }
                }
            };

            IMetadataService metadataService = new MetadataService();
            using (var stream = new MemoryStream())
            {
                metadataService.Write(stream, metadataStream);
                // Rewound because writing leaves the position at the end, where ReadLine would
                // return null. Only the first line written is returned.
                stream.Position = 0;
                return new StreamReader(stream).ReadLine();
            }
        }
    }
}
