/*
 * Lists the applications installed on the device by calling list.cgi through the device driver and
 * deserializing the XML reply into ApplicationInfo objects. An empty or null reply yields an empty
 * list, while a malformed one raises InvalidOperationException carrying a snippet of the reply.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Telvonex.OptimizerCommon.Network;

namespace Telvonex.OptimizerCommon.Vapix.Applications
{
    /// <summary>
    /// API for ListingApplicationsinformation from target device
    /// </summary>
    [Localizable(false)]
    public class ApplicationManagementService : IApplicationManagementService
    {
        private IDeviceDriver deviceDriver;

        /// <summary>
        /// Create a new instance of ApplicationManagementService
        /// </summary>
        /// <param name="deviceDriver"></param>
        public ApplicationManagementService(IDeviceDriver deviceDriver)
        {
            this.deviceDriver = deviceDriver;
        }

        /// <inheritdoc/>
        public async Task<IEnumerable<ApplicationInfo>> ListAsync(CancellationToken ct = default)
        {
            var response = await deviceDriver.SendGetCommandAsync("telvonex-cgi/applications/list.cgi", string.Empty, ct);

            // Checked before parsing, because XmlSerializer would throw on an empty document.
            if (string.IsNullOrEmpty(response))
            {
                return new List<ApplicationInfo>();
            }

            using (var reader = new StringReader(response))
            {
                try
                {
                    var xmlSerializer = new XmlSerializer(typeof(ApplicationListResponse));
                    var applicationListResponse = (ApplicationListResponse)xmlSerializer.Deserialize(reader);
                    return applicationListResponse.ApplicationsList;
                }
                catch (InvalidOperationException e)
                {
                    // The message is extended with at most the first 200 characters of the reply;
                    // a 1000-character reply contributes 200, a 50-character one all 50. The
                    // original exception is kept as the inner exception.
                    throw new InvalidOperationException(e.Message + " '" + response.Substring(0, Math.Min(200, response.Length)) + "...'", e);
                }
            }
        }
    }
}
