/*
 * Commands that IServiceControl.SendDevCommand passes to the service.
 */
namespace Telvonex.BodyWornCamera.Service.Dev
{
    public enum DevCommand
    {
        AddNewUser,
        StartTransferMultipleClips,
        LogSources,
        TriggerTransferError,
        StartRecordingFlush,
        StopRecordingFlush,
        DeleteAllRecordings,
        RemoveAllHardware
    }
}
