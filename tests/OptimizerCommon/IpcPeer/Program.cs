using System;
using System.Diagnostics;
using Telvonex.OptimizerCommon.Util.Service;

namespace Telvonex.Tests.IpcPeer
{
    public interface IEchoService
    {
        string Echo(string text);
    }

    /// <summary>The remote object: forwards each call to the server implementation, as the project's remote objects do.</summary>
    public class EchoRemoteObject : MarshalByRefObject, IEchoService
    {
        public string Echo(string text) => IpcCommunicator<IEchoService, EchoRemoteObject>.ServerImplementation.Echo(text);
    }

    public class EchoServer : IEchoService
    {
        public string Echo(string text) => text + ":" + Process.GetCurrentProcess().Id;
    }

    /// <summary>Serves IEchoService on the port given as argument until its standard input closes.</summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var communicator = new IpcCommunicator<IEchoService, EchoRemoteObject>(args[0]);
            communicator.SetupServer(new EchoServer());
            Console.WriteLine("ready");
            Console.In.ReadToEnd();
            communicator.Close();
        }
    }
}
