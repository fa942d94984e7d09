using System;
using System.ComponentModel;
using System.Linq;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.Administration
{
    [Localizable(false)]
    public class SystemInfoHelper
    {
        /// <summary>
        /// This method however will not work on 32 bit systems due to MissingMethodException is thrown then.
        /// </summary>
        /// <returns></returns>
        public static ServerType GetServerType()
        {
            try
            {
                return (ServerType)GetProductCode();
            }
            // 32 bit running environment gets MissingMethodException. Justified due to GetProductCode() of LicenseInformation being added in VMS2018R3.
            catch (MissingMethodException)
            {
                return ServerType.Unknown;
            }
        }

        public static string GetProductVersion()
        {
            var server = GetServer();
            if (server != null && server.Properties.ContainsKey("ProductVersion"))
            {
                return server.Properties["ProductVersion"];
            }
            return string.Empty;
        }

        /// <summary>
        /// System product- and license information
        /// </summary>
        /// <returns>Product Code.</returns>
        private static int GetProductCode()
        {
            return EnvironmentManager.Instance.SystemLicense.ProductCode;
        }
        
        /// <summary>
        /// Server retrieval method that's going to see whether the provided/logged in site is the server that is accessed
        /// </summary>
        /// <returns>Server item</returns>
        private static Item GetServer() 
        {
            var config = Configuration.Instance;
            if (config == null)
                return null;
            
            var itemCollection = config.GetItemsByKind(Kind.Server); 
            return itemCollection.FirstOrDefault(); 
        }
    }
}
