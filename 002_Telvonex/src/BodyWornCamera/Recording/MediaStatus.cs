/*
 * States a media item can be in, from not available through pending and transferring to complete.
 */
namespace Telvonex.BodyWornCamera.Recording
{
    public enum MediaStatus
    {
        NotAvailable,
        Unknown,
        Error,
        OK,
        Complete,
        Pending,
        Transferring
    }
}
