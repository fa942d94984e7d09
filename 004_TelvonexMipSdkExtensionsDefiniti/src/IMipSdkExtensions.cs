/*
 * Contract for a service that reports status, connects with a LoginInfo and security challenge,
 * exits, registers audit message dictionaries and writes audit entries.
 */
using Telvonex.MipSdkExtensions.Definitions.Security;
using VideoOS.Platform;


namespace Telvonex.MipSdkExtensions.Definitions;


#region Contracts

public interface IMipSdkExtensions
{
    string Status { get; }

    /// <summary>
    /// The returned SecurityResponse is the type that ChallengeResponseService.VerifyResponse
    /// checks against the challenge.
    /// </summary>
    SecurityResponse Connect(LoginInfo loginInfo, SecurityChallenge challenge);

    void Exit();

    void AuditRegisterDictionary(string culture, string version, string application, string component,
        SerializableDictionary<string, SerializableLogMessage> logMessages, string resourceType);

    void AuditEntry(string userSid, string application, string component, string messageId, Item relatedItem,
        SerializableDictionary<string, string> parameters, string permissionState);
}

#endregion
