namespace Telvonex.OptimizerCommon.Vapix.Widgets
{
  using Newtonsoft.Json;

  /// <summary> Represents Preview widget response params. </summary>
  public class PreviewWidgetResponse
  {
    [JsonConstructor]
    public PreviewWidgetResponse(DataFile imageFile)
    {
      this.ImageFile = imageFile;
    }

    [JsonProperty("imageFile")]
    public DataFile ImageFile { get; }
  }
}
