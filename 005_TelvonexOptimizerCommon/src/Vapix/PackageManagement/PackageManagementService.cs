/*
 * Queries a device's package manager CGI with a JSON getInfo request and turns the reply into
 * PackageInfo records. The request goes either as a UTF-8 JSON body with a content type or as a
 * plain command string, chosen by the driver's ContentType capability flag. An empty reply yields
 * an empty list, and a reply with an error object raises JsonResponseException.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.OptimizerCommon.Network;
using Newtonsoft.Json;

namespace Telvonex.OptimizerCommon.Vapix.PackageManagement
{
    [System.ComponentModel.Localizable(false)]
    public class PackageManagementService : IPackageManagement
    {
        private IDeviceDriver deviceDriver;

        public PackageManagementService(IDeviceDriver deviceDriver)
        {
            this.deviceDriver = deviceDriver;
        }

        public async Task<IEnumerable<PackageInfo>> ListAsync(CancellationToken ct = default)
        {
            var packageInfo = new List<PackageInfo>();

            string command = "{\"apiVersion\" : \"1.2\",\"method\" : \"getInfo\"}";
            string response;

            if (this.deviceDriver.Capabilities.HasFlag(DeviceDriverCapability.ContentType))
            {
                response =
                    await deviceDriver.SendPostCommandAsync("telvonex-cgi/packagemanager.cgi", string.Empty, System.Text.Encoding.UTF8.GetBytes(command), "application/json", ct);
            }
            else
            {
                response = await deviceDriver.SendPostCommandAsync("telvonex-cgi/packagemanager.cgi", command, ct);
            }

            if (string.IsNullOrEmpty(response))
            {
                return new List<PackageInfo>();
            }

            // The reply is read dynamically, so missing or mistyped fields only surface at runtime
            // through the casts below.
            dynamic reply = JsonConvert.DeserializeObject(response);

            // Error is checked before data, so a reply carrying both throws instead of returning
            // partial results.
            if ((reply.error != null))
            {
                string message = (string)(reply.error.message);
                int code = (int)(reply.error.code);
                throw new JsonResponseException(message, code);
            }

            // A reply lacking data or items returns an empty list, the same as an empty response.
            if ((reply.data != null) && (reply.data.items != null))
            {
                foreach (var item in reply.data.items)
                {
                    // Each field is taken by explicit cast from its JSON token, so a value of the
                    // wrong type throws here rather than being skipped.
                    packageInfo.Add(new PackageInfo()
                    {
                        Id = (string)(item["id"]),
                        VersionName = (string)(item["versionName"]),
                        Generation = (int)(item["generation"]),
                        State = (State)(item["state"]),
                        MainPage = (string)(item["mainPage"])
                    });
                }
            }

            return packageInfo;
        }
    }
}
