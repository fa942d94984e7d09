using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Channels;
using System.Threading;
using Telvonex.ApplicationTracking;
using System.Threading.Tasks;
using Telvonex.BodyWornCamera;
using Telvonex.BodyWornCamera.Service.ConnectionInfo;
using Telvonex.BodyWornCameraService.Service;
using Telvonex.OptimizerCommon.SystemControl;
using Telvonex.OptimizerCommon.SystemControl.Communication;
using Telvonex.OptimizerCommon.SystemControl.Communication.Hello;
using Telvonex.Tests.OptimizerCommon;
using VideoOS.Platform;
using VideoOS.Platform.Messaging;
using Xunit;

namespace Telvonex.Tests.BodyWornCameraService
{
    /// <summary>
    /// MainService started in the test process: the VMS stand-in's messages stay in a process.
    /// </summary>
    public sealed class InProcessService : IDisposable
    {
        public InProcessService()
        {
            ServiceRun.Forget(ServiceRun.ConnectionFile);
            // A Debug build's tracker throws on tracked errors (e.g. file access rules Mono lacks).
            throwOnError = TrackerFactory.Instance.ThrowOnError;
            TrackerFactory.Instance.ThrowOnError = false;
            Vms.Login();
            Service = new MainService();
            Invoke("OnStart", new object[] { new string[0] });
        }

        public MainService Service { get; }

        private readonly bool throwOnError;

        /// <summary>
        /// Not OnStop: its logout would end the stand-in session other tests of this process hold.
        /// The worker, the Hello responder, the listeners and the IPC server are stopped here instead.
        /// </summary>
        public void Dispose()
        {
            ((EventWaitHandle)typeof(CoreService).GetField("abortEvent", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Service)).Set();
            SystemManager.Release();
            ((IDisposable)typeof(MainService).GetField("swiftHttpListener", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Service))?.Dispose();
            TrackerFactory.Instance.ThrowOnError = throwOnError;
            foreach (var channel in ChannelServices.RegisteredChannels.OfType<IChannelReceiver>())
            {
                ChannelServices.UnregisterChannel(channel);
            }

            ServiceRun.Forget(ServiceRun.ConnectionFile);
            ServiceRun.Forget(Constants.SettingsFile);
        }

        /// <summary>
        /// Logged in once per process: a second login ends the session that the configuration clients hold.
        /// </summary>
        public void LogIn()
        {
            if (!Service.IsVmsConnected)
            {
                Assert.Equal(LoginResult.Success, Service.Login(new XProtectConnectionInfo(Vms.Server.ToString(), Vms.User, Vms.Password, "", true)).Result);
            }

            ServiceRun.Until(() => Service.IsVmsConnected, "login");
        }

        private void Invoke(string method, object[] arguments)
        {
            typeof(MainService).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Service, arguments);
        }
    }

    /// <summary>One MainService per test process: its IPC server's name can be registered once only.</summary>
    [CollectionDefinition(Name)]
    public class InProcessServiceCollection : ICollectionFixture<InProcessService>
    {
        public const string Name = "In-process service";
    }

    [Collection(InProcessServiceCollection.Name)]
    public class InProcessServiceTests
    {
        private readonly InProcessService run;

        public InProcessServiceTests(InProcessService run)
        {
            this.run = run;
        }

        [Fact]
        public async Task AfterLoginItAnswersHelloWithItsModuleAndStatus()
        {
            var helloService = new HelloMessageServiceV2();
            var requester = Communicator.GetInstance(new ServerId("XPCO", "other-site", 80, Guid.NewGuid()));
            var answer = new TaskCompletionSource<HelloMessageData>();
            MessageReceiver receiver = (message, destination, sender) =>
            {
                answer.TrySetResult(helloService.ParseMessage(message));
                return null;
            };
            requester.AddFilter(helloService.ResponseMessageId, receiver);
            try
            {
                run.LogIn();

                requester.TransmitMessage(helloService.CreateRequest(ModuleType.OtherTool, new Version(1, 0)));

                Assert.Same(answer.Task, await Task.WhenAny(answer.Task, Task.Delay(5000)));
                Assert.Equal(ModuleType.BodyWornExtension, answer.Task.Result.KnownModuleType);
                Assert.Equal(typeof(MainService).Assembly.GetName().Version, answer.Task.Result.ModuleVersion);
                Assert.Equal(run.Service.State.ServiceStatus.ToString(), answer.Task.Result.Status);
            }
            finally
            {
                requester.RemoveFilter(helloService.ResponseMessageId, receiver);
            }
        }
    }
}
