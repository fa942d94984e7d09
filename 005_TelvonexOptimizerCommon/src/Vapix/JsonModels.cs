/*
 * Newtonsoft.Json models for the envelope of device JSON calls. A request carries apiVersion, a
 * fixed context, method and params of type T. A response carries the same header fields plus
 * either data or an error. Reading Data checks Error first, so a failed call surfaces as a
 * JsonResponseException instead of a default value.
 */
namespace Telvonex.OptimizerCommon.Vapix
{
  using System.Runtime.Serialization;
  using Newtonsoft.Json;

  /// <summary>
  /// Model for json error object.
  /// </summary>
  public class Error
  {
    [JsonConstructor]
    public Error(int code, string message)
    {
      Code = code;
      Message = message;
    }

    [DataMember(Name = "code")]
    public int Code { get; }

    [DataMember(Name = "message")]
    public string Message { get; }
  }

  /// <summary>
  /// Json model for a request object.
  /// </summary>
  /// <typeparam name="T">Type of the parameters.</typeparam>
  [DataContract]
  internal class JsonBaseRequest<T>
  {
    [JsonConstructor]
    public JsonBaseRequest(string apiVersion, string method, T parameters = default)
    {
      this.ApiVersion = apiVersion;
      // Every request sends the same fixed context string, whatever the caller passes.
      this.Context = "MineNo";
      this.Method = method;
      this.Parameters = parameters;
    }

    [DataMember(Name = "apiVersion")]
    public string ApiVersion { get; }

    [DataMember(Name = "context")]
    public string Context { get; }

    [DataMember(Name = "method")]
    public string Method { get; }

    [DataMember(Name = "params")]
    public T Parameters { get; }
  }

  /// <summary>
  /// Json model for a response object.
  /// </summary>
  /// <typeparam name="T">Type of the data object.</typeparam>
  [DataContract]
  internal class JsonBaseResponse<T>
  {
    private readonly T data;

    private readonly Error error;

    [JsonConstructor]
    public JsonBaseResponse(string apiVersion, string context, string method, Error error, T data)
    {
      this.ApiVersion = apiVersion;
      this.Context = context;
      this.Method = method;
      this.error = error;
      this.data = data;
    }

    [DataMember(Name = "apiVersion")]
    public string ApiVersion { get; }

    [DataMember(Name = "context")]
    public string Context { get; }

    [DataMember(Name = "method")]
    public string Method { get; }

    [DataMember(Name = "error")]
    public Error Error
    {
      get { return error; }
    }

    [DataMember(Name = "data")]
    public T Data
    {
      get
      {
        // Throws when the device returned an error, so a failed response never yields its default
        // data; read Error directly to inspect it without throwing.
        this.ThrowOnError();
        return data;
      }
    }

    internal void ThrowOnError()
    {
      if (Error != null)
      {
        // Carries the device's message and numeric code into the exception.
        throw new JsonResponseException(Error.Message, Error.Code);
      }
    }
  }
}
