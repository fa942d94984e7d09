/*
 * Result handed back to a command sender: the status and message from GetResponseData, plus the
 * camera, request description and user data copied from the CommandContext of the original
 * request.
 */
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.DriverCommands
{
    public class Response
    {
        public Response(string message, ResponseStatus status, CommandContext context)
        {
            Message = message;
            Status = status;
            CameraId = context.CameraId;
            RequestInfo = context.RequestInfo;
            UserData = context.UserData;
        }

        public FQID CameraId { get; private set; }
        public string Message { get; private set; }
        public ResponseStatus Status { get; private set; }
        public string RequestInfo { get; private set; }
        public object UserData { get; private set; }
        /// <summary>
        /// Empty is not an error, so an empty device reply does not count as a failure.
        /// </summary>
        public bool IsError => Status != ResponseStatus.Success && Status != ResponseStatus.Empty;
    }
}
