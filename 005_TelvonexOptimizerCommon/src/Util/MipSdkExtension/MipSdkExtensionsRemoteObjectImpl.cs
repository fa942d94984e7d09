/*
 * Server-side remoting object for the extensions interface; each member passes its call unchanged
 * to the static ServerImplementation of the communicator. Because it derives from
 * MarshalByRefObject, clients call it by reference through the IPC channel, and the work runs in
 * the hosting process. Every member throws InvalidOperationException until the server side has
 * registered an implementation.
 */
using System;
using Telvonex.MipSdkExtensions.Definitions;
using Telvonex.MipSdkExtensions.Definitions.Security;

namespace Telvonex.OptimizerCommon.Util.MipSdkExtension
{

    /// <summary>
    /// Remoting object for loading the MIP SDK extensions
    /// </summary>
    public class MipSdkExtensionsRemoteObjectImpl : MarshalByRefObject, IMipSdkExtensions
    {
        /// <summary>
        /// Clients read this property as a connection probe, during setup and in IsInitialized.
        /// </summary>
        public string Status => MipSdkExtensionsIpcCommunicator.ServerImplementation.Status;

        public SecurityResponse Connect(LoginInfo loginInfo, SecurityChallenge challenge)
        {
            return MipSdkExtensionsIpcCommunicator.ServerImplementation.Connect(loginInfo, challenge);
        }

        public void Exit() => MipSdkExtensionsIpcCommunicator.ServerImplementation.Exit();

        public void AuditRegisterDictionary(
            string culture,
            string version,
            string application,
            string component,
            SerializableDictionary<string, SerializableLogMessage> logMessages,
            string resourceType)
        {
            MipSdkExtensionsIpcCommunicator.ServerImplementation.AuditRegisterDictionary(
                culture, version, application, component, logMessages, resourceType);
        }

        public void AuditEntry(
            string userSid,
            string application,
            string component,
            string messageId,
            VideoOS.Platform.Item relatedItem,
            SerializableDictionary<string, string> parameters,
            string permissionState)
        {
            MipSdkExtensionsIpcCommunicator.ServerImplementation.AuditEntry(userSid, application, component, messageId, relatedItem, parameters, permissionState);
        }
    }
}
