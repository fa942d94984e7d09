namespace Telvonex.BodyWorn.Swift.SwiftInterfaces
{
    /// <summary>
    /// Credentials of a request: the system secret (header X-Auth-Key) on the authentication path,
    /// the token it gave (header X-Auth-Token) on the API path.
    /// </summary>
    public class AuthenticationDto
    {
        public string Password { get; set; }

        public string Token { get; set; }
    }
}
