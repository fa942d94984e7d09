using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Telvonex.MipSdkExtensions.Definitions.Security;
using VideoOS.Platform;


namespace Telvonex.MipSdkExtensions.Definitions;


#region Utils

[Localizable(false)]
public class Constants
{
    public static string CommunicationsStartedMessage => "Communication up and running";

    public static int ExitCodeSuccess => 0;
    public static int ExitCodeError => -1;
    public static int ExitCodeArgumentError => -2;
}

#endregion
#region Contracts

/// <summary>
/// Definition of a server and a corresponding authorization token
/// </summary>
[System.Serializable]
public class LoginInfo
{
    /// <param name="secureOnly">True if this info is for a secure channel (https), false otherwise</param>
    public LoginInfo(System.Uri serverUri, string userSid, string userName, string encryptedToken, System.DateTime expireTimeUtc, bool secureOnly)
    {
        if (expireTimeUtc.Kind != System.DateTimeKind.Utc)
        {
            throw new System.ArgumentException("Parameter expireTimeUtc must be of kind UTC");
        }

        this.ServerUri = serverUri;
        this.UserSid = userSid;
        this.UserName = userName;
        this.EncryptedToken = encryptedToken;
        this.ExpireTimeUtc = expireTimeUtc;
        this.SecureOnly = secureOnly;
    }

    /// <param name="ServerUri">Full path to the server (<see cref= "Uri"/>).</param>
    public System.Uri ServerUri
    {
        get;
    }

    /// <param name="UserSid">The user identity in form of a short security id</param>
    public string UserSid
    {
        get;
    }

    /// <param name="UserName">The name of the user for which the connection should be authenticated.</param>
    public string UserName
    {
        get;
    }

    /// <param name="EncryptedToken">The security token that verifies that the caller can establish a connection against the mip server using the provided username.</param>
    public string EncryptedToken
    {
        get;
    }

    /// <param name="ExpireTimeUtc">When this connection expire and need to be reauthorized. (<see cref= "DateTime"/>, <see cref="DateTimeKind.Utc"/>)</param>
    public System.DateTime ExpireTimeUtc
    {
        get;
    }

    /// <param name="SecureOnly">True if this info was generated for a secure connection only (meaning we need to use a secure channel to login)</param>
    public bool SecureOnly
    {
        get;
    }
}

[System.Serializable]
public class SerializableDictionary<T1, T2>
{
    public SerializableDictionary(Dictionary<T1, T2> parameters)
    {
        KeyValuePairs = parameters.ToList();
    }

    public List<KeyValuePair<T1, T2>> KeyValuePairs { get; }

    public Dictionary<T1, T2> ToDictionary()
    {
        return KeyValuePairs.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
    }
}

[System.Serializable]
public class SerializableLogMessage
{
    public SerializableLogMessage(string id, string category, string message, string group, string severity, string status, System.Guid relatedObjectKind)
    {
        this.Id = id;
        this.Category = category;
        this.Message = message;
        this.Group = group;
        this.Severity = severity;
        this.Status = status;
        this.RelatedObjectKind = relatedObjectKind;
    }

    public string Id
    {
        get;
    }

    public string Category
    {
        get;
    }

    public string Message
    {
        get;
    }

    public string Group
    {
        get;
    }

    public string Severity
    {
        get;
    }

    public string Status
    {
        get;
    }

    public System.Guid RelatedObjectKind
    {
        get;
    }
}

#endregion

public class StringEncryptor
{
    private static readonly byte[] salt = new byte[]
    {
        0x00, 0x00, 0x00, 0x00, 0x00,
        0x00, 0x00, 0x00, 0x00, 0x00,
        0x00, 0x00, 0x00, 0x00, 0x00
    };

    private const DataProtectionScope Scope = DataProtectionScope.CurrentUser;

    public string Encrypt(string text)
    {
        byte[] encryptedBytes = ProtectedData.Protect(Encoding.Unicode.GetBytes(text), salt, Scope);

        return System.Convert.ToBase64String(encryptedBytes);
    }

    public string Decrypt(string text)
    {
        byte[] decryptedBytes = ProtectedData.Unprotect(System.Convert.FromBase64String(text), salt, Scope);

        return Encoding.Unicode.GetString(decryptedBytes);
    }
}
