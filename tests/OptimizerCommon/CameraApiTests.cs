/*
 * Tests the camera API clients against a local fake camera that answers registered paths with
 * handler functions. Each test gets a new FakeCamera and a DeviceDriver pointed at its port; the
 * constructor registers a parameter reply that enables API discovery and a discovery list of three
 * APIs with versions. The clients (discovery, feature flags, metadata producers, autotracking,
 * applications, packages) go through ApiDiscoveryService or the driver, and the handlers build
 * JSON replies with Reply, which echoes the request's method and sets either data or an error
 * code. Further tests check version-range support, round trips of set and get, the mapping of
 * device error codes to JsonResponseException, and the mapping of refused HTTP requests to the
 * driver's exception types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Telvonex.OptimizerCommon.Network;
using Telvonex.OptimizerCommon.Vapix;
using Telvonex.OptimizerCommon.Vapix.ApiDiscovery;
using Telvonex.OptimizerCommon.Vapix.Applications;
using Telvonex.OptimizerCommon.Vapix.FeatureFlags;
using Telvonex.OptimizerCommon.Vapix.Metadata;
using Telvonex.OptimizerCommon.Vapix.PackageManagement;
using Telvonex.OptimizerCommon.Vapix.PtzAutotracking;
using Xunit;

namespace Telvonex.Tests.OptimizerCommon
{
    /// <summary>
    /// xUnit builds a new instance per test and calls Dispose after it, so every test has its own
    /// camera and handlers.
    /// </summary>
    public class CameraApiTests : IDisposable
    {
        private readonly FakeCamera camera = new FakeCamera();
        private readonly DeviceDriver driver;

        public CameraApiTests()
        {
            // Loopback address with the fake camera's port; a test can replace a handler by
            // calling camera.On again for the same path.
            driver = new DeviceDriver(new NetworkDevice("127.0.0.1", "root", "secret", camera.Port, 443, SecurityOptions.None));
            camera.On("telvonex-cgi/param.cgi", q => "Properties.ApiDiscovery.ApiDiscovery=yes\n");
            // The discovery list is what the discovery-based clients check support against:
            // feature-flag 1.0, analytics-metadata-config 1.0 and autotracking-2 2.1.
            camera.On("telvonex-cgi/apidiscovery.cgi", q => Reply(q, new JObject
            {
                ["apiList"] = new JArray(Api("feature-flag", "1.0"), Api("analytics-metadata-config", "1.0"), Api("autotracking-2", "2.1"))
            }));
        }

        public void Dispose() => camera.Dispose();

        private static JObject Api(string id, string version) => new JObject { ["id"] = id, ["name"] = id, ["version"] = version };

        /// <summary>
        /// Parses the request body, echoes its method, and sets error when a code is given and data
        /// otherwise, never both; for example errorCode 2104 gives an error object with code 2104
        /// and no data member.
        /// </summary>
        private static string Reply(string request, JToken data, int? errorCode = null)
        {
            var method = (string)JObject.Parse(request)["method"];
            var reply = new JObject { ["apiVersion"] = "1.0", ["context"] = "MineNo", ["method"] = method };
            if (errorCode != null)
            {
                reply["error"] = new JObject { ["code"] = errorCode, ["message"] = "device says no" };
            }
            else
            {
                reply["data"] = data;
            }

            return reply.ToString();
        }

        [Fact]
        public async Task ApiDiscoveryTellsSupportByIdAndVersionRange()
        {
            var discovery = new ApiDiscoveryService(driver);

            // Autotracking-2 is listed at 2.1: a minimum of 2.0 is met, a minimum of 2.2 is not,
            // and with no minimum an upper bound of 2.0 excludes 2.1; an unlisted id is
            // unsupported.
            Assert.True(await discovery.GetApiSupportAsync("autotracking-2", "2.0"));
            Assert.False(await discovery.GetApiSupportAsync("autotracking-2", "2.2"));
            Assert.False(await discovery.GetApiSupportAsync("autotracking-2", null, "2.0"));
            Assert.False(await discovery.GetApiSupportAsync("unknown-api"));
            // Four queries on one service instance produced one discovery request, so the list is
            // fetched once and reused.
            Assert.Single(camera.Requests, r => r.Contains("apidiscovery.cgi"));

            // With discovery switched off in the parameters, a new service reports even a listed
            // API as unsupported.
            camera.On("telvonex-cgi/param.cgi", q => "Properties.ApiDiscovery.ApiDiscovery=no\n");
            Assert.False(await new ApiDiscoveryService(driver).GetApiSupportAsync("feature-flag"));
        }

        [Fact]
        public async Task FeatureFlagsAreSetAndReadBack()
        {
            // The handler keeps device state in this dictionary: set merges flagValues into it,
            // and get answers error 2104 when any requested name is missing, which GetAsync turns
            // into null for the unknown flag.
            var flags = new Dictionary<string, bool>();
            camera.On("telvonex-cgi/featureflag.cgi", q =>
            {
                var request = JObject.Parse(q);
                if ((string)request["method"] == "set")
                {
                    foreach (var pair in (JObject)request["params"]["flagValues"])
                    {
                        flags[pair.Key] = (bool)pair.Value;
                    }

                    return Reply(q, new JObject());
                }

                var names = request["params"]["names"].Select(n => (string)n).ToList();
                return names.All(flags.ContainsKey)
                    ? Reply(q, new JObject { ["flagValues"] = JObject.FromObject(names.ToDictionary(n => n, n => flags[n])) })
                    : Reply(q, null, 2104);
            });
            var configuration = new FeatureFlagConfiguration(new ApiDiscoveryService(driver));

            await configuration.SetAsync("darkMode", true);
            Assert.True(await configuration.GetAsync("darkMode"));
            await configuration.SetAsync("darkMode", false);
            Assert.False(await configuration.GetAsync("darkMode"));
            Assert.Null(await configuration.GetAsync("unknown"));
        }

        [Fact]
        public async Task MetadataProducersAreListedWithSampleFramesAndEnabled()
        {
            JObject enabled = null;
            // Any method other than the two listings is taken as the set call, and its params are
            // captured for the check at the end.
            camera.On("telvonex-cgi/analyticsmetadataconfig.cgi", q =>
            {
                var request = JObject.Parse(q);
                switch ((string)request["method"])
                {
                    case "listProducers":
                        return Reply(q, new JObject { ["producers"] = new JArray(new JObject
                        {
                            ["name"] = "objectanalytics", ["niceName"] = "Object Analytics",
                            ["videochannels"] = new JArray(new JObject { ["channel"] = 1, ["enabled"] = false })
                        }) });
                    case "getSupportedMetadata":
                        return Reply(q, new JObject { ["producers"] = new JArray(new JObject
                        {
                            ["name"] = "objectanalytics", ["sampleFrameXML"] = "<tt:Frame/>"
                        }) });
                    default:
                        enabled = (JObject)request["params"];
                        return Reply(q, new JObject());
                }
            });
            var configuration = new MetadataProducerConfiguration(new ApiDiscoveryService(driver));

            // The nice name comes from listProducers and the sample frame from
            // getSupportedMetadata, so both must be merged into one producer by name.
            var producers = await configuration.ListAsync(includeSampleFrame: true);

            var producer = Assert.Single(producers);
            Assert.Equal("Object Analytics", producer.NiceName);
            Assert.Equal("<tt:Frame/>", producer.SampleFrameXML);
            producer.VideoChannels[0].Enabled = true;
            await configuration.SetAsync(producer);
            // The captured params carry the channel change made on the returned producer.
            Assert.True((bool)enabled.SelectToken("producers[0].videochannels[0].enabled"));
        }

        [Fact]
        public async Task AutotrackingStateIsReadAndDeviceErrorsThrow()
        {
            var state = true;
            // Unknown methods get error 2101, so SetTargetAsync below, which is not handled, fails
            // with that code.
            camera.On("telvonex-cgi/ptz-autotracking/operator.cgi", q =>
            {
                var request = JObject.Parse(q);
                switch ((string)request["method"])
                {
                    case "getAutotrackingState":
                        return Reply(q, new JObject { ["enabled"] = state });
                    case "setAutotrackingState":
                        state = (bool)request["params"]["enabled"];
                        return Reply(q, new JObject());
                    default:
                        return Reply(q, null, 2101);
                }
            });
            var autotracking = new AutotrackingConfiguration(new ApiDiscoveryService(driver));

            Assert.True(await autotracking.GetStateAsync());
            await autotracking.SetStateAsync(false);
            Assert.False(await autotracking.GetStateAsync());
            // The device's error code is kept on the exception.
            var error = await Assert.ThrowsAsync<JsonResponseException>(() => autotracking.SetTargetAsync(7));
            Assert.Equal(2101, error.Code);
        }

        [Fact]
        public async Task ApplicationsAreReadFromTheDevicesXmlList()
        {
            // The reply is XML; the second application has no ApplicationID, and its License of
            // None maps to LicenseStatus.None.
            camera.On("telvonex-cgi/applications/list.cgi", q =>
                "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<reply result=\"ok\">" +
                "<application Name=\"lpr\" NiceName=\"License plates\" Vendor=\"Acme\" Version=\"2.1\" ApplicationID=\"123\" License=\"Valid\" Status=\"Running\" />" +
                "<application Name=\"counter\" NiceName=\"Counter\" Vendor=\"Acme\" Version=\"1.0\" License=\"None\" Status=\"Stopped\" />" +
                "</reply>");

            var applications = (await new ApplicationManagementService(driver).ListAsync()).ToList();

            Assert.Equal(new[] { "lpr", "counter" }, applications.Select(a => a.Name));
            Assert.Equal(Status.Running, applications[0].Status);
            Assert.Equal(LicenseStatus.None, applications[1].License);
        }

        [Fact]
        public async Task PackagesAreListedAndErrorsThrow()
        {
            var fail = false;
            // While fail is set, the reply has an error with code 1100 and neither method nor
            // data.
            camera.On("telvonex-cgi/packagemanager.cgi", q => fail
                ? "{\"apiVersion\":\"1.2\",\"error\":{\"code\":1100,\"message\":\"internal\"}}"
                : "{\"apiVersion\":\"1.2\",\"method\":\"getInfo\",\"data\":{\"items\":[" +
                  "{\"id\":\"speaker-pkg\",\"versionName\":\"3.4.1\",\"generation\":2,\"state\":1,\"mainPage\":\"index.html\"}]}}");
            var packages = new PackageManagementService(driver);

            var package = Assert.Single(await packages.ListAsync());
            Assert.Equal("3.4.1", package.VersionName);
            // A numeric state of 1 in the reply maps to State.Inactive.
            Assert.Equal(State.Inactive, package.State);
            // Recorded requests start with the verb and path, and the body names the getInfo
            // method.
            Assert.Contains(camera.Requests, r => r.StartsWith("POST telvonex-cgi/packagemanager.cgi") && r.Contains("getInfo"));

            fail = true;
            Assert.Equal(1100, (await Assert.ThrowsAsync<JsonResponseException>(() => packages.ListAsync())).Code);
        }

        [Fact]
        public async Task RefusedRequestsMapToTheDriversExceptions()
        {
            // A second driver with the wrong password that only accepts digest authentication.
            var digestOnly = new DeviceDriver(new NetworkDevice("127.0.0.1", "root", "wrong", camera.Port, 443, SecurityOptions.ForceDigest));

            // A 401 with a Basic challenge gives AuthenticationException for the digest-only
            // driver and AuthorizationException for the default driver.
            camera.Refuse = (401, "Basic realm=\"camera\"");
            await Assert.ThrowsAsync<AuthenticationException>(() => digestOnly.SendGetCommandAsync("telvonex-cgi/param.cgi", "action=list"));
            await Assert.ThrowsAsync<AuthorizationException>(() => driver.SendGetCommandAsync("telvonex-cgi/param.cgi", "action=list"));

            camera.Refuse = (503, "Basic realm=\"camera\"");
            // Other refusals such as 503 surface as the base DeviceDriverException.
            await Assert.ThrowsAsync<DeviceDriverException>(() => driver.SendGetCommandAsync("telvonex-cgi/param.cgi", "action=list"));

            camera.Refuse = null;
            // With refusals off, a path with no handler gives NotFoundException.
            await Assert.ThrowsAsync<NotFoundException>(() => driver.SendPostCommandAsync("telvonex-cgi/none.cgi", "{}"));
        }
    }
}
