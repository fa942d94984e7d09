/*
 * Kinds of transfer failure; Unknown is the default value zero.
 */
namespace Telvonex.BodyWornCameraService.Transfer
{
    public enum ErrorType
    {
        Unknown,
        TaskFailure,
        Timeout,
        TimeInFuture,
        CorruptRecording
    }
}
