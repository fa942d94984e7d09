#define CODE_ANALYSIS
#pragma warning disable CA1812 // Will be instantiated over remoting

namespace Telvonex.OptimizerCommon.Util.Service
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Remoting;
    using System.Runtime.Remoting.Channels;
    using System.Runtime.Remoting.Channels.Ipc;
    using System.Runtime.Serialization.Formatters;
    using System.Security.Principal;

    /// <summary>
    /// Providing functionality to communicate between processes on the local host.
    /// Using named pipes and .net remoting framework.
    /// </summary>
    /// <typeparam name="TInterface">The type of the remote object interface.</typeparam>
    /// <typeparam name="TRemoteObjectImpl">The type of the implementation of that remote object.</typeparam>
    [Localizable(false)]
    public class IpcCommunicator<TInterface, TRemoteObjectImpl>
    {
        private static TInterface serverImplementation;
        private readonly string portName;
        private readonly string remoteObjectName;
        private IChannel channel;

        /// <summary>
        /// Initializes a new instance of the <see cref="IpcCommunicator{TInterface, TRemoteObjectImpl}"/> class.
        /// </summary>
        /// <param name="port">The port name suffix (used by both server and client).</param>
        public IpcCommunicator(string port)
        {
            portName = "IpcCommunicatorPort_" + port;
            remoteObjectName = typeof(TRemoteObjectImpl).Name + ".rem"; // Remoting convention
        }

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

        /// <summary>
        /// Sets up the server implementation that will receive remote calls.
        /// </summary>
        /// <param name="serverImplementation">The server implementation object.</param>
        public void SetupServer(TInterface serverImplementation)
        {
            if (channel == null)
            {
                // Security is determined based on the serialization type. 
                // Low is considered as a level as which certain type of incoming objects can skipped. 
                BinaryServerFormatterSinkProvider provider = new BinaryServerFormatterSinkProvider
                {
                    TypeFilterLevel = TypeFilterLevel.Low
                };
                Hashtable channelProperties = new Hashtable
                {
                    ["name"] = portName,
                    ["portName"] = portName,
                    ["authorizedGroup"] = this.GetAuthorizedGroupName(),
                };
                this.channel = new IpcChannel(channelProperties, null, provider);
                ChannelServices.RegisterChannel(this.channel, true);
                RemotingConfiguration.RegisterWellKnownServiceType(typeof(TRemoteObjectImpl), this.remoteObjectName, WellKnownObjectMode.Singleton);
            }

            IpcCommunicator<TInterface, TRemoteObjectImpl>.serverImplementation = serverImplementation;
        }

        /// <summary>
        /// Setup a client connection, returning the remote object proxy.
        /// </summary>
        /// <returns>Returns a proxy for the remote object.</returns>
        public TInterface SetupClient()
        {
            if (this.channel == null)
            {
                System.Collections.IDictionary clientProps = new System.Collections.Hashtable();
                clientProps["name"] = $"IpcCommunicatorClient_{typeof(TInterface).FullName}_{typeof(TRemoteObjectImpl).FullName}";
                this.channel = new IpcChannel(clientProps, null, null);
                ChannelServices.RegisterChannel(this.channel, true);

                if (RemotingConfiguration.IsWellKnownClientType(typeof(TRemoteObjectImpl)) == null)
                {
                    RemotingConfiguration.RegisterWellKnownClientType(new WellKnownClientTypeEntry(typeof(TRemoteObjectImpl), "ipc://" + this.portName + "/" + this.remoteObjectName));
                }
            }

            return (TInterface)Activator.CreateInstance(typeof(TRemoteObjectImpl));
        }

        private string GetAuthorizedGroupName()
        {
            return (new SecurityIdentifier(WellKnownSidType.WorldSid, null)
                .Translate(typeof(NTAccount)) as NTAccount).Value;
        }
    }
}
