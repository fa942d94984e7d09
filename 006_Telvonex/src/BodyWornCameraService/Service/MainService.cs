/*
 * Runs the middleware service that sits between body-worn devices and a VMS. The constructor
 * builds the connection-info stores and the VMS connection, and subscribes to its OnLoggedIn
 * event. OnStart hosts this instance over IPC as the service control. A VMS login is what starts
 * the SWIFT HTTPS listener, reconnects a stored and enabled signaling server, and registers a
 * status module with SystemManager. The State property combines VMS, listener, SWIFT callback and
 * signaling checks into one status. OnTick reports that status with usage counts and cleans up
 * recordings, and OnStop tears the parts down in reverse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceProcess;
using System.Threading.Tasks;

using Telvonex.BodyWorn.Swift;
using Telvonex.BodyWorn.Swift.SwiftInterfaces;

using Telvonex.BodyWornCamera;
using Telvonex.BodyWornCamera.ItemStore;
using Telvonex.BodyWornCamera.Network;
using Telvonex.BodyWornCamera.Service;
using Telvonex.BodyWornCamera.Service.ConnectionInfo;
using Telvonex.BodyWornCamera.Service.Dev;
using Telvonex.BodyWornCamera.Vms;
using SignalingServerState = Telvonex.BodyWornCamera.WebRTC.SignalingServer.Events.SignalingServerState;

using Telvonex.BodyWornCameraService.Network;
using Telvonex.BodyWornCameraService.Persistence;
using Telvonex.BodyWornCameraService.Properties;
using Telvonex.BodyWornCameraService.Swift;
using Telvonex.BodyWornCameraService.Transfer;
using Telvonex.BodyWornCameraService.Util;
using Telvonex.BodyWornCameraService.Vms;
using Telvonex.BodyWornCameraService.WebRTC;

using Telvonex.ApplicationTracking;

using Telvonex.LoggerRegistryConfig;

using Telvonex.OptimizerCommon.Administration;
using Telvonex.OptimizerCommon.Persistence;
using Telvonex.OptimizerCommon.Util.Service;
using Telvonex.OptimizerCommon.SystemControl;

namespace Telvonex.BodyWornCameraService.Service
{
    /// <summary>
    /// Controls the Body Worn VMS Service. This service operates as middleware between
    /// Body Worn, wifi or ethernet connected, devices and a VMS.
    /// </summary>
    public class MainService : CoreService, IServiceControl
    {
        #region Fields

        /// <summary>
        /// Shared with vmsConnection, which is built on this store, and read by the
        /// VmsConnectionInfo getter.
        /// </summary>
        private readonly IXProtectConnectionInfoStore xProtectConnectionInfoStore;
        /// <summary>
        /// Created once in the constructor and never replaced; its OnLoggedIn event is what drives
        /// listener and signaling setup.
        /// </summary>
        private readonly VmsConnection vmsConnection;
        /// <summary>
        /// Read once at construction and used in VMS and device error messages; the
        /// CorruptRecordingError case queries the name again instead.
        /// </summary>
        private readonly string vmsName;
        /// <summary>
        /// Written only after a successful signaling connect, or by DisconnectSignalingServer.
        /// VmsConnection_OnLoggedIn reads it to decide whether to reconnect.
        /// </summary>
        private readonly INetworkDeviceConnectionInfoStore signalingServerConnectionInfoStore;
        /// <summary>
        /// Invoked from OnTick with freshly loaded system settings.
        /// </summary>
        private readonly IFileRecordingCleanupService cleanupFileRecordings = new FileRecordingCleanupService();

        /// <summary>
        /// Created in OnStart; SetupServer receives this instance as the IServiceControl target.
        /// </summary>
        private ServiceControlIpcCommunicator ipcCommunicator;
        /// <summary>
        /// Stays null until SetupHttpListener runs after the first VMS login, so State checks it
        /// for null before reading PendingTransferCount.
        /// </summary>
        private BodyWornSwiftCallback swiftCallBackHandler;
        /// <summary>
        /// Null until the first VMS login. RestartHttpListener disposes it and sets it back to null
        /// so that SetupHttpListener's null guard lets a new one be built.
        /// </summary>
        private SwiftHttpListener swiftHttpListener;
        /// <summary>
        /// Replaced on every connect attempt that passes validation and set to null by
        /// DisconnectSignalingServer. Null means no live connection is configured.
        /// </summary>
        private SignalingServerConnection signalingServerConnection;

        #endregion

        #region Constructors

        /// <summary>
        /// The OnLoggedIn handler is attached here, before any login can happen, so logins made
        /// through vmsConnection reach VmsConnection_OnLoggedIn.
        /// </summary>
        public MainService() :
            base()
        {
            Log.Debug("MainService created");

            this.xProtectConnectionInfoStore = new XProtectConnectionInfoStore();
            this.signalingServerConnectionInfoStore = new NetworkDeviceConnectionInfoStore();

            this.vmsConnection = new VmsConnection(xProtectConnectionInfoStore);
            this.vmsConnection.OnLoggedIn += this.VmsConnection_OnLoggedIn;

            var vmsInfoService = new VmsInfoService();
            this.vmsName = vmsInfoService.GetVmsName();
        }

        #endregion

        #region Properties

        /// <summary>
        /// When the VMS is not logged in, the status is NotReady for an authentication error and
        /// NoConnection otherwise. When it is logged in, the first failing check wins, in this
        /// order: listener, SWIFT, VMS, signaling; if none fails, the status is Ready. Example:
        /// logged in, listener fine, SWIFT reports TransferError and 3 transfers pending gives the
        /// transfer error state wrapped with streaming set to true.
        /// </summary>
        public ServiceState State
        {
            get
            {
                ServiceState errorState;

                // Check overall VMS and listener status.
                if (!this.vmsConnection.IsLoggedIn)
                {
                    errorState = this.vmsConnection.IsAuthenticationError ?
                        new ServiceState(ServiceStatus.NotReady) :
                        new ServiceState(ServiceStatus.NoConnection);
                }
                else if (!this.IsHttpListenerError(out errorState) &&
                    !this.IsSwiftError(out errorState) &&
                    !this.IsVmsError(out errorState) &&
                    !this.IsSignalingServerError(out errorState))
                {
                    errorState = new ServiceState(ServiceStatus.Ready);
                }

                // Check if files are pending transfer.
                if (this.swiftCallBackHandler != null && this.swiftCallBackHandler.PendingTransferCount > 0)
                {
                    errorState = new ServiceState(errorState, streaming: true);
                }

                return errorState;
            }
        }

        /// <summary>
        /// RestartHttpListener uses this flag to decide whether to rebuild the listener.
        /// </summary>
        public bool IsVmsConnected { get { return this.vmsConnection.IsLoggedIn; } }

        /// <summary>
        /// Reports false when no connection object exists, for example before any connect or after
        /// DisconnectSignalingServer.
        /// </summary>
        public bool IsSignalingServerConnected { get { return this.signalingServerConnection?.IsConnected ?? false; } }

        public ServiceSettings ServiceSettings { get; set; }

        // Load the VMS connection info store data and then remove password. Add default values in case no 
        // connection info data is available.
        public VmsConnectionInfo VmsConnectionInfo
        {
            get
            {
                if (this.xProtectConnectionInfoStore.IsConnectionInfoAvailable)
                {
                    try
                    {
                        var connectionInfo = this.xProtectConnectionInfoStore.Load();
                        return new XProtectConnectionInfo(
                            connectionInfo.ServerAddress,
                            connectionInfo.UserName,
                            string.Empty,
                            connectionInfo.Domain,
                            connectionInfo.BasicAuthentication);
                    }
                    catch (Exception ex)
                    {
                        // A load failure is tracked, not thrown, and the default connection info
                        // below is returned instead.
                        TrackerFactory.Instance.TrackError("Connection Info Load Error", ex);
                    }
                }

                return new XProtectConnectionInfo();
            }
        }

        public NetworkDeviceConnectionInfo SignalingServerConnectionInfo
        {
            get
            {
                if (this.signalingServerConnectionInfoStore.IsConnectionInfoAvailable)
                {
                    try
                    {
                        return this.signalingServerConnectionInfoStore.Load(decryptPassword: false);
                    }
                    catch (Exception ex)
                    {
                        TrackerFactory.Instance.TrackError("Connection Info Load Error", ex);
                    }
                }

                return new NetworkDeviceConnectionInfo("https://0.0.0.0");
            }
        }

        public ServiceCapabilities ServiceCapabilities
        {
            get
            {
                ServiceCapabilities serviceCapabilities = ServiceCapabilities.None;
                // The only capability set is RetentionTimeConfiguration, and only on a Corporate
                // server type; every other server type gets None.
                if (SystemInfoHelper.GetServerType() == VideoOS.Platform.ServerType.Corporate)
                {
                    serviceCapabilities |= ServiceCapabilities.RetentionTimeConfiguration;
                }

                return serviceCapabilities;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Delegates straight to the VMS connection. Listener and signaling setup happen in
        /// VmsConnection_OnLoggedIn when that connection raises OnLoggedIn.
        /// </summary>
        public LoginInfo Login(VmsConnectionInfo vmsConnectionInfo)
        {
            return this.vmsConnection.Login(vmsConnectionInfo);
        }

        public LoginInfo ConnectSignalingServer(NetworkDeviceConnectionInfo connectionInfo)
        {
            // Settings are loaded on every call, so the connection uses the current system mode.
            var systemSettings = new SystemSettingsService().Load();

            // Blocks on the async connect through .Result, so an exception thrown inside it
            // reaches the caller wrapped in an AggregateException.
            LoginInfo loginInfo = this.ConnectSignalingServerAsync(connectionInfo, systemSettings).Result;
            if (loginInfo.Result == LoginResult.Success)
            {
                // Only store the connection info /credentials on successful login.
                this.signalingServerConnectionInfoStore.Save(connectionInfo);
            }

            return loginInfo;
        }

        /// <summary>
        /// Stops and drops the live connection, then re-saves the stored info with false as the
        /// first constructor argument. Address, user name, decrypted password and trusted key are
        /// kept. VmsConnection_OnLoggedIn only reconnects when the stored info reports IsEnabled.
        /// </summary>
        public void DisconnectSignalingServer()
        {
            this.signalingServerConnection?.Stop();
            this.signalingServerConnection = null;

            // Forget connection info.
            var connectionInfo = this.signalingServerConnectionInfoStore.Load(decryptPassword: true);
            connectionInfo = new NetworkDeviceConnectionInfo(
                false,
                connectionInfo.ServerAddress,
                connectionInfo.UserName,
                connectionInfo.Password,
                connectionInfo.TrustedCertificatePublicKey);
            this.signalingServerConnectionInfoStore.Save(connectionInfo);
        }

        /// <summary>
        /// Does nothing unless the VMS is logged in; in that case the next login builds the
        /// listener anyway. A rebuild also creates a new callback handler with freshly loaded
        /// system settings.
        /// </summary>
        public void RestartHttpListener()
        {
            if (this.IsVmsConnected)
            {
                this.swiftHttpListener.Dispose();
                this.swiftHttpListener = null;

                this.SetupHttpListener();
            }
        }

        public void SendDevCommand(DevCommand command)
        {
            // A new DevCommandHandler wraps the current SWIFT callback handler for each command.
            new Dev.DevCommandHandler(this.swiftCallBackHandler).Execute(command);
        }
        #endregion

        #region CoreService implementations

        /// <summary>
        /// A RemotingException from the IPC setup is rethrown so that the service fails to start.
        /// Any other exception is only tracked, and the service keeps running without IPC.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            Log.Debug("Starting MainService");

            base.OnStart(args);

            try
            {
                this.ipcCommunicator = new ServiceControlIpcCommunicator();
                this.ipcCommunicator.SetupServer(this);

                Log.Debug("Communication channel initialized");
            }
            catch (System.Runtime.Remoting.RemotingException e)
            {
                Log.Error("Failed to start IPC server", e);

                // NOTE: Rethrow the exception to halt the service start.
                throw;
            }
            catch (Exception e)
            {
                TrackerFactory.Instance.TrackException(e, "OnStart error");
            }
        }

        /// <summary>
        /// Shutdown order: release SystemManager, dispose the listener, close the VMS connection,
        /// stop the signaling connection. The first exception is tracked, and the steps after it
        /// are skipped.
        /// </summary>
        protected override void OnStop()
        {
            try
            {
                Log.Debug("Stopping MainService");

                // Release system resources.
                SystemManager.Release();

                if (this.swiftHttpListener != null)
                {
                    this.swiftHttpListener.Dispose();
                }
                Log.Debug("SWIFT service closed");

                this.vmsConnection.Close();
                Log.Debug("VMS connection closed");

                if (null != this.signalingServerConnection)
                {
                    this.signalingServerConnection.Stop();
                }
                Log.Debug("Signaling Server Connection closed");
            }
            catch (Exception e)
            {
                TrackerFactory.Instance.TrackError("Service Stop Error", e);
            }

            // This call sits outside the try block, so base shutdown runs even when a step above
            // threw.
            base.OnStop();
            Log.Debug("MainService Stopped");
        }

        protected override bool OnPowerEvent(PowerBroadcastStatus powerStatus)
        {
            // The base result is returned unchanged; only resume from suspension triggers any
            // action here.
            var p = base.OnPowerEvent(powerStatus);
            switch (powerStatus)
            {
                case PowerBroadcastStatus.Suspend:
                    Log.Info("System is being suspended");
                    break;
                case PowerBroadcastStatus.ResumeSuspend:
                    Log.Info("System has been resumed from suspension state");
                    // The reconnect is started and not awaited; Track attaches error tracking to
                    // the task.
                    this.vmsConnection.ReconnectAsync().Track(TrackerFactory.Instance, "Reconnect VMS");
                    break;
            }

            return p;
        }

        protected override void OnTick()
        {
            // Track service state.
            this.SendSiteStatistics();

            // Remove old, corrupt, files.
            var systemSettings = new SystemSettingsService().Load();

            // Settings are reloaded on every tick, so cleanup follows the latest stored values.
            this.cleanupFileRecordings.CleanUp(systemSettings);
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Reads State, which runs the full check chain, and counts enabled users and devices.
        /// Example: 6 stored users with 4 enabled gives ActiveUserCount 4. Any exception, including
        /// one from State, is tracked here, so OnTick still goes on to cleanup.
        /// </summary>
        private void SendSiteStatistics()
        {
            try
            {
                var properties = new Dictionary<string, string>();
                var measurements = new Dictionary<string, double>();

                properties.Add("Status", this.State.ServiceStatus.ToString());
                properties.Add("LiveConnection", this.IsSignalingServerConnected.ToString());

                measurements.Add("ActiveUserCount", new BodyWornUserStore().Count(u => u.Value.IsEnabled));
                measurements.Add("ActiveDeviceCount", new BodyWornDeviceStore().Count(u => u.Value.IsEnabled));

                TrackerFactory.Instance.TrackEvent("Service Running", properties, measurements);
            }
            catch (Exception e)
            {
                TrackerFactory.Instance.TrackError("Send Site Statistics Failed", e);
            }
        }

        /// <summary>
        /// Does nothing while a listener exists. It builds the callback handler from current
        /// settings, hooks the content-destination check, and starts an HTTPS listener on all
        /// addresses at Constants.PublicPort.
        /// </summary>
        private void SetupHttpListener()
        {
            if (this.swiftHttpListener == null)
            {
                var systemSettingsService = new SystemSettingsService();
                var systemSettings = systemSettingsService.Load();

                this.swiftCallBackHandler = new BodyWornSwiftCallback(systemSettings);
                this.swiftCallBackHandler.OnContentDestinationCheck += this.SwiftCallBackHandler_OnContentDestinationCheck;

                SwiftService swiftService = new SwiftService(this.swiftCallBackHandler);

                var listenerConfig = new SwiftHttpConfiguration
                {
                    PublicIPAddress = "0.0.0.0",
                    PublicPort = Constants.PublicPort,
                    LocalIPAddress = IPAddress.Loopback.ToString(),
                    LocalPort = 80,
                    Scheme = Uri.UriSchemeHttps
                };

                // The listener is kept even if Start fails, so IsHttpListenerError can report its
                // Error. Later calls here do nothing until RestartHttpListener clears it.
                this.swiftHttpListener = new SwiftHttpListener(swiftService, listenerConfig);
                this.swiftHttpListener.Start();

                // A start failure is read from the listener's Error property after Start rather
                // than caught as an exception.
                if (this.swiftHttpListener.Error == SwiftHttpListenerError.None)
                {
                    Log.Info($"Swift listener started. " +
                        $"Mode: {systemSettings.SystemMode}, " +
                        $"Port: {Constants.PublicPort}, " +
                        $"Alarms: {!systemSettings.DisableAlarms}, " +
                        $"Corrupt recordings: {systemSettings.OffloadCorruptRecordings}");

                    // The category list is logged only when at least one category is configured.
                    if (systemSettings.CategorySettings.Count() > 0)
                    {
                        Log.Info($"Category settings: {string.Join(", ", systemSettings.CategorySettings)}");
                    }
                }
                else
                {
                    Log.Error($"Swift listener could not be started. Error: {this.swiftHttpListener.Error}");
                }                
            }
        }

        /// <summary>
        /// Returns false only when a listener exists and its Error is None. SslConfiguration maps
        /// to a plain NotReady state with no caption. PortBlock, AccessDenied and any other value
        /// each get a caption and description.
        /// </summary>
        private bool IsHttpListenerError(out ServiceState errorState)
        {
            if (this.swiftHttpListener == null)
            {
                // The HTTP listener has not been set up yet, e.g. when the service started before the VMS.
                errorState = new ServiceState(
                    Resources.SwiftHttpErrorCaption,
                    Resources.SwiftHttpError);

                return true;
            }

            if (this.swiftHttpListener.Error == SwiftHttpListenerError.None)
            {
                errorState = null;
                return false;
            }
            else if (this.swiftHttpListener.Error == SwiftHttpListenerError.SslConfiguration)
            {
                errorState = new ServiceState(ServiceStatus.NotReady);
            }
            else if (this.swiftHttpListener.Error == SwiftHttpListenerError.PortBlock)
            {
                // The resource text is formatted with the public port, so the message names the
                // port that could not be bound.
                var description = string.Format(Resources.SwiftHttpPortBlockError, Constants.PublicPort);
                errorState = new ServiceState(Resources.SwiftHttpErrorCaption, description);
            }
            else if (this.swiftHttpListener.Error == SwiftHttpListenerError.AccessDenied)
            {
                errorState = new ServiceState(
                    Resources.SwiftHttpErrorCaption,
                    Resources.SwiftHttpAccessDenied);
            }
            else // Unknown error
            {
                errorState = new ServiceState(
                    Resources.SwiftHttpErrorCaption,
                    Resources.SwiftHttpError);
            }

            return true;
        }

        /// <summary>
        /// Maps the callback handler's error to a state. TransferError is marked as recovering. The
        /// low-disk message names the application-data disk label. A value not listed throws, and
        /// the exception propagates out of the State getter.
        /// </summary>
        private bool IsSwiftError(out ServiceState errorState)
        {
            var error = this.swiftCallBackHandler.Error;
            switch (error)
            {
                case SwiftError.None:
                    errorState = null;
                    return false;

                case SwiftError.SourceManagementError:
                    {
                        errorState = new ServiceState(
                            Resources.DeviceErrorCaption,
                            string.Format(Resources.DeviceError, vmsName));
                        break;
                    }

                case SwiftError.DeviceNotFound:
                    {
                        errorState = new ServiceState(
                            Resources.DeviceErrorCaption,
                            string.Format(Resources.DeviceNotFoundError, vmsName));
                        break;
                    }

                case SwiftError.TransferError:
                    {
                        errorState = new ServiceState(
                            Resources.TransferErrorCaption,
                            Resources.TransferError,
                            isRecovering: true);
                        break;
                    }

                case SwiftError.LowDiskSpaceError:
                    {
                        errorState = new ServiceState(
                            Resources.LowDiskSpaceErrorCaption,
                            string.Format(Resources.LowDiskSpaceError, DiskHelper.GetApplicationDataDiskLabel()));
                        break;
                    }

                case SwiftError.ClockSyncError:
                    {
                        errorState = new ServiceState(
                            Resources.ClockSyncErrorCaption,
                            Resources.ClockSyncError);
                        break;
                    }

                case SwiftError.CorruptRecordingError:
                    {
                        // The VMS name is queried here rather than taken from the vmsName field.
                        var vmsInfoService = new VmsInfoService();
                        errorState = new ServiceState(
                            Resources.CorruptRecordingErrorCaption,
                            string.Format(Resources.CorruptRecordingErrorMsg, vmsInfoService.GetVmsName()));
                        break;
                    }

                default:
                    throw new Exception($"Unknown SWIFT error: {error}");
            }

            return true;
        }

        /// <summary>
        /// Checks, in order, that the system is supported, the management server is running and the
        /// recording server is running. The first failure wins, and every one of these states is
        /// marked as recovering. The content-destination check reuses this method.
        /// </summary>
        private bool IsVmsError(out ServiceState errorState)
        {
            // This local shadows the field with the same value.
            var vmsName = this.vmsName;

            if (!this.vmsConnection.IsSupportedSystem)
            {
                var connectorCaption = Resources.UnsupportedVmsVersionCaption;
                var errorDescription = string.Format(Resources.UnsupportedVmsVersion, vmsName);
                errorState = new ServiceState(connectorCaption, errorDescription, connectorCaption, isRecovering: true);
                return true;
            }

            if (!this.vmsConnection.IsManagementServerRunning)
            {
                string vmsErrorCaption = string.Format(Resources.VmsErrorCaption, vmsName);
                errorState = new ServiceState(
                       vmsErrorCaption,
                       Resources.VmsManagementServerOffline,
                       vmsErrorCaption,
                       isRecovering: true);

                return true;
            }

            if (!this.vmsConnection.IsRecordingServerRunning)
            {
                string vmsErrorCaption = string.Format(Resources.VmsErrorCaption, vmsName);
                errorState = new ServiceState(
                       vmsErrorCaption,
                       Resources.VmsRecordingServerOffline,
                       vmsErrorCaption,
                       isRecovering: true);

                return true;
            }

            errorState = null;
            return false;
        }

        private bool IsSignalingServerError(out ServiceState errorState)
        {
            // Reports an error only when a connection object exists but is not connected. A null
            // connection means the live connection is not configured, so it is not treated as an
            // error.
            if (this.signalingServerConnection != null && !this.IsSignalingServerConnected)
            {
                string connectorCaption = Resources.LiveConnectionErrorCaption;
                string errorDescription = Resources.LiveConnectionError;

                errorState = new ServiceState(connectorCaption, errorDescription, connectorCaption, isRecovering: true);

                return true;
            }

            errorState = null;
            return false;
        }

        /// <summary>
        /// Starts old-task cleanup without awaiting it, builds the listener if there is none, and
        /// reconnects the signaling server only if stored info exists and is enabled. Then it
        /// resets SystemManager. Release runs before Init, so a repeated login starts from a
        /// released manager.
        /// </summary>
        private void VmsConnection_OnLoggedIn(object sender, EventArgs e)
        {
            try
            {
                TrackerFactory.Instance.TrackEvent("VMS Connected", this.vmsConnection.SystemInfo, null);

                var taskManagerService = new TaskManagerService();
                taskManagerService.CleanupOldTasksAsync().Track(TrackerFactory.Instance, "Clean Up Old Tasks");

                this.SetupHttpListener();

                var systemSettings = new SystemSettingsService().Load();
                if (this.signalingServerConnectionInfoStore.IsConnectionInfoAvailable)
                {
                    // The password is decrypted here because it is passed as a network credential
                    // to the new connection.
                    var connectionInfo = this.signalingServerConnectionInfoStore.Load(decryptPassword: true);
                    if (connectionInfo.IsEnabled)
                    {
                        this.ConnectSignalingServerAsync(connectionInfo, systemSettings).Track(TrackerFactory.Instance, "Connect Signaling Server");
                    }
                }

                // Initialize remote system control.
                SystemManager.Release();
                // The callback reports this assembly's version, plus the current ServiceStatus
                // when logged in or an empty string otherwise. It reads State each time it runs.
                SystemManager.Init(() =>
                {
                    string statusDescription = this.vmsConnection.IsLoggedIn ?
                            this.State.ServiceStatus.ToString() :
                            string.Empty;

                    return new Telvonex.OptimizerCommon.SystemControl.Module(
                        ModuleType.BodyWornExtension,
                        Assembly.GetExecutingAssembly().GetName().Version,
                        string.Empty,
                        statusDescription);
                });
            }
            catch (Exception ex)
            {
                // Any failure is tracked, and the steps after it are skipped. For example, if
                // listener setup throws, no signaling reconnect or SystemManager registration
                // happens.
                TrackerFactory.Instance.TrackException(ex);
            }
        }

        /// <summary>
        /// The address must be valid and use https, otherwise the result is InvalidServerAddress;
        /// invalid credentials give InvalidCredentials. Both early returns leave the existing
        /// connection untouched. Past validation, the old connection is stopped and replaced before
        /// StartAsync, so a failed start still leaves the new object in place, and
        /// IsSignalingServerError then reports it.
        /// </summary>
        private async Task<LoginInfo> ConnectSignalingServerAsync(NetworkDeviceConnectionInfo connectionInfo, SystemSettings systemSettings)
        {
            if (false == connectionInfo.IsValidServerAddress || connectionInfo.ServerAddressUri.Scheme != Uri.UriSchemeHttps)
            {
                return new LoginInfo(LoginResult.InvalidServerAddress);
            }

            if (false == connectionInfo.IsValidCredential)
            {
                return new LoginInfo(LoginResult.InvalidCredentials);
            }

            // Explicitly stop previous connection before initializing.
            this.signalingServerConnection?.Stop();
            this.signalingServerConnection = new SignalingServerConnection(
                connectionInfo.ServerAddressUri.Host,
                connectionInfo.ServerAddressUri.Port > 0 ? connectionInfo.ServerAddressUri.Port : 443,
                new NetworkCredential(connectionInfo.UserName, connectionInfo.Password),
                systemSettings.SystemMode,
                CertificateValidationMode.AllowPublicKey,
                connectionInfo.TrustedCertificatePublicKey);

            SignalingServerState.SignalingServerConnectionInfo serverStatusInfo = await this.signalingServerConnection.StartAsync();

            if (serverStatusInfo.Status == SignalingServerState.SignalingServerStatus.Connected)
            {
                Log.Info("Live connection active");
            }
            else
            {
                Log.Error($"Live connection broken. Error {serverStatusInfo.Status}");
            }

            // Map server connection response to login to (external) login response.
            switch (serverStatusInfo.Status)
            {
                case SignalingServerState.SignalingServerStatus.Connected:
                    return new LoginInfo(LoginResult.Success);

                case SignalingServerState.SignalingServerStatus.WrongVersion:
                    return new LoginInfo(LoginResult.RemoteSystemVersionError);

                case SignalingServerState.SignalingServerStatus.AccessDenied:
                    return new LoginInfo(LoginResult.InvalidCredentials);

                case SignalingServerState.SignalingServerStatus.TrustFailure:
                    // On a trust failure, the server's certificate info is passed back along with
                    // the result.
                    return new LoginInfo(LoginResult.UntrustedCertificate, serverStatusInfo.CertificateInfo);

                case SignalingServerState.SignalingServerStatus.NoContact:
                case SignalingServerState.SignalingServerStatus.Error:
                    return new LoginInfo(LoginResult.Error);

                default:
                    // Any status not mapped above throws InvalidOperationException instead of
                    // returning a LoginInfo.
                    throw new InvalidOperationException($"Unknown signaling server status: {serverStatusInfo}");
            }
        }

        /// <summary>
        /// Readiness for content upload depends only on the VMS checks. When one fails, its error
        /// description becomes the event message.
        /// </summary>
        private void SwiftCallBackHandler_OnContentDestinationCheck(
            object sender,
            ContentDestinationCheckEventArgs e)
        {
            if (IsVmsError(out ServiceState errorState))
            {
                e.IsReady = false;
                e.Message = errorState.ErrorDescription;
            }
            else
            {
                e.IsReady = true;
            }
        }

        #endregion
    }
}
