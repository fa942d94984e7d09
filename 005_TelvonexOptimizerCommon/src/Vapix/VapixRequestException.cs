/*
 * Exception type for failed device requests, built on AggregateException so it can hold inner
 * exceptions.
 */
namespace Telvonex.OptimizerCommon.Vapix
{
  using System;

  /// <summary>
  /// Exception class representing Vapix error.
  /// </summary>
  [Serializable]
  public class VapixRequestException : AggregateException
  {
    public VapixRequestException()
    {
    }

    public VapixRequestException(string message)
      : base(message)
    {
    }

    public VapixRequestException(string message, Exception innerException)
      : base(message, innerException)
    {
    }

    /// <summary>
    /// Restores state through the base class during runtime serialization of this Serializable
    /// type.
    /// </summary>
    protected VapixRequestException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
      : base(info, context)
    {
    }
  }
}
