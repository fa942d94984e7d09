// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace VideoOS.Platform.Login
{
    /// <summary>The login of each server this process is logged in to.</summary>
    public static class LoginSettingsCache
    {
        private static readonly List<LoginSettings> Cache = new List<LoginSettings>();

        public static List<LoginSettings> LoginSettings
        {
            get { lock (Cache) { return Cache.ToList(); } }
        }

        public static LoginSettings GetLoginSettings(string hostName)
        {
            lock (Cache)
            {
                return Cache.FirstOrDefault(s => string.Equals(s.Uri.Host, hostName, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(s.ServerId.ServerHostname, hostName, StringComparison.OrdinalIgnoreCase));
            }
        }

        public static LoginSettings GetLoginSettings(FQID fqid)
        {
            return fqid?.ServerId == null ? null : GetLoginSettings(fqid.ServerId.ServerHostname);
        }

        internal static void Add(LoginSettings settings)
        {
            lock (Cache)
            {
                Cache.RemoveAll(s => s.Uri == settings.Uri);
                Cache.Add(settings);
            }
        }

        internal static void Remove(Uri uri)
        {
            lock (Cache)
            {
                Cache.RemoveAll(s => uri == null || s.Uri == uri);
            }
        }
    }
}
