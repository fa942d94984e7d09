/*
 * Outcomes of a login attempt; explicit values keep each result's number fixed when the enum is
 * serialized.
 */
using System;

namespace Telvonex.BodyWornCamera
{
    [Serializable]
    public enum LoginResult
    {
        Error = 0,
        Success = 1,
        NoCredentials = 2,
        InvalidCredentials = 3,
        NotAuthorized = 4,
        ServerNotFound = 5,
        InvalidServerAddress = 6,
        UntrustedCertificate = 7,
        RemoteSystemVersionError = 8
    }
}
