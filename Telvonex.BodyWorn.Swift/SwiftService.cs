/*
 * Routes the listeners' requests. DispatchRequestAsync reduces the URL to segments below the API
 * path and picks the route whose pattern and method match. That route fills a BodyWornRequestDto,
 * the handler's callback answers it, and the status and JSON go back through SwiftResponseWriter.
 * Authentication takes a separate method that reads only the secret header. A body that cannot be
 * parsed, or a malformed time header, ends as 400 before the handler sees the request.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Telvonex.BodyWorn.Swift.SwiftCore;
using Telvonex.BodyWorn.Swift.SwiftInterfaces;
using Telvonex.BodyWorn.Swift.SwiftStreaming;
using Telvonex.LoggerRegistryConfig;

namespace Telvonex.BodyWorn.Swift
{
    /// <summary>
    /// Turns the body-worn camera system's HTTP requests into request DTOs, calls the matching
    /// callback of the handler and writes its answer (status code and JSON) back.
    /// Authentication: GET auth/v1.0 with the system secret in header X-Auth-Key. API requests
    /// below v1.0/Bodyworn/ carry the token in header X-Auth-Token:
    ///   PUT  users/{userId}                       JSON container (UserName, IsActive)
    ///   PUT  devices/{deviceId}                   JSON container (UserName = device name, IsActive)
    ///   GET  cameras/{bwcSerialNumber}            camera check
    ///   GET  capabilities
    ///   GET  connectionfile
    ///   PUT  containers/{containerId}             JSON container (the recording)
    ///   PUT  containers/{containerId}/objects/{fileName}  the file as body, Content-Type,
    ///        X-Object-Meta-FileType, X-Object-Meta-StartTime, X-Object-Meta-StopTime (ISO 8601)
    ///   POST containers/{containerId}/metadata    JSON object (ObjectType, Description, CategoryId,
    ///        CategoryName, Tags, StartTime, StopTime)
    ///   POST containers/{containerId}/treedone    all objects of the container are uploaded
    /// Another path gives 404, another method on a known path 405, an unreadable request 400.
    /// </summary>
    public class SwiftService : ISwiftService
    {
        /// <summary>
        /// Receives every parsed request; the route table binds its methods when it is built.
        /// </summary>
        private readonly ISwiftCallBackHandler callBackHandler;
        /// <summary>
        /// Each pattern differs in segment count or literals, so at most one route matches a given
        /// path and method.
        /// </summary>
        private readonly IReadOnlyList<SwiftRoute> routes;

        public SwiftService(ISwiftCallBackHandler callBackHandler)
        {
            this.callBackHandler = callBackHandler;

            // Patterns are split on '/' and compared segment by segment. For example,
            // "containers/{}" has 2 segments and "containers/{}/objects/{}" has 4, so they never
            // collide.
            routes = new[]
            {
                new SwiftRoute("PUT", "users/{}", (request, ids, dto) =>
                {
                    var container = SwiftRequestParser.ReadJsonBody<SwiftContainerDto>(request);
                    // The path id overrides the body: PUT users/u7 with {"UserId":"x"} yields
                    // UserId "u7".
                    container.UserId = ids[0];
                    dto.ContainerDto = container;
                }, callBackHandler.UserManagementCallbackAsync),
                new SwiftRoute("PUT", "devices/{}", (request, ids, dto) =>
                {
                    var container = SwiftRequestParser.ReadJsonBody<SwiftContainerDto>(request);
                    // The device id goes into both BwcSerialNumber and ObjectDto.FileName, so the
                    // handler finds it in either.
                    container.BwcSerialNumber = ids[0];
                    dto.ContainerDto = container;
                    dto.ObjectDto.FileName = ids[0];
                }, callBackHandler.DeviceManagementCallbackAsync),
                new SwiftRoute("GET", "cameras/{}", (request, ids, dto) =>
                {
                    // No body is read; the serial number from the path is all the request carries.
                    dto.ContainerDto = new SwiftContainerDto { BwcSerialNumber = ids[0] };
                }, callBackHandler.IsCameraAvailableAsync),
                new SwiftRoute("GET", "capabilities", (request, ids, dto) => { }, callBackHandler.GetCapabilitiesCallbackAsync),
                new SwiftRoute("GET", "connectionfile", (request, ids, dto) => { }, GetConnectionFileAsync),
                new SwiftRoute("PUT", "containers/{}", (request, ids, dto) =>
                {
                    var container = SwiftRequestParser.ReadJsonBody<SwiftContainerDto>(request);
                    container.RecordingContainerId = ids[0];
                    dto.ContainerDto = container;
                }, callBackHandler.AddContainerCallbackAsync),
                new SwiftRoute("PUT", "containers/{}/objects/{}", (request, ids, dto) =>
                {
                    // ids[0] is the container and ids[1] the file name, already unescaped:
                    // containers/c1/objects/a%20b.mp4 gives "c1" and "a b.mp4".
                    dto.ContainerDto = new SwiftContainerDto { RecordingContainerId = ids[0] };
                    // Leaves the body unread; a malformed start or stop header throws
                    // FormatException here, which DispatchRequestAsync answers with 400.
                    SwiftRequestParser.ReadUploadedFile(request, ids[1], dto.ObjectDto);
                }, callBackHandler.UploadRecordingCallbackAsync),
                new SwiftRoute("POST", "containers/{}/metadata", (request, ids, dto) =>
                {
                    dto.ContainerDto = new SwiftContainerDto { RecordingContainerId = ids[0] };
                    // Replaces the preset empty ObjectDto with the one from the body; an empty
                    // body gives one with default values.
                    dto.ObjectDto = SwiftRequestParser.ReadJsonBody<ObjectDto>(request);
                }, callBackHandler.AddMetadataCallbackAsync),
                new SwiftRoute("POST", "containers/{}/treedone", (request, ids, dto) =>
                {
                    // Reads no body; only the container id is passed on.
                    dto.ContainerDto = new SwiftContainerDto { RecordingContainerId = ids[0] };
                }, callBackHandler.TreeDoneAsync),
            };
        }

        public async Task AuthenticateRequestAsync(HttpListenerContext context, CancellationToken ct)
        {
            var requestDto = new BodyWornRequestDto();
            // A missing header gives null here; nothing else of the request is copied.
            requestDto.AuthenticationDto.Password = context.Request.Headers[SwiftRequestParser.PasswordHeader];

            var response = await callBackHandler.AuthenticationCallbackAsync(requestDto, ct);

            // The anonymous object yields the JSON members Message, Token and ApiPath; Token and
            // ApiPath are written as null when the handler returned no AuthenticationResponse.
            var json = SwiftRequestParser.ToJson(new
            {
                response.Message,
                response.AuthenticationResponse?.Token,
                response.AuthenticationResponse?.ApiPath
            });
            // The handler's status code is sent as it is, whether it granted the token or refused
            // it.
            await SwiftResponseWriter.WriteAsync(context.Response, response.HttpStatusCode, json, ct);
        }

        public async Task DispatchRequestAsync(HttpListenerContext context, CancellationToken ct)
        {
            var request = context.Request;
            // A path outside v1.0/Bodyworn/ becomes an empty segment list, which no pattern
            // matches (each has at least one segment), so it ends as 404.
            var segments = SwiftRequestParser.GetPathSegments(request.Url) ?? new string[0];

            SwiftRoute route = null;
            string[] ids = null;
            // Set when a route's path matched even though its method differed; this separates 405
            // from 404.
            bool isKnownPath = false;
            foreach (var candidate in routes)
            {
                if (candidate.Matches(segments, out var candidateIds))
                {
                    isKnownPath = true;
                    // Ordinal, case-sensitive comparison against the upper-case method names in
                    // the table.
                    if (candidate.Method == request.HttpMethod)
                    {
                        route = candidate;
                        ids = candidateIds;
                        break;
                    }
                }
            }

            if (route == null)
            {
                // For example, DELETE users/u1 matches a path but no method and gives 405, while
                // GET foo gives 404.
                var statusCode = isKnownPath ? HttpStatusCode.MethodNotAllowed : HttpStatusCode.NotFound;
                Log.Info($"Swift request denied ({statusCode}): {request.HttpMethod} {request.Url.AbsolutePath}");
                await WriteMessageAsync(context.Response, statusCode, $"Error: {request.HttpMethod} {request.Url.AbsolutePath} is not served.", ct);
                return;
            }

            IBodyWornRequestDto requestDto;
            try
            {
                // Only parsing failures during reading map to 400; other exceptions, and any from
                // the callback below, propagate to the caller.
                requestDto = route.Read(request, ids);
            }
            catch (Exception ex) when (ex is JsonException || ex is FormatException)
            {
                Log.Info($"Swift request not readable: {request.HttpMethod} {request.Url.AbsolutePath}. {ex.Message}");
                // The parser's message is sent to the client in the body.
                await WriteMessageAsync(context.Response, HttpStatusCode.BadRequest, "Error: Bad request. " + ex.Message, ct);
                return;
            }

            var response = await route.CallAsync(requestDto, ct);

            var json = response.Content ?? SwiftRequestParser.ToJson(new { response.Message });
            await SwiftResponseWriter.WriteAsync(context.Response, response.HttpStatusCode, json, ct);
        }

        /// <summary>
        /// Adapts the handler's connection-file call to the route callback shape; when it returns,
        /// the answer is 200.
        /// </summary>
        private async Task<ISwiftResponseDto> GetConnectionFileAsync(IBodyWornRequestDto requestDto, CancellationToken ct)
        {
            var connectionFileInfo = await callBackHandler.GetConnectionFileAsync(requestDto, ct);
            return new SwiftResponseDto(SwiftRequestParser.ToJson(connectionFileInfo), HttpStatusCode.OK);
        }

        /// <summary>
        /// Wraps plain text as {"Message": text}, so error answers have the same JSON shape as
        /// handler messages.
        /// </summary>
        private static Task WriteMessageAsync(HttpListenerResponse response, HttpStatusCode statusCode, string message, CancellationToken ct)
        {
            return SwiftResponseWriter.WriteAsync(response, statusCode, SwiftRequestParser.ToJson(new { Message = message }), ct);
        }
    }
}
