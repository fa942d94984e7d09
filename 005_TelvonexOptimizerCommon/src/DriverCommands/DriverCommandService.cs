/*
 * Bridges components that send HTTP-style driver commands to devices with the VMS messaging
 * environment that carries those commands. Senders are registered with AddSender and raise
 * OnSendDriverCommand. Each such event becomes a DriverCommand message posted to the camera,
 * tagged with a CommandContext that records which sender asked. Start must run first so that
 * DriverResponse messages reach ReceiveResponse. ReceiveResponse uses that context to find the
 * sender and hands it a Response whose status GetResponseData derives from the error text. Stop
 * detaches every sender and unregisters the receiver.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Telvonex.ApplicationTracking;
using VideoOS.Platform;
using VideoOS.Platform.Messaging;

namespace Telvonex.OptimizerCommon.DriverCommands
{
    [Localizable(false)]
    public class DriverCommandService : IDriverCommandService
    {
        /// <summary>
        /// Registration handle returned by RegisterReceiver in Start. Stop needs it to unregister
        /// and then sets it back to null.
        /// </summary>
        private object responseReceiver;

        /// <summary>
        /// Guards senderList. Stop calls RemoveSender while already holding this lock, which works
        /// because a C# lock is re-entrant on the same thread.
        /// </summary>
        private object senderListLock = new object();
        private List<ISendDriverCommands> senderList = new List<ISendDriverCommands>();

        private const int EndpointNotFoundExceptionHResult = -2146233087;
        /// <summary>
        /// Matches text such as "ERROR: 5:Access denied", capturing a signed integer code and the
        /// description that follows the colon.
        /// </summary>
        private static readonly Regex GenericErrorRegex = new Regex(@"ERROR: (-?\d+):(.+)", RegexOptions.Compiled);
        /// <summary>
        /// Matches a three-digit code followed by whitespace, such as "ERROR: 404 Not Found". It
        /// rejects "ERROR: 500:boom", which has no space after the digits.
        /// </summary>
        private static readonly Regex HttpErrorCode = new Regex(@"ERROR: (\d{3}\s.+)", RegexOptions.Compiled);

        public DriverCommandService()
        {
           
        }

        public void Start()
        {
            // Only DriverResponse messages are delivered, and only from this point on. A command
            // posted before Start gets no Response.
            responseReceiver = EnvironmentManager.Instance.RegisterReceiver(ReceiveResponse, new MessageIdFilter(MessageId.Control.DriverResponse));
        }

        public void Stop()
        {
            lock (senderListLock)
            {
                // Takes the first sender on each pass, because RemoveSender shrinks the list. The
                // loop ends once every sender has been unsubscribed.
                while (senderList.Count > 0)
                {
                    var sender = senderList.First();

                    RemoveSender(sender);
                }
            }
            EnvironmentManager.Instance.UnRegisterReceiver(responseReceiver);
            responseReceiver = null;
        }

        public void AddSender(ISendDriverCommands sender)
        {
            lock (senderListLock)
            {
                senderList.Add(sender);
                // From now on, each command this sender raises is turned into a posted message by
                // Sender_OnSendDriverCommand.
                sender.OnSendDriverCommand += Sender_OnSendDriverCommand;
            }
        }

        public void RemoveSender(ISendDriverCommands sender)
        {
            lock (senderListLock)
            {
                // Unsubscribing first stops new commands from this sender. A response that arrives
                // after removal finds no matching sender in ReceiveResponse and is dropped.
                sender.OnSendDriverCommand -= Sender_OnSendDriverCommand;
                senderList.Remove(sender);
            }
        }


        private object ReceiveResponse(Message message, FQID destination, FQID sender)
        {
            CommandContext context = null;

            try
            {
                var responseData = (DriverResponseData)message.Data;
                // Responses whose SyncObject is not a CommandContext are ignored, since without
                // one there is no way to tell which sender the response belongs to.
                if (responseData.SyncObject is CommandContext)
                {
                    context = (CommandContext)responseData.SyncObject;
                    lock (senderListLock)
                    {
                        // Compares by reference against the registered senders, so only a sender
                        // still in the list receives the Response.
                        var handler = senderList.FirstOrDefault(s => s == context.Handler);
                        if (handler != null)
                        {
                            // The status is worked out under the lock, and HandleResponse also
                            // runs under it. A slow handler therefore delays AddSender,
                            // RemoveSender and other responses.
                            var responseString = GetResponseData(message, out ResponseStatus responseStatus);
                            handler.HandleResponse(new Response(responseString, responseStatus, context));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure in casting or handling is logged with the request description, when
                // a context was found, rather than thrown back into the messaging environment.
                var properties = new Dictionary<string, string>();
                properties.Add("ResponseInfo", context?.RequestInfo);

                Tracker.Instance.TrackException(e, "DriverCommands: ReceiveResponse", properties, null);
            }

            // The original response data is always returned, whether or not a sender handled it.
            return message.Data as DriverResponseData;
        }

        /// <summary>
        /// Prefixes the command with its verb, for example "GET:" plus the command. Any verb other
        /// than GET or POST throws.
        /// </summary>
        private string CreateCommand(Verb verb, string command)
        {
            switch (verb)
            {
                case Verb.GET:
                    return $"GET:{command}";
                case Verb.POST:
                    return $"POST:{command}";
                default:
                    throw new NotImplementedException($"Unsupported verb: {verb}");
            }
        }

        /// <summary>
        /// Classifies a driver response by searching its text in a fixed order, and the first match
        /// wins. A successful response returns the device text as is. Otherwise the error text is
        /// taken from ErrorText, then Response, then the message Reason. Known phrases map to a
        /// status and a short message, the two regexes handle coded errors, and anything left is
        /// tracked and reported as unknown.
        /// </summary>
        private string GetResponseData(Message message, out ResponseStatus responseStatus)
        {
            var outData = (DriverResponseData)message.Data;

            string error;

            if (!(message.Data is null))
            {
                if (outData.Success)
                {
                    responseStatus = ResponseStatus.Success;

                    return outData.Response;
                }

                // An empty ErrorText falls back to the response body, so error text placed in
                // Response is still classified.
                error = !string.IsNullOrEmpty(outData.ErrorText) ? outData.ErrorText : outData.Response;
            }
            else
            {
                // With no data at all, the message's Reason is the only text available to
                // classify.
                error = message.Reason;
            }

            // Order matters from here on. For example, text containing both "XML" and "Token" is
            // reported as the XProtect error, because the XML check comes first.
            if (error.Contains("Empty response from device"))
            {
                responseStatus = ResponseStatus.Empty;
                return string.Empty;
            }

            if (error.Contains("Send driver command not allowed"))
            {
                responseStatus = ResponseStatus.NotAllowed;
                return "Driver command not allowed";
            }

            if (error.Contains("Unsupported by device"))
            {
                responseStatus = ResponseStatus.NotSupportedByDevice;
                return "Unsupported by device";
            }

            if (error.Contains("503: Service Unavailable"))
            {
                responseStatus = ResponseStatus.ServiceUnavailable;
                return "Service unavailable (503)";
            }

            if (error.Contains("SendDriverCommandWithResponse"))
            {
                responseStatus = ResponseStatus.NotSupportedByServer;
                return "Driver commands not supported by server";
            }

            // The second phrase is the Italian-localized form of the same error, so servers set to
            // that language map to the same status.
            if (error.Contains("Unable to connect to the remote server") ||
                error.Contains("Impossibile effettuare la connessione al server remoto"))
            {
                responseStatus = ResponseStatus.RemoteServerUnavailable;
                return "Unable to connect to the remote server";
            }

            if (error.Contains("underlying connection was closed"))
            {
                responseStatus = ResponseStatus.ConnectionClosed;
                return "The underlying connection was closed";
            }

            if (error.Contains("Error processing message"))
            {
                responseStatus = ResponseStatus.MessageProcessingError;
                return "Error processing message (XProtect)";
            }

            if (error.Contains("Could not create SSL/TLS secure channel"))
            {
                responseStatus = ResponseStatus.HttpsError;
                return "Could not create SSL/TLS secure channel";
            }
            
            if (error.Contains("XML"))
            {
                responseStatus = ResponseStatus.Error;
                return $"XProtect error - if running 2021 R2 apply latest cumulative patch installers for the recording servers. Error: {error}";
            }

            // Token problems keep the original text so the caller sees the detail.
            if (error.Contains("Token"))
            {
                responseStatus = ResponseStatus.TokenError;
                return error;
            }

            if (error.StartsWith("No Device instance found with the id"))
            {
                responseStatus = ResponseStatus.Error;
                return error;
            }

            if (error.Contains("Custom command failed. Driver response:"))
            {
                responseStatus = ResponseStatus.HttpErrorCode;
                return "Device returned an HTTP error code";
            }

            // For example, "ERROR: 404 Not Found" becomes "The VMS server returned an error code.
            // 404 Not Found" with status Error.
            if (HttpErrorCode.IsMatch(error))
            {
                responseStatus = ResponseStatus.Error;
                var match = HttpErrorCode.Match(error);
                return $"The VMS server returned an error code. {match.Groups[1].Value}";
            }
            
            if (GenericErrorRegex.IsMatch(error))
            {
                responseStatus = ResponseStatus.Error;
                var match = GenericErrorRegex.Match(error);
                // For example, "ERROR: 500:boom" gives "Error code: 0x1F4, Description: boom".
                // Only the endpoint-not-found code switches the status to RemoteServerUnavailable.
                // A code too large for int fails to parse, leaving errorCode at 0, which shows as
                // 0x0.
                if (int.TryParse(match.Groups[1].Value, out var errorCode))
                {
                    if (errorCode == EndpointNotFoundExceptionHResult)
                    {
                        responseStatus = ResponseStatus.RemoteServerUnavailable;
                    }
                }

                return $"An error occurred." +
                       $" Error code: 0x{errorCode:X}, Description: {match.Groups[2].Value}";
            }

            // Unmatched text is recorded so that new error wordings can be noticed, and it is
            // returned with an "Unknown error:" prefix.
            Tracker.Instance.TrackEvent("Unknown DriverCommand Error", "ErrorInfo", error);
            responseStatus = ResponseStatus.Error;
            return $"Unknown error: {error}";
        }

        private void Sender_OnSendDriverCommand(object sender, SendCommandEventArgs args)
        {
            // The context travels with the command as its SyncObject and comes back on the
            // response, linking the reply to this sender, this camera and the caller's UserData.
            var context = new CommandContext(args.CameraId, (ISendDriverCommands)sender, $"Command: {args.Command} Parameters: {args.Parameters}", args.UserData);

            var commandData = new DriverCommandData()
            {
                Command = CreateCommand(args.Verb, args.Command),
                Parameter = args.Parameters,
                SyncObject = context
            };
            // For POST, the parameter's UTF-8 bytes are reread as code page 1252, one character
            // per byte. For example, "é" (bytes C3 A9) becomes the two characters "Ã©".
            if (args.Verb == Verb.POST)
            {
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(commandData.Parameter);
                commandData.Parameter = System.Text.Encoding.GetEncoding(1252).GetString(bytes);
            }

            var driverCommand = new Message(MessageId.Control.DriverCommand, commandData);
            // Sent to the camera's FQID. The reply arrives asynchronously through ReceiveResponse,
            // not as a return value.
            EnvironmentManager.Instance.PostMessage(driverCommand, args.CameraId);
        }
    }
}
