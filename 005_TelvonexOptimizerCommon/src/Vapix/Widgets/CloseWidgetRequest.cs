namespace Telvonex.OptimizerCommon.Vapix.Widgets
{
  using Newtonsoft.Json;

  /// <summary> Represents CloseWidget request params to be sent to device. </summary>
  public class CloseWidgetRequest
  {
    [JsonConstructor]
    public CloseWidgetRequest(string id, string context)
    {
      this.Id = id;
      this.Context = context;
    }

    [JsonProperty("widgetId", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public string Id { get; }

    [JsonProperty("context", NullValueHandling = NullValueHandling.Ignore)]
    public string Context { get; }
  }
}
