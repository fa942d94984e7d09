/*
 * Persists network device connection settings as an XML file in the application data directory.
 * The password is encrypted through a StringProtector on save and can be decrypted on load. Save,
 * Load and the availability check all use one XmlDataStore bound to a fixed path.
 * TryLoadConfiguration is the shared read step: it turns a missing file, a failed integrity check
 * or any other load error into a false result. Save writes first and then, only when the file did
 * not exist before, grants full control to administrators.
 */
using System;
using System.IO;
using Telvonex.ApplicationTracking;
using Telvonex.BodyWornCamera;
using Telvonex.BodyWornCamera.Service.ConnectionInfo;
using Telvonex.LoggerRegistryConfig;
using Telvonex.OptimizerCommon.Persistence;
using Telvonex.OptimizerCommon.Util;

namespace Telvonex.BodyWornCameraService.Persistence
{
    internal class NetworkDeviceConnectionInfoStore : INetworkDeviceConnectionInfoStore
    {
        /// <summary>
        /// Fixed path used both by the XML store and by the File.Exists checks, so loading and
        /// saving target the same file.
        /// </summary>
        public static readonly string ConnectionFile = $@"{Constants.ApplicationDataDirectory}\signal_connection.xml";

        private readonly IDataStore<NetworkDeviceConnectionInfo> xmlDataStore;

        private readonly StringProtector stringProtector;

        public NetworkDeviceConnectionInfoStore()
        {
            xmlDataStore = new XmlDataStore<NetworkDeviceConnectionInfo>(ConnectionFile);
            stringProtector = new StringProtector(true);
        }

        /// <summary>
        /// Performs a full load and discards the result, so each access reads the file again and
        /// any load failure reads as false.
        /// </summary>
        public bool IsConnectionInfoAvailable => TryLoadConfiguration(out _);

        public NetworkDeviceConnectionInfo Load(bool decryptPassword)
        {
            // Unlike IsConnectionInfoAvailable, a failed load surfaces here as an exception
            // instead of false.
            if (!TryLoadConfiguration(out var storedConfig))
            {
                throw new Exception("Failed to load connection info");
            }

            if (decryptPassword)
            {
                // Stays empty when no encrypted value is stored or when decryption fails; the
                // failure is only logged, so callers get an empty password rather than an
                // exception.
                var decryptedPassword = string.Empty;
                if (storedConfig.EncPassword != null)
                {
                    try
                    {
                        decryptedPassword = stringProtector.Unprotect(storedConfig.EncPassword);
                    }
                    catch (Exception exception)
                    {
                        Log.Error("Failed to decrypt password", exception);
                    }
                }

                return new NetworkDeviceConnectionInfo(
                    storedConfig.IsEnabled,
                    storedConfig.ServerAddress,
                    storedConfig.UserName, 
                    decryptedPassword,
                    storedConfig.TrustedCertificatePublicKey);
            }

            // Without decryption, the stored encrypted text is passed unchanged in the password
            // position.
            return new NetworkDeviceConnectionInfo(
                    storedConfig.IsEnabled,
                    storedConfig.ServerAddress,
                    storedConfig.UserName,
                    storedConfig.EncPassword, 
                    storedConfig.TrustedCertificatePublicKey);
        }

        public void Save(NetworkDeviceConnectionInfo connectionInfo)
        {
            connectionInfo = new NetworkDeviceConnectionInfo(
                connectionInfo.IsEnabled,
                connectionInfo.ServerAddress,
                connectionInfo.UserName,
                stringProtector.Protect(connectionInfo.Password),
                connectionInfo.TrustedCertificatePublicKey
            );

            // Checked before writing, because the file exists once the save succeeds and a newly
            // created file could then no longer be told apart.
            var isExistingFile = File.Exists(ConnectionFile);
            try
            {
                Directory.CreateDirectory(Constants.ApplicationDataDirectory);
                xmlDataStore.Save(connectionInfo);
            }
            catch (Exception ex)
            {
                TrackerFactory.Instance.TrackError("Save Connection Info Failed", ex);
                // A failed write is tracked and rethrown, so the permission step is skipped.
                throw;
            }

            // Permission errors are tracked but swallowed, because the settings are already
            // written at this point.
            try
            {
                if (!isExistingFile)
                {
                    FilePermissionService.SetFullControlForAdministrators(ConnectionFile);
                }
            }
            catch (Exception ex)
            {
                TrackerFactory.Instance.TrackError("Save Connection Info Failed", ex);
            }
        }

        private bool TryLoadConfiguration(out NetworkDeviceConnectionInfo configuration)
        {
            // A missing file returns false without logging or tracking anything.
            configuration = null;
            if (!File.Exists(ConnectionFile))
            {
                return false;
            }

            try
            {
                configuration = xmlDataStore.Load();
            }
            catch (ContentIntegrityCheckException ex)
            {
                Log.Error("Failed to validate integrity of signaling server configuration. " + ex.Message);
                return false;
            }
            catch (Exception ex)
            {
                TrackerFactory.Instance.TrackError("Load Signaling Server Connection Info Failed", ex);
                return false;
            }
            return true;
        }
    }
}
