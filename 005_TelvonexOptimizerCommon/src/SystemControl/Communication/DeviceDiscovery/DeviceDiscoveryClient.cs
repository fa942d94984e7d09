/*
 * Lets a caller ask one remote endpoint for discovered devices and receive the results through the
 * NewDeviceInfo event. A known endpoint is first resolved to an FQID by the endpoint service. A
 * device-discovery message carrying the filter text is then sent, and each response part that
 * comes back raises NewDeviceInfo with that part's device list.
 */
using Telvonex.OptimizerCommon.SystemControl.Communication.SimpleMessage;
using System;
using System.Threading;
using System.Threading.Tasks;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.SystemControl.Communication.DeviceDiscovery
{
    public class DeviceDiscoveryClient : IDeviceDiscoveryClient
    {
        private readonly IKnownEndPointService knownEndPointService;

        public DeviceDiscoveryClient()
        {
            knownEndPointService = new KnownEndPointService();
        }

        #region IDeviceDiscoveryClient Members

        public event EventHandler<NewDeviceInfoEventArgs> NewDeviceInfo;

        public async Task SearchAsync(KnownEndpoint knownEndpoint, string filterText, CancellationToken ct = default)
        {
            var fqid = knownEndPointService.FindFqidForKnownEndPoint(knownEndpoint, ct);

            await SearchAsync(fqid, filterText, ct);
        }

        public async Task SearchAsync(FQID endPoint, string filterText, CancellationToken ct = default)
        {
            var simpleMessageClient = new SimpleMessageClient<DeviceDiscoveryData>(OptimizerMessages.DeviceDiscovery);

            // Subscribed before sending so that parts arriving while SendMessageAsync is still
            // running are not missed. A fresh client is built for each search, so each call's
            // handler is attached to that call's client only.
            simpleMessageClient.OnResponseReceived += (s, e) =>
            {
                NewDeviceInfo?.Invoke(this, new NewDeviceInfoEventArgs(e.Data.Response.Devices));
            };

            var data = new DeviceDiscoveryData(new DeviceDiscoveryParameters(filterText));

            await simpleMessageClient.SendMessageAsync(data, new[] { endPoint }, true, int.MaxValue, null, ct);
        }

        #endregion
    }
}
