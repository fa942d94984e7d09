namespace Telvonex.OptimizerCommon.Vapix.Widgets
{
  using Newtonsoft.Json;

  /// <summary> Represents ShowWidget request params to be sent to device. </summary>
  public class ShowWidgetRequest
  {
    private const int DefaultDurationMs = 300000;

    [JsonConstructor]
    public ShowWidgetRequest(string id, string context, bool showCloseWidget = true, int durationMs = DefaultDurationMs)
    {
      this.Id = id;
      this.Context = context;
      this.ShowCloseWidget = showCloseWidget;
      this.DurationMs = durationMs > 0 ? durationMs : DefaultDurationMs;
    }

    [JsonProperty("widgetId", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public string Id { get; }

    [JsonProperty("context", NullValueHandling = NullValueHandling.Ignore)]
    public string Context { get; }

    /// <summary>
    /// Value in milli seconds , represents the duration for which widget can remain show on device screen 
    /// without any updation call.
    /// </summary>
    [JsonProperty("durationMillisec")]
    public int DurationMs { get; }

    [JsonProperty("showCloseWidget")]
    public bool ShowCloseWidget { get; }
  }
}
