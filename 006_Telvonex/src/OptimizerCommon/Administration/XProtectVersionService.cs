/*
 * Compares the running client's or the server's version with a required XProtectVersion by turning
 * each into a major.minor string and comparing the strings. The client version comes from the
 * environment's product text, while ParseServerVersion derives the server version from the Server
 * item's product name. Single-digit majors get a leading zero, so that string order matches
 * numeric order against the two-digit values in XProtectVersions.
 */
using System;
using VideoOS.Platform;
using System.Linq;
using System.Text.RegularExpressions;
using Telvonex.LoggerRegistryConfig;

namespace Telvonex.OptimizerCommon.Administration
{
    [System.ComponentModel.Localizable(false)]
    internal class XProtectVersionService
    {
        internal static bool IsSameOrNewerClientVersion(XProtectVersion requiredVersion)
        {
            // A lazy prefix of at least one character is followed by a run of digits and dots; the
            // first such run is taken as the version.
            var match = Regex.Match(EnvironmentManager.Instance.EnvironmentProduct, @".+?([\d\.]+)");
            if (!match.Success)
            {
                throw new Exception("Product version not found");
            }
            var productVersion = match.Groups[1].Value;
            if (productVersion.StartsWith("9."))
            {
                // Padding keeps string order numeric: 9.1 would otherwise sort above 10.0, while
                // 09.1 sorts below it.
                productVersion = "0" + productVersion;
            }
            var isSmartClient = IsSmartClient();
            // The comparison is by string: 13.2 against a required 11.2 is equal up to the second
            // character, where 3 beats 1, so the check passes.
            return productVersion.ToString().CompareTo(requiredVersion.Value) >= 0;
        }

        internal static bool IsSameOrNewerServerVersion(XProtectVersion requiredVersion)
        {
            // In the administration environment the client version check is used in place of
            // reading the server item.
            if (EnvironmentManager.Instance.EnvironmentType == EnvironmentType.Administration)
            {
                return IsSameOrNewerClientVersion(requiredVersion);
            }
            
            // At least one Server item must exist, and its ProductName property must be present
            // for the Value read below to succeed.
            var server = Configuration.Instance.GetItemsByKind(Kind.Server).FirstOrDefault();
            var productPropertyPair = server.Properties.FirstOrDefault(p => p.Key == "ProductName");
            if (productPropertyPair.Value == null)
            {
                Log.Error("ProductName is null");
                return false;
            }
            var updatedVersion = ParseServerVersion(productPropertyPair.Value);
            // Single-digit majors get a leading zero; the 0.0 of an unparsed name becomes 00.0,
            // which fails every listed requirement.
            if (updatedVersion.IndexOf('.') == 1)
            {
                updatedVersion = "0" + updatedVersion;
            }
            return updatedVersion.CompareTo(requiredVersion.Value) >= 0;
        }

        internal static bool IsSmartClient()
        {
            return EnvironmentManager.Instance.EnvironmentType == EnvironmentType.SmartClient;
        }

        internal static bool IsCCode()
        {
            var cCodes = new[]{ ServerType.Corporate,  ServerType.Expert, ServerType.ProfessionalPlus, ServerType.EssentialPlus, ServerType.ExpressPlus  };
            // True when the license's server type is one of these five; Unknown never matches.
            return cCodes.Contains(SystemInfoHelper.GetServerType());
        }

        internal static string ParseServerVersion(string productName)
        {
            int mainVersion = 0;
            int subVersion = 0;
            // Splits on runs of non-digits, so XProtect Corporate 2019 R2 gives an empty token,
            // 2019 and 2.
            foreach (string s in Regex.Split(productName, @"\D+"))
            {
                if (!string.IsNullOrEmpty(s))
                {
                    if (s.StartsWith("20"))
                    {
                        int v = int.Parse(s);
                        if (mainVersion == 0)
                        {
                            // Years map to majors: 2019 gives 13 and 2020 gives 20, matching the
                            // values in XProtectVersions.
                            mainVersion = v >= 2020 ? v - 2000 : v - 2006;
                            continue;
                        }
                    }
                    
                    // The first number after the year is the release; from major 11 on it is used
                    // as is, so 2019 R2 yields 13.2.
                    if (mainVersion != 0)
                    {
                        subVersion = int.Parse(s);
                        if (mainVersion >= 11)
                        {
                            break;
                        }
                        // Releases before major 11 are shifted down by one, so 2016 R3 yields
                        // 10.2, and a release of 0 stays 0.
                        subVersion -= 1;
                        if (subVersion >= 0)
                        {
                            break;
                        }
                        subVersion = 0;
                        break;
                    }
                }
            }
            // With no year token both parts stay 0 and the result is 0.0; a year with no release
            // gives major.0.
            return mainVersion + "." + subVersion;
        }
    }
}
