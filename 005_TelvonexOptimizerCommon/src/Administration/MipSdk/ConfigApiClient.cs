/*
 * Wraps a Configuration API service proxy that Initialize builds from the login cached for
 * ServerAddress. Every item call goes through Service, so Initialize must run first or the call
 * throws ConfigApiClientConfigurationException. Initialize builds an OAuth proxy when the cached
 * login is an OAuth identity, and otherwise a proxy from a host or host:port address. Only
 * Initialize reads ServerAddress and Serverport, so changes to them take effect only on its next
 * run.
 */
using System;
using System.ComponentModel;
using VideoOS.ConfigurationAPI;
using VideoOS.Platform.Login;

namespace Telvonex.OptimizerCommon.Administration.MipSdk
{
    /// <summary>
    /// Client of the management server's Configuration API at <see cref="ServerAddress"/>:<see cref="Serverport"/>,
    /// signed in with the login that the environment holds for that server.
    /// </summary>
    [Localizable(false)]
    public class ConfigApiClient
    {
        /// <summary>
        /// Null until Initialize succeeds; if Initialize throws, any earlier proxy stays in place.
        /// </summary>
        private IConfigurationService client;

        public string ServerAddress { get; set; }

        public int Serverport { get; set; }

        /// <summary>
        /// Opens the service with the cached login of <see cref="ServerAddress"/>.
        /// </summary>
        public void Initialize()
        {
            var loginSettings = LoginSettingsCache.GetLoginSettings(ServerAddress);
            if (loginSettings == null)
            {
                throw new ConfigApiClientConfigurationException($"Not logged in to {ServerAddress}");
            }

            // A port of 0 leaves the address without a port, so CreateClientProxy also ends up
            // with port 0. Example: host1 and 8080 give host1:8080.
            client = IsOAuthCompatible(loginSettings)
                ? CreateOAuthClientProxy(ServerAddress, Serverport, loginSettings)
                : CreateClientProxy(Serverport == 0 ? ServerAddress : ServerAddress + ":" + Serverport, loginSettings);
        }

        public bool IsOAuthCompatible(LoginSettings loginSettings)
        {
            return loginSettings != null && loginSettings.IsOAuthIdentity;
        }

        public IConfigurationService CreateOAuthClientProxy(string host, int port, LoginSettings loginSettings)
        {
            var tokenHelper = new ClientTokenHelper(host);
            // The token is only checked here; the proxy itself is created from the host, port and
            // login settings.
            if (string.IsNullOrEmpty(tokenHelper.GetToken()))
            {
                throw new ConfigApiClientConfigurationException($"No token for {host}");
            }

            return ConfigurationServiceClient.Create(host, port, loginSettings);
        }

        /// <param name="address">host or host:port of the management server</param>
        public IConfigurationService CreateClientProxy(string address, LoginSettings loginSettings)
        {
            var builder = new UriBuilder("http://" + address);
            // UriBuilder reports port 80 for a bare http host, so a port is taken only when the
            // address names one. Example: srv:7563 gives 7563, while srv gives 0.
            var port = address.Contains(":") ? builder.Port : 0;
            return ConfigurationServiceClient.Create(builder.Host, port, loginSettings);
        }

        public ConfigurationItem GetItem(string path) => Service.GetItem(path);

        public ConfigurationItem[] GetChildItems(string path) => Service.GetChildItems(path);

        public ConfigurationItem[] GetChildItemsHierarchy(string path, string[] itemTypes, ItemFilter[] itemFilters) => Service.GetChildItemsHierarchy(path, itemTypes, itemFilters);

        public ValidateResult ValidateItem(ConfigurationItem item) => Service.ValidateItem(item);

        public ValidateResult SetItem(ConfigurationItem item) => Service.SetItem(item);

        public ConfigurationItem InvokeMethod(ConfigurationItem item, string methodId) => Service.InvokeMethod(item, methodId);

        private IConfigurationService Service
        {
            get
            {
                if (client == null)
                {
                    throw new ConfigApiClientConfigurationException("Configuration API client is not initialized");
                }

                return client;
            }
        }
    }
}
