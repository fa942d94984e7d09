/*
 * Loads and saves XProtect connection info, with a flag that tells whether any is stored.
 */
using Telvonex.BodyWornCamera;
using Telvonex.BodyWornCamera.Service.ConnectionInfo;
using Telvonex.OptimizerCommon.Persistence;
using Telvonex.OptimizerCommon.Util;
using Telvonex.ApplicationTracking;
using System;
using System.IO;
using Telvonex.LoggerRegistryConfig;

namespace Telvonex.BodyWornCameraService.Vms
{
    internal interface IXProtectConnectionInfoStore
    {
        bool IsConnectionInfoAvailable { get; }

        XProtectConnectionInfo Load();

        void Save(XProtectConnectionInfo xProtectConnectionInfo);
    }

    /// <summary>
    /// Keeps the info in connection.xml under the application data directory. StringProtector
    /// encrypts the password on save and decrypts it on load.
    /// </summary>
    class XProtectConnectionInfoStore : IXProtectConnectionInfoStore
    {
        public static readonly string ConnectionFile = Constants.ApplicationDataDirectory + @"\connection.xml";

        readonly IDataStore<XProtectConnectionInfo> xmlDataStore;
        readonly StringProtector stringProtector;

        public XProtectConnectionInfoStore()
        {
            xmlDataStore = new XmlDataStore<XProtectConnectionInfo>(ConnectionFile);
            stringProtector = new StringProtector(true);
        }

        /// <summary>
        /// Each read does a full file load, so a file that exists but cannot be read counts as
        /// unavailable and is tracked as an error.
        /// </summary>
        public bool IsConnectionInfoAvailable => TryLoadConfiguration(out _);

        public XProtectConnectionInfo Load()
        {
            // Load throws both when the file is missing and when it cannot be parsed, so callers
            // can check IsConnectionInfoAvailable first.
            if (!TryLoadConfiguration(out var xProtectConnectionInfo))
            {
                throw new Exception("Failed to load connection info");
            }

            // A missing password or one that fails to decrypt yields an empty string instead of an
            // exception, so the returned info may carry an empty password.
            var plainPassword = string.Empty;
            if (xProtectConnectionInfo.EncPassword != null)
            {
                try
                {
                    plainPassword = stringProtector.Unprotect(xProtectConnectionInfo.EncPassword);
                }
                catch (Exception)
                {
                    Log.Error("Failed to decrypt password");
                }
                
            }

            return new XProtectConnectionInfo(xProtectConnectionInfo.ServerAddress, xProtectConnectionInfo.UserName, plainPassword, xProtectConnectionInfo.Domain, xProtectConnectionInfo.BasicAuthentication);
        }

        public void Save(XProtectConnectionInfo xProtectConnectionInfo)
        {
            // The new instance carries the encrypted password, and the caller's object keeps its
            // plain one.
            xProtectConnectionInfo = new XProtectConnectionInfo(xProtectConnectionInfo.ServerAddress, xProtectConnectionInfo.UserName, stringProtector.Protect(xProtectConnectionInfo.Password), xProtectConnectionInfo.Domain, xProtectConnectionInfo.BasicAuthentication);

            // Existence is checked before saving because the save creates the file, and
            // permissions are set only when this call created it.
            var exists = File.Exists(ConnectionFile);

            try
            {
                // The directory is created first so the save has somewhere to write. A save
                // failure is tracked and rethrown.
                Directory.CreateDirectory(Constants.ApplicationDataDirectory);
                xmlDataStore.Save(xProtectConnectionInfo);
            }
            catch (Exception e)
            {
                TrackerFactory.Instance.TrackError("Save Connection Info Failed", e);
                throw;
            }

            // A permission failure is only tracked, and the saved file stays in place.
            try
            {
                if (!exists)
                {
                    FilePermissionService.SetFullControlForAdministrators(ConnectionFile);
                }
            }
            catch (Exception e)
            {
                TrackerFactory.Instance.TrackError("Save Connection Info Failed", e);
            }
        }

        /// <summary>
        /// Returns false without tracking when the file is absent, and false with a tracked error
        /// when loading throws.
        /// </summary>
        bool TryLoadConfiguration(out XProtectConnectionInfo configuration)
        {
            configuration = null;

            if (!File.Exists(ConnectionFile))
            {
                return false;
            }

            try
            {
                configuration = xmlDataStore.Load();
            }
            catch (Exception e)
            {
                TrackerFactory.Instance.TrackError("Load Connection Info Failed", e);
                return false;
            }

            return true;
        }
    }
}
