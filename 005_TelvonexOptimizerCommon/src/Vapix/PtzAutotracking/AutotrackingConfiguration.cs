/*
 * Drives a device's PTZ autotracking through one JSON command endpoint. Each public operation
 * first asks the API discovery service whether the autotracking-2 API is supported, and throws
 * NotImplementedException if it is not. It then wraps a small data object in a versioned
 * JsonBaseRequest, serializes it with Json.NET, and posts it to the operator CGI through the
 * discovery service's device driver. The reply is deserialized into a JsonBaseResponse. The set
 * operations check it with ThrowOnError, while the state query treats a missing enabled value as
 * the error signal.
 */
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.OptimizerCommon.Vapix.ApiDiscovery;
using Telvonex.OptimizerCommon.Vapix.PtzAutotracking.JsonSerialization;
using Newtonsoft.Json;

namespace Telvonex.OptimizerCommon.Vapix.PtzAutotracking
{
    [Localizable(false)]
    public class AutotrackingConfiguration : IAutotrackingConfiguration
    {
        /// <summary>
        /// Identifier checked through discovery; the other two discovery arguments are passed as
        /// null.
        /// </summary>
        private static readonly string ApiId = "autotracking-2";
        private static readonly string OperatorEndPoint = "telvonex-cgi/ptz-autotracking/operator.cgi";
        private static readonly string ApiVersion = "1.0";
        private static readonly string SetTargetCommand = "setAutotrackingTarget";
        private static readonly string GetStateCommand = "getAutotrackingState";
        private static readonly string SetStateCommand = "setAutotrackingState";

        private readonly IApiDiscoveryService apiDiscoveryService;

        public AutotrackingConfiguration(IApiDiscoveryService apiDiscoveryService) => this.apiDiscoveryService = apiDiscoveryService;

        /// <summary>
        /// The support check is not cached here, so every operation repeats it before sending its
        /// own request.
        /// </summary>
        public async Task<bool> IsSupportedAsync(CancellationToken ct = default) => await apiDiscoveryService.GetApiSupportAsync(ApiId, null, null, ct);

        public async Task SetTargetAsync(int targetId, CancellationToken ct = default)
        {
            await ThrowIfNotSupportedAsync(ct);

            var data = new SetTargetRequestData(targetId);
            var request = new JsonBaseRequest<SetTargetRequestData>(ApiVersion, SetTargetCommand, data);
            var requestJson = JsonConvert.SerializeObject(request);
            var responseJson = await apiDiscoveryService.DeviceDriver.SendPostCommandAsync(OperatorEndPoint,
                requestJson, ct);
            // The reply body is read as an untyped object because only its error part is checked,
            // through ThrowOnError.
            var response = JsonConvert.DeserializeObject<JsonBaseResponse<object>>(responseJson);
            response.ThrowOnError();
        }

        public async Task<bool> GetStateAsync(CancellationToken ct = default)
        {
            await ThrowIfNotSupportedAsync(ct);

            var data = new GetStateRequestData();
            var request = new JsonBaseRequest<GetStateRequestData>(ApiVersion, GetStateCommand, data);
            var requestJson = JsonConvert.SerializeObject(request);
            var responseJson = await apiDiscoveryService.DeviceDriver.SendPostCommandAsync(OperatorEndPoint,
                requestJson, ct);
            var response = JsonConvert.DeserializeObject<JsonBaseResponse<GetStateResponseData>>(responseJson);
            // A reply without an enabled value counts as failure, and the device's error message
            // and code are raised as JsonResponseException.
            if(!response.Data.Enabled.HasValue)
            {
                throw new JsonResponseException(response.Error.Message, response.Error.Code);
            }
            return response.Data.Enabled.Value;
        }

        public async Task SetStateAsync(bool enable, CancellationToken ct = default)
        {
            await ThrowIfNotSupportedAsync(ct);

            var data = new SetStateRequestData(enable);
            var request = new JsonBaseRequest<SetStateRequestData>(ApiVersion, SetStateCommand, data);
            var requestJson = JsonConvert.SerializeObject(request);
            var responseJson = await apiDiscoveryService.DeviceDriver.SendPostCommandAsync(OperatorEndPoint,
                requestJson, ct);
            var response = JsonConvert.DeserializeObject<JsonBaseResponse<object>>(responseJson);
            response.ThrowOnError();
        }

        /// <summary>
        /// Callers get NotImplementedException for an unsupported device, which is distinct from
        /// the response exceptions raised after a request is sent.
        /// </summary>
        private async Task ThrowIfNotSupportedAsync(CancellationToken ct)
        {
            if(!await IsSupportedAsync(ct))
            {
                throw new System.NotImplementedException("API not supported on device");
            }
        }
    }
}
