/*
 * Decides whether the connected client or server is at least a given release, and whether the
 * server edition is one of the advanced editions. Client checks read the environment product
 * string. Server checks depend on the environment type: administration reuses the client check,
 * standalone compares the entry assembly version, and otherwise the first Server item's
 * ProductName is reduced by ParseServerVersion to "major.minor". All results come from
 * culture-sensitive string comparison against XProtectVersion.Value.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using VideoOS.Platform;
using VideoOS.Platform.Login;

namespace Telvonex.OptimizerCommon.Administration
{
   [System.ComponentModel.Localizable(false)]
   public class XProtectVersionService
    {
        public static bool IsSameOrNewerClientVersion(XProtectVersion requiredVersion)
        {
            // The lazy prefix needs at least one character, then the group captures the first
            // following run of digits and dots.
            var rgx = new Regex(@".+?([\d\.]+)");
            Match match = rgx.Match(EnvironmentManager.Instance.EnvironmentProduct);
            if (!match.Success)
                throw new Exception("Product version not found");
            string productVersion = match.Groups[1].Value;
            // Without the leading zero, "9.1" would sort after "10.0" because '9' > '1'; as "09.1"
            // it sorts before.
            if (productVersion.StartsWith("9."))
                productVersion = "0" + productVersion; // Add 0 in front for proper string sorting
            IsSmartClient();
            return productVersion.ToString().CompareTo(requiredVersion.Value) >= 0;
        }

        /// <summary>
        /// Check if the video server that we are connected to is running a version
        /// of XProtect that is the same or newer than <paramref name="requiredVersion"/>.
        /// </summary>
        public static bool IsSameOrNewerServerVersion(XProtectVersion requiredVersion)
        {
            // In the administration environment the local product release is taken as the server's
            // release.
            if (EnvironmentManager.Instance.EnvironmentType == EnvironmentType.Administration)
              return IsSameOrNewerClientVersion(requiredVersion);

            // if we are running standalone ...
            if (EnvironmentManager.Instance.EnvironmentType == EnvironmentType.Standalone)
            {
                return Assembly.GetEntryAssembly().GetName().Version >= new Version(requiredVersion.Value);
            }
            // Only the first Server item is read, and its ProductName property holds the release
            // text.
            var mipServer = Configuration.Instance.GetItemsByKind(Kind.Server).FirstOrDefault();
            var productNameProp = mipServer.Properties.FirstOrDefault(p => p.Key == "ProductName");
            // If no property has that key, FirstOrDefault returns a default pair whose Value is
            // null, so the check reports false.
            if (productNameProp.Value == null)
                return false;
            string serverVersion = ParseServerVersion(productNameProp.Value);
            return serverVersion.CompareTo(requiredVersion.Value) >= 0;
        }

        public static bool IsSmartClient()
        {
            return EnvironmentManager.Instance.EnvironmentType == EnvironmentType.SmartClient;
        }

        /// <summary>
        /// True only for the five listed server types returned by SystemInfoHelper.
        /// </summary>
        public static bool IsCCode()
        {
            var systemType = SystemInfoHelper.GetServerType();
            return systemType == ServerType.Corporate || systemType == ServerType.Expert || systemType == ServerType.ProfessionalPlus || systemType == ServerType.EssentialPlus ||
			systemType == ServerType.ExpressPlus;
        }

        /// <summary>
        /// Reduces a product name to "major.minor". For example, "2023 R3" gives 23.3, "2017 R2"
        /// gives 11.2, "2016 R2" gives 10.1 and "2016" gives 10.0.
        /// </summary>
        private static string ParseServerVersion(string productName)
        {
            int major = 0, minor = 0;
            // Splitting on non-digit runs can yield empty strings, for example at the start, so
            // those entries are skipped.
            foreach (var numStr in Regex.Split(productName, @"\D+"))
            {
                if (!string.IsNullOrEmpty(numStr))
                {
                    // From 2020 R1, the version numbers are 20.1 for R1, 20.2 for R2, and so on.
                    if (major == 0 && int.Parse(numStr) >= 2020)
                        major = int.Parse(numStr) - 2000;
                    else
                    {
                        // Convert versions 2006-2019 to 0-13
                        if (numStr.StartsWith("20"))
                        {
                            int parsedNum = int.Parse(numStr);
                            if (major == 0)
                            {
                                major = parsedNum - 2006;
                                continue;
                            }
                        }
                        if (major != 0)
                        {
                            minor = int.Parse(numStr);
                            // From 11.0, we added one to the version string to avoid having to use two decimals.
                            if (major >= 11)
                                break;
                            // Majors below 11 store the R number minus one, so R1 maps to 0 and R0
                            // stays 0.
                            minor -= 1;
                            if (minor >= 0)
                                break;
                            minor = 0;
                            break;
                        }
                    }
                }
            }
            // If no year was found, the result is "00.0". Single-digit majors get a leading zero
            // so they sort before two-digit majors.
            return major.ToString("00") + "." + minor;
        }
    }
}
