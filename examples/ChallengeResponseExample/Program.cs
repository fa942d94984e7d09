using System;
using System.Security.Authentication;
using Telvonex.MipSdkExtensions.Definitions;
using Telvonex.MipSdkExtensions.Definitions.Security;

// The caller challenges the companion process, which proves it runs as the same user by answering
// with the hashed nonce; both sides use the user's data protection key.
class Program
{
    static void Main()
    {
        var service = new ChallengeResponseService();
        var challenge = service.CreateChallenge();
        var response = service.CreateResponse(challenge);
        service.VerifyResponse(challenge, response);
        Console.WriteLine("Response verified");

        try
        {
            service.VerifyResponse(challenge, new SecurityResponse(new StringEncryptor().Encrypt("forged proof")));
        }
        catch (AuthenticationException ex)
        {
            Console.WriteLine("Forged response refused: " + ex.Message);
        }

        try
        {
            new LoginInfo(new Uri("http://127.0.0.1/"), "S-1-5-21-1", "operator", "token", DateTime.Now, false);
        }
        catch (ArgumentException ex)
        {
            Console.WriteLine("Login info refused: " + ex.Message);
        }
    }
}
