// Stand-in for the VMS SDK (VideoOS.*), the host that is not served: only the members the project calls.
using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace VideoOS.Platform.StandIn
{
    /// <summary>
    /// The management server's identity provider, served over HTTP on the management server's
    /// address: the well-known URIs (api/.well-known/uris), the OpenID configuration and signing
    /// keys under /IDP, and RS256 access tokens (audience "managementserver") for logged-in users.
    /// Not an SDK type.
    /// </summary>
    internal class IdentityProvider
    {
        private static readonly Dictionary<string, IdentityProvider> Providers = new Dictionary<string, IdentityProvider>();

        private readonly RSA key = RSA.Create();
        private readonly string keyId = Guid.NewGuid().ToString("N");
        private readonly HttpListener listener = new HttpListener();
        private readonly string baseAddress;

        private IdentityProvider(Uri managementServer)
        {
            key.KeySize = 2048;
            baseAddress = managementServer.GetLeftPart(UriPartial.Authority);
            listener.Prefixes.Add(baseAddress + "/");
            listener.Start();
            Task.Run(ServeAsync);
        }

        public string Issuer => baseAddress + "/IDP";

        public static IdentityProvider For(Uri managementServer)
        {
            lock (Providers)
            {
                var authority = managementServer.GetLeftPart(UriPartial.Authority);
                if (!Providers.TryGetValue(authority, out var provider))
                {
                    provider = new IdentityProvider(managementServer);
                    Providers[authority] = provider;
                }

                return provider;
            }
        }

        public string IssueToken(string subject, string name)
        {
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var header = "{\"alg\":\"RS256\",\"typ\":\"JWT\",\"kid\":\"" + keyId + "\"}";
            var payload = "{\"iss\":\"" + Issuer + "\",\"aud\":\"managementserver\",\"sub\":\"" + subject + "\",\"name\":\"" + name
                + "\",\"iat\":" + now + ",\"nbf\":" + now + ",\"exp\":" + (now + 3600) + "}";
            var unsigned = Base64Url(Encoding.UTF8.GetBytes(header)) + "." + Base64Url(Encoding.UTF8.GetBytes(payload));
            var signature = key.SignData(Encoding.ASCII.GetBytes(unsigned), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            return unsigned + "." + Base64Url(signature);
        }

        private static string Base64Url(byte[] data) => Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        private async Task ServeAsync()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }

                var body = Answer(context.Request.Url.AbsolutePath.TrimEnd('/'));
                context.Response.StatusCode = body == null ? 404 : 200;
                context.Response.ContentType = "application/json";
                var bytes = Encoding.UTF8.GetBytes(body ?? string.Empty);
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private string Answer(string path)
        {
            switch (path)
            {
                case "/api/.well-known/uris":
                case "/ManagementServer/.well-known/uris":
                    return "{\"ProductVersion\":\"" + VmsSite.ProductVersion + "\",\"UnsecureManagementServer\":\"" + baseAddress
                        + "/\",\"SecureManagementServer\":null,\"IdentityProvider\":\"" + Issuer + "\",\"ApiGateways\":[\"" + baseAddress + "/api/\"]}";
                case "/IDP/.well-known/openid-configuration":
                    return "{\"issuer\":\"" + Issuer + "\",\"jwks_uri\":\"" + Issuer + "/.well-known/openid-configuration/jwks\",\"token_endpoint\":\""
                        + Issuer + "/connect/token\",\"id_token_signing_alg_values_supported\":[\"RS256\"]}";
                case "/IDP/.well-known/openid-configuration/jwks":
                    var parameters = key.ExportParameters(false);
                    return "{\"keys\":[{\"kty\":\"RSA\",\"use\":\"sig\",\"alg\":\"RS256\",\"kid\":\"" + keyId + "\",\"e\":\"" + Base64Url(parameters.Exponent)
                        + "\",\"n\":\"" + Base64Url(parameters.Modulus) + "\"}]}";
                // Only the well-known URIs, the OpenID configuration and the key set are answered;
                // the token endpoint that the configuration advertises gives 404 here, so tokens
                // come only from IssueToken, while an OpenID provider answers on the token
                // endpoint it advertises.
                default:
                    return null;
            }
        }
    }
}
