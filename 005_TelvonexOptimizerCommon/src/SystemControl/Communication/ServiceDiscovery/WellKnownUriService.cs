/*
 * Fetches the well-known URI configuration from the master site over HTTP GET. It tries the API
 * gateway path first and, if that throws HttpRequestException, the Management Server path, then
 * parses the JSON body.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Net.Http;
using System.Threading.Tasks;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.SystemControl.Communication.ServiceDiscovery
{
    [Localizable(false)]
    internal class WellKnownUriService : IWellKnownUriService
    {
        private const string WellKnownApiGateway = "api/.well-known/uris";
        private const string WellKnownUrisManagementServer = "ManagementServer/.well-known/uris";

        public async Task<WellKnownUriConfiguration> GetConfigurationAsync()
        {
           // Redirects are not followed, so a 3xx reply fails EnsureSuccessStatusCode and leads to
           // the fallback path.
           using (var handler = new HttpClientHandler {AllowAutoRedirect = false })
            using (var client = new HttpClient(handler))
            {
                try
                {
                    return await RequestAsync(client, WellKnownApiGateway);
                }
                catch (HttpRequestException)
                {
                    // Errors from the fallback request are not caught and reach the caller.
                    return await RequestAsync(client, WellKnownUrisManagementServer);
                }
            }
        }

        private async Task<WellKnownUriConfiguration> RequestAsync(HttpClient client, string path)
        {
            // Only the path of the master site server URI is replaced; the scheme, host and port
            // stay the same.
            UriBuilder builder = new UriBuilder(EnvironmentManager.Instance.MasterSite.ServerId.Uri);
            builder.Path = path;
            var response = await client.GetAsync(builder.Uri);
            response.EnsureSuccessStatusCode();
            return JsonConvert.DeserializeObject<WellKnownUriConfiguration>(await response.Content.ReadAsStringAsync());
        }
    }
}
