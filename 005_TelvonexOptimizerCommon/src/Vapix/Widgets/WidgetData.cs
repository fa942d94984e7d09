/*
 * One read-only widget entry from a ListWidget response, filled through the constructor.
 */
namespace Telvonex.OptimizerCommon.Vapix.Widgets
{
  using Newtonsoft.Json;

  /// <summary> Represents widget data attribute in ListWidget response. </summary>
  public class WidgetData
  {
    /// <summary>
    /// Newtonsoft.Json binds constructor parameters to JSON keys by name, so backgroundImage fills
    /// BackgroundImageRelativeUrl; renaming a parameter would leave its property null.
    /// </summary>
    [JsonConstructor]
    public WidgetData(string id, string name, string type, string backgroundImage)
    {
      this.Id = id;
      this.Name = name;
      this.Type = type;
      this.BackgroundImageRelativeUrl = backgroundImage;
    }

    [JsonProperty("id")]
    public string Id { get; }

    [JsonProperty("name")]
    public string Name { get; }

    [JsonProperty("type")]
    public string Type { get; }

    [JsonProperty("backgroundImage")]
    public string BackgroundImageRelativeUrl { get; }
  }
}
