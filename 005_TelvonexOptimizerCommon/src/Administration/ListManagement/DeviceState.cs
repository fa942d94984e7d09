/*
 * Abstract base pairing a device's FQID with whether an operation on it succeeded.
 */
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.Administration.ListManagement
{
  public abstract class DeviceState
  {
    protected DeviceState(FQID device, bool success)
    {
      Device = device;
      Success = success;
    }

    public FQID Device { get; }

    public bool Success { get; }
  }
}
