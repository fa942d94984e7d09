// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls.
using System;
using System.Collections.Generic;
using System.Net;
using VideoOS.Platform.Login;
using VideoOS.Platform.StandIn;

namespace VideoOS.Platform.SDK
{
    /// <summary>
    /// Log-in of a stand-alone program. Login succeeds only for the user and password that the
    /// environment variables VMS_USER and VMS_PASSWORD give; otherwise it throws
    /// InvalidCredentialsMIPException. With VMS_SERVER set, other addresses are not found.
    /// </summary>
    public static class Environment
    {
        private static readonly Dictionary<Uri, CredentialCache> Servers = new Dictionary<Uri, CredentialCache>();

        public static void Initialize()
        {
            EnvironmentManager.Instance.EnvironmentType = EnvironmentType.Standalone;
        }

        public static void UnInitialize()
        {
            lock (Servers)
            {
                Servers.Clear();
            }
        }

        public static void AddServer(bool secureOnly, Uri uri, CredentialCache credentialCache, bool masterOnly)
        {
            lock (Servers)
            {
                Servers[uri] = credentialCache;
            }
        }

        public static void RemoveServer(Uri uri)
        {
            lock (Servers)
            {
                Servers.Remove(uri);
            }
        }

        public static void Login(Uri uri, Guid integrationId, string integrationName, string integrationVersion, string manufacturerName, bool masterOnly)
        {
            CredentialCache credentials;
            lock (Servers)
            {
                if (!Servers.TryGetValue(uri, out credentials))
                {
                    throw new ServerNotFoundMIPException("Server not added: " + uri);
                }
            }

            // VMS_SERVER (host:port), when set, is the only management server that answers.
            var server = System.Environment.GetEnvironmentVariable("VMS_SERVER");
            if (!string.IsNullOrEmpty(server) && !string.Equals(server, uri.Authority, StringComparison.OrdinalIgnoreCase))
            {
                throw new ServerNotFoundMIPException("No management server at " + uri);
            }

            NetworkCredential credential = credentials.GetCredential(uri, "Basic") ?? credentials.GetCredential(uri, "Negotiate");
            var site = VmsSite.Login(uri, credential);
            LoginSettingsCache.Add(site.CreateLoginSettings(uri, credential));
            EnvironmentManager.Instance.ApplicationLoggedOn = true;
        }

        public static bool IsLoggedIn(Uri uri)
        {
            return LoginSettingsCache.LoginSettings.Exists(s => s.Uri == uri) && VmsSite.Current != null;
        }

        /// <summary>The stand-in's configuration is read live, so there is nothing to reload.</summary>
        public static void ReloadConfiguration(FQID site)
        {
        }

        public static void Logout()
        {
            LoginSettingsCache.Remove(null);
            VmsSite.Logout();
            EnvironmentManager.Instance.ApplicationLoggedOn = false;
        }
    }
}
