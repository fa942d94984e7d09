/*
 * Raised by DeviceDriver when a device answers 404; the parameterless constructor supplies the
 * message "Resource not found", the others pass their arguments on unchanged.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Telvonex.OptimizerCommon.Network
{
  [Serializable]
  [Localizable(false)]
  public class NotFoundException : DeviceDriverException
  {
    public NotFoundException() : base("Resource not found") { }

    public NotFoundException(string message) : base(message)
    {
    }

    public NotFoundException(string message, Exception inner)
      : base(message, inner)
    {
    }

    protected NotFoundException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }
  }
}
