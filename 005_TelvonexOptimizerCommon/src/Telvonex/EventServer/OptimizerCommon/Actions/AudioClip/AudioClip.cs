namespace Telvonex.EventServer.OptimizerCommon.Actions.AudioClip
{
  /// <summary>
  /// Model containing the description of an audio clip.
  /// </summary>
  public class AudioClip
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="AudioClip"/> class.
    /// </summary>
    /// <param name="audioClipName">The name of the audio clip.</param>
    /// <param name="audioClipIndex">The index number of the media clip.</param>
    public AudioClip(string audioClipName, int audioClipIndex)
    {
      this.Name = audioClipName;
      this.Index = audioClipIndex;
    }

    /// <summary>
    /// Gets the name of the audio clip.
    /// </summary>
    public string Name { get; private set; }

    /// <summary>
    /// Gets the index of the audio clip.
    /// </summary>
    public int Index { get; private set; }
  }
}
