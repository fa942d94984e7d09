using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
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

                // Mono's IpcChannel has no constructor taking a security descriptor: the group
                // allowed to connect is given by name, and the channel is registered unsecured.
                ipcProps["authorizedGroup"] = restrictToCurrentUser ? WindowsIdentity.GetCurrent().Name : GetAuthorizedGroupName();

                serverChannel = new IpcChannel(ipcProps, null, provider);

                ChannelServices.RegisterChannel(serverChannel, false);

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
                System.Collections.IDictionary clientProps = new System.Collections.Hashtable();
                clientProps["name"] = $"IpcCommunicatorClient_{typeof(TInterface).FullName}_{typeof(TRemoteObjectImpl).FullName}";
                IpcCommunicator<TInterface, TRemoteObjectImpl>.clientChannel = new IpcChannel(clientProps, null, null);
                ChannelServices.RegisterChannel(IpcCommunicator<TInterface, TRemoteObjectImpl>.clientChannel, false);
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

        private string GetAuthorizedGroupName()
        {
            return (new SecurityIdentifier(WellKnownSidType.WorldSid, null)
                .Translate(typeof(NTAccount)) as NTAccount).Value;
        }
    }
}
