/*
 * Integration tests for the system-control layer, each run after a VMS login. They cover the
 * system manager's machine list, its answer to hello requests, the simple message client and
 * server, secure connection authorization and device discovery. Each test sets up a server side
 * (SystemManager.Init, a SimpleMessageServer, a SecureConnectionServer or a
 * DeviceDiscoveryServer), drives a client against it and tears the server side down in finally or
 * using. SystemManager and the environment type are process-wide state, so they must not leak
 * between tests. Answers that arrive on callback threads reach the test body through a
 * TaskCompletionSource or a collection. Most waits are bounded by a delay, a timeout or a token,
 * so a lost message fails the test instead of hanging it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.OptimizerCommon.SystemControl;
using Telvonex.OptimizerCommon.SystemControl.Communication;
using Telvonex.OptimizerCommon.SystemControl.Communication.DeviceDiscovery;
using Telvonex.OptimizerCommon.SystemControl.Communication.Hello;
using Telvonex.OptimizerCommon.SystemControl.Communication.SecureConnection;
using Telvonex.OptimizerCommon.SystemControl.Communication.SimpleMessage;
using VideoOS.Platform;
using VideoOS.Platform.Messaging;
using Xunit;

namespace Telvonex.Tests.OptimizerCommon
{
    public class SystemControlTests
    {
        [Fact]
        public async Task SystemManagerListsMachinesWithTheirServicesSessionsAndModules()
        {
            Vms.Login();
            var version = new Version(2, 3, 4);
            // Init takes a factory, not a Module: the module it builds is what this machine
            // reports in ModuleList, and what the next test gets back in a hello answer.
            SystemManager.Init(() => new Module(ModuleType.BodyWornExtension, version, status: "Running"));
            try
            {
                // The timespan bounds how long machine replies are awaited before the list is
                // returned.
                var machines = await SystemManager.Instance.RequestMachineListAsync(TimeSpan.FromSeconds(1));

                // Single fails if this host is missing or listed twice, so services, sessions and
                // modules must be folded into one entry per host name.
                var thisMachine = machines.Single(m => m.HostName == Dns.GetHostName());
                Assert.Contains(thisMachine.ServiceList.Values, s => s.ServerType == "XPCORS");
                Assert.Contains(thisMachine.SessionList.Values, s => s.Type == "XPCORS");
                var module = Assert.Single(thisMachine.ModuleList.Values);
                Assert.Equal(ModuleType.BodyWornExtension, module.Type);
                Assert.Equal(version, module.Version);
                // XPCO only has to appear on some machine in the list, not necessarily on this
                // one.
                Assert.Contains(machines, m => m.ServiceList.Values.Any(s => s.ServerType == "XPCO"));
                Assert.Equal(1, SystemManager.Instance.ConnectionCount);
            }
            finally
            {
                // Release runs even when an assertion fails, so the process-wide manager does not
                // outlive this test.
                SystemManager.Release();
            }

            // After Release, Instance throws rather than handing back the released manager.
            Assert.Throws<InvalidOperationException>(() => SystemManager.Instance);
        }

        [Fact]
        public async Task HelloRequestOfAnotherCommunicatorIsAnsweredBySystemManager()
        {
            Vms.Login();
            SystemManager.Init(() => new Module(ModuleType.MetadataProcessor, new Version(5, 0), status: "Idle"));
            // A second communicator under a made-up server id plays another party on the same
            // messaging, so its request reaches the system manager.
            var requester = Communicator.GetInstance(new ServerId("XPCO", "other-site", 80, Guid.NewGuid()));
            var helloService = new HelloMessageServiceV2();
            // The receiver runs on a messaging thread; TrySetResult keeps only the first answer
            // and ignores any later ones.
            var answer = new TaskCompletionSource<HelloMessageData>();
            MessageReceiver receiver = (message, destination, sender) =>
            {
                answer.TrySetResult(helloService.ParseMessage(message));
                return null;
            };
            // The filter is added before the request is sent, so an early answer is not missed.
            requester.AddFilter(helloService.ResponseMessageId, receiver);
            try
            {
                // The request names the requester's own module (OtherTool); the answer must carry
                // the manager's module instead.
                requester.TransmitMessage(helloService.CreateRequest(ModuleType.OtherTool, new Version(1, 0)));

                // If no answer comes, the 5000 ms delay wins WhenAny and Assert.Same fails instead
                // of awaiting forever.
                Assert.Same(answer.Task, await Task.WhenAny(answer.Task, Task.Delay(5000)));
                Assert.Equal(ModuleType.MetadataProcessor, answer.Task.Result.KnownModuleType);
                Assert.Equal(new Version(5, 0), answer.Task.Result.ModuleVersion);
                Assert.Equal("Idle", answer.Task.Result.Status);
            }
            finally
            {
                // The filter is removed before Release, so the receiver stops firing once the
                // manager is gone.
                requester.RemoveFilter(helloService.ResponseMessageId, receiver);
                SystemManager.Release();
            }
        }
    
        [Fact]
        public async Task SimpleMessageServerAnswersClientInPartsWithErrorsAndCancellation()
        {
            Vms.Login();
            // Messages are addressed to the event server's FQID; the server created below is what
            // handles them.
            var eventServer = new KnownEndPointService().FindFqidForKnownEndPoint(KnownEndpoint.EventServer);
            var cancelled = new TaskCompletionSource<bool>();
            // Client and server are paired by the same message name; the generic argument is the
            // payload type on both sides.
            using (var server = new SimpleMessageServer<List<string>>("Tests.SimpleMessage"))
            {
                server.OnMessageReceived += (s, e) =>
                {
                    // The first word picks the reply: "fail" sends an error, "wait" sends nothing
                    // and only notes cancellation, and anything else is answered in two parts.
                    switch (e.Data[0])
                    {
                        case "fail":
                            server.SendError(new InvalidOperationException("no such word"), e.Cookie, "NotFound");
                            break;
                        case "wait":
                            e.CancellationToken.Register(() => cancelled.TrySetResult(true));
                            break;
                        default:
                            // Part 0 holds the upper-cased words. Part 1 holds the word count and
                            // is sent with true, after which the client's await completes with
                            // both parts collected.
                            server.SendResponse(e.Data.Select(w => w.ToUpperInvariant()).ToList(), e.Cookie, 0, false);
                            server.SendResponse(new List<string> { e.Data.Count.ToString() }, e.Cookie, 1, true);
                            break;
                    }
                };

                var client = new SimpleMessageClient<List<string>>("Tests.SimpleMessage");
                var responses = new List<string>();
                // The lock guards the list because response events may arrive on different
                // threads.
                client.OnResponseReceived += (s, e) => { lock (responses) { responses.AddRange(e.Data); } };

                await client.SendMessageAsync(new List<string> { "a", "b" }, new[] { eventServer }, true, 10, null, CancellationToken.None);
                // For "a" and "b" the parts give "A", "B" and "2"; the sort removes any dependence
                // on the order in which the parts arrive.
                Assert.Equal(new[] { "2", "A", "B" }, responses.OrderBy(r => r));

                // The server's error surfaces as SimpleMessageClientException with the exception's
                // message, and the error code is kept per source in SourceErrors.
                var error = await Assert.ThrowsAsync<SimpleMessageClientException>(() =>
                    client.SendMessageAsync(new List<string> { "fail" }, new[] { eventServer }, true, 10, null, CancellationToken.None));
                Assert.Equal("no such word", error.Message);
                Assert.Equal("NotFound", Assert.Single(error.SourceErrors.Values).ErrorCode);

                // "wait" never gets a reply, so with 1 in place of the 10 used elsewhere the call
                // ends in TimeoutException.
                await Assert.ThrowsAsync<TimeoutException>(() =>
                    client.SendMessageAsync(new List<string> { "wait" }, new[] { eventServer }, true, 1, null, CancellationToken.None));

                // The token fires after 500 ms, well before the 10 passed as timeout, so
                // cancellation rather than a timeout ends this call.
                using (var cts = new CancellationTokenSource(TimeSpan.FromMilliseconds(500)))
                {
                    await Assert.ThrowsAnyAsync<OperationCanceledException>(() =>
                        client.SendMessageAsync(new List<string> { "wait" }, new[] { eventServer }, true, 10, null, cts.Token));
                }

                // The cancellation reached the server side: at least one "wait" request's token
                // fired on the server within five seconds.
                Assert.Same(cancelled.Task, await Task.WhenAny(cancelled.Task, Task.Delay(5000)));
            }
        }
    
        /// <summary>
        /// Records every request it receives. Only the first is granted, with a connection whose
        /// access token is "access-" plus the requesting user name; every later request is denied.
        /// </summary>
        private class Authorizer : IAuthorizer
        {
            public List<AuthorizationRequest> Requests { get; } = new List<AuthorizationRequest>();

            public Task<AuthorizationResponse> RequestAsync(AuthorizationRequest request, CancellationToken ct = default)
            {
                Requests.Add(request);
                return Task.FromResult(Requests.Count > 1
                    ? new AuthorizationResponse(false)
                    : new AuthorizationResponse(true, new ConnectionInfo("https://127.0.0.1:8443/", "access-" + request.UserName, "PUBLIC-KEY", request.ExpireTimeUtc)));
            }
        }

        [Fact]
        public async Task SecureConnectionServerAuthorizesTheClientWithItsIdentityToken()
        {
            Vms.Login();
            var authorizer = new Authorizer();
            // The client is run as a smart client here; finally sets the type back to Standalone
            // even if an assertion fails.
            EnvironmentManager.Instance.EnvironmentType = EnvironmentType.SmartClient;
            try
            {
                using (new SecureConnectionServer("Tests.SecureConnection", authorizer))
                {
                    var client = new SecureConnectionClient("Tests.SecureConnection");

                    // This is the Authorizer's first request, so it is granted and the connection
                    // carries exactly the values that class builds.
                    var connection = await client.AuthorizeAsync(KnownEndpoint.SecureRecordingServer);

                    Assert.Equal("https://127.0.0.1:8443/", connection.Address);
                    Assert.Equal("access-operator", connection.AccessToken);
                    Assert.Equal("PUBLIC-KEY", connection.PublicCertificateKey);
                    var request = Assert.Single(authorizer.Requests);
                    // The request carries the user identity of the master site's login, which the
                    // assertion compares as the UserSid.
                    Assert.Equal(VideoOS.Platform.Login.LoginSettingsCache.GetLoginSettings(EnvironmentManager.Instance.MasterSite).UserIdentity, request.UserSid);
                    Assert.False(request.SecureOnly);
                    Assert.True(request.ExpireTimeUtc > DateTime.UtcNow);

                    // The second request is denied; the client sees this as
                    // SimpleMessageClientException with the AccessDenied error code.
                    var denied = await Assert.ThrowsAsync<SimpleMessageClientException>(() => client.AuthorizeAsync(KnownEndpoint.EventServer));
                    Assert.Equal(nameof(SecureConnectionError.AccessDenied), Assert.Single(denied.SourceErrors.Values).ErrorCode);
                }
            }
            finally
            {
                EnvironmentManager.Instance.EnvironmentType = EnvironmentType.Standalone;
            }
        }
    
        [Fact]
        public async Task DeviceDiscoveryClientGetsTheDevicesTheServerFindsUntilCancelled()
        {
            Vms.Login();
            // Discovery is pinned to the loopback interface by name, so announcements sent from
            // this process are heard.
            Environment.SetEnvironmentVariable("DEVICE_DISCOVERY_INTERFACE", "lo");
            using (var server = new DeviceDiscoveryServer())
            {
                var client = new DeviceDiscoveryClient();
                // TryTake can wait on the BlockingCollection for a device that the event handler
                // adds from another thread.
                var found = new System.Collections.Concurrent.BlockingCollection<DeviceInfo>();
                client.NewDeviceInfo += (s, e) => e.Devices.ForEach(found.Add);

                using (var cts = new CancellationTokenSource())
                {
                    // The search is started but not awaited; it keeps running until the token is
                    // cancelled.
                    var search = client.SearchAsync(KnownEndpoint.EventServer, "camera", cts.Token);
                    var announcement = SmallLibraries.DeviceDiscoveryTests.Announcement("_http._tcp.local", 80, TimeSpan.FromMinutes(2));
                    DeviceInfo device = null;
                    // The announcement is resent up to 50 times with 200 ms waits, about ten
                    // seconds in all, in case one goes out before the server listens.
                    for (var i = 0; i < 50 && device == null; i++)
                    {
                        SmallLibraries.DeviceDiscoveryTests.Send(announcement);
                        found.TryTake(out device, 200);
                    }

                    // The ?. lets a missing device fail this assertion as unequal instead of
                    // throwing a null reference.
                    Assert.Equal("Camera 7", device?.NiceName);
                    Assert.Equal("127.0.0.1", device.IpV4Address);
                    cts.Cancel();
                    // Cancelling ends the pending search with OperationCanceledException or a
                    // subclass of it.
                    await Assert.ThrowsAnyAsync<OperationCanceledException>(() => search);
                }
            }
        }
    }
}
