/*
 * Sends HTTP or HTTPS requests to one network device and returns each response body as text,
 * turning transport and status failures into the driver's exception types. Each public send method
 * logs the request when logging is on, then asks GetUriBuilder for a base URI and a credential
 * cache built from the device's host, ports, account and security options. It hands the URI,
 * optional body, content type and method to DownloadStringAsync. DownloadStringAsync sends the
 * request with redirects off, checks server certificates through ValidateServerCertificate and
 * logs a shortened response through LogResponse.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.LoggerRegistryConfig;

namespace Telvonex.OptimizerCommon.Network
{
    [Localizable(false)]
    public class DeviceDriver : IDeviceDriver
    {
        /// <summary>
        /// Shared by every DeviceDriver in the process; the constructor creates and starts it only
        /// while this field is still null, so later instances reuse the first one.
        /// </summary>
        static UnsafeHeaderService unsafeHeaderService;
        NetworkDevice networkDevice;

        public DeviceDriver(NetworkDevice networkDevice)
        {
            if (unsafeHeaderService == null)
            {
                unsafeHeaderService = new UnsafeHeaderService();
                unsafeHeaderService.Start();
            }

            this.networkDevice = networkDevice;
            // Defaults: logging is on, and logged response bodies are cut to 256 characters before
            // the truncation marker is added.
            LoggingEnabled = true;
            LoggingMaxResponseLength = 256;
        }

        #region IDeviceDriver member implementations

        public bool LoggingEnabled { get; set; }
        public int LoggingMaxResponseLength { get; set; }
        /// <summary>
        /// These flags match the overloads below that accept a content type, a byte body and a
        /// method name.
        /// </summary>
        public DeviceDriverCapability Capabilities => DeviceDriverCapability.ContentType | DeviceDriverCapability.BinaryPost | DeviceDriverCapability.CustomMethod;

        public async Task<string> SendGetCommandAsync(string path, string query, CancellationToken ct = default(CancellationToken))
        {
            if (LoggingEnabled)
            {
                Log.Debug($"Sending GET command: {path}?{query}");
            }

            ICredentials credentials;
            // GetUriBuilder fixes host, scheme and port; only path and query are set here. The
            // credentials cover both schemes, so a challenge on either port can be answered.
            UriBuilder builder = GetUriBuilder(out credentials);
            builder.Path = path;
            builder.Query = query;

            return await DownloadStringAsync(builder.Uri, credentials, networkDevice.SecurityOptions, ct);
        }

        public async Task<string> SendPostCommandAsync(string path, string postData, CancellationToken ct = default(CancellationToken))
        {
            if (LoggingEnabled)
            {
                // Newlines become spaces so the body stays on one log line; a null postData throws
                // here when logging is on, and in GetBytes below in any case.
                Log.Debug($"Sending POST command: {path}: {postData.Replace('\n', ' ')}");
            }

            ICredentials credentials;
            UriBuilder builder = GetUriBuilder(out credentials);
            builder.Path = path;

            byte[] postDataBytes = Encoding.UTF8.GetBytes(postData);

            return await DownloadStringAsync(builder.Uri, credentials, networkDevice.SecurityOptions, ct, postDataBytes);
        }

        public async Task<string> SendPostCommandAsync(string path, string query, byte[] postData, string contentType = null, CancellationToken ct = default(CancellationToken))
        {
            if (LoggingEnabled) Log.Debug($"Sending POST command: {path}: [binary data]");

            ICredentials credentials;
            UriBuilder builder = GetUriBuilder(out credentials);
            builder.Path = path;
            builder.Query = query;

            return await DownloadStringAsync(builder.Uri, credentials, networkDevice.SecurityOptions, ct, postData, contentType);
        }

        public async Task<string> SendCustomCommandAsync(string path, string query, string postData, string method, string contentType = null, CancellationToken ct = default(CancellationToken))
        {
            if (LoggingEnabled)
            {
                Log.Debug($"Sending {method.ToUpper()} command: {path}: {postData.Replace('\n', ' ')}");
            }

            ICredentials credentials;
            UriBuilder builder = GetUriBuilder(out credentials);
            builder.Path = path;
            builder.Query = query;

            byte[] postDataBytes = Encoding.UTF8.GetBytes(postData);

            // The UTF-8 body is never null, so even an empty string sends a body with
            // Content-Length 0, and the given method replaces the POST default.
            return await DownloadStringAsync(builder.Uri, credentials, networkDevice.SecurityOptions, ct, postDataBytes, contentType, method);
        }
        #endregion

        #region Private methods

        /// <summary>
        /// ForceHttps picks the https scheme with HttpsPort, otherwise http with HttpPort; the
        /// caller fills in path and query on the returned builder.
        /// </summary>
        UriBuilder GetUriBuilder(out ICredentials credentials)
        {
            UriBuilder builder = new UriBuilder();
            builder.Host = networkDevice.Host;

            if (networkDevice.SecurityOptions.HasFlag(SecurityOptions.ForceHttps))
            {
                builder.Port = networkDevice.HttpsPort;
                builder.Scheme = "https://";
            }
            else
            {
                builder.Port = networkDevice.HttpPort;
                builder.Scheme = "http://";
            }

            credentials = CreateCredentials(networkDevice.Host,
                networkDevice.HttpPort, networkDevice.HttpsPort,
                networkDevice.UserName, networkDevice.Password, networkDevice.SecurityOptions);

            return builder;
        }

        /// <summary>
        /// Registers the same account per URI and scheme. Over https both Basic and Digest are
        /// added; unless ForceHttps is set, http gets Digest, and Basic too unless ForceDigest is
        /// set. Example: with neither flag the cache holds four entries; with ForceDigest only,
        /// three, so an http server offering only Basic gets no credentials; with ForceHttps, two.
        /// </summary>
        ICredentials CreateCredentials(string host, int httpPort, int httpsPort, string userName, string password, SecurityOptions securityOptions)
        {
            CredentialCache credentials = new CredentialCache();
            NetworkCredential networkCredential = new NetworkCredential(userName, password);

            // https
            UriBuilder builder = new UriBuilder();
            builder.Host = host;
            builder.Scheme = "https://";
            builder.Port = httpsPort;
            credentials.Add(builder.Uri, "BASIC", networkCredential);
            credentials.Add(builder.Uri, "DIGEST", networkCredential);

            if (!securityOptions.HasFlag(SecurityOptions.ForceHttps))
            {
                // http digest
                builder.Scheme = "http://";
                builder.Port = httpPort;
                credentials.Add(builder.Uri, "DIGEST", networkCredential);

                if (!securityOptions.HasFlag(SecurityOptions.ForceDigest))
                {
                    // http basic
                    credentials.Add(builder.Uri, "BASIC", networkCredential);
                }
            }

            return credentials;
        }

        /// <summary>
        /// Performs one request and returns the whole body. A body makes the method POST or the
        /// given method; without a body a given method still replaces the default GET.
        /// WebExceptions are mapped to driver exceptions in the catch block.
        /// </summary>
        async Task<string> DownloadStringAsync(Uri uri, ICredentials credentials, SecurityOptions securityOptions, CancellationToken ct = default(CancellationToken), byte[] postData = null, string contentType = null, string method = null)
        {
            HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(uri);
            // With auto-redirect off, a 302 reaches the status check below and is rejected instead
            // of being followed.
            httpRequest.AllowAutoRedirect = false;
            httpRequest.Credentials = credentials;
            // Set by the certificate callback when validation throws, so the catch block can
            // attribute the resulting WebException to it.
            bool certificateValidationFailed = false;
            httpRequest.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) =>
            {
                try
                {
                    return ValidateServerCertificate(sender, certificate, chain, sslPolicyErrors);
                }
                catch
                {
                    certificateValidationFailed = true;
                    throw;
                }
            };

            if (contentType != null)
            {
                httpRequest.ContentType = contentType;
            }

            try
            {
                // Cancelling the token aborts the request, which surfaces as a WebException with
                // RequestCanceled status and becomes OperationCanceledException below; the
                // registration is removed when the block ends.
                using (ct.Register(() => httpRequest.Abort(), useSynchronizationContext: false))
                {
                    if (postData != null)
                    {
                        httpRequest.Method = method != null ? method : "POST";

                        httpRequest.ContentLength = postData.Length;

                        Stream httpRequestStream = await httpRequest.GetRequestStreamAsync();
                        httpRequestStream.Write(postData, 0, postData.Length);
                        httpRequestStream.Close();
                    }
                    else if (method != null)
                    {
                        httpRequest.Method = method;
                    }

                    using (HttpWebResponse response = (HttpWebResponse)await httpRequest.GetResponseAsync())
                    {
                        // Only 302 Found is checked; any other status that arrives as a response
                        // is read as a normal body.
                        if (response.StatusCode == HttpStatusCode.Found)
                        {
                            throw new RedirectionException("Redirection not allowed.");
                        }

                        string responseText = new StreamReader(response.GetResponseStream()).ReadToEnd();
                        LogResponse(responseText);
                        return responseText;
                    }
                }
            }
            catch (WebException ex)
            {
                // ProtocolError means the device answered with an error status. Statuses not
                // matched below, for example 500, leave this block and end in the generic
                // DeviceDriverException at the bottom.
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    using (HttpWebResponse response = (HttpWebResponse)ex.Response)
                    {
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        // A 401 becomes AuthenticationException only when ForceDigest is set and
                        // the challenge lacks Digest, so the forced scheme cannot be used; every
                        // other 401 becomes AuthorizationException.
                        if (securityOptions.HasFlag(SecurityOptions.ForceDigest) && !IsDigestSupported(response))
                        {
                            throw new AuthenticationException("Digest authentication not supported.", ex);
                        }

                        throw new AuthorizationException("Access denied.", ex);
                    }

                    if (response.StatusCode == HttpStatusCode.NotFound)
                    {
                        throw new NotFoundException();
                    }

                    if (response.StatusCode == HttpStatusCode.ServiceUnavailable)
                    {
                        throw new DeviceDriverException("Service Unavailable", ex);
                    }

                    if(response.StatusCode == HttpStatusCode.BadGateway || response.StatusCode == HttpStatusCode.GatewayTimeout)
                    {
                        throw new DeviceDriverException($"The proxy could not establish a connection to the device. The device could be unreachable or this could be related to the SSL configuration. HTTP status: {response.StatusCode}", ex);
                    }
                    }
                }
                else if (ex.Status == WebExceptionStatus.ReceiveFailure)
                {
                    throw new DeviceDriverException("No response from server.", ex);
                }
                else if (ex.Status == WebExceptionStatus.ConnectFailure)
                {
                    throw new DeviceDriverException("Unable to establish connection.", ex);
                }
                else if (ex.Status == WebExceptionStatus.TrustFailure)
                {
                    throw new DeviceDriverException("Trust failure.", ex);
                }
                else if (ex.Status == WebExceptionStatus.RequestCanceled)
                {
                    // Matches the abort triggered by the cancellation token; the WebException
                    // itself is not attached.
                    throw new OperationCanceledException();
                }
                else if (certificateValidationFailed)
                {
                    // Reached only for statuses not matched above when the certificate callback
                    // threw; it is an AggregateException, not a DeviceDriverException, so handlers
                    // catching only driver exceptions miss it.
                    throw new AggregateException("Unexpected validation exception", ex);
                }

                Log.Error("Unexpected WebException:", ex);

                throw new DeviceDriverException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Searches the WWW-Authenticate value case-sensitively for Digest anywhere, so a header
        /// listing Basic and Digest counts as supported; a missing or empty header does not.
        /// </summary>
        bool IsDigestSupported(HttpWebResponse webResponse)
        {
            string wwwAuthenticateHeader = webResponse.Headers.Get("WWW-Authenticate");
            return !string.IsNullOrEmpty(wwwAuthenticateHeader) && (wwwAuthenticateHeader.IndexOf("Digest") != -1);
        }

        /// <summary>
        /// Null or empty becomes &lt;empty&gt;; longer text is cut to LoggingMaxResponseLength
        /// characters plus a marker, then each whitespace run collapses to one space. Example: with
        /// 256, a 1000-character body logs its first 256 characters and the marker.
        /// </summary>
        void LogResponse(string response)
        {
            if (!LoggingEnabled)
            {
                return;
            }

            if (string.IsNullOrEmpty(response))
            {
                response = "<empty>";
            }
            else
            {
                if (response.Length > LoggingMaxResponseLength)
                {
                    response = response.Substring(0, LoggingMaxResponseLength);
                    response += "... [truncated]";
                }

                response = Regex.Replace(response, "\\s+", " ");
            }

            Log.Debug("Response: {0}", response);
        }

        /// <summary>
        /// A host name mismatch is ignored unless ValidateHostname is set, and chain errors unless
        /// ValidateCertificate is set; a kept error is logged. The certificate is accepted only
        /// when nothing remains. Example: a name mismatch on a device with only ValidateCertificate
        /// is cleared and returns true. RemoteCertificateNotAvailable is never cleared, so it
        /// always fails.
        /// </summary>
        bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors.HasFlag(SslPolicyErrors.RemoteCertificateNameMismatch))
            {
                if (!networkDevice.SecurityOptions.HasFlag(SecurityOptions.ValidateHostname))
                {
                    sslPolicyErrors = sslPolicyErrors & ~SslPolicyErrors.RemoteCertificateNameMismatch;
                }
                else
                {
                    Log.Error($"Certificate name mismatch for {networkDevice.Host} (can be suppressed)");
                }
            }

            if (sslPolicyErrors.HasFlag(SslPolicyErrors.RemoteCertificateChainErrors))
            {
                if (!networkDevice.SecurityOptions.HasFlag(SecurityOptions.ValidateCertificate))
                {
                    sslPolicyErrors = sslPolicyErrors & ~SslPolicyErrors.RemoteCertificateChainErrors;
                }
                else
                {
                    Log.Error($"Certificate chain errors for {networkDevice.Host} (can be suppressed)");
                }
            }

            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                return true;
            }

            Log.Error($"Certificate policy errors for {networkDevice.Host}: {sslPolicyErrors}");
            return false;
        }

        #endregion


    }
}
