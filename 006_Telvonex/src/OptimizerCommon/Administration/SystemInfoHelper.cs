/*
 * Gives static access to the licensed server type and to the management server's product version,
 * both read from the VideoOS platform singletons.
 */
using System.ComponentModel;
using System.Linq;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.Administration
{
    [Localizable(false)]
    internal class SystemInfoHelper
    {
        public static ServerType GetServerType()
        {
            try
            {
                // The license product code is cast straight to ServerType; if the running SDK
                // lacks the member being read, the MissingMethodException maps to Unknown.
                return (ServerType)GetProductCode();
            }
            catch (System.MissingMethodException)
            {
                return ServerType.Unknown;
            }
        }

        public static string GetProductVersion()
        {
            Item server = GetServer();
            if (server != null && server.Properties.ContainsKey("ProductVersion"))
            {
                return server.Properties["ProductVersion"];
            }

            // An empty string covers both a missing server item and a missing ProductVersion
            // property.
            return string.Empty;
        }

        private static int GetProductCode()
        {
            return EnvironmentManager.Instance.SystemLicense.ProductCode;
            
        }

        /// <summary>
        /// Returns null when the configuration singleton is absent; otherwise it returns the first
        /// Server item, or null if there is none.
        /// </summary>
        private static Item GetServer()
        {
            Configuration instance = Configuration.Instance;
            if (instance == null)
            {
                return null;
            }

            return instance.GetItemsByKind(Kind.Server).FirstOrDefault();
        }
    }
}
