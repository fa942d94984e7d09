namespace Telvonex.OptimizerCommon.Vapix.Widgets
{
  using Telvonex.OptimizerCommon.Vapix;
  using Newtonsoft.Json;

  /// <summary> Represents Preview widget request params to be sent to device. </summary>
  public class PreviewWidgetRequest
  {
    [JsonConstructor]
    public PreviewWidgetRequest(string widgetId)
    {
      this.Id = widgetId;
    }

    [JsonProperty("widgetId")]
    public string Id { get; }
  }
}
