/*
 * Event payload a sender raises to request a driver command: the target camera, the HTTP verb, the
 * command path and the parameter string. UserData is opaque here. It travels through the
 * CommandContext and comes back unchanged on the matching Response.
 */
using System;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.DriverCommands
{
    public class SendCommandEventArgs : EventArgs
    {
        public SendCommandEventArgs(FQID cameraId, 
                                    Verb verb, 
                                    string command, 
                                    string parameters,
                                    object userData = null)
        {
            CameraId = cameraId;
            Verb = verb;
            Command = command;
            Parameters = parameters;
            UserData = userData;
        }

        public FQID CameraId { get; private set; }
        public Verb Verb { get; private set; }
        public string Command { get; private set; }
        public string Parameters { get; private set; }
        public object UserData { get; private set; }
    }
}
