/*
 * Driver command that checks its parameter string and forwards it, with the device id, to the
 * IDriverLiveSessionManager supplied to the constructor, then returns an acknowledgement text.
 * Errors from the check or the manager are logged with the command id and device id and rethrown
 * wrapped in an ApplicationException.
 */
using System;

using Telvonex.BodyWornCamera.DriverCommands;
using VideoOS.Platform.DriverFramework.Managers;
using RecordingTransferDriver.Util;

namespace RecordingTransferDriver.DriverFramework.DriverCommands
{
    public class LiveSessionCommandDefinition : BaseCommand
    {
        public static readonly string Id = DriverCommandDefinitionId.LiveSessionId;
        private readonly IDriverLiveSessionManager liveStartManager;
        
        public LiveSessionCommandDefinition(IDriverLiveSessionManager liveStartMgr)
        {
            this.liveStartManager = liveStartMgr;
        }

        public override string Execute(string deviceId, string parameter)
        {
            try
            {
                // A null or empty parameter raises ArgumentException, which the catch below turns
                // into the wrapped error.
                if (string.IsNullOrEmpty(parameter))
                {
                    throw new ArgumentException("NullOrEmptyCheck", "parameter");
                }

                this.liveStartManager.ExecuteLiveSessionCommand(deviceId, parameter);

                return Id + " - Received live session driver command";

            }
            catch (Exception ex)
            {
                DriverLog.Error("Error executing driver command Execute Device Command " + Id + " " + deviceId + " " + ex);
                throw new ApplicationException(Id + " - Driver command error for " + deviceId, ex);
            }
        }
    }
}
