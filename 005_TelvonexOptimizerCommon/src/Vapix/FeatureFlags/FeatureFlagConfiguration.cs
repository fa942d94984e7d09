/*
 * Reads and writes device feature flags through featureflag.cgi, reaching the device via the
 * driver held by the IApiDiscoveryService it is given. Each get or set first checks that discovery
 * lists the feature-flag API and throws NotImplementedException if it does not. Requests are JSON
 * envelopes carrying version 1.0 and a method name, and replies are read back as JsonBaseResponse.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.OptimizerCommon.Vapix.ApiDiscovery;
using Newtonsoft.Json;

namespace Telvonex.OptimizerCommon.Vapix.FeatureFlags
{
    /// <summary>
    /// FeatureFlag API
    /// </summary>
    [Localizable(false)]
    public class FeatureFlagConfiguration : IFeatureFlagConfiguration
    {
        private static readonly string ApiId = "feature-flag";
        private static readonly string EndPoint = "telvonex-cgi/featureflag.cgi";
        private static readonly string ApiVersion = "1.0";
        private readonly IApiDiscoveryService apiDiscoveryService;

        public FeatureFlagConfiguration(IApiDiscoveryService apiDiscoveryService)
        {
            this.apiDiscoveryService = apiDiscoveryService;
        }

        /// <inheritdoc />
        public async Task<bool> IsSupportedAsync(CancellationToken ct = default)
        {
            // No version bounds are passed, so any listed version counts as supported.
            return await apiDiscoveryService.GetApiSupportAsync(ApiId, null, null, ct);
        }

        /// <inheritdoc />
        public async Task<bool?> GetAsync(string flagName, CancellationToken ct = default)
        {
            await ThrowIfNotSupportedAsync(ct);

            var requestContent = new JsonBaseRequest<GetRequestData>(ApiVersion, "get",
                new GetRequestData(new List<string> { flagName }));
            var responseString = await apiDiscoveryService.DeviceDriver.SendPostCommandAsync(EndPoint,
                JsonConvert.SerializeObject(requestContent), ct);
            var response = JsonConvert.DeserializeObject<JsonBaseResponse<GetResponseData>>(responseString);
            // A device-reported error returns null here instead of throwing, unlike SetAsync,
            // which calls ThrowOnError.
            if (response.Error != null)
            {
                return null;
            }

            // The reply must echo the requested name as a key; the lookup is case-sensitive, so a
            // key with different casing throws.
            if (!response.Data.FlagValues.TryGetValue(flagName, out var value))
            {
                throw new Exception("Flag name not found in response");
            }

            return value;
        }

        /// <inheritdoc />
        public async Task SetAsync(string flagName, bool flagValue, CancellationToken ct = default)
        {
            await ThrowIfNotSupportedAsync(ct);

            var requestContent = new JsonBaseRequest<SetRequestData>(ApiVersion, "set",
                new SetRequestData(new Dictionary<string, bool> { { flagName, flagValue } }));
            var responseString = await apiDiscoveryService.DeviceDriver.SendPostCommandAsync(EndPoint,
                JsonConvert.SerializeObject(requestContent), ct);
            // The reply payload is ignored; only its error part is checked.
            var response = JsonConvert.DeserializeObject<JsonBaseResponse<object>>(responseString);
            response.ThrowOnError();
        }

        private async Task ThrowIfNotSupportedAsync(CancellationToken ct)
        {
            // ApiDiscoveryService caches its API list, so repeating this check on each call does
            // not query the device again.
            if (await IsSupportedAsync(ct) == false)
            {
                throw new NotImplementedException("API not supported on device");
            }
        }
    }
}
