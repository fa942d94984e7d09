using System;
using System.Runtime.Serialization;
using Telvonex.OptimizerCommon.Persistence;

namespace Telvonex.BodyWornCamera.Service.ConnectionInfo
{
    /// <summary>
    /// The login to a network device such as the signaling server: its address, credentials and
    /// the public key of the certificate the user has trusted. The password is kept either in plain
    /// text (in memory and over IPC) or encrypted (in the connection file); the file's content is
    /// signed, so a changed file is not trusted.
    /// </summary>
    [Serializable]
    [DataContract]
    public class NetworkDeviceConnectionInfo : SignableContent
    {
        public NetworkDeviceConnectionInfo(string serverAddress)
            : this(false, serverAddress, string.Empty, string.Empty, string.Empty)
        {
        }

        public NetworkDeviceConnectionInfo(bool isEnabled, string serverAddress, string userName, string password, string trustedCertificatePublicKey)
        {
            IsEnabled = isEnabled;
            ServerAddress = serverAddress;
            UserName = userName;
            Password = password;
            TrustedCertificatePublicKey = trustedCertificatePublicKey;
        }

        public NetworkDeviceConnectionInfo(bool isEnabled, string serverAddress, string userName, byte[] encPassword, string trustedCertificatePublicKey)
            : this(isEnabled, serverAddress, userName, (string)null, trustedCertificatePublicKey)
        {
            EncPassword = encPassword;
        }

        [DataMember]
        public bool IsEnabled { get; private set; }

        [DataMember]
        public string ServerAddress { get; private set; }

        [DataMember]
        public string UserName { get; private set; }

        [IgnoreDataMember]
        public string Password { get; private set; }

        [DataMember]
        public byte[] EncPassword { get; private set; }

        [DataMember]
        public string TrustedCertificatePublicKey { get; private set; }

        [IgnoreDataMember]
        public Uri ServerAddressUri => IsValidServerAddress ? new Uri(ServerAddress) : null;

        [IgnoreDataMember]
        public bool IsValidServerAddress => Uri.TryCreate(ServerAddress, UriKind.Absolute, out var uri)
            && (uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeHttp);

        [IgnoreDataMember]
        public bool IsValidCredential => !string.IsNullOrEmpty(UserName) && !string.IsNullOrEmpty(Password);

        protected override int GetContentHash()
        {
            unchecked
            {
                var hash = IsEnabled.GetHashCode();
                hash = (hash * -1521134295) + (ServerAddress?.GetHashCode() ?? 0);
                hash = (hash * -1521134295) + (UserName?.GetHashCode() ?? 0);
                hash = (hash * -1521134295) + (TrustedCertificatePublicKey?.GetHashCode() ?? 0);
                foreach (var value in EncPassword ?? new byte[0])
                {
                    hash = (hash * 31) + value;
                }

                return hash;
            }
        }
    }
}
