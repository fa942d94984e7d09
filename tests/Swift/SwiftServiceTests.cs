/*
 * Runs SwiftService against real HTTP requests, checking what reaches the ISwiftCallBackHandler
 * and what the client gets back. The constructor picks a free loopback port, registers the two URL
 * prefixes and starts ServeAsync. ServeAsync routes each request by path to
 * AuthenticateRequestAsync or DispatchRequestAsync, then closes the response. Tests call Send,
 * which builds an HttpWebRequest and passes it to SwiftClient.Answer for the status and body. They
 * then read the DTO and callback name stored by RecordingHandler. xUnit constructs the class once
 * per test, so each test has its own listener and handler, and Dispose closes the listener.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.BodyWorn.Swift;
using Telvonex.BodyWorn.Swift.SwiftCore;
using Telvonex.BodyWorn.Swift.SwiftInterfaces;
using Xunit;

namespace Telvonex.Tests.Swift
{
    /// <summary>
    /// SwiftService behind a real HttpListener, served as the service's SwiftHttpListener serves
    /// it: GET on auth/v1.0/ authenticates, GET/POST/PUT on v1.0/Bodyworn/ are dispatched, and the
    /// listener closes the response.
    /// </summary>
    public class SwiftServiceTests : IDisposable
    {
        private readonly RecordingHandler handler = new RecordingHandler();
        private readonly HttpListener listener = new HttpListener();
        private readonly string baseAddress;

        public SwiftServiceTests()
        {
            // Port 0 makes the OS pick a free port, and the probe is stopped at once so that
            // HttpListener can bind the same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            baseAddress = $"http://127.0.0.1:{port}/";
            // HttpListener only accepts requests under a registered prefix; any other path never
            // reaches ServeAsync.
            listener.Prefixes.Add(baseAddress + "auth/v1.0/");
            listener.Prefixes.Add(baseAddress + "v1.0/Bodyworn/");
            listener.Start();
            var service = new SwiftService(handler);
            // Not awaited: the loop runs on the thread pool and returns once Dispose closes the
            // listener and GetContextAsync throws.
            Task.Run(() => ServeAsync(service));
        }

        public void Dispose()
        {
            // Closing makes the pending GetContextAsync fail, which ends ServeAsync.
            listener.Close();
        }

        [Fact]
        public void RightSecretGivesTheHandlersTokenWrongSecretGives401()
        {
            // The key sent in X-Auth-Key reaches the handler as AuthenticationDto.Password, and
            // the token and ApiPath the handler returns are serialised into the JSON body.
            var granted = Send("GET", "auth/v1.0/", new Dictionary<string, string> { { "X-Auth-Key", "secret" } });
            Assert.Equal(HttpStatusCode.OK, granted.Status);
            Assert.Contains("\"Token\":\"tok-1\"", granted.Body);
            Assert.Contains("\"ApiPath\":\"v1.0/Bodyworn\"", granted.Body);
            Assert.Equal("secret", handler.Last.AuthenticationDto.Password);

            // A wrong key makes the handler answer 401 without an AuthenticationResponse, so no
            // token appears in the body.
            var denied = Send("GET", "auth/v1.0/", new Dictionary<string, string> { { "X-Auth-Key", "guess" } });
            Assert.Equal(HttpStatusCode.Unauthorized, denied.Status);
            Assert.DoesNotContain("tok-1", denied.Body);
        }

        [Fact]
        public void UserAndDeviceManagementReachTheirCallbacksWithTokenAndContainer()
        {
            // The user id comes from the last path segment, and UserName reaches ContainerDto with
            // its %20 kept as sent, not decoded. The 201 and the Message JSON are Record's answer
            // passed through by the service.
            var user = Send("PUT", "v1.0/Bodyworn/users/u-7", Token(), "{\"UserName\":\"Jane%20Doe\",\"IsActive\":true}");
            Assert.Equal(HttpStatusCode.Created, user.Status);
            Assert.Equal("{\"Message\":\"UserManagement done\"}", user.Body);
            Assert.Equal("UserManagement", handler.LastCallback);
            Assert.Equal("tok-1", handler.Last.AuthenticationDto.Token);
            Assert.Equal("u-7", handler.Last.ContainerDto.UserId);
            Assert.Equal("Jane%20Doe", handler.Last.ContainerDto.UserName);
            Assert.True(handler.Last.ContainerDto.IsActive);

            // The device id from the path lands in ObjectDto.FileName, while the body fields fill
            // ContainerDto as they do for users.
            var device = Send("PUT", "v1.0/Bodyworn/devices/BWC-12", Token(), "{\"UserName\":\"Cam 12\",\"IsActive\":false}");
            Assert.Equal(HttpStatusCode.Created, device.Status);
            Assert.Equal("DeviceManagement", handler.LastCallback);
            Assert.Equal("BWC-12", handler.Last.ObjectDto.FileName);
            Assert.Equal("Cam 12", handler.Last.ContainerDto.UserName);
            Assert.False(handler.Last.ContainerDto.IsActive);
        }

        [Fact]
        public void CameraCheckCapabilitiesAndConnectionFileAnswerWithMessageOrJsonContent()
        {
            // A GET on cameras/<serial> puts the serial into ContainerDto.BwcSerialNumber and
            // returns the handler's 201.
            var check = Send("GET", "v1.0/Bodyworn/cameras/BWC-12", Token());
            Assert.Equal(HttpStatusCode.Created, check.Status);
            Assert.Equal("IsCameraAvailable", handler.LastCallback);
            Assert.Equal("BWC-12", handler.Last.ContainerDto.BwcSerialNumber);

            // The handler's JSON string is returned as the body itself, not wrapped in a Message
            // object as Record's answers are.
            var capabilities = Send("GET", "v1.0/Bodyworn/capabilities", Token());
            Assert.Equal(HttpStatusCode.OK, capabilities.Status);
            Assert.Equal("{\"StoreAndRead\":{\"StoreBookmarks\":true}}", capabilities.Body);

            // Answers 200 with the handler's SwiftConnectionFileInfo; only the status and the
            // callback name are checked.
            var connectionFile = Send("GET", "v1.0/Bodyworn/connectionfile", Token());
            Assert.Equal(HttpStatusCode.OK, connectionFile.Status);
            Assert.Equal("GetConnectionFile", handler.LastCallback);
        }

        [Fact]
        public void ContainerMetadataAndTreeDoneAreParsedIntoTheirDtos()
        {
            // The container id comes from the path, trigger times written with Z must come back as
            // UTC DateTimes, and TriggerOnLocation stays an unparsed string.
            var container = Send("PUT", "v1.0/Bodyworn/containers/rec-1", Token(),
                "{\"UserId\":\"u-7\",\"BwcSerialNumber\":\"BWC-12\",\"TriggerOnTime\":\"2026-12-18T10:00:00Z\"," +
                "\"TriggerOffTime\":\"2026-12-18T10:05:00Z\",\"TriggerOnLocation\":\"59.3 18.0 5 1797588000\"}");
            Assert.Equal(HttpStatusCode.Created, container.Status);
            Assert.Equal("AddContainer", handler.LastCallback);
            var dto = handler.Last.ContainerDto;
            Assert.Equal("rec-1", dto.RecordingContainerId);
            Assert.Equal(new DateTime(2026, 12, 18, 10, 0, 0, DateTimeKind.Utc), dto.TriggerOnTime);
            Assert.Equal(DateTimeKind.Utc, dto.TriggerOffTime.Kind);
            Assert.Equal("59.3 18.0 5 1797588000", dto.TriggerOnLocation);

            // For metadata, the ObjectType text maps to SwiftObjectType and the other fields go to
            // ObjectDto, while the container id from the path goes to ContainerDto.
            Send("POST", "v1.0/Bodyworn/containers/rec-1/metadata", Token(),
                "{\"ObjectType\":\"App\",\"Description\":\"Stop\",\"CategoryId\":\"3\",\"CategoryName\":\"Traffic\",\"Tags\":\"a;b\"," +
                "\"StartTime\":\"2026-12-18T10:01:00Z\",\"StopTime\":\"2026-12-18T10:02:00Z\"}");
            Assert.Equal("AddMetadata", handler.LastCallback);
            Assert.Equal("rec-1", handler.Last.ContainerDto.RecordingContainerId);
            Assert.Equal(SwiftObjectType.App, handler.Last.ObjectDto.ObjectType);
            Assert.Equal("Traffic", handler.Last.ObjectDto.CategoryName);
            Assert.Equal(new DateTime(2026, 12, 18, 10, 2, 0, DateTimeKind.Utc), handler.Last.ObjectDto.StopTime);

            // A type the library does not know reaches the handler as Unknown, which it refuses.
            Send("POST", "v1.0/Bodyworn/containers/rec-1/metadata", Token(), "{\"ObjectType\":\"Sensor\"}");
            Assert.Equal(SwiftObjectType.Unknown, handler.Last.ObjectDto.ObjectType);

            // No JSON is given, but Send still passes an empty body because the method is not GET.
            Send("POST", "v1.0/Bodyworn/containers/rec-1/treedone", Token());
            Assert.Equal("TreeDone", handler.LastCallback);
            Assert.Equal("rec-1", handler.Last.ContainerDto.RecordingContainerId);
        }

        [Fact]
        public void UploadedFileStreamReachesTheHandler()
        {
            // The fixed seed gives the same content on every run, and the handler's copy is
            // compared with it byte for byte.
            var content = new byte[200000];
            new Random(5).NextBytes(content);
            var headers = Token();
            // File type and times travel as X-Object-Meta-* headers, because the body carries the
            // file itself.
            headers["X-Object-Meta-FileType"] = "Evidence";
            headers["X-Object-Meta-StartTime"] = "2026-12-18T10:00:00Z";
            headers["X-Object-Meta-StopTime"] = "2026-12-18T10:05:00Z";

            // The path segment clip%201.mkv is decoded to "clip 1.mkv" for FileName, unlike %20
            // inside JSON fields; the Content-Type given here reaches ObjectDto.ContentType.
            var upload = Send("PUT", "v1.0/Bodyworn/containers/rec-1/objects/clip%201.mkv", headers, content, "video/x-matroska");

            Assert.Equal(HttpStatusCode.Created, upload.Status);
            Assert.Equal("UploadRecording", handler.LastCallback);
            var objectDto = handler.Last.ObjectDto;
            Assert.Equal("clip 1.mkv", objectDto.FileName);
            Assert.Equal("video/x-matroska", objectDto.ContentType);
            Assert.Equal(SwiftFileType.Evidence, objectDto.FileType);
            Assert.Equal(new DateTime(2026, 12, 18, 10, 5, 0, DateTimeKind.Utc), objectDto.StopTimeIso);
            Assert.Equal("rec-1", handler.Last.ContainerDto.RecordingContainerId);
            // UploadRecordingCallbackAsync copied RequestStream before answering, so these are the
            // bytes the service streamed through.
            Assert.Equal(content, handler.UploadedBytes);
        }

        [Fact]
        public void UnknownRouteWrongMethodAndUnreadableBodyNeverReachTheHandler()
        {
            // recordings has no route and gives 404, users accepts PUT but not GET and gives 405,
            // and cut-off JSON gives 400. None of these calls the handler, so LastCallback stays
            // null.
            Assert.Equal(HttpStatusCode.NotFound, Send("GET", "v1.0/Bodyworn/recordings/rec-1", Token()).Status);
            Assert.Equal(HttpStatusCode.MethodNotAllowed, Send("GET", "v1.0/Bodyworn/users/u-7", Token()).Status);
            Assert.Equal(HttpStatusCode.BadRequest, Send("PUT", "v1.0/Bodyworn/containers/rec-1", Token(), "{\"TriggerOnTime\":").Status);
            Assert.Null(handler.LastCallback);
        }

        private static Dictionary<string, string> Token()
        {
            return new Dictionary<string, string> { { "X-Auth-Token", "tok-1" } };
        }

        private async Task ServeAsync(SwiftService service)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                // AbsolutePath starts with a slash, which the prefixes registered with baseAddress
                // include in their path part as well.
                if (context.Request.Url.AbsolutePath.StartsWith("/auth/v1.0/"))
                {
                    await service.AuthenticateRequestAsync(context, CancellationToken.None);
                }
                else
                {
                    await service.DispatchRequestAsync(context, CancellationToken.None);
                }
                // Closing completes the response so that Answer can read it; requests are served
                // one at a time, so the next GetContextAsync only starts after this.
                context.Response.Close();
            }
        }

        /// <summary>
        /// A null json means no body for GET and an empty body for other methods; this overload
        /// always sends application/json as the content type.
        /// </summary>
        private (HttpStatusCode Status, string Body) Send(string method, string path, Dictionary<string, string> headers, string json = null)
        {
            return Send(method, path, headers, json == null ? null : Encoding.UTF8.GetBytes(json), "application/json");
        }

        private (HttpStatusCode Status, string Body) Send(string method, string path, Dictionary<string, string> headers, byte[] body, string contentType)
        {
            var request = (HttpWebRequest)WebRequest.Create(baseAddress + path);
            request.Method = method;
            // With Expect100Continue off, the body is sent at once instead of waiting for a 100
            // Continue reply.
            request.ServicePoint.Expect100Continue = false;
            foreach (var header in headers)
            {
                request.Headers[header.Key] = header.Value;
            }
            request.ContentType = contentType;
            // A null body is kept only for GET; every other method gets an empty array instead.
            return BodyWornCameraService.SwiftClient.Answer(request, body ?? (method == "GET" ? null : new byte[0]));
        }

        /// <summary>
        /// Records the last request each callback receives and answers as the service's callback
        /// does: 201 with a message, the capabilities as JSON content, a token for the secret.
        /// </summary>
        private class RecordingHandler : ISwiftCallBackHandler
        {
            /// <summary>
            /// Last holds the DTO of the latest call to any callback, authentication included,
            /// while LastCallback is set only through Record, so authentication leaves LastCallback
            /// unchanged.
            /// </summary>
            public IBodyWornRequestDto Last { get; private set; }
            public string LastCallback { get; private set; }
            public byte[] UploadedBytes { get; private set; }

            public ISwiftServerBindingConfiguration GetListenerHttpConfiguration()
            {
                throw new NotImplementedException();
            }

            public Task<ISwiftConnectionFileInfo> GetConnectionFileAsync(IBodyWornRequestDto dto, CancellationToken ct)
            {
                Record("GetConnectionFile", dto);
                return Task.FromResult<ISwiftConnectionFileInfo>(new SwiftConnectionFileInfo());
            }

            public Task<ISwiftAuthenticationResponse> AuthenticationCallbackAsync(IBodyWornRequestDto dto, CancellationToken ct)
            {
                // Stored before the check, so the test can read the password that was sent with
                // either key.
                Last = dto;
                if (dto.AuthenticationDto.Password != "secret")
                {
                    return Task.FromResult<ISwiftAuthenticationResponse>(new SwiftAuthenticationResponseDto { HttpStatusCode = HttpStatusCode.Unauthorized, Message = "Unauthorized" });
                }
                return Task.FromResult<ISwiftAuthenticationResponse>(new SwiftAuthenticationResponseDto
                {
                    HttpStatusCode = HttpStatusCode.OK,
                    Message = "Authentication successful.",
                    AuthenticationResponse = new SwiftAuthenticationDto { Token = "tok-1", ApiPath = "v1.0/Bodyworn" }
                });
            }

            /// <summary>
            /// Each of these callbacks goes through Record and answers 201 with "&lt;name&gt;
            /// done".
            /// </summary>
            public Task<ISwiftResponseDto> UserManagementCallbackAsync(IBodyWornRequestDto dto, CancellationToken ct) => Record("UserManagement", dto);

            public Task<ISwiftResponseDto> DeviceManagementCallbackAsync(IBodyWornRequestDto dto, CancellationToken ct) => Record("DeviceManagement", dto);

            public Task<ISwiftResponseDto> IsCameraAvailableAsync(IBodyWornRequestDto dto, CancellationToken ct) => Record("IsCameraAvailable", dto);

            public Task<ISwiftResponseDto> AddContainerCallbackAsync(IBodyWornRequestDto dto, CancellationToken ct) => Record("AddContainer", dto);

            public async Task<ISwiftResponseDto> UploadRecordingCallbackAsync(IBodyWornRequestDto dto, CancellationToken ct)
            {
                using (var copy = new MemoryStream())
                {
                    // Reads the whole request stream before Record answers, so UploadedBytes is
                    // complete when the response is sent.
                    await dto.ObjectDto.RequestStream.CopyToAsync(copy);
                    UploadedBytes = copy.ToArray();
                }
                return await Record("UploadRecording", dto);
            }

            public Task<ISwiftResponseDto> TreeDoneAsync(IBodyWornRequestDto dto, CancellationToken ct) => Record("TreeDone", dto);

            public Task<ISwiftResponseDto> AddMetadataCallbackAsync(IBodyWornRequestDto dto, CancellationToken ct) => Record("AddMetadata", dto);

            public Task<ISwiftResponseDto> GetCapabilitiesCallbackAsync(IBodyWornRequestDto dto, CancellationToken ct)
            {
                // Records the call but answers 200 with its own JSON content instead of Record's
                // 201 message.
                Record("GetCapabilities", dto);
                return Task.FromResult<ISwiftResponseDto>(new SwiftResponseDto("{\"StoreAndRead\":{\"StoreBookmarks\":true}}", HttpStatusCode.OK));
            }

            private Task<ISwiftResponseDto> Record(string callback, IBodyWornRequestDto dto)
            {
                Last = dto;
                LastCallback = callback;
                return Task.FromResult<ISwiftResponseDto>(new SwiftResponseDto { HttpStatusCode = HttpStatusCode.Created, Message = callback + " done" });
            }
        }
    }
}
