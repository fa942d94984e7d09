/*
 * Answers whether the device offers a given API, optionally within an inclusive version range. The
 * first GetApiSupportAsync call fetches the list through ListAsync, which asks param.cgi whether
 * discovery is supported and only then posts getApiList. The result is cached in apiList for the
 * life of the instance, so later calls reuse it and APIs added on the device after that first call
 * go unseen.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.LoggerRegistryConfig;
using Telvonex.OptimizerCommon.Network;
using Newtonsoft.Json;

namespace Telvonex.OptimizerCommon.Vapix.ApiDiscovery
{
    /// <summary>
    /// Api discovery API
    /// </summary>
    [Localizable(false)]
    public class ApiDiscoveryService : IApiDiscoveryService
    {
        private static readonly string EndPoint = "telvonex-cgi/apidiscovery.cgi";
        private static readonly string ApiVersion = "1.0";
        /// <summary>
        /// Null until the first lookup; when discovery is unsupported an empty list is cached, so
        /// the device is not asked again.
        /// </summary>
        private List<ApiDescription> apiList;

        public ApiDiscoveryService(IDeviceDriver deviceDriver)
        {
            DeviceDriver = deviceDriver;
        }

        /// <inheritdoc />
        public IDeviceDriver DeviceDriver { get; }

        /// <inheritdoc />
        public async Task<bool> GetApiSupportAsync(string apiId, string minVersion = null,
                                                   string maxVersion = null, CancellationToken ct = default)
        {
            if (apiList == null)
            {
                apiList = await ListAsync(ct);
            }

            // Ids are compared with exact, case-sensitive string equality, and if the list holds
            // duplicate ids the first one wins.
            var api = apiList.FirstOrDefault(a => a.Id == apiId);
            if (api == null)
            {
                return false;
            }

            // Bounds are inclusive: with minVersion 1.2 and api version 1.3, CheckVersions(1.2,
            // 1.3) passes, but a maxVersion of 1.2 makes the second check fail.
            if (!string.IsNullOrEmpty(minVersion) && !CheckVersions(minVersion, api.Version))
            {
                return false;
            }

            if (!string.IsNullOrEmpty(maxVersion) && !CheckVersions(api.Version, maxVersion))
            {
                return false;
            }

            return true;
        }

        private async Task<List<ApiDescription>> ListAsync(CancellationToken ct)
        {
            if (await IsDiscoveryApiSupportedAsync(ct) == false)
            {
                return new List<ApiDescription>();
            }

            var request = new JsonBaseRequest<object>(ApiVersion, "getApiList", new object());
            var responseString =
                await DeviceDriver.SendPostCommandAsync(EndPoint, JsonConvert.SerializeObject(request), ct);
            var response = JsonConvert.DeserializeObject<JsonBaseResponse<ListResponseData>>(responseString);
            return response.Data.ApiList;
        }

        private async Task<bool> IsDiscoveryApiSupportedAsync(CancellationToken ct)
        {
            var params_ = await DeviceDriver.SendGetCommandAsync("telvonex-cgi/param.cgi",
                "action=list&group=Properties.ApiDiscovery.ApiDiscovery", ct);
            var match = Regex.Match(params_, @"Properties.ApiDiscovery.ApiDiscovery=(.+)");
            // Only an exact value of yes counts; any other value or a missing parameter reports
            // discovery as unsupported.
            return match.Success && match.Groups[1].Value == "yes";
        }

        private bool CheckVersions(string lowerVersion, string upperVersion)
        {
            // An unparsable version on either side is logged and counts as a failed check, so the
            // API is reported unsupported.
            if (!Version.TryParse(lowerVersion, out var lowerVersion_) ||
                !Version.TryParse(upperVersion, out var upperVersion_))
            {
                Log.Error("Failed to compare API versions: " + lowerVersion + " <= " + upperVersion);
                return false;
            }

            return lowerVersion_ <= upperVersion_;
        }
    }
}
