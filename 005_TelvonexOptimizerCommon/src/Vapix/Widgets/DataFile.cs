/*
 * Holds one file exchanged with the device as a content string, file name and content type, filled
 * by Newtonsoft.Json through the constructor.
 */
namespace Telvonex.OptimizerCommon.Vapix.Widgets
{
  using Newtonsoft.Json;

  /// <summary> Represents Response / request params of preview widget data. </summary>
  public class DataFile
  {
    [JsonConstructor]
    public DataFile(string content, string filename, string contentType)
    {
      this.Content = content;
      this.FileName = filename;
      this.ContentType = contentType;
    }

    /// <summary>
    /// This JSON key is capitalized, unlike the other two.
    /// </summary>
    [JsonProperty("Content")]
    public string Content { get; }

    [JsonProperty("filename")]
    public string FileName { get; }

    [JsonProperty("contentType")]
    public string ContentType { get; }
  }
}
