/*
 * Handles connection-authorization requests that arrive as simple messages under a caller-chosen
 * message id. Each request's JWT is validated against the identity provider's signing keys, issuer
 * and audience. The subject, name and expiry are then read from it, and an AuthorizationRequest
 * goes to the injected authorizer. A granted request gets a response with the connection details,
 * while a denied or failed one gets an error reply under the same cookie. The identity-provider
 * address is looked up once and cached in a static field shared by every instance, but signing
 * keys are fetched on each validation.
 */
using Telvonex.ApplicationTracking;
using Telvonex.LoggerRegistryConfig;
using Telvonex.OptimizerCommon.SystemControl.Communication.ServiceDiscovery;
using IdentityModel;
using IdentityModel.Client;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Threading.Tasks;
using Microsoft.IdentityModel.Tokens;
using SimpleMessage = Telvonex.OptimizerCommon.SystemControl.Communication.SimpleMessage;

namespace Telvonex.OptimizerCommon.SystemControl.Communication.SecureConnection
{
    [Localizable(false)]
    public class SecureConnectionServer : ISecureConnectionServer
    {
        readonly SimpleMessage.SimpleMessageServer<SecureConnectionData> simpleMessageServer;
        readonly IAuthorizer authorizer;
        readonly JwtSecurityTokenHandler jwtTokenHandler = new JwtSecurityTokenHandler();
        /// <summary>
        /// Static, so the first address resolved is reused by all instances for the life of the
        /// process.
        /// </summary>
        static Uri idpAddress;
        static readonly HttpClient sharedHttpClient = new HttpClient();

        bool disposedValue;

        public SecureConnectionServer(string messageId, IAuthorizer authorizer)
        {
            this.authorizer = authorizer ?? throw new ArgumentNullException(nameof(authorizer));
            simpleMessageServer = new SimpleMessage.SimpleMessageServer<SecureConnectionData>(messageId);
            simpleMessageServer.OnMessageReceived += SimpleMessageServer_OnMessageReceived;
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    simpleMessageServer.OnMessageReceived -= SimpleMessageServer_OnMessageReceived;
                    simpleMessageServer.Dispose();
                }

                disposedValue = true;
            }
        }

        void SimpleMessageServer_OnMessageReceived(object sender, SimpleMessage.DataReceivedEventArgs<SecureConnectionData> e)
        {
            Log.Debug($"Server: New authorization request from {e.Source.ObjectId}.");

            // Fire-and-forget: failures inside become error replies, and the tracker observes the
            // task.
            HandleAuthorizationRequestAsync(e).Track(Tracker.Instance, "Handle authorization request");
        }

        async Task HandleAuthorizationRequestAsync(SimpleMessage.DataReceivedEventArgs<SecureConnectionData> e)
        {
            try
            {
                var jwtToken = e.Data.Parameters.JwtToken;

                // Validation comes first so that claims are only read from a token whose
                // signature, issuer and audience have already passed.
                await ValidateTokenAsync(jwtToken);

                var userSid = GetUserSecurityIdentifier(jwtToken, out var userName, out var expireTime);

                // Tells the authorizer whether the token came from an identity provider reached
                // over HTTPS.
                var isIdpSecure = (await GetIdpAddressAsync()).Scheme == Uri.UriSchemeHttps;

                var request = new AuthorizationRequest(e.Source, userSid, userName, expireTime, jwtToken, isIdpSecure);
                var authorizeResult = await authorizer.RequestAsync(request, default);

                if (authorizeResult.IsAccessGranted)
                {
                    simpleMessageServer.SendResponse(new SecureConnectionData(e.Data.Parameters,
                        new SecureConnectionResponse(authorizeResult.ConnectionInfo.Address,
                            authorizeResult.ConnectionInfo.AccessToken,
                            authorizeResult.ConnectionInfo.PublicCertificateKey,
                            authorizeResult.ConnectionInfo.ExpireTimeUtc)), e.Cookie);
                }
                else
                {
                    // Thrown inside the try so that the catch below turns it into an error reply
                    // tagged AccessDenied.
                    throw new SecureConnectionException(SecureConnectionError.AccessDenied);
                }
            }
            catch (SecureConnectionException ex)
            {
                // Typed failures send the error type name as an extra value, so the client can
                // tell a denial from an authentication failure. Other exceptions are sent without
                // it.
                simpleMessageServer.SendError(ex, e.Cookie, ex.ErrorType.ToString());
            }
            catch (Exception ex)
            {
                simpleMessageServer.SendError(ex, e.Cookie);
            }
        }

        /// <summary>
        /// Every failure here comes out as an AuthenticationFailure: an empty token, an unreachable
        /// identity provider, or a bad signature, issuer, audience or lifetime.
        /// </summary>
        async Task ValidateTokenAsync(string jwtToken)
        {
            try
            {
                if (string.IsNullOrEmpty(jwtToken))
                {
                    throw new ArgumentNullException("User token empty");
                }

                jwtTokenHandler.ValidateToken(jwtToken, await GetValidationParametersAsync(), out _);
            }
            catch (Exception ex)
            {
                throw new SecureConnectionException(SecureConnectionError.AuthenticationFailure, ex);
            }
        }

        /// <summary>
        /// Reads the token again without validating it. The sub claim is required and becomes the
        /// result, the name claim is optional and may be null, and the expiry is the token's
        /// ValidTo in UTC.
        /// </summary>
        string GetUserSecurityIdentifier(string jwtToken, out string userName, out DateTime expireTime)
        {
            try
            {
                if (!(jwtTokenHandler.ReadToken(jwtToken) is JwtSecurityToken securityToken))
                {
                    throw new ArgumentException("Could not parse JWT string data");
                }

                var subject = securityToken.Claims.FirstOrDefault(c => c.Type == "sub")?.Value;
                if (subject == null)
                {
                    throw new ArgumentException("Unable to find subject in security token");
                }

                userName = securityToken.Claims.FirstOrDefault(c => c.Type == "name")?.Value;
                expireTime = securityToken.ValidTo;

                return subject;
            }
            catch (Exception ex)
            {
                throw new SecureConnectionException(SecureConnectionError.AuthenticationFailure, ex);
            }
        }

        async Task<TokenValidationParameters> GetValidationParametersAsync()
        {
            var securityKeys = await GetSigningKeysAsync();
            var idpUri = await GetIdpAddressAsync();

            // The signature must match one of the fetched keys, the iss claim must equal the
            // address string exactly, and aud must include managementserver.
            return new TokenValidationParameters()
            {
                ValidateIssuerSigningKey = true,
                IssuerSigningKeys = securityKeys,

                ValidateIssuer = true,
                ValidIssuer = idpUri.ToString(),

                ValidateAudience = true,
                ValidAudience = "managementserver",
            };
        }

        async Task<IEnumerable<SecurityKey>> GetSigningKeysAsync()
        {
            var idpUri = await GetIdpAddressAsync();

            var httpClient = sharedHttpClient;
            // HTTPS is required only when the identity provider's address is itself HTTPS, so a
            // provider on plain HTTP still yields keys.
            var discoveryRequest = new DiscoveryDocumentRequest
            {
                Address = idpUri.ToString(),
                Policy =
                {
                    RequireHttps = idpUri.Scheme == Uri.UriSchemeHttps,
                },
            };

            var discoveryDocument = await httpClient.GetDiscoveryDocumentAsync(discoveryRequest);

            if (discoveryDocument.IsError)
            {
                // Surfaces the discovery error text; ValidateTokenAsync wraps it as an
                // authentication failure.
                throw new Exception(discoveryDocument.Error);
            }

            // Each JSON web key's base64url e and n values become the RSA exponent and modulus.
            // The kid is kept so that a token's key id header can select its key.
            return discoveryDocument.KeySet.Keys
                .Select(webKey => new { webKey, keyRaw = Base64Url.Decode(webKey.E) })
                .Select(a => new { a, keyRaw = Base64Url.Decode(a.webKey.N) })
                .Select(a =>
                {
                    var securityKey = new RsaSecurityKey(new RSAParameters() { Exponent = a.a.keyRaw, Modulus = a.keyRaw })
                    {
                        KeyId = a.a.webKey.Kid,
                    };

                    return securityKey;
                })
                .Cast<SecurityKey>()
                .ToList();
        }

        async Task<Uri> GetIdpAddressAsync()
        {
            // A lookup runs only while the cache is null. A failure other than an HTTP request
            // error escapes and leaves the cache null, so the next call tries again.
            if (idpAddress == null)
            {
                try
                {
                    var configuration = await new WellKnownUriService().GetConfigurationAsync();
                    idpAddress = new Uri(configuration.IdentityProvider);
                }
                catch (HttpRequestException ex)
                {
                    Log.Warn($"Could not determine IDP location, assuming management server ({ex.Message})");
                    idpAddress = new UriBuilder(VideoOS.Platform.EnvironmentManager.Instance.MasterSite.ServerId.Uri)
                    {
                        Path = "IDP",
                        Port = -1,
                    }.Uri;
                }
            }

            return idpAddress;
        }
    }
}
