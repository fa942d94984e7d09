/*
 * Wraps a TLS-protected REST API that manages targets, audio files, server info and audio
 * sessions, and returns each parsed JSON reply together with details of the server certificate
 * seen during the call. Every public request method builds a path under the configured host and
 * passes it to SendRequestAsync, which creates a fresh HttpClient, sends JSON, checks the status
 * and returns the raw body. Failures pass through HandleKnownExceptions, which turns certificate,
 * connection and HTTP status failures into AampApiException; anything else is rethrown unchanged.
 * CreateAudioStreamingClient hands the same host, version, credentials and key to a WebSocket
 * streaming client.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.LoggerRegistryConfig;
using Telvonex.OptimizerCommon.Services.SpeakerManager.Pro.AampApiService.Json;
using Telvonex.OptimizerCommon.Util.Data;
using Newtonsoft.Json;

namespace Telvonex.OptimizerCommon.Services.SpeakerManager.Pro.AampApiService
{
    public class AampApiService : IAampApiService
    {
        /// <summary>
        /// Inserted as the "v1.1/" prefix of most paths and passed on to the streaming client.
        /// </summary>
        private const string AudioProApiVersion = "1.1";

        private readonly NetworkCredential networkCredential;
        /// <summary>
        /// Compared by exact string equality with the server certificate's GetPublicKeyString() hex
        /// output; a match accepts the certificate even when chain validation reports errors.
        /// </summary>
        private readonly string publicKey;
        private readonly Uri address;

        /// <summary>
        /// Stores the arguments without checks; a null address only fails on the first request,
        /// when its Authority is read while building the URL.
        /// </summary>
        public AampApiService(NetworkCredential networkCredential, string publicKey, Uri address)
        {
            this.networkCredential = networkCredential;
            this.publicKey = publicKey;
            this.address = address;
        }

        public async Task<AampApiResult<List<TargetDto>>> GetAllTargetsAsync(CancellationToken ct = default)
        {
            var targets = new List<TargetDto>();
            // Produces "v1.1/targets"; if the body deserializes to null, AddRange throws
            // ArgumentNullException, unlike GetAllAudioSessionsAsync, which passes a null list
            // through.
            const string pathAndQuery = $"v{AudioProApiVersion}/targets";
            var (resultData, certificateInfo) = await SendRequestAsync(pathAndQuery, HttpMethod.Get, null, ct);
            targets.AddRange(JsonConvert.DeserializeObject<List<TargetDto>>(resultData));
            return new AampApiResult<List<TargetDto>> { Data = targets, CertificateInfo = certificateInfo };
        }

        public async Task<AampApiResult<TargetDto>> GetTargetByIdAsync(string targetId, CancellationToken ct = default)
        {
            var pathAndQuery = $"v{AudioProApiVersion}/targets/{targetId}";
            var (resultData, certificateInfo) = await SendRequestAsync(pathAndQuery, HttpMethod.Get, null, ct);
            var target = JsonConvert.DeserializeObject<TargetDto>(resultData);
            return new AampApiResult<TargetDto> { Data = target, CertificateInfo = certificateInfo };
        }

        public async Task<AampApiResult<List<AudioFileDto>>> GetAllAudioFilesAsync(CancellationToken ct = default)
        {
            var audioFiles = new List<AudioFileDto>();
            var pathAndQuery = $"v{AudioProApiVersion}/audioFiles";
            var (resultData, certificateInfo) = await SendRequestAsync(pathAndQuery, HttpMethod.Get, null, ct);
            audioFiles.AddRange(JsonConvert.DeserializeObject<List<AudioFileDto>>(resultData));
            return new AampApiResult<List<AudioFileDto>> { Data = audioFiles, CertificateInfo = certificateInfo };
        }

        public async Task<AampApiResult<AudioFileDto>> GetAudioFileByIdAsync(string audioFileId, CancellationToken ct = default)
        {
            var pathAndQuery = $"v{AudioProApiVersion}/audioFiles/{audioFileId}";
            var (resultData, certificateInfo) = await SendRequestAsync(pathAndQuery, HttpMethod.Get, null, ct);
            var audioFile = JsonConvert.DeserializeObject<AudioFileDto>(resultData);
            return new AampApiResult<AudioFileDto> { Data = audioFile, CertificateInfo = certificateInfo };
        }

        public async Task<AampApiResult<ServerInfoDto>> GetServerInfoAsync(CancellationToken ct = default)
        {
            const string pathAndQuery = "serverInfo";
            var (resultData, certificateInfo) = await SendRequestAsync(pathAndQuery, HttpMethod.Get, null, ct);
            var serverInfo = JsonConvert.DeserializeObject<ServerInfoDto>(resultData);
            return new AampApiResult<ServerInfoDto> { Data = serverInfo, CertificateInfo = certificateInfo };
        }

        public async Task<AampApiResult<List<AudioSessionDto>>> GetAllAudioSessionsAsync(
            CancellationToken ct = default)
        {
            var pathAndQuery = $"v{AudioProApiVersion}/audioSessions";
            var (resultData, certificateInfo) = await SendRequestAsync(
                pathAndQuery,
                HttpMethod.Get,
                null,
                ct);
            // The list is returned as deserialized, so a JSON "null" body yields null Data rather
            // than an empty list.
            var audioSessions = JsonConvert.DeserializeObject<List<AudioSessionDto>>(resultData);
            return new AampApiResult<List<AudioSessionDto>> { Data = audioSessions, CertificateInfo = certificateInfo };
        }

        public async Task<AampApiResult<AudioSessionDto>> CreateAudioSessionAsync(
            CreateAudioSessionDto audioSession,
            CancellationToken ct = default)
        {
            var pathAndQuery = $"v{AudioProApiVersion}/audioSessions";
            // The CreateAudioSessionDto is serialized as the JSON POST body; the reply is parsed
            // as the created session.
            var (resultData, certificateInfo) = await SendRequestAsync(pathAndQuery, HttpMethod.Post, audioSession, ct);
            var audioSessionDto = JsonConvert.DeserializeObject<AudioSessionDto>(resultData);
            return new AampApiResult<AudioSessionDto> { Data = audioSessionDto, CertificateInfo = certificateInfo };
        }

        public async Task<AampApiResult<AudioSessionDto>> GetAudioSessionByIdAsync(
            string audioSessionId, 
            CancellationToken ct = default)
        {
            var pathAndQuery = $"v{AudioProApiVersion}/audioSessions/{audioSessionId}";
            var (resultData, certificateInfo) = await SendRequestAsync(pathAndQuery, HttpMethod.Get, null, ct);
            var audioSessionDto = JsonConvert.DeserializeObject<AudioSessionDto>(resultData);
            return new AampApiResult<AudioSessionDto> { Data = audioSessionDto, CertificateInfo = certificateInfo };
        }

        public async Task<AampApiResult> DeleteAudioSessionAsync(
            string audioSessionId, 
            CancellationToken ct = default)
        {
            var pathAndQuery = $"v{AudioProApiVersion}/audioSessions/{audioSessionId}";
            // The response body is discarded; only the certificate details are returned.
            var (_, certificateInfo) = await SendRequestAsync(pathAndQuery, HttpMethod.Delete, null, ct);
            return new AampApiResult { CertificateInfo = certificateInfo };
        }

        public async Task<AampApiResult> PlayAudioClipAsync(
            List<string> targetIds,
            string audioFileId,
            string priority,
            CancellationToken ct = default)
        {
            var pathAndQuery = $"v{AudioProApiVersion}/audioSessions/oneshotPlayAudioFiles";
            // The single audio file id is wrapped in a one-element list because the request DTO
            // takes a list of files.
            var requestData = new OneShotPlayAudioFilesDto(new List<string> { audioFileId }, targetIds, priority, 1);
            var (_, certificateInfo) = await SendRequestAsync(pathAndQuery, HttpMethod.Post, requestData, ct);
            return new AampApiResult { CertificateInfo = certificateInfo };
        }

        public IAudioStreamingClient CreateAudioStreamingClient(AudioSessionDto audioSessionDto, CancellationToken ct = default)
        {
            // The match is on the exact, case-sensitive type string sent by the server, so only
            // "WS" sessions can stream.
            switch (audioSessionDto.Type)
            {
                case "WS":
                    return new WsAudioStreamClient(
                        address,
                        AudioProApiVersion,
                        networkCredential,
                        publicKey,
                        audioSessionDto.Id);
                default:
                    // Any other session type, including a different casing of "WS", ends here.
                    throw new NotImplementedException($"Audio streaming not supported for type: {audioSessionDto.Type}");
            }
        }

        private async Task<(string result, CertificateInfo certificateInfo)> SendRequestAsync(
            string pathAndQuery,
            HttpMethod method,
            object requestData,
            CancellationToken ct = default)
        {
            // Rejects a null or empty path before any network work is done.
            if (string.IsNullOrEmpty(pathAndQuery))
            {
                throw new ArgumentException("Endpoint cannot be null or empty", nameof(pathAndQuery));
            }

            var url = $"{Uri.UriSchemeHttps}://{address.Authority}/api/{pathAndQuery}";
            // Remains the default instance if no TLS handshake reaches the validation callback,
            // for example when the host cannot be reached.
            CertificateInfo capturedCert = new();

            // A new handler is built per call, so the callback's closure writes only this call's
            // capturedCert; redirects are disabled, only TLS 1.2 is offered and the stored
            // credentials are used for server authentication challenges.
            using var client = new HttpClient(new HttpClientHandler
            {
                AllowAutoRedirect = false,
                SslProtocols = SslProtocols.Tls12,
                Credentials = networkCredential,
                ServerCertificateCustomValidationCallback = (req, cert, chain, errors) =>
                {
                    // The certificate is recorded before the accept decision, so it is available
                    // to callers on both success and certificate failure.
                    capturedCert = new CertificateInfo(cert.Subject, cert.GetPublicKeyString(), errors);
                    var isSameKey = capturedCert.PublicKeyString == publicKey;
                    // Accepts when the chain validates cleanly or when the presented key equals
                    // the configured key.
                    return (errors == SslPolicyErrors.None || isSameKey);
                }
            });

            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            // A body is attached only when requestData is non-null; the GET and DELETE calls pass
            // null and send no content.
            var request = new HttpRequestMessage(method, url)
            {
                Content = requestData == null
                    ? null
                    : new StringContent(JsonConvert.SerializeObject(requestData, Formatting.None), Encoding.UTF8, "application/json")
            };

            HttpResponseMessage response = null;

            try
            {
                // SendAsync returning sets response, which HandleKnownExceptions uses to tell a
                // status failure apart from a transport failure.
                response = await client.SendAsync(request, ct);
                // Throws HttpRequestException for any non-2xx status, which leads into the
                // status-code branch below.
                response.EnsureSuccessStatusCode();
            }
            catch (Exception ex)
            {
                Log.Error($"Request '{url}' failed.");
                HandleKnownExceptions(ex, response, capturedCert);
                // Reached when no known case matched; rethrows the original exception with its
                // stack trace intact.
                throw;
            }

            // Read only after a success status; the whole body is returned as text for the caller
            // to deserialize.
            var resultBody = await response.Content.ReadAsStringAsync();
            return (resultBody, capturedCert);
        }

        private void HandleKnownExceptions(Exception ex, HttpResponseMessage response, CertificateInfo certificateInfo)
        {
            // Only these three exception types are inspected; cancellation and other exceptions
            // are left for the caller's rethrow.
            if (ex is SocketException || ex is TimeoutException || ex is HttpRequestException)
            {
                // .NET Framework wraps the cause in a WebException; Mono's handler gives it directly.
                var authenException = ex?.InnerException?.InnerException as AuthenticationException ?? ex?.InnerException as AuthenticationException;
                // Certificate failures carry the captured certificate details so the caller can
                // see its subject, key and policy errors; the status is 0.
                if (authenException != null)
                {
                    throw new AampApiException(authenException.Message, AampApiErrorType.Certificate, 0, certificateInfo);
                }
                // A socket error at either nesting depth is reported as NoConnection with no
                // certificate details.
                if (ex?.InnerException?.InnerException is SocketException || ex?.InnerException is SocketException)
                {
                    throw new AampApiException("Could not reach the server", AampApiErrorType.NoConnection, 0, null);
                }
                // Response is non-null only when SendAsync returned, so this catches
                // EnsureSuccessStatusCode failures; a 404 becomes HttpErrorStatus with status 404.
                if (response != null && response.StatusCode != HttpStatusCode.OK)
                {
                    throw new AampApiException(
                        ex.Message,
                        AampApiErrorType.HttpErrorStatus,
                        response.StatusCode,
                        null);
                }
                // Covers a status failure reported through a WebException whose response carries
                // the HTTP status, when no HttpResponseMessage was obtained.
                var webException = ex?.InnerException as WebException;
                if (webException?.Response is HttpWebResponse httpWebResponse)
                {
                    throw new AampApiException(
                        webException.Message,
                        AampApiErrorType.HttpErrorStatus,
                        httpWebResponse.StatusCode,
                        null);
                }
            }
        }
    }
}
