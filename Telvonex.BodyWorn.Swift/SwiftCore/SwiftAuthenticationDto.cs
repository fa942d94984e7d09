namespace Telvonex.BodyWorn.Swift.SwiftCore
{
    /// <summary>
    /// A granted authentication: the token to send (header X-Auth-Token) with every API request
    /// and the path of the API.
    /// </summary>
    public class SwiftAuthenticationDto
    {
        public string Token { get; set; }

        public string ApiPath { get; set; }
    }
}
