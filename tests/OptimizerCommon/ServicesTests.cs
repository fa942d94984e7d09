using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Telvonex.OptimizerCommon.Services.SpeakerManager.Pro.AampApiService;
using Xunit;

namespace Telvonex.Tests.OptimizerCommon
{
    public class ServicesTests
    {
        private static readonly NetworkCredential Operator = new NetworkCredential("operator", "secret");

        private static (int, string) AudioServer(string method, string path, string body)
        {
            switch (method + " " + path)
            {
                case "GET /api/serverInfo":
                    return (200, "{\"apiVersions\":[\"1.1\"],\"serverName\":\"audio\",\"serverPort\":443,\"siteName\":\"Main\"}");
                case "GET /api/v1.1/targets":
                    return (200, "[{\"id\":\"zone-1\",\"enabled\":true,\"niceName\":\"Lobby\",\"status\":\"idle\"}]");
                case "POST /api/v1.1/audioSessions/oneshotPlayAudioFiles":
                    return (200, string.Empty);
                default:
                    return (404, "{\"error\":\"not found\"}");
            }
        }

        [Fact]
        public async Task AampApiServiceTalksToTheAudioServerWithItsPinnedKey()
        {
            using (var server = new LocalHttpsServer("operator", "secret", AudioServer))
            {
                var api = new AampApiService(Operator, server.Certificate.GetPublicKeyString(), server.Address);

                var info = await api.GetServerInfoAsync();
                Assert.Equal("Main", info.Data.SiteName);
                Assert.Equal("CN=audio.test", info.CertificateInfo.Subject);
                Assert.False(info.CertificateInfo.IsValid);

                var target = Assert.Single((await api.GetAllTargetsAsync()).Data);
                Assert.Equal("Lobby", target.NiceName);

                await api.PlayAudioClipAsync(new List<string> { "zone-1" }, "clip-7", "HIGH");
                var play = server.Requests.Last();
                Assert.StartsWith("POST /api/v1.1/audioSessions/oneshotPlayAudioFiles ", play);
                Assert.Contains("clip-7", play);
                Assert.Contains("zone-1", play);

                var notFound = await Assert.ThrowsAsync<AampApiException>(() => api.GetTargetByIdAsync("zone-9"));
                Assert.Equal(AampApiErrorType.HttpErrorStatus, notFound.ErrorType);
                Assert.Equal(HttpStatusCode.NotFound, notFound.StatusCode);

                var otherKey = new AampApiService(Operator, "00", server.Address);
                var certificate = await Assert.ThrowsAsync<AampApiException>(() => otherKey.GetServerInfoAsync());
                Assert.Equal(AampApiErrorType.Certificate, certificate.ErrorType);
                Assert.Equal("CN=audio.test", certificate.CertificateInfo.Subject);
            }

            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            var closed = new Uri("https://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port + "/");
            port.Stop();
            var noServer = await Assert.ThrowsAsync<AampApiException>(() => new AampApiService(Operator, "00", closed).GetServerInfoAsync());
            Assert.Equal(AampApiErrorType.NoConnection, noServer.ErrorType);
        }
    }
}
