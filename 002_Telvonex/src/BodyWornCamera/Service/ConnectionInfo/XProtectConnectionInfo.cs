/*
 * Carries an XProtect login: server address, user name, domain, authentication mode and password.
 * The plain Password is not a data member, so DataContract serialization only carries EncPassword.
 * The byte[] constructor leaves Password null, so IsValidCredential is false until a plain
 * password is given.
 */
using System;
using System.Runtime.Serialization;

namespace Telvonex.BodyWornCamera.Service.ConnectionInfo
{
    /// <summary>
    /// The login to an XProtect management server. The password is kept either in plain text (in
    /// memory and over IPC) or encrypted (in the connection file).
    /// </summary>
    [Serializable]
    [DataContract]
    public class XProtectConnectionInfo : VmsConnectionInfo
    {
        /// <summary>
        /// Empty strings rather than nulls, with BasicAuthentication off, so a default instance is
        /// a blank login.
        /// </summary>
        public XProtectConnectionInfo()
            : this(string.Empty, string.Empty, string.Empty, string.Empty, false)
        {
        }

        public XProtectConnectionInfo(string serverAddress, string userName, string password, string domain, bool basicAuthentication)
        {
            ServerAddress = serverAddress;
            UserName = userName;
            Password = password;
            Domain = domain;
            BasicAuthentication = basicAuthentication;
        }

        /// <summary>
        /// The (string)null cast picks the plain-password constructor, since a bare null would
        /// match both constructors.
        /// </summary>
        public XProtectConnectionInfo(string serverAddress, string userName, byte[] encPassword, string domain, bool basicAuthentication)
            : this(serverAddress, userName, (string)null, domain, basicAuthentication)
        {
            EncPassword = encPassword;
        }

        [DataMember]
        public string ServerAddress { get; private set; }

        [DataMember]
        public string UserName { get; private set; }

        [IgnoreDataMember]
        public string Password { get; private set; }

        [DataMember]
        public byte[] EncPassword { get; private set; }

        [DataMember]
        public string Domain { get; private set; }

        [DataMember]
        public bool BasicAuthentication { get; private set; }

        /// <summary>
        /// Domain is not checked; only a non-empty user name and plain password count.
        /// </summary>
        [IgnoreDataMember]
        public bool IsValidCredential => !string.IsNullOrEmpty(UserName) && !string.IsNullOrEmpty(Password);
    }
}
