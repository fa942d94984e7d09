/*
 * Keeps a Milestone XProtect login alive for the service and reports on its health. The
 * constructor and Login both start ConnectAsync in the background. ConnectAsync loads the stored
 * connection info and logs in, retrying every 30 seconds on timeouts and stopping on any other
 * error. Once logged in, it fills SystemInfo, decides IsSupportedSystem from the server type and
 * product version, starts an XProtectStatusMonitor and raises OnLoggedIn. Close logs out, while
 * Dispose only releases the status monitor.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.ApplicationTracking;
using Telvonex.BodyWornCamera;
using Telvonex.BodyWornCamera.Service.ConnectionInfo;
using Telvonex.BodyWornCameraService.Vms;
using Telvonex.LoggerRegistryConfig;
using Telvonex.OptimizerCommon.Administration;
using Telvonex.OptimizerCommon.Util;
using VideoOS.Platform;
using Configuration = VideoOS.Platform.Configuration;
using ItemHierarchy = VideoOS.Platform.ItemHierarchy;
using NotAuthorizedMIPException = VideoOS.Platform.NotAuthorizedMIPException;
using UnauthorizedAccessException = System.UnauthorizedAccessException;

namespace Telvonex.BodyWornCameraService.Service
{
    class VmsConnection : IDisposable
    {
        private readonly IXProtectConnectionInfoStore xProtectConnectionInfoStore;
        /// <summary>
        /// Replaced on every login attempt and set to null after a failed attempt in ConnectAsync,
        /// so it can be null while the object is alive.
        /// </summary>
        private XProtectVmsService xProtectVmsService;

        /// <summary>
        /// Null until the first successful login.
        /// </summary>
        private XProtectStatusMonitor xProtectStatusMonitor;

        private int connectGeneration;

        public IDictionary<string, string> SystemInfo { get; private set; } = new Dictionary<string, string>();

        public bool IsSupportedSystem { get; private set; } = true; // Assume system is supported until we are able to check system verion or server type

        public VmsConnection(IXProtectConnectionInfoStore xProtectConnectionInfoStore)
        {
            this.xProtectConnectionInfoStore = xProtectConnectionInfoStore;

            // Without stored credentials no background login starts, and the state reads as an
            // authentication error until a login through ConnectAsync clears it.
            if (!xProtectConnectionInfoStore.IsConnectionInfoAvailable)
            {
                Log.Info("No credentials available for VMS");

                IsLoggedIn = false;
                IsAuthenticationError = true;

                return;
            }

            // ConnectAsync is not awaited, so the constructor returns before the login completes.
            ConnectAsync().Track(TrackerFactory.Instance, "Connect VMS Error");
        }

        /// <summary>
        /// Will be called on an arbitrary thread
        /// </summary>
        public event EventHandler OnLoggedIn;

        public bool IsLoggedIn { get; private set; }

        public bool IsAuthenticationError { get; private set; }

        /// <summary>
        /// Returns true while no status monitor exists, so both servers read as running before the
        /// first login.
        /// </summary>
        public bool IsManagementServerRunning =>
            xProtectStatusMonitor == null || xProtectStatusMonitor.IsManagementServerRunning;

        public bool IsRecordingServerRunning => xProtectStatusMonitor == null || xProtectStatusMonitor.IsRecordingServerRunning;

        /// <summary>
        /// Logs in synchronously with new credentials. Any current session is logged out first, the
        /// credentials are saved only after LoginAsync succeeds, and failures become a LoginResult
        /// instead of being thrown. Non-XProtect info or an empty password returns
        /// RequiredAuthInformationMissing without touching the current session.
        /// </summary>
        public LoginInfo Login(VmsConnectionInfo vmsConnectionInfo)
        {
            LoginResult loginResult;

            if (!(vmsConnectionInfo is XProtectConnectionInfo xProtectConnectionInfo) ||
                string.IsNullOrEmpty(xProtectConnectionInfo.Password))
            {
                return new LoginInfo(LoginResult.NoCredentials, null);
            }

            try
            {
                if (xProtectVmsService != null)
                {
                    if (xProtectVmsService.IsLoggedIn)
                    {
                        xProtectVmsService.LogoutAsync().Wait();
                    }

                    xProtectVmsService = null;
                }

                xProtectVmsService = new XProtectVmsService(xProtectConnectionInfo);
                xProtectVmsService.LoginAsync().Wait();
                xProtectConnectionInfoStore.Save(xProtectConnectionInfo);

                loginResult = LoginResult.Success;
            }
            catch (AggregateException aggregatedException)
            {
                // Wait wraps task failures in an AggregateException, so the inner exception is
                // unwrapped to reach the specific MIP exception types.
                loginResult = HandleXProtectLoginException(aggregatedException.InnerException);
            }
            catch (Exception exception)
            {
                loginResult = LoginResult.Error;

                TrackerFactory.Instance.TrackError("VMS Login Error", exception);
            }

            // Whatever the result, the background loop restarts from the stored info, which after
            // a failed login is still the earlier saved connection. IsLoggedIn is cleared first
            // because ConnectAsync does nothing while it is true.
            if (xProtectConnectionInfoStore.IsConnectionInfoAvailable)
            {
                IsLoggedIn = false;

                ConnectAsync().Track(TrackerFactory.Instance, "Login VMS Error");
            }

            return new LoginInfo(loginResult, null);
        }

        /// <summary>
        /// Builds a fresh service from the stored info, logs it out and reruns the login loop; with
        /// no stored info nothing happens.
        /// </summary>
        public async Task ReconnectAsync()
        {
            Log.Debug("Reconnecting to VMS...");

            if (xProtectConnectionInfoStore.IsConnectionInfoAvailable)
            {
                xProtectVmsService = new XProtectVmsService(xProtectConnectionInfoStore.Load());
                await xProtectVmsService.LogoutAsync();
                IsLoggedIn = false;

                await ConnectAsync();
            }
        }

        /// <summary>
        /// Dispose does not call this, so the owner has to call Close to end the session.
        /// </summary>
        public void Close()
        {
            if (xProtectConnectionInfoStore.IsConnectionInfoAvailable && xProtectVmsService != null && xProtectVmsService.IsLoggedIn)
            {
                xProtectVmsService.LogoutAsync().Wait();
            }

            IsLoggedIn = false;
            Log.Debug("Disconnected");
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            xProtectStatusMonitor?.Dispose();
        }

        /// <summary>
        /// Runs until IsLoggedIn becomes true, a non-timeout error ends it, or a newer call
        /// supersedes it. Each pass builds a
        /// service from the stored info: if it reports a session, the logged-in steps run;
        /// otherwise LoginAsync is tried and the loop checks again. Timeout and server-not-found
        /// errors wait 30 seconds and retry without limit, so this task stays alive while the
        /// server is unreachable.
        /// </summary>
        private async Task ConnectAsync()
        {
            var generation = Interlocked.Increment(ref connectGeneration);

            Log.Info("Started VMS login procedure");

            while (!IsLoggedIn && generation == Volatile.Read(ref connectGeneration))
            {
                xProtectVmsService = new XProtectVmsService(xProtectConnectionInfoStore.Load());

                if (xProtectVmsService.IsLoggedIn)
                {
                    // IsLoggedIn will be set true once system login succeeds
                    SystemInfo = GetSystemInfo();

                    InitStatusMonitor();

                    Log.Debug("VMS login procedure complete");
                    // Handlers run while IsLoggedIn is still false, after SystemInfo and the
                    // status monitor are set up.
                    OnLoggedIn?.Invoke(this, EventArgs.Empty);

                    IsLoggedIn = true;
                    IsAuthenticationError = false;
                }
                else
                {
                    try
                    {
                        await xProtectVmsService.LoginAsync();
                    }
                    catch (Exception exception)
                    {
                        if (generation != Volatile.Read(ref connectGeneration))
                        {
                            break;
                        }

                        var loginResult = HandleXProtectLoginException(exception);
                        xProtectVmsService = null;

                        IsLoggedIn = false;
                        // Only credential and permission failures count as authentication errors;
                        // a malformed URL, for example, leaves the flag false and ends the loop.
                        IsAuthenticationError = loginResult == LoginResult.InvalidCredentials ||
                                               loginResult == LoginResult.NotAuthorized;

                        if (loginResult != LoginResult.ServerNotFound)
                        {
                            break;
                        }

                        await Task.Delay(TimeSpan.FromSeconds(30));
                    }
                }
            }
        }

        /// <summary>
        /// The old monitor is disposed before its replacement is built. A MIPException is logged,
        /// not thrown, so the login still completes, just without status monitoring.
        /// </summary>
        private void InitStatusMonitor()
        {
            try
            {
                xProtectStatusMonitor?.Dispose();
                xProtectStatusMonitor = new XProtectStatusMonitor();
            }
            catch (MIPException exception)
            {
                Log.Error("Failed to set up VMS service status monitoring. VMS event service might be stopped. " + exception.Message);
            }
        }

        /// <summary>
        /// Any exception is tracked and the partly filled dictionary is returned. IsSupportedSystem
        /// keeps its earlier value when the failure happens before the checks below.
        /// </summary>
        private IDictionary<string, string> GetSystemInfo()
        {
            var systemInfo = new Dictionary<string, string>();

            try
            {
                ServerType serverType;

                if (EnvironmentManager.Instance.EnvironmentProduct.Contains("Enterprise"))
                {
                    serverType = ServerType.StandardEnterprise;
                }
                else
                {
                    serverType = SystemInfoHelper.GetServerType();
                }

                string productVersion = SystemInfoHelper.GetProductVersion();

                if (!string.IsNullOrEmpty(productVersion))
                {
                    systemInfo.Add("ProductVersion", productVersion);
                }

                if (serverType != ServerType.Unknown)
                {
                    systemInfo.Add("ServerType", serverType.ToString());
                }

                systemInfo.Add("SiteId", GetSiteId());

                // Assume system is supported until we know for sure that it's not
                IsSupportedSystem = true;

                // Unknown server types and empty versions are accepted. Otherwise a server type
                // ordered below StandardCorporate, or a product version below 20.2
                // (such as 19.2), marks the system unsupported; the type check wins when both
                // apply.
                if (serverType != ServerType.Unknown && serverType < ServerType.StandardCorporate)
                {
                    Log.Error($"Unsupported server type: {serverType}");

                    IsSupportedSystem = false;
                }
                else if (!string.IsNullOrEmpty(productVersion) &&
                         (Version.TryParse(productVersion, out var parsedVersion)
                             ? parsedVersion < new Version(20, 2)
                             : string.CompareOrdinal(productVersion, "20.2") < 0))
                {
                    Log.Error($"Unsupported VMS product version: {productVersion}");

                    IsSupportedSystem = false;
                }
            }
            catch (Exception exception)
            {
                TrackerFactory.Instance.TrackError("Get System Info Error", exception);
            }

            return systemInfo;
        }

        /// <summary>
        /// Hashes the object id of the first system-defined item; an empty item list throws, and
        /// GetSystemInfo catches it.
        /// </summary>
        private string GetSiteId()
        {
            return HashUtil.GetHashedId(Configuration.Instance.GetItems(ItemHierarchy.SystemDefined)[0].FQID.ObjectId.ToString());
        }

        /// <summary>
        /// ServerNotFound maps to Timeout so that ConnectAsync treats it as transient and keeps
        /// retrying; unrecognised exceptions are tracked and become UnknownError.
        /// </summary>
        private LoginResult HandleXProtectLoginException(Exception ex)
        {
            switch (ex)
            {
                case InvalidCredentialsMIPException _:
                    Log.Error("VMS login error: Invalid credentials", ex);
                    return LoginResult.InvalidCredentials;
                case NotAuthorizedMIPException _:
                case UnauthorizedAccessException _:
                    Log.Error("VMS login error: Not authorized", ex);
                    return LoginResult.NotAuthorized;
                case ServerNotFoundMIPException _:
                    Log.Error("VMS login error: Server not found", ex);
                    return LoginResult.ServerNotFound;
                case TimeoutException _:
                    Log.Error("VMS login error: Timeout", ex);
                    return LoginResult.ServerNotFound;
                case UriFormatException _:
                    Log.Error("VMS login error: Invalid URL", ex);
                    return LoginResult.InvalidServerAddress;
                default:
                    TrackerFactory.Instance.TrackError("Unknown VMS Login Exception", ex);
                    return LoginResult.Error;
            }
        }
    }
}
