using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Telvonex.OptimizerCommon.Util.Service
{
    /// <summary>
    /// Class to communicate across process boundaries within the same machine
    /// </summary>
    /// <typeparam name="TInterface">Interface for the communications</typeparam>
    /// <typeparam name="TRemoteObjectImpl">Implementation class for the interface used on the server side</typeparam>
    [System.ComponentModel.Localizable(false)]
    public class IpcCommunicator<TInterface, TRemoteObjectImpl>
    {
        #region Private Members

        // client channel
        private static IChannel clientChannel;

        // server channel
        private IChannel serverChannel;

        // server implementation
        private static TInterface serverImplementation;

        private readonly string portName;
        private readonly string remoteObjectName;
#endregion

        /// <summary>
        /// Construct from port number
        /// </summary>
        /// <param name="port"></param>
        public IpcCommunicator(string port)
        {
            // Setup names
            this.portName = $"IpcCommunicatorPort_{port}";
            remoteObjectName = $"{typeof(TRemoteObjectImpl).Name}.{"rem"}";
        }

        #region Static Members

        /// <summary>
        /// Access the server implementation
        /// </summary>
        public static TInterface ServerImplementation
        {
            get
            {
                if (serverImplementation == null)
                {
                    throw new InvalidOperationException("No server implementation registered for this communicator");
                }

                return serverImplementation;
            }
        }
        #endregion

        public void SetupServer(TInterface serverImplementation, bool restrictToCurrentUser = false)
        {
            // Setup IPC server (is one already setup - no need to proceed!)
            if (serverChannel == null)
            {

                BinaryServerFormatterSinkProvider provider = new BinaryServerFormatterSinkProvider();
                provider.TypeFilterLevel = TypeFilterLevel.Low;

                System.Collections.IDictionary ipcProps = new System.Collections.Hashtable();
                ipcProps["name"] = portName;
                ipcProps["portName"] = portName;

                var everyOneSid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                var currentUserSid = WindowsIdentity.GetCurrent().User;

                SecurityIdentifier sidToAuthorize = restrictToCurrentUser ? currentUserSid : everyOneSid;

                // Create new access control list
                var descriptor = CreateSecurityDescriptorFromSid(sidToAuthorize);

                serverChannel = new IpcChannel(ipcProps, null, provider, descriptor);

                ChannelServices.RegisterChannel(serverChannel, true);

                RemotingConfiguration.RegisterWellKnownServiceType(typeof(TRemoteObjectImpl), remoteObjectName, WellKnownObjectMode.Singleton);
            }

            IpcCommunicator<TInterface, TRemoteObjectImpl>.serverImplementation = serverImplementation;
        }

        /// <summary>
        /// Setup the client channel and get a proxy for the remote object
        /// </summary>
        /// <returns>Proxy for the remote object</returns>
        public TInterface SetupClient()
        {
            // client not setup, so lets do it.
            if (IpcCommunicator<TInterface, TRemoteObjectImpl>.clientChannel == null)
            {
                // Setup IPC client
                IpcCommunicator<TInterface, TRemoteObjectImpl>.clientChannel = new IpcChannel();
                ChannelServices.RegisterChannel(IpcCommunicator<TInterface, TRemoteObjectImpl>.clientChannel, true);
            }

            string externalInterfacePath = $"ipc://{portName}/{remoteObjectName}";

            // Setup interface
            TInterface proxy = (TInterface)Activator.GetObject(typeof(TInterface), externalInterfacePath);
            return proxy;
        }

        /// <summary>
        /// Close this endpoint
        /// </summary>
        public void Close()
        {
            if (serverChannel != null)
            {
                ChannelServices.UnregisterChannel(serverChannel);
                this.serverChannel = null;
            }
        }

        private CommonSecurityDescriptor CreateSecurityDescriptorFromSid(SecurityIdentifier sid)
        {
            var discretionaryAcl = new DiscretionaryAcl(false, false, 1);

            var securityDescriptor = new CommonSecurityDescriptor(false, false,
                    ControlFlags.DiscretionaryAclPresent,
                    null, null, null, discretionaryAcl);

            securityDescriptor.DiscretionaryAcl.AddAccess(
                    AccessControlType.Allow,
                    sid,
                    0x1f01ff,
                    InheritanceFlags.None,
                    PropagationFlags.None);
            return securityDescriptor;
        }
    }
}
