/*
 * Driver command that checks its parameter string and passes it, with the device id, to the
 * IDriverLiveMetadataManager given at construction, then returns an acknowledgement text. Any
 * failure, including an empty parameter, is logged and rethrown as an ApplicationException that
 * keeps the original as inner exception.
 */
using System;

using Telvonex.BodyWornCamera.DriverCommands;
using RecordingTransferDriver.Util;

using VideoOS.Platform.DriverFramework.Managers;

namespace RecordingTransferDriver.DriverFramework.DriverCommands
{
    public class LiveMetadataCommandDefinition : BaseCommand
    {
        public static readonly string Id = DriverCommandDefinitionId.LiveMetadataId;
        private readonly IDriverLiveMetadataManager liveStartManager;

        public LiveMetadataCommandDefinition(IDriverLiveMetadataManager liveStartManager)
        {
            this.liveStartManager = liveStartManager;
        }

        public override string Execute(string deviceId, string parameter)
        {
            try
            {
                // A null or empty parameter throws here and is caught below, so callers see it
                // wrapped rather than as ArgumentNullException.
                if (string.IsNullOrEmpty(parameter))
                {
                    throw new ArgumentNullException(nameof(parameter));
                }

                this.liveStartManager.ExecuteLiveMetadataCommand(deviceId, parameter);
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
