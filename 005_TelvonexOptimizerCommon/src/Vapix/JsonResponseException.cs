namespace Telvonex.OptimizerCommon.Vapix
{
  using System;

  /// <summary>
  /// Exception class representing an error object in a json response.
  /// </summary>
  [Serializable]
  public class JsonResponseException : Exception
  {
    public JsonResponseException(string message, int code)
      : base(message)
    {
      Code = code;
    }

    protected JsonResponseException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
      : base(info, context)
    {
      Code = info.GetInt32(nameof(Code));
    }

    /// <summary>
    /// Error code given by the device.
    /// </summary>
    public int Code { get; }

    public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
    {
      base.GetObjectData(info, context);
      info.AddValue(nameof(Code), Code);
    }
  }
}
