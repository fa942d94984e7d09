/*
 * Whether the system is organised around users or around devices, or is unknown or not yet set.
 */
namespace Telvonex.BodyWornCamera
{
    public enum SystemMode
    {
        Unknown,
        Unset,
        UserCentric,
        DeviceCentric
    }
}
