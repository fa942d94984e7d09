/*
 * Exposes the body-worn camera API through HttpListener and passes requests to ISwiftService.
 * Start builds two endpoints: an authentication path served by GET, and an API path served by
 * POST, PUT and GET. Each endpoint is bound on the configured public scheme, address and port, and
 * again on plain HTTP at the local address and port, giving four listeners. Start failures are
 * recorded in Error instead of thrown, and requests reaching the first listener are counted per
 * remote address for periodic debug logging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Telvonex.BodyWorn.Swift;
using Telvonex.BodyWornCamera;
using Telvonex.BodyWornCamera.Util;
using Telvonex.BodyWornCameraService.Network.Private;
using Telvonex.LoggerRegistryConfig;

namespace Telvonex.BodyWornCameraService.Network 
{
    class SwiftHttpListener : IDisposable
    {
        private const int RequestLoggingInterval = 100;

        /// <summary>
        /// Gains one entry per distinct remote address and is never pruned.
        /// </summary>
        private readonly Dictionary<IPAddress, int> hostRequestCounts = new Dictionary<IPAddress, int>();
        private readonly ISwiftService swiftService;
        private readonly SwiftHttpConfiguration swiftHttpConfiguration;
        private IReadOnlyList<IHttpStreamingRequestListener> httpStreamingRequestListeners;

        public SwiftHttpListener(ISwiftService swiftService, SwiftHttpConfiguration swiftHttpConfiguration)
        {
            this.swiftService = swiftService;
            this.swiftHttpConfiguration = swiftHttpConfiguration;
        }

        public SwiftHttpListenerError Error { get; private set; }

        /// <summary>
        /// Error is reset first and then describes the outcome. If one listener fails to start,
        /// those started before it keep running, and because the list is already assigned, Dispose
        /// still releases them.
        /// </summary>
        public void Start()
        {
            Error = SwiftHttpListenerError.None;

            try
            {
                if (IsSslConfigurationError())
                {
                    Error = SwiftHttpListenerError.SslConfiguration;
                    return;
                }

                httpStreamingRequestListeners = CreateSwiftRequestsListeners();
                foreach (var httpStreamingRequestListener in httpStreamingRequestListeners)
                {
                    httpStreamingRequestListener.Start();
                }
            }
            catch (HttpListenerException exception) when (exception.ErrorCode == 32)
            {
                // Set for error code 32; code 5 maps to AccessDenied and any other failure to
                // Other.
                Error = SwiftHttpListenerError.PortBlock;
            }
            catch (HttpListenerException exception) when (exception.ErrorCode == 5)
            {
                Error = SwiftHttpListenerError.AccessDenied;
            }
            catch
            {
                Error = SwiftHttpListenerError.Other;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            // Null when Start was never called, returned at the SSL check, or failed before the
            // list was built.
            if (httpStreamingRequestListeners == null)
            {
                return;
            }

            foreach (var httpStreamingRequestListener in httpStreamingRequestListeners)
            {
                httpStreamingRequestListener.Dispose();
            }
        }

        /// <summary>
        /// HTTPS needs a certificate already bound to the public port; without its hash no listener
        /// is created.
        /// </summary>
        private bool IsSslConfigurationError()
        {
            return swiftHttpConfiguration.Scheme == Uri.UriSchemeHttps &&
                   string.IsNullOrEmpty(new SslCertificatePortBindingService(swiftHttpConfiguration.PublicPort).CurrentCertificateHash);
        }

        private List<IHttpStreamingRequestListener> CreateSwiftRequestsListeners()
        {
            var httpStreamingRequestListeners = new List<IHttpStreamingRequestListener>();

            httpStreamingRequestListeners.AddRange(CreateSwiftAuthenticationListeners());
            httpStreamingRequestListeners.AddRange(CreateSwiftHttpsListeners());

            // Only the first listener, the authentication path on the public binding, is
            // subscribed, so the counts cover just those requests.
            httpStreamingRequestListeners.First().OnRequest += HttpStreamingRequestListener_OnRequest;
            
            return httpStreamingRequestListeners;
        }

        /// <summary>
        /// Logs the first request from an address and then every hundredth: counts 100 and 200 are
        /// logged, 150 is not.
        /// </summary>
        private void HttpStreamingRequestListener_OnRequest(object sender, RequestEventArgs e)
        {
            if (!hostRequestCounts.ContainsKey(e.Request.RemoteEndPoint.Address))
            {
                hostRequestCounts[e.Request.RemoteEndPoint.Address] = 0;
                Log.Debug($"Received first HTTP request from: {e.Request.RemoteEndPoint.Address}");
            }

            int cameraRequestCount = ++hostRequestCounts[e.Request.RemoteEndPoint.Address];

            if (cameraRequestCount % RequestLoggingInterval == 0)
            {
                Log.Debug($"Authentication requests ({RequestLoggingInterval}) received from: " +
                          $"{e.Request.RemoteEndPoint.Address} ({cameraRequestCount} total)");
            }
        }

        private IEnumerable<IHttpStreamingRequestListener> CreateSwiftAuthenticationListeners()
        {
            // The trailing slash stays because HttpListener prefixes must end with one; this path
            // handles GET only.
            var httpStreamingRequest = new HttpStreamingRequest($"{Constants.BodyWornApiAuthPath}/")
            {
                StreamingGetAction = (context, token) =>
                {
                    return swiftService.AuthenticateRequestAsync(context, token);
                }
            };

            return GetSecurePortListeners(httpStreamingRequest);
        }

        private IEnumerable<IHttpStreamingRequestListener> CreateSwiftHttpsListeners()
        {
            // All three verbs go to the same dispatcher, which receives the whole listener
            // context.
            var httpStreamingRequest = new HttpStreamingRequest($"{Constants.BodyWornApiPath}/")
            {
                StreamingPostAction = (context, token) =>
                {
                    return swiftService.DispatchRequestAsync(context, token);
                },
                StreamingPutAction = (context, token) =>
                {
                    return swiftService.DispatchRequestAsync(context, token);
                },
                StreamingGetAction = (context, token) =>
                {
                    return swiftService.DispatchRequestAsync(context, token);
                }
            };

            return GetSecurePortListeners(httpStreamingRequest);
        }

        private IEnumerable<IHttpStreamingRequestListener> GetSecurePortListeners(HttpStreamingRequest httpStreamingRequest)
        {
            // With Anonymous, HttpListener sends no login challenge, so every request goes
            // straight to the configured actions.
            var authenticationSchemes = AuthenticationSchemes.Anonymous;

            var securePortBuilder = new UriBuilder(swiftHttpConfiguration.Scheme, swiftHttpConfiguration.PublicIPAddress, swiftHttpConfiguration.PublicPort, httpStreamingRequest.RequestAddress);
            var httpsStreamingRequestListener = new HttpStreamingRequestListener(securePortBuilder.Uri, authenticationSchemes, httpStreamingRequest);

            // The second binding always uses plain HTTP on the local address and port, whatever
            // the configured scheme.
            var insecurePortBuilder = new UriBuilder(Uri.UriSchemeHttp, swiftHttpConfiguration.LocalIPAddress, swiftHttpConfiguration.LocalPort, httpStreamingRequest.RequestAddress);
            var httpStreamingRequestListener = new HttpStreamingRequestListener(insecurePortBuilder.Uri, authenticationSchemes, httpStreamingRequest);

            // The public binding comes first, so the first list element in
            // CreateSwiftRequestsListeners is the public authentication listener.
            return new[] { httpsStreamingRequestListener, httpStreamingRequestListener };
        }
    }
}
