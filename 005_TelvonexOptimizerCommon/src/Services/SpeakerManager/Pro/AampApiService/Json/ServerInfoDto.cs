/*
 * Immutable JSON model of the server's self-description: supported API versions, addresses, name
 * and port, version, site, licensing and trial state, time zone and locale. The constructor only
 * copies its arguments, so no field is validated and any list or string may be null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Telvonex.OptimizerCommon.Services.SpeakerManager.Pro.AampApiService.Json
{
    public class ServerInfoDto
    {
        [JsonConstructor]
        public ServerInfoDto(
            List<string> apiVersions,
            List<string> serverIps,
            string serverName,
            int serverPort,
            string serverVersion,
            string siteName,
            string licenseUntil,
            bool licensingStatus,
            bool trialActive,
            string timeZone,
            string locale)
        {
            ApiVersions = apiVersions;
            ServerIps = serverIps;
            ServerName = serverName;
            // ServerPort and the two flags are non-nullable, so a missing JSON value arrives as 0
            // or false.
            ServerPort = serverPort;
            ServerVersion = serverVersion;
            SiteName = siteName;
            // License expiry, time zone and locale stay raw strings, and no date or culture
            // parsing happens here.
            LicenseUntil = licenseUntil;
            LicensingStatus = licensingStatus;
            TrialActive = trialActive;
            TimeZone = timeZone;
            Locale = locale;
        }

        [JsonProperty("apiVersions")]
        public List<string> ApiVersions { get; }

        [JsonProperty("serverIps")]
        public List<string> ServerIps { get; }

        [JsonProperty("serverName")]
        public string ServerName { get; }

        [JsonProperty("serverPort")]
        public int ServerPort { get; }

        [JsonProperty("serverVersion")]
        public string ServerVersion { get; }

        [JsonProperty("siteName")]
        public string SiteName { get; }

        [JsonProperty("licenseUntil")]
        public string LicenseUntil { get; }

        [JsonProperty("licensingStatus")]
        public bool LicensingStatus { get; }

        [JsonProperty("trialActive")]
        public bool TrialActive { get; }

        [JsonProperty("timeZone")]
        public string TimeZone { get; }

        [JsonProperty("locale")]
        public string Locale { get; }
    }
}
